/*
 * Grants player one everything in one call, ignoring its arguments: divine touch, the map, the
 * first six key types with their HUD icons, all spells, every weapon in the entities bank with 100
 * ammo where it uses ammo, and five of each consumable pickup. Always returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using static Game;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New Give All Command", menuName = "Utilities/Developer Console/Give All Command")]
    public class DC_GiveAll : ConsoleCommand
    {
        [SerializeField] private List<string> secondParameterUnlockParam;

        public override bool Process(string[] args)
        {
            Level.Player1.Inventory.LearnDivineTouch();
            Level.Player1.Inventory.AddMap();
            // Same six-key loop as the give command, also showing each key on the HUD.
            for (int i = 0; i < 6; i++)
            {
                KeyType key = (KeyType)i;
                Level.Player1.Inventory.AddKey(key, 1);
                Level.Player1.hud.ShowKey(true, key);
            }

            Level.Player1.LearnAllSpells();
            foreach (WeaponInfo type in Defines.entitiesBank.weapons)
            {
                Level.Player1.Inventory.UnlockWeapon(type.type);
                if (type.ammoType != AmmoType.none)
                {
                    Level.Player1.Inventory.AddAmmo(type.ammoType, 100);
                }
            }

            foreach (PickupInfo item in Defines.entitiesBank.pickups)
            {
                // Only consumable pickups are looted, five times each; other pickup types are
                // skipped.
                if (item.type == PickupType.consumable)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Level.Player1.LootItem(item, Level.Player1.Inventory, false);
                    }
                }
            }

            DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "You get everything and more, Harry!");
            return true;
        }
    }
}
