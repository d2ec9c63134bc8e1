/*
 * Defines a weapon, which EntitiesBank.GetWeapon finds by type. It holds primary and alternate
 * damage and ammo costs, projectiles and auto-switch values. It also holds tutorial text plus AOE,
 * range, melee and HUD settings.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Weapon Info", menuName = "Wizordum/Weapon Info", order = 1)]
public class WeaponInfo : ScriptableObject
{
    [Header("Default")]
    public WeaponType type = WeaponType.none;

    public string Name = "Weapon";
    public AmmoType ammoType = AmmoType.none;
    public ElementalEffect elementalEffect = ElementalEffect.none;
    public int maxAmmo = 50;
    public GameObject projectile;
    public GameObject projectileSecondary;
    public int damage = 1;
    /// <summary>
    /// Separate damage values for the primary and alternate attacks, each defaulting to 1.
    /// </summary>
    public int altDamage = 1;

    /// <summary>
    /// Ammo spent by each primary and each alternate shot; both default to 1.
    /// </summary>
    public int ammoConsumedPerShot = 1;
    public int ammoConsumedPerShotAlt = 1;

    public AudioClip switchWeaponSound;
    public string noAmmoMessage = "No more mana";

    public int priority;
    public int minAmmoForAutoSwitch;

    public ShopItemData shopItemSecondaryAttack;

    [TextArea(3, 3)]
    public string tutorialDescription;
    public string tutorialDetail;
    public Sprite tutorialIcon;

    public string GetDisplayName() => Name;

    // AOE
    [Header("AOE")]
    public bool doesAoe;
    public int baseAoeDamage = 1;

    // Ranges
    public int minRange = 1;
    public int maxRange = 1;

    // Melee
    [Header("Melee")]
    public float hitRange = 0.75f;

    // UI
    [Header("UI")]
    public Sprite ammoIcon;
    public Sprite ammoIconAlt;

}
