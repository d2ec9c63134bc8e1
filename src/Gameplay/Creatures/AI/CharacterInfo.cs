/*
 * Editor-created asset describing a playable character: its display text, health and armor ranges,
 * movement factor, type, ultimate ability and a spell array that starts with four empty slots.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Charcter Info", menuName = "Wizordum/Character Info", order = 1)]
public class CharacterInfo : ScriptableObject
{
    public int id = -1;
    
    public string displayName = "Mage";
    public string description = "";
    
    public RangeInt health = new RangeInt(100, 200);
    public RangeInt armor = new RangeInt(100, 200); 
    
    public float moveSpeedFactor = 1f;
    public CharacterType characterType;

    public UltimateAbilityInfo ultimateAbility;

    public SpellInfo[] spells = new SpellInfo[4];
}
