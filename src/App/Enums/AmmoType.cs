/// <summary>
/// Ammunition kinds; none (-1) marks weapons that use no ammo.
/// </summary>
public enum AmmoType {
	none = -1,
	fireMana,
	magicOrbs,
	iceShards,
	grimoirePage,
	plasma,
	arcaneRock,
	rawMana,
	storm,
	arrows,
	last
};
