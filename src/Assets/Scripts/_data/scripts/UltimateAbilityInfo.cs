/*
 * Defines an ultimate ability by string id, with display text, an icon and a type; new assets
 * default to 80 damage and a range of 2.5.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Ultimate Ability Info", menuName = "Wizordum/Ultimate Ability  Info", order = 1)]
public class UltimateAbilityInfo : ScriptableObject
{
    public string id = "";
    public string displayName = "Spell";
    public string descriptionDetail = "";

    [TextArea(2, 3)]
    public string description = "";
    public Sprite sprite;
    public Type type = Type.None;
    public int damage = 80;
    public float range = 2.5f;
    public enum Type
    {
        None = -1,
        DivineBlast
    }
}
