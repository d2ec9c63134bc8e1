/*
 * Player-one utilities chosen by the first argument: pos prints the position, poi jumps to a point
 * of interest, kill deals 200 damage, loot prints bonus loot progress, and move teleports to the
 * level exit or to given x and y. An unknown subcommand logs a warning yet returns true; only
 * empty args return false.
 */
using UnityEngine;

namespace DeveloperConsole 
{
    [CreateAssetMenuAttribute(fileName = "New Player Command", menuName = "Utilities/Developer Console/Player Command")]
    public class DC_Player : ConsoleCommand 
    {
        public override bool Process(string[] args) 
        {
            if (args.Length == 0) { return false; }
            // get player position
            if (args[0].Equals("pos", System.StringComparison.OrdinalIgnoreCase)) 
            {
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, 
                    "Player position: " + Level.Player1.transform.position.ToString());
                return true;
            }

            // player poi
            if (args[0].Equals("poi", System.StringComparison.OrdinalIgnoreCase)) 
            {
                // With a number, jumps to that index (unparsable text gives 0); without one,
                // TogglePoi runs and the message reads back the resulting index.
                if (args.Length >= 2)
                {
                    int input = 0;
                    int.TryParse(args[1], out input);
                    Level.MoveToPoi(input);
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, 
                        "Player moved to point of interest " + input.ToString());
                }
                else
                {
                    Level.TogglePoi();
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, 
                        "Player moved to point of interest " + Level.CurrentPoi().ToString());
                }
                return true;
            }

            // player kill
            if (args[0].Equals("kill", System.StringComparison.OrdinalIgnoreCase)) 
            {
                // A fixed 200 damage is applied at a random point within 1 unit of the player,
                // with no elemental effect.
                Level.Player1.Damage(200, GameUtil.RandomPositionInRange(Level.Player1.transform.position, 1f, 1f), 
                    ElementalEffect.none, true, null, null);
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "Seppuku initiated");
                return true;
            }
            
            // get bonus loot
            if (args[0].Equals("loot", System.StringComparison.OrdinalIgnoreCase)) 
            {
                // Formats as collected/all(percent%), e.g. "3/10(30%)".
                string loot = Level.BonusLootCollected.ToString() + "/" + Level.BonusLootAll.ToString() + 
                    "(" + Level.BonusLootFoundPercent.ToString() + "%)";
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, loot);
                return true;
            }

            // move player
            if (args[0].Equals("move", System.StringComparison.OrdinalIgnoreCase)) 
            {
                // "move exit" uses LevelLoader's level end position and skips coordinate parsing.
                if (args.Length >= 2 && args[1] == "exit") 
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, 
                        "Player moved to Exit Position");
                    Level.Player1.MovePlayer(LevelLoader.LevelEndPos);
                    return true;
                }
                // Fewer than three arguments only logs the format hint; the command still counts
                // as handled.
                if (args.Length < 3) {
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
                    // The second number becomes world Z with height 0, e.g. "move 4 7" goes to (4,
                    // 0, 7).
                    Level.Player1.MovePlayer(new Vector3(x, 0.0f, y));
                }
                return true;
            }
            
            // Unknown subcommands are handled here rather than returned false.
            DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, 
                "Invalid player command - " + args[0]);
            return true;
        }
    }
}
