/*
 * Names a frame index and an event that SpriteAnimation fires when that frame ends.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class SpriteAnimationEvent
{
    [Tooltip("Only used for descriptions to make developer's life easier.")]
    public string name;

    public int frameIdx;

    public UnityEvent onFrameEnd;

    public SpriteAnimationEvent()
    {
        frameIdx     = 0;
        onFrameEnd   = null;
    }
}
