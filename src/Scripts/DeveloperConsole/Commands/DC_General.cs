/*
 * One command class serves several command words: fps toggles the frame counter, gameplaytime sets
 * the level clock, finishlevel ends the current level, and hud shows or hides the HUD. It branches
 * on CommandWord, not on args, so each asset is set up with one of these words. Any other word
 * returns false.
 */
using UnityEngine;

namespace DeveloperConsole
{
    [CreateAssetMenuAttribute(fileName = "New General Command", menuName = "Utilities/Developer Console/General Command")]
    public class DC_General : ConsoleCommand
    {
        public override bool Process(string[] args)
        {
            if (CommandWord.Equals("fps", System.StringComparison.OrdinalIgnoreCase))
            {
                // Toggle returns the new visibility, which is then echoed as ON or OFF.
                bool isVisible = FPSCounter.Toggle();
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                    "FPS Counter: " + (isVisible ? "ON" : "OFF"));
                return true;
            }

            if (CommandWord.Equals("gameplaytime", System.StringComparison.OrdinalIgnoreCase))
            {
                // Without an argument the branch changes nothing but still reports success.
                if (args.Length != 0)
                {
                    // int.Parse throws on non-numeric text, so "gameplaytime 90" works but
                    // "gameplaytime 1.5" does not; the int is widened to double.
                    double time = int.Parse(args[0]);
                    Level.SetGameplayTime(time);
                    DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                        "Gameplay time set to: " + GameUtil.FormatTime(time));
                }

                return true;
            }

            if (CommandWord.Equals("finishlevel", System.StringComparison.OrdinalIgnoreCase))
            {
                // Only the exact argument "secret" marks the secret as found; a missing or other
                // argument passes false.
                bool secretFound = args.Length != 0 && args[0] == "secret";
                // Player 0 fades out and has input locked before the level is finished, and
                // weapons are hidden afterwards.
                Level.GetPlayer(0).GetFader().FadeOut(false);
                Level.GetPlayer(0).LockInput(true);
                Level.FinishLevel(secretFound, false);
                Level.GetPlayer(0).weapons.ShowWeapons(false, false);
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success, "Level finished!");
                return true;
            }

            if (CommandWord.Equals("hud", System.StringComparison.OrdinalIgnoreCase))
            {
                bool isActive = Hud.instance.gameObject.activeSelf;
                Hud.instance.gameObject.SetActive(!isActive);
                // The message is built from the state before the flip, so an active HUD reports
                // OFF.
                DeveloperConsoleBehaviour.Log(DeveloperConsoleBehaviour.LogType.success,
                    "HUD: " + (isActive ? "OFF" : "ON"));
                if (args.Length != 0)
                {
                    if (args[0] == "weapon")
                    {
                        // "hud weapon" flips the weapon object from its own state, independent of
                        // whether the HUD ended up on or off.
                        Level.Player1.weapons.gameObject.SetActive(!Level.Player1.weapons.gameObject.activeSelf);
                    }
                }

                return true;
            }

            return false;
        }
    }
}
