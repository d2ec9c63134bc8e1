/*
 * Keeps the player's ammo, consumables, keys, weapons, specials, divine power, health and armor in
 * arrays indexed by each enum's value. Add and take methods apply caps and enough-stock checks,
 * and the cycling methods choose the next or previous consumable or weapon from what is held.
 * FromInventory and ToInventory copy state between two inventories, with FromInventory also
 * writing into GameProfile.Active. Save_GetSaveString and Save_Load turn the state into a
 * colon-separated string and back, and gaining the map or seersorb specials, or loading a save
 * with them, also calls into Level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory {
    /// <summary>
    /// Each array is sized by its enum's last member, so every real member cast to int is a valid
    /// index and last itself is out of range.
    /// </summary>
    public int[] ammo = new int[(int) AmmoType.last];
    public int[] consumables = new int[(int) ConsumableType.last];
    public int[] keys = new int[(int) KeyType.last];
    public bool[] weapons = new bool[(int) WeaponType.last];
    public bool[] consumablesFound = new bool[(int) ConsumableType.last];
    public int divinePower;
    public bool[] specials = new bool[(int) SpecialType.last];

    public bool Map => specials[(int) SpecialType.map];
    public bool SeersOrb => specials[(int) SpecialType.seersorb];
    public bool DivineTouch => specials[(int) SpecialType.divineTouch];
    /// <summary>
    /// 100 is also the cap AddDivinePower clamps to, so gains make this true once they reach that
    /// cap.
    /// </summary>
    public bool DivinePowerFull => divinePower >= 100;

    public int health = 100;
    public int armor = 0;

    /// <summary>
    /// Scratch list shared by GetNextConsumable and GetPreviousConsumable; each call clears and
    /// refills it, so its contents are only meaningful within one call.
    /// </summary>
    List<ConsumableType> tempConsumables = new List<ConsumableType>();
    
    private void Clear() {
        // Ammo
        for (int i = 0; i < (int) AmmoType.last; i++) ammo[i] = 0;
        for (int i = 0; i < (int) ConsumableType.last; i++) consumables[i] = 0;
        for (int i = 0; i < (int) KeyType.last; i++) keys[i] = 0;
        for (int i = 0; i < (int) WeaponType.last; i++) weapons[i] = false;
        for (int i = 0; i < (int) SpecialType.last; i++) specials[i] = false;
    }

    public void SetAmmo(AmmoType type, int amount) {
        ammo[(int) type] = amount;
    }

    public void AddAmmo(AmmoType type, int amount) {
        // Only the upper bound is applied, with the max taken from Game.Defines per ammo type:
        // with a max of 50 and 45 held, adding 10 stores 50.
        ammo[(int) type] = Mathf.Min(Game.Defines.MaxAmmo(type), ammo[(int) type] + amount);
    }

    public int GetAmmo(AmmoType type) {
        return ammo[(int) type];
    }

    public bool HasAmmo(AmmoType type) {
        return ammo[(int) type] > 0;
    }

    /// <summary>
    /// Succeeds whenever any ammo is left, even if less than amount, and floors the result at zero:
    /// 3 held, taking 5 leaves 0 and returns true. Returns false only when the count is already
    /// zero or below.
    /// </summary>
    public bool TakeAmmo(AmmoType type, int amount) {
        int t = (int) type;

        if (ammo[t] <= 0) return false;

        ammo[t] -= amount;
        if (ammo[t] < 0) ammo[t] = 0;

        return true;
    }

    /// <summary>
    /// Unlike TakeAmmo this is all-or-nothing: the count changes only when at least amount is held.
    /// </summary>
    public bool TryToTakeAmmo(AmmoType type, int amount) {
        if (ammo[(int) type] >= amount) {
            ammo[(int) type] -= amount;
            return true;
        }

        return false;
    }


    public void SetConsumable(ConsumableType type, int amount) {
        consumables[(int) type] = amount;
    }

    public void AddConsumable(ConsumableType type, int amount) {
        consumables[(int) type] += amount;
        // The found flag stays set after the count later drops to zero; it feeds
        // AnyConsumablesFound, WasConsumableFound and the save string.
        consumablesFound[(int) type] = true;
    }

    /// <summary>
    /// Appends to the caller's list in enum order without clearing it first.
    /// </summary>
    public void GetAvailableConsumables(ref List<ConsumableType> list) {
        for (int i = 0; i < consumables.Length; i++) {
            if (consumables[i] > 0) list.Add((ConsumableType) i);
        }
    }

   

    /// <summary>
    /// Builds the held types in enum order and returns the one after current, wrapping from the
    /// last to the first: with types 1, 3 and 4 held and current 4, it returns 1. If current is not
    /// held, or nothing is held, current comes back unchanged.
    /// </summary>
    public ConsumableType GetNextConsumable(ConsumableType current) {
        tempConsumables.Clear();
        for (int i = 0; i < consumables.Length; i++) if (consumables[i] > 0) tempConsumables.Add((ConsumableType)i);

        for (int i = 0; i < tempConsumables.Count; i++) {
            if (tempConsumables[i] == current && i < tempConsumables.Count - 1) return tempConsumables[i + 1];
            if (tempConsumables[i] == current && i >= tempConsumables.Count - 1) return tempConsumables[0];
        }

        return current;
    }

    /// <summary>
    /// Mirror of GetNextConsumable: with types 1, 3 and 4 held and current 1, the wrap returns 4;
    /// an unheld current is returned as is.
    /// </summary>
    public ConsumableType GetPreviousConsumable(ConsumableType current) {
        tempConsumables.Clear();
        for (int i = 0; i < consumables.Length; i++) if (consumables[i] > 0) tempConsumables.Add((ConsumableType)i);

        for (int i = 0; i < tempConsumables.Count; i++) {
            if (tempConsumables[i] == current && i > 0) return tempConsumables[i - 1];
            if (tempConsumables[i] == current && i == 0) return tempConsumables[tempConsumables.Count - 1];
        }

        return current;
    }

    /// <summary>
    /// Returns the first owned weapon with a higher index than current, never the slot just before
    /// last; with none it wraps to mace, and if current is already mace it stays. Example: current
    /// at index 2, index 3 unowned and 4 owned gives 4.
    /// </summary>
    public WeaponType GetNextWeapon(WeaponType current) {
        for (int i = 0; i < weapons.Length; i++) {
            // The last weapon slot isn't part of the switching order
            if (i > (int) current && i != (int) WeaponType.last - 1 && weapons[i]) return (WeaponType) i;
        }

        if (current != WeaponType.mace) return WeaponType.mace;
        return current;
    }

    public WeaponType GetPreviousWeapon(WeaponType current, bool ignoreZeroAmmoWeapons = false) {
        WeaponType desiredCurrent = current;
        // Treating mace as last makes the downward scan start from the top, so stepping back from
        // mace wraps to the highest owned weapon.
        if (current == WeaponType.mace) desiredCurrent = WeaponType.last;

        // Scans from the highest index down and returns the first owned weapon below
        // desiredCurrent, skipping magicOrb; with nothing found, current is returned.
        for (int i = weapons.Length - 1; i >= 0; i--) {
            // Magic orb isn't part of the switching order
            if (i < (int) desiredCurrent && weapons[i] && (WeaponType) i != WeaponType.magicOrb) {
                // Don't use weapons with no ammo to auto switch to
                if (ignoreZeroAmmoWeapons && (WeaponType) i != WeaponType.mace) {
                    var weaponInfo = Game.Defines.entitiesBank.GetWeapon((WeaponType) i);
                    // With ignoreZeroAmmoWeapons, a non-mace weapon whose ammo count is exactly
                    // zero is skipped and the scan keeps going down.
                    if (ammo[(int) weaponInfo.ammoType] == 0) continue;
                }

                return (WeaponType) i;
            }
        }

        return current;
    }

    public int GetConsumable(ConsumableType type) {
        return consumables[(int) type];
    }

    public bool TryToTakeConsumable(ConsumableType type, int amount) {
        if (consumables[(int) type] >= amount) {
            consumables[(int) type] -= amount;
            return true;
        }

        return false;
    }

    public void AddKey(KeyType type, int amount) {
        keys[(int) type] += amount;

        // Checked on every key added, so once all four key types are held each further AddKey
        // requests the keymaster achievement again.
        if (HasKey(KeyType.gold) && HasKey(KeyType.bronze) && HasKey(KeyType.silver) && HasKey(KeyType.treasure))
            ZENVOTRO.Achievements.AchieveSafe("keymaster");
    }

    public int GetKeys(KeyType type) {
        return keys[(int) type];
    }

    public bool TryToTakeKey(KeyType type, int amount = 1) {
        if (keys[(int) type] >= amount) {
            keys[(int) type] -= amount;
            return true;
        }

        return false;
    }

    public bool HasKey(KeyType type) {
        return GetKeys(type) > 0;
    }

    public void UnlockWeapon(WeaponType type) {
        weapons[(int) type] = true;
    }

    public void TakeWeapon(WeaponType type) {
        weapons[(int) type] = false;
    }

    public bool HasWeapon(WeaponType type) {
        return weapons[(int) type];
    }

    public void AddMap() {
        specials[(int) SpecialType.map] = true;
        // Besides the flag, the map reveals all secrets on the minimap; Save_Load makes the same
        // call when a loaded save has the map.
        Level.RevealAllSecretsOnMinimap();
    }

    public void AddSeersOrb() {
        specials[(int) SpecialType.seersorb] = true;
        Level.OnSeersOrbLooted();
    }

    public void LearnDivineTouch() {
        specials[(int) SpecialType.divineTouch] = true;
    }

    /// <summary>
    /// Keeps owned weapons whose ammo is at least minAmmoForAutoSwitch, then drops any non-mace
    /// weapon with zero ammo, so mace passes the second test even with none. A new list is
    /// allocated on each call.
    /// </summary>
    public List<WeaponInfo> GetWeaponsWithAmmo() {
        var list = new List<WeaponInfo>();
        for (int i = 0; i < weapons.Length; i++) {
            if (!weapons[i]) continue;
            WeaponInfo weapon = Game.Defines.entitiesBank.GetWeapon((WeaponType) i);
            if (GetAmmo(weapon.ammoType) < weapon.minAmmoForAutoSwitch) continue;
            if (!HasAmmo(weapon.ammoType) && weapon.type != WeaponType.mace) continue;
            list.Add(weapon);
        }

        return list;
    }

    /// <summary>
    /// Copies ammo, consumables, weapons, found flags, the three specials and divine power from the
    /// given inventory into this one and writes the same values into GameProfile.Active. Keys,
    /// health and armor are not copied, and ammo and consumable counts are cast to ushort for the
    /// profile.
    /// </summary>
    internal void FromInventory(Inventory inventory) {
        for (int i = 0; i < (int) AmmoType.last; i++) {
            GameProfile.Active.ammo[i] = (ushort) inventory.ammo[i];
            ammo[i] = inventory.ammo[i];
        }

        for (int i = 0; i < (int) ConsumableType.last; i++) {
            GameProfile.Active.consumables[i] = (ushort) inventory.consumables[i];
            consumables[i] = inventory.consumables[i];
        }

        for (int i = 0; i < (int) WeaponType.last; i++) {
            weapons[i] = inventory.weapons[i];
            GameProfile.Active.weaponsUnlocked[i] = weapons[i];
        }

        for (int i = 0; i < (int) ConsumableType.last; i++) {
            consumablesFound[i] = inventory.consumablesFound[i];
            GameProfile.Active.consumablesUnlocked[i] = consumablesFound[i];
        }

        specials[(int) SpecialType.map] = inventory.specials[(int) SpecialType.map];
        specials[(int) SpecialType.seersorb] = inventory.specials[(int) SpecialType.seersorb];
        specials[(int) SpecialType.divineTouch] = inventory.specials[(int) SpecialType.divineTouch];
        GameProfile.Active.specials[(int) SpecialType.map] = inventory.specials[(int) SpecialType.map];
        GameProfile.Active.specials[(int) SpecialType.seersorb] = inventory.specials[(int) SpecialType.seersorb];
        GameProfile.Active.specials[(int) SpecialType.divineTouch] = inventory.specials[(int) SpecialType.divineTouch];

        divinePower = inventory.divinePower;
        GameProfile.Active.divinePower = inventory.divinePower;
    }

    /// <summary>
    /// Reverse copy into the given inventory; unlike FromInventory it leaves GameProfile.Active
    /// untouched, and keys, health and armor are again not copied.
    /// </summary>
    internal void ToInventory(Inventory inventory) {
        for (int i = 0; i < (int) AmmoType.last; i++) inventory.ammo[i] = ammo[i];
        for (int i = 0; i < (int) ConsumableType.last; i++) inventory.consumables[i] = consumables[i];
        for (int i = 0; i < (int) WeaponType.last; i++) {
            inventory.weapons[i] = weapons[i];
        }

        for (int i = 0; i < (int) ConsumableType.last; i++) inventory.consumablesFound[i] = consumablesFound[i];
        inventory.specials[(int) SpecialType.map] = specials[(int) SpecialType.map];
        inventory.specials[(int) SpecialType.seersorb] = specials[(int) SpecialType.seersorb];
        inventory.specials[(int) SpecialType.divineTouch] = specials[(int)SpecialType.divineTouch];
        inventory.divinePower = divinePower;
    }


    /// <summary>
    /// Each section letter is followed by its values, every token ending in a colon except the
    /// final divine power value: with two ammo types it starts a:12:0:c: and ends d:40. Weapons,
    /// found flags and specials are written as 1 or 0, and keys only as held or not, so key counts
    /// above one are not kept.
    /// </summary>
    public string Save_GetSaveString() {
        string result = "";
        result += "a:";
        for (int i = 0; i < (int) AmmoType.last; i++) result += $"{ammo[i]}:";
        result += "c:";
        for (int i = 0; i < (int) ConsumableType.last; i++) result += $"{consumables[i]}:";
        result += "w:";
        for (int i = 0; i < (int) WeaponType.last; i++) result += $"{(weapons[i] ? 1 : 0)}:";
        result += "i:";
        for (int i = 0; i < (int) ConsumableType.last; i++) result += $"{(consumablesFound[i] ? 1 : 0)}:";
        result += "s:";
        for (int i = 0; i < (int) SpecialType.last; i++) result += $"{(specials[i] ? 1 : 0)}:";
        result += "k:";
        for (int i = 0; i < (int) KeyType.last; i++) result += $"{(keys[i] > 0 ? 1 : 0)}:";
        result += $"d:{divinePower}";
        return result;
    }

    /// <summary>
    /// Walks the tokens in order: a section letter switches the target array and resets the index
    /// to 0, and every other token is parsed into the next slot of that array. Empty tokens are
    /// skipped, a non-numeric token makes int.Parse throw, and more values than a section's array
    /// holds throw an index exception. Slots absent from the string keep their current values.
    /// </summary>
    public void Save_Load(string val) {
        string[] split = val.Split(":");
        int ind = 0;
        string mode = "";
        for (int i = 0; i < split.Length; i++) {
            if (string.IsNullOrEmpty(split[i])) continue;
            if (split[i] == "a") {
                mode = "a";
                ind = 0;
            }
            else if (split[i] == "c") {
                mode = "c";
                ind = 0;
            }
            else if (split[i] == "w") {
                mode = "w";
                ind = 0;
            }
            else if (split[i] == "i") {
                mode = "i";
                ind = 0;
            }
            else if (split[i] == "s") {
                mode = "s";
                ind = 0;
            }
            else if (split[i] == "k") {
                mode = "k";
                ind = 0;
            }
            else if (split[i] == "d") {
                mode = "d";
                ind = 0;
            }
            else {
                if (mode == "a") ammo[ind] = int.Parse(split[i]);
                if (mode == "c") consumables[ind] = int.Parse(split[i]);
                if (mode == "w") weapons[ind] = int.Parse(split[i]) == 1;
                if (mode == "i") consumablesFound[ind] = int.Parse(split[i]) == 1;
                if (mode == "s") specials[ind] = int.Parse(split[i]) == 1;
                // Keys come back as 0 or 1, matching the held-or-not form written by
                // Save_GetSaveString.
                if (mode == "k") keys[ind] = int.Parse(split[i]) == 1 ? 1 : 0;
                if (mode == "d") divinePower = int.Parse(split[i]);
                ind++;
            }
        }

        // Repeats the level side effects of AddMap and AddSeersOrb, which setting the flags
        // directly in the loop does not trigger.
        if (Map) Level.RevealAllSecretsOnMinimap();
        if (SeersOrb) Level.OnSeersOrbLooted();
    }

    internal bool AnyConsumablesFound() {
        for (int i = 0; i < consumablesFound.Length; i++) if (consumablesFound[i]) return true;
        return false;
    }

    internal int GetConsumableCount(ConsumableType type) {
        return consumables[(int) type];
    }

    /// <summary>
    /// Clears the seersorb special together with the map.
    /// </summary>
    internal void TakeMap() {
        specials[(int) SpecialType.map] = false;
        specials[(int) SpecialType.seersorb] = false;
    }

    public void AddDivinePower(int value) {
        // Capped at 100 with no lower bound: 90 plus 25 stores 100.
        divinePower = Math.Min(100, divinePower + value);
    }

    public void ConsumeDivinePower() {
        divinePower = 0;
    }

    internal bool WasConsumableFound(ConsumableType consumableType) {
        return consumablesFound[(int) consumableType];
    }
}
