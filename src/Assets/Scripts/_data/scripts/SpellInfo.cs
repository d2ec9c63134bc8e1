/*
 * Defines a spell with display text, icons and two linked shop upgrades; EntitiesBank.GetSpellInfo
 * finds it by id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Spell Info", menuName = "Wizordum/Spell Info", order = 1)]
public class SpellInfo : ScriptableObject
{
    public int id = -1;
    public string displayName = "Spell";

    [TextArea(2, 3)]
    public string description = "";
    public Sprite sprite;
    public Sprite tutorialIcon;
    public Type type = Type.None;
    public ShopItemData upgradeCharge;
    public ShopItemData upgradeAlternative;
    public float replenishTarget = 1.0f;
    public enum Type
    {
        /// <summary>
        /// None is -1, so the real spell types are numbered from 0.
        /// </summary>
        None = -1,
        HellFire,
        Repulsion,
        HolyNova,
        WizzardsWrath
    }
}
