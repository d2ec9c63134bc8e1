/*
 * Plays onEnterSound through SoundPlayer, with arguments 0.9 and 0.8, each time its animator state
 * is entered.
 */
using UnityEngine;

public class WeaponMaceStateMachineAltStrike : StateMachineBehaviour
{
    public AudioClip onEnterSound;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SoundPlayer.PlaySound(onEnterSound, 0.9f, 0.8f);
    }
}
