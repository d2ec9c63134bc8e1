/*
 * Plays frame-by-frame sprite animations on a SpriteRenderer, a UI Image or both.
 * SpriteAnimationData describes one named animation, and SpriteAnimation keeps the active one.
 * Each Update adds to a time value and advances one frame whenever it passes 1, firing frame
 * events, the last-frame event and the end event along the way. Play and PlayFromStart switch
 * animations by name and Stop ends playback. The end behavior decides whether playback loops,
 * chains to nextAnimation, disables the object or destroys it. Playback halts while paused locally
 * or, unless ignoreSystemPause is set, while Game is paused.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using UnityEngine.Events;

[System.Serializable]
public class SpriteAnimationData
{
    public enum AnimationEndBehavior
    {
        none,
        loop,
        disableObject,
        destroyObject
    };

    public List<Sprite> frames = new List<Sprite>();

    public string  name;

    /// <summary>
    /// Frames advanced per second at speedFactor 1, since Update adds speed times delta time and
    /// moves on once the total passes 1.
    /// </summary>
    public float   speed;

    public AnimationEndBehavior animationEndBehavior;

    public bool    startWithRandomFrame;

    /// <summary>
    /// Played when a non-looping animation with end behavior none finishes. Empty means playback
    /// stops on the last frame.
    /// </summary>
    public string  nextAnimation = "";

    /// Inspector

    [Header("Frame animation events")]

    public List<SpriteAnimationEvent> frameEvents;

    [Space(40)]
    [Header("---- Global animation events ----")]

    public UnityEvent onLastFrame;

    public UnityEvent onAnimationEnd;


    /// <summary>
    /// Returns 0 to frames.Count - 1, because the int overload of Random.Range excludes its upper
    /// bound.
    /// </summary>
    public int RandomFrame
    {
        get
        {
           return Random.Range(0, frames.Count);
        }
        private set {}
    }

    public SpriteAnimationData()
    {
        this.name = "";
        this.speed = 1;

        frameEvents = new List<SpriteAnimationEvent>();
    }
}

public class SpriteAnimation : MonoBehaviour
{
    #region Inspector fields

    [Header("Properties (deprecated)")]
    [Tooltip("Animation that is played on start. If not defined, no animation will be played.")]
    public string startAnimation = "";

    [Header("Animations")]
    public List<SpriteAnimationData> animations = new List<SpriteAnimationData>();

    [Tooltip("Sprite rendrer for sprite animation. If not specified, first one in the hierarchy will be used.")]
    public SpriteRenderer spriteRenderer;

    public Image image;

    public bool ignoreSystemPause = false;

    #endregion

    #region Private fields

    private SpriteAnimationData activeAnimation;
    private float            animationTime;
    private int              currentFrame;

    private float            speedFactor = 1.0f;

    private bool             paused = false;

    #endregion

    #region Public methods

    public bool Playing
    {
        get { return activeAnimation != null; }
        private set {}
    }

    #endregion

    #region MonoBehaviour overrides

    void Start()
    {
        if (spriteRenderer == null)
            spriteRenderer = gameObject.GetComponentInChildren<SpriteRenderer>();

        if (startAnimation != "")
        {
            Play(startAnimation);
        }
    }

    void Update()
    {
        if(activeAnimation == null)
            return;

        if(paused || (!ignoreSystemPause && Game.Paused))
            return;

        // At speed 10 the value passes 1 after roughly 0.1 s and moves one frame. The reset to 0
        // drops any overshoot, so each frame lasts at least that long.
        animationTime += activeAnimation.speed*Time.deltaTime * speedFactor;

        if(animationTime > 1f)
        {
            // Events fire as their frame ends, before currentFrame moves on.
            foreach(SpriteAnimationEvent ev in activeAnimation.frameEvents)
            {
                if(ev.onFrameEnd != null && ev.frameIdx == currentFrame)
                    ev.onFrameEnd.Invoke();
            }

            animationTime = 0f;
            currentFrame++;

            // Fires when the index reaches the last frame by advancing, so a one-frame animation
            // does not fire it.
            if(currentFrame == activeAnimation.frames.Count - 1 && activeAnimation.onLastFrame != null)
                activeAnimation.onLastFrame.Invoke();

            if(currentFrame >= activeAnimation.frames.Count)
            {
                // Check the end behavior of the animation
                if(activeAnimation.animationEndBehavior == SpriteAnimationData.AnimationEndBehavior.loop)
                {
                    currentFrame = 0;
                }
                else
                {
                    // Kept because onAnimationEnd handlers may call Play and replace
                    // activeAnimation. The end behavior is read from the animation that finished.
                    SpriteAnimationData lastAnimation = activeAnimation;

                    if(activeAnimation.onAnimationEnd != null)
                    {
                        activeAnimation.onAnimationEnd.Invoke();
                    }

                    if(lastAnimation.animationEndBehavior == SpriteAnimationData.AnimationEndBehavior.disableObject)
                    {
                        Stop(true);
                        gameObject.SetActive(false);
                    }
                    else if(lastAnimation.animationEndBehavior == SpriteAnimationData.AnimationEndBehavior.destroyObject)
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        // Chains to nextAnimation if one is set. Otherwise it stops only when no
                        // handler has started another animation, and Stop(true) keeps the last
                        // frame shown.
                        if(lastAnimation.nextAnimation != "")
                            Play(lastAnimation.nextAnimation);
                        else if(activeAnimation == lastAnimation)
                            Stop(true);
                    }
                    // Returning here skips SetSprite, which would index past the end of frames.
                    return;
                }
            }

            SetSprite(activeAnimation.frames[currentFrame]);
        }
    }

    public void SetAnimationSpeed(float startAnimationSpeed)
    {
        if(activeAnimation == null)
            return;

        // Changes the shared SpriteAnimationData entry in animations, so the new speed also
        // applies to later plays of that animation.
        activeAnimation.speed = startAnimationSpeed;
    }

    /// <summary>
    /// Starts playing an animation. If currently there's an animaton playing, stops it and starts a new own.
    /// </summary>
    public void Play(string animationName)
    {
        _Play(animationName, false);
    }

    /// <summary>
    /// Starts playing an animation. If currently there's an animaton playing, stops it and starts a new own.
    /// </summary>
    public void PlayFromStart(string animationName)
    {
        _Play(animationName, true);
    }

    private void _Play(string animationName, bool fromStart)
    {
        // Play on the animation already running does nothing and leaves it paused if it was
        // paused. PlayFromStart restarts it.
        bool isCurrentAnimation = activeAnimation != null && activeAnimation.name == animationName;

        if(!fromStart && isCurrentAnimation)
            return;

        Resume();

        SpriteAnimationData previousAnimation = activeAnimation;

        // Stop(false) shows the previous animation's first frame. If the new name is not found,
        // that frame stays and nothing plays.
        Stop(false);

        if(!isCurrentAnimation)
            activeAnimation = FindAnimation(animationName);
        else
            activeAnimation = previousAnimation;

        if(activeAnimation == null)
            return;

        animationTime = 0f;
        currentFrame = 0;

        if(activeAnimation.startWithRandomFrame)
            currentFrame = activeAnimation.RandomFrame;

        SetSprite(activeAnimation.frames[currentFrame]);        
    }

    public void Stop(bool animationEnded)
    {
        if(activeAnimation == null)
            return;

        // An interrupted animation resets to its first frame, while an ended one keeps its last.
        if(!animationEnded)
            SetSprite(activeAnimation.frames[0]);

        activeAnimation = null;
    }

    public float GetAnimationPercent()
    {
        if(!Playing)
            return 0;

        // Frame 3 of 8 gives 0.375. The value stays below 1 while playing.
        return (float)currentFrame/(float)(activeAnimation.frames.Count);
    }

    #endregion

    #region Private methods

    SpriteAnimationData FindAnimation(string animationName)
    {
        foreach(SpriteAnimationData anim in animations)
        {
            if(anim.name == animationName)
                return anim;
        }

        return null;
    }

    /// <summary>
    /// This local pause is independent of Game.Paused. Any Play or PlayFromStart that switches or
    /// restarts an animation resumes it.
    /// </summary>
    public void Pause()
    {
        paused = true;
    }

    public void Resume()
    {
        paused = false;
    }

    public void SetSpeedFactor(float factor)
    {
        speedFactor = factor;
    }

    void SetSprite(Sprite sprite)
    {
        if (spriteRenderer)
        {
            spriteRenderer.sprite = sprite;
        }

        if (image)
        {
            image.sprite = sprite;
        }
    }

    #endregion
}
