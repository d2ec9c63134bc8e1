using UnityEngine;

/// <summary>
/// Holds various stats and controls about the player
/// </summary>
public class GameProfile
{
    /// <summary>
    /// Created on first access, so Reset and the static helpers never see a null profile.
    /// </summary>
    public static GameProfile Active
    {
        get
        {
            return active ?? (active = new GameProfile());
        }
    }

    /// <summary>
    /// Indexed by (int)WeaponType and (int)ConsumableType; enum values must stay below the array
    /// lengths.
    /// </summary>
    public bool[] weaponsUnlocked = new bool[10];
    public bool[] consumablesUnlocked = new bool[16];
    /// <summary>
    /// These setters do nothing; change selection through SelectWeapon and SelectConsumable.
    /// </summary>
    public static ConsumableType SelectedConsumable { get { return Active.selectedConsumable; } private set {; } }
    public static WeaponType SelectedWeapon { get { return Active.selectedWeapon; } private set {; } }

    public ConsumableType selectedConsumable = ConsumableType.none;

    public ushort[] ammo = new ushort[9]; //EXCLUDES MACE
    public ushort[] consumables = new ushort[16];
    public bool[] specials = new bool[3];

    public long score = 0;
    public double playtime = 0.0f;
    private static GameProfile active;
    public WeaponType selectedWeapon = WeaponType.mace;
    public int divinePower = 0;

    /// <summary>
    /// Clears unlocks, counts and selection. divinePower is left unchanged.
    /// </summary>
    public static void Reset()
    {
        Active.score = 0;
        Active.playtime = 0.0f;
        for (int i = 0; i < Active.weaponsUnlocked.Length; ++i)
            Active.weaponsUnlocked[i] = false;
        for (int i = 0; i < Active.consumablesUnlocked.Length; ++i)
            Active.consumablesUnlocked[i] = false;
        for (int i = 0; i < Active.specials.Length; ++i)
            Active.specials[i] = false;

        for (int i = 0; i < Active.ammo.Length; ++i)
            Active.ammo[i] = 0;
        for (int i = 0; i < Active.consumables.Length; ++i)
            Active.consumables[i] = 0;


        //give new profiles a mace
        Active.weaponsUnlocked[(int)WeaponType.mace] = true;
        // Safe to use the field directly: the Active calls above have already created it.
        active.selectedConsumable = ConsumableType.none;
        active.selectedWeapon = WeaponType.mace;
    }

    /// <summary>
    /// Determins if a weapon type is unlocked for this profile
    /// </summary>
    /// <param name="weapon">The weapon to check</param>
    /// <returns>True if unlocked, false otherwise</returns>

    public static bool IsWeaponUnlocked(WeaponType weapon)
    {
        return Active.weaponsUnlocked[(int)weapon];
    }

    /// <summary>
    /// Unlocks the weapon of a given type
    /// </summary>
    /// <param name="weapon">The weapon to unlock</param>
    public static void UnlockWeapon(WeaponType weapon)
    {
        Debug.Log("Weapon unlocked - " + weapon);
        Active.weaponsUnlocked[(int)weapon] = true;
    }

    public static void SelectWeapon(WeaponType type)
    {
        Active.selectedWeapon = type;
    }

    public static void SelectConsumable(ConsumableType type)
    {
        Active.selectedConsumable = type;
    }
}
