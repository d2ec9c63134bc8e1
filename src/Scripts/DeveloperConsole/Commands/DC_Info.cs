/*
 * Reports level information to the console; only "treasure" is handled, printing LevelLoader's
 * treasure count. It shares the missing-second-parameter check with the other commands and returns
 * true for any non-empty input.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DeveloperConsole 
{
    [CreateAssetMenuAttribute(fileName = "New Info Command", menuName = "Utilities/Developer Console/Info Command")]
    public class DC_Info : ConsoleCommand 
    {
        [SerializeField] private List<string> secondParameterUnlockParam;

        public override bool Process(string[] args) 
        {
            if (args.Length == 0) { return false; }

            // check for missing second parameter if needed
            if (secondParameterUnlockParam.Exists(x => x.Equals(args[0], System.StringComparison.OrdinalIgnoreCase)) && args.Length <= 1) 
            {
                // Triggered when args[0] is listed as needing a second word and none was given.
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, 
                    "Missing parameter - (what " + args[0] + "?)");

                return true;
            }

            if (args[0].Equals("treasure", System.StringComparison.OrdinalIgnoreCase)) 
            {
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, 
                    "Treasure in level: " + LevelLoader.TreasureInLevel.ToString());
                return true;
            }
            
            return true;
        }
    }
}
