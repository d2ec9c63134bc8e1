/// <summary>
/// Playable character kinds, with Undefined at -1 before Cleric.
/// </summary>
public enum CharacterType
{
	Undefined = -1,
	Cleric,
	Enchantress
}
