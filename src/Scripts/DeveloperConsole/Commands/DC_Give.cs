/*
 * Cheat command that grants single items to player one, chosen by the first argument: piglet
 * collectibles, a seer orb, divine touch, the map, keys and weapons. Keys and weapons take a
 * second word naming one type or "all". A serialized list names the arguments that need that
 * second word; when it is missing a warning is logged and the call still counts as handled. Every
 * non-empty input returns true, so no later command with the same word is tried.
 */
using System.Collections.Generic;
using UnityEngine;
using static Game;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New Give Command", menuName = "Utilities/Developer Console/Give Command")]
    public class DC_Give : ConsoleCommand
    {
        /// <summary>
        /// Argument names, matched ignoring case, that require a second parameter; filled in on the
        /// asset.
        /// </summary>
        [SerializeField] private List<string> secondParameterUnlockParam;

        public override bool Process(string[] args)
        {
            // Empty args is the only case returning false.
            if (args.Length == 0) { return false; }

            // These four item checks compare case-sensitively, unlike the weapon branch.
            if (args[0].Equals("pigletons"))
            {
                Level.OnPiggletonCollected();
                return true;
            }

            if (args[0].Equals("seerorb"))
            {
                Level.Player1.Inventory.AddSeersOrb();
                return true;
            }

            if (args[0].Equals("divinetouch"))
            {
                Level.Player1.Inventory.LearnDivineTouch();
                return true;
            }

            if (args[0].Equals("map"))
            {
                Level.Player1.Inventory.AddMap();
                return true;
            }

            // check for missing second parameter if needed
            if (secondParameterUnlockParam.Exists(x => x.Equals(args[0], System.StringComparison.OrdinalIgnoreCase)) &&
                args.Length <= 1)
            {
                // Reached when args[0] is in the list and nothing follows, e.g. a lone "key" logs
                // "Missing parameter - (what key?)".
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                    "Missing parameter - (what " + args[0] + "?)");

                return true;
            }

            if (args[0].Equals("score"))
            {
                return true;
            }

            if (args[0].Equals("key"))
            {
                // Indexing args[1] relies on the missing-parameter check above having caught a
                // lone "key".
                string keyType = args[1];
                bool allKeys = args[1].Equals("all", System.StringComparison.OrdinalIgnoreCase);
                // Tries the first six KeyType values by integer cast, matching the word against
                // each value's name ignoring case.
                for (int i = 0; i < 6; i++)
                {
                    KeyType key = (KeyType)i;
                    if (allKeys || keyType.Equals(key.ToString(), System.StringComparison.OrdinalIgnoreCase))
                    {
                        Level.Player1.Inventory.AddKey(key, 1);
                        Level.Player1.hud.ShowKey(true, key);
                        // A single key returns right after its first match; "all" runs on through
                        // all six before the summary message.
                        if (!allKeys)
                        {
                            DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                                key.ToString() + " key added");
                            return true;
                        }
                    }
                }

                if (allKeys)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "All Keys Given");
                }
                else
                {
                    // Reached only when no key name matched the second word.
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                        "Invalid key - " + args[1]);
                }

                return true;
            }

            // weapon parameter
            if (args[0].Equals("weapon", System.StringComparison.OrdinalIgnoreCase))
            {
                string weaponType = args[1];
                bool allWeapons = args[1].Equals("all", System.StringComparison.OrdinalIgnoreCase);
                WeaponInfo weaponInfo = null;
                // Walks every weapon in the entities bank; "all" unlocks each, a name stops at the
                // first case-insensitive type match.
                foreach (WeaponInfo type in Defines.entitiesBank.weapons)
                {
                    if (allWeapons || weaponType.Equals(type.type.ToString(), System.StringComparison.OrdinalIgnoreCase))
                    {
                        weaponInfo = type;
                        Level.Player1.Inventory.UnlockWeapon(type.type);
                        // Weapons with an ammo type other than none also get 50 rounds of it.
                        if (type.ammoType != AmmoType.none)
                        {
                            Level.Player1.Inventory.AddAmmo(type.ammoType, 50);
                        }

                        if (!allWeapons)
                        {
                            DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                                weaponInfo.GetDisplayName() + " given");
                            return true;
                        }
                    }
                }

                if (allWeapons)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "All Weapons Given");
                }
                else
                {
                    // Reached only when no weapon type matched.
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                        "Invalid weapon - " + args[1]);
                }

                return true;
            }

            return true;
        }
    }
}
