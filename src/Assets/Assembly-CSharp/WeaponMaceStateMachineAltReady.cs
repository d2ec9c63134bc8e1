/*
 * Plays onEnterSound through SoundPlayer each time the animator enters the state that carries this
 * behaviour.
 */
using UnityEngine;

public class WeaponMaceStateMachineAltReady : StateMachineBehaviour
{
    public AudioClip onEnterSound;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SoundPlayer.PlaySound(onEnterSound, 1f);
    }
}
