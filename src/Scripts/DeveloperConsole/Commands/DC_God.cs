/*
 * Toggles the global cheat flags depending on which command word the asset is set up with: wizgod
 * flips god mode, while wizclip flips noclip and moves player one between the Chunk and Creature
 * layers. Any other word still returns true.
 */
using System;
using UnityEngine;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New God Command", menuName = "Utilities/Developer Console/God Command")]
    public class DC_God : ConsoleCommand
    {
        public override bool Process(string[] args)
        {
            // god mode
            if (CommandWord.Equals("wizgod", System.StringComparison.OrdinalIgnoreCase))
            {
                // Each call inverts the flag, so a second call turns it back off.
                Cheats.godMode = !Cheats.godMode;
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                    "God Mode: " + (Cheats.godMode ? "ON" : "OFF"));
                return true;
            }
            
            // noclip mode
            if (CommandWord.Equals("wizclip", StringComparison.OrdinalIgnoreCase))
            {
                Cheats.noclip = !Cheats.noclip;
                // The layer follows the new flag value, so turning noclip off puts the player back
                // on the Creature layer.
                Level.Player1.gameObject.layer = Cheats.noclip ? 
                    LayerMask.NameToLayer("Chunk") 
                    : LayerMask.NameToLayer("Creature");
                
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                    "Noclip: " + (Cheats.noclip ? "ON" : "OFF"));
                return true;
            }

            // Unmatched words also report success, so no other command with the word is tried.
            return true;
        }
    }
}
