/*
 * Edits saved profile progress through ProfileManager, chosen by the first argument: clear,
 * unlockall, setperfect, forget and learn for spells or upgrades, addtreasure, unlock,
 * finishsecret, and a move that teleports player one. Most branches log a format hint and return
 * true on missing arguments, while setperfect returns false instead. Unknown first words log a
 * warning and return true; only empty args return false.
 */
using UnityEngine;
using static Game;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New Profile Command", menuName = "Utilities/Developer Console/Profile Command")]
    public class DC_Profile : ConsoleCommand
    {
        public override bool Process(string[] args)
        {
            if (args.Length == 0)
            {
                return false;
            }

            if (args[0].Equals("clear", System.StringComparison.OrdinalIgnoreCase))
            {
                // The success message is logged before the clear runs.
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "Game Progress Cleared");
                ProfileManager.ClearPlayerProfile();
                return true;
            }

            if (args[0].Equals("unlockall", System.StringComparison.OrdinalIgnoreCase))
            {
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "All levels unlocked");
                ProfileManager.UnlockAll();
                return true;
            }

            if (args[0].Equals("setperfect", System.StringComparison.OrdinalIgnoreCase))
            {
                // Needs both episode and level, e.g. "setperfect 1 3"; int.Parse throws on
                // non-numeric text.
                if (args.Length <= 2)
                {
                    return false;
                }

                int episode = int.Parse(args[1]);
                int level = int.Parse(args[2]);
                // The episode number goes straight to GetEpisodeProgress; the level is saved with
                // a fixed set of values and flags.
                ProfileManager.GetEpisodeProgress(episode).SaveProgress(level, 60.0, 1.0f, 0U, Difficulty.Medium, true, true, true, false, 0U);
                return true;
            }

            if (args[0].Equals("forget", System.StringComparison.OrdinalIgnoreCase))
            {
                if (args.Length < 2)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid parameters - Command format: ' /profile forget <what>'");
                    return true;
                }

                // Only "spells" and "upgrades" are recognized as things to forget.
                if (args[1].Equals("spells", System.StringComparison.OrdinalIgnoreCase))
                {
                    ProfileManager.GameProgress.EraseSpells();
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "All spells forgotten!");
                    return true;
                }

                if (args[1].Equals("upgrades", System.StringComparison.OrdinalIgnoreCase))
                {
                    ProfileManager.GameProgress.RemoveAllUpgrades();
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "All upgrades removed!");
                    return true;
                }
            }

            // A forget or learn with an unrecognized second word falls through the remaining
            // checks to the final warning.
            if (args[0].Equals("learn", System.StringComparison.OrdinalIgnoreCase))
            {
                if (args.Length < 2)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid parameters - Command format: ' /profile learn <what>'");
                    return true;
                }

                if (args[1].Equals("spells", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Learns spell indices 0 to 3 by fixed number.
                    ProfileManager.GameProgress.LearnSpell(0);
                    ProfileManager.GameProgress.LearnSpell(1);
                    ProfileManager.GameProgress.LearnSpell(2);
                    ProfileManager.GameProgress.LearnSpell(3);
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "All spells learned!");
                    return true;
                }

                if (args[1].Equals("upgrades", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Adds every weapon, then character, then spell upgrade from the shop data.
                    foreach (ShopItemData upgrade in Defines.shopData.WeaponUpgrades)
                    {
                        ProfileManager.GameProgress.AddUpgrade(upgrade);
                    }

                    foreach (ShopItemData upgrade in Defines.shopData.CharacterUpgrades)
                    {
                        ProfileManager.GameProgress.AddUpgrade(upgrade);
                    }

                    foreach (ShopItemData upgrade in Defines.shopData.SpellUpgrades)
                    {
                        ProfileManager.GameProgress.AddUpgrade(upgrade);
                    }

                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "All shop upgrades learned!");
                    return true;
                }
            }
            
            if (args[0].Equals("addtreasure", System.StringComparison.OrdinalIgnoreCase))
            {
                if (args.Length < 2)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid parameters - Command format: ' /profile addtreasure <amount>'");
                    return true;
                }

                uint treasure = 0;
                // uint parsing rejects negative or out-of-range text, e.g. "addtreasure -5" logs
                // this warning and adds nothing.
                if (!uint.TryParse(args[1], out treasure))
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid TREASURE parameter (must be a positive number)!");
                    return true;
                }

                ProfileManager.GameProgress.AddTreasure(treasure);
                return true;
            }

            if (args[0].Equals("unlock", System.StringComparison.OrdinalIgnoreCase))
            {
                if (args.Length < 3)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid parameters - Command format: ' /profile unlock <episode> <level> '");
                    return true;
                }

                int episode = 0;
                int level = 0;
                // A failed parse only logs a warning; the value stays 0 and is still used, so
                // "unlock x 3" unlocks episode 0 level 3.
                if (!int.TryParse(args[1], out episode))
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid EPISODE parameter (must be a number)!");
                }

                if (!int.TryParse(args[2], out level))
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid LEVEL parameter (must be a number)!");
                }

                ProfileManager.UnlockLevel(episode, level);
                // The message reads e.g. "Level E1M3 marked as COMPLETED!".
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "Level E" + episode.ToString() + "M" + level.ToString() + " marked as COMPLETED!");
                return true;
            }

            if (args[0].Equals("finishsecret", System.StringComparison.OrdinalIgnoreCase))
            {
                if (args.Length < 3)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid parameters - Command format: ' /profile unlock <episode> <level> '");
                    return true;
                }

                int episode = 0;
                int level = 0;
                // As with unlock, a failed parse leaves 0 and the command continues.
                if (!int.TryParse(args[1], out episode))
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid EPISODE parameter (must be a number)!");
                }

                if (!int.TryParse(args[2], out level))
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Invalid LEVEL parameter (must be a number)!");
                }

                // The flag is set on the returned progress object, then SaveProgress is called to
                // write the change.
                ProfileManager.GetLevelProgress(episode, level).secretFinished = true;
                ProfileManager.SaveProgress();
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "Secret ending found in Level E" + episode + "M" + level + "!");
                return true;
            }

            // move player
            if (args[0].Equals("move", System.StringComparison.OrdinalIgnoreCase))
            {
                // Same coordinate handling as the player move command, but the new position is
                // logged before moving.
                if (args.Length < 3)
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                        "Invalid position - Command format: ' /player move x y) '");
                }
                else
                {
                    int x = 0;
                    int y = 0;
                    // player x coord
                    if (!int.TryParse(args[1], out x))
                    {
                        DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                            "Invalid coordinate X (must be a number)");
                        return true;
                    }

                    // player y coord
                    if (!int.TryParse(args[2], out y))
                    {
                        DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                            "Invalid coordinate Y (must be a number)");
                        return true;
                    }

                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                        "Player moved to X:" + x.ToString() + " Y:" + y.ToString());
                    // The second number becomes world Z with height 0.
                    Level.Player1.MovePlayer(new Vector3(x, 0.0f, y));
                }

                return true;
            }

            // Any first word that no branch recognized ends here, still returning true.
            DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                "Invalid player command - " + args[0]);
            return true;
        }
    }
}
