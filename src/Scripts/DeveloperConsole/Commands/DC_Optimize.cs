/*
 * Tunes the decor optimization settings held in Defines: decorskip turns skipping on or off,
 * decorskipstep sets the frame step, and decorcount prints LevelLoader's decor stats. Missing
 * values or unknown subcommands return false so the line is reported as invalid.
 */
using UnityEngine;
using static Game;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New Optimize Command", menuName = "Utilities/Developer Console/Optimize Command")]
    public class DC_Optimize : ConsoleCommand
    {
        public override bool Process(string[] args)
        {
            if (args.Length == 0) { return false; }

            // set if should skip decoration optimization
            if (args[0] == "decorskip")
            {
                // A subcommand without its value returns false.
                if (args.Length < 2) { return false; }
                
                int value = 0;
                // The parse result is ignored; unparsable text leaves 0, and only exactly 1
                // enables skipping, so "decorskip 2" disables it.
                int.TryParse(args[1], out value);
                Defines.skipDecorOptimization = value == 1;
                return true;
            }

            // get number of decors
            if (args[0] == "decorcount")
            {
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, LevelLoader.DecorStats);
                return true;
            }
            
            // set number of frames skipped between each decor optimization
            if (args[0] == "decorskipstep")
            {
                if (args.Length < 2) { return false; }
                
                int value = 0;
                // Unparsable text stores 0; the value is stored without any range check, so
                // negatives pass too.
                int.TryParse(args[1], out value);
                Defines.skipDecorStep = value;
                return true;
            }
            
            return false;
        }
    }
}
