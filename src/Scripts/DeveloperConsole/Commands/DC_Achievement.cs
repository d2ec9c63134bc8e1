/*
 * Console command that unlocks one named achievement or resets all statistics and achievements,
 * chosen by the first argument. Empty or unknown input returns false, so the dispatcher keeps
 * trying other commands with the same word.
 */
using System.Collections.Generic;
using UnityEngine;
using ZENVOTRO;

namespace DeveloperConsole 
{
    [CreateAssetMenu(fileName = "New Achievement Command", menuName = "Utilities/Developer Console/Achievement Command")]
    public class DC_Achievement : ConsoleCommand 
    {
        [SerializeField] private List<string> secondParameterUnlockParam;

        public override bool Process(string[] args) 
        {
            if (args.Length == 0) { return false; }

            if (args[0] == "achieve") 
            {
                // An 'achieve' with no name logs a warning and returns false, so the console also
                // reports the line as invalid.
                if (args.Length < 2) 
                {
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning, "Missing achievement name");
                    return false;
                }

                Achievements.Achieve(args[1]);
                return true;
            }

            if (args[0] == "reset") 
            {
                ProfileManager.ResetStatisticsAndAchievements();
                return true;
            }
            
            // invalid command
            return false;
        }
    }
}
