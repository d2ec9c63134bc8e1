/*
 * Pauses the game, fades player one's camera out, then finishes the level.
 */
using UnityEngine;

public class LevelEndTrigger : PowerNode
{
    internal override void OnPowerNodeActivated()
    {
        Game.Pause(true);
        Level.Player1.GetFader().FadeOut(false);
        Level.FinishLevel(false, false);
    }
}
