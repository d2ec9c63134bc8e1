/*
 * Spawns a creature prefab in front of player one by name: "creature <type>" searches the entities
 * bank for a case-insensitive type match and instantiates the first one 2.5 units ahead,
 * announcing it with a random phrase. Missing second words are caught by the serialized parameter
 * list, and all non-empty input returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using static Game;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New Spawn Command", menuName = "Utilities/Developer Console/Spawn Command")]
    public class DC_Spawn : ConsoleCommand
    {
        [SerializeField] private List<string> secondParameterUnlockParam;

        public override bool Process(string[] args)
        {
            if (args.Length == 0) { return false; }
            
            // check for missing second parameter if needed
            if (secondParameterUnlockParam.Exists(x => x.Equals(args[0], System.StringComparison.OrdinalIgnoreCase)) &&
                args.Length <= 1)
            {
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                    "Missing parameter - (what " + args[0] + "?)");

                return true;
            }
            
            if (args[0].Equals("creature", System.StringComparison.OrdinalIgnoreCase))
            {
                // Reading args[1] relies on the missing-parameter check having caught a lone
                // "creature".
                string creatureType = args[1];
                foreach (CreatureInfo type in Defines.entitiesBank.creatures)
                {
                    if (creatureType.Equals(type.type.ToString(), System.StringComparison.OrdinalIgnoreCase))
                    {                        
                        string[] messages = {"Oh no, ", "Terrible! ", "Watch out, ", "Run mortal, ", "Look, ",
                            "Ancients be cursed, ", "Have you herd? "};
                        // Placed 2.5 units along the player's forward direction with identity
                        // rotation, not turned toward the player.
                        Object.Instantiate(type.prefab,
                            Level.Player1.transform.position + Level.Player1.transform.forward * 2.5f, Quaternion.identity);                        
                        DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                            messages[Random.Range(0, messages.Length)] + type.DisplayName + " has spawned!");
                        return true;
                    }
                }

                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.warning,
                    "Invalid weapon - " + args[1]);
                return true;
            }
            return true;
        }
    }
}
