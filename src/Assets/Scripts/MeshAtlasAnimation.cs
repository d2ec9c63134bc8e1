/*
 * Plays sprite-sheet animations on a mesh by moving the material's texture offset across a rows ×
 * columns atlas. Each AnimationData entry names a frame range, a per-frame interval, looping with
 * optional random pauses, and what to do at the end: chain, disable, destroy or hold. Update steps
 * frames with an IntervalTimer, fires frame events, and handles pauses, chaining and a one-shot
 * end callback. Init must set up the material before UpdateTexture runs, and most public entry
 * points call it when the material is missing. SaveString and LoadSaveString capture and restore
 * the name, frame and timer.
 */
using UnityEngine;

[System.Serializable]
public class AnimationData
{
    [System.Serializable]
    public class AnimationEvent
    {
        public UnityEngine.Events.UnityEvent onFrameEnd;
        public int frameIndex;
    }

    public string name;
    /// <summary>
    /// Used as the timer interval, that is, the seconds each frame stays before the next tick.
    /// </summary>
    [Tooltip("Frames / seconds")]
    public float animationSpeed = 0.25f;
    public int startFrame;
    /// <summary>
    /// When looping with both bounds positive, each repeat waits a random time in this range; a
    /// positive minimum also delays the start by a random time.
    /// </summary>
    [Tooltip("If set and on loop, animation will paly every X seconds")]
    public RangeFloat animationInterval = new RangeFloat(-1f, -1f);
    /// <summary>
    /// Inclusive last frame; it may be lower than startFrame, in which case the frames run
    /// backwards.
    /// </summary>
    public int endFrame;
    public bool loop;
    public bool destroyOnEnd;
    public bool disableOnEnd;
    public bool stayOnLastFrame;
    public bool startWithRandomFrame;
    public string nextAnimation;

    /// <summary>
    /// Each event fires on the tick that leaves the frame matching its frameIndex, that is, when
    /// that frame ends.
    /// </summary>
    public AnimationEvent[] frameEvents;
}

public class MeshAtlasAnimation : MonoBehaviour
{
    [Header("Links")]
    [SerializeField] private MeshRenderer meshRenderer;

    [Header("Atlas size")]
    [SerializeField] private int rows = 1;
    [SerializeField] private int columns = 1;

    [Header("Settings")]
    [SerializeField] private bool startDefaultAnimationWithRandomDelay;
    [SerializeField] string defaultAnimation = "";
    [SerializeField] int defaultFrame = -1;
    [SerializeField] AnimationData[] animationData;
    [SerializeField] private bool playFirstAnimationByDefault = true;
    [SerializeField] Transform controlParent;
    [SerializeField] bool startWithRandomFrame = true;

    [SerializeField] string animationToPlayOnEnable;

    private Material material;

    /// <summary>
    /// A non-negative value is drawn instead of currentFrame while playback keeps counting
    /// underneath.
    /// </summary>
    private int overrideFrame = -1;

    private int currentFrame;
    private AnimationData currentAnimation;
    private IntervalTimer intervalTimer = new IntervalTimer();
    private Vector2 scaleFactor = Vector2.zero;
    private bool animationEnded;
    /// <summary>
    /// One-shot callback, cleared just before it is invoked.
    /// </summary>
    private UnityEngine.Events.UnityAction onAnimaionEndCallback;
    /// <summary>
    /// Seconds left in a pause between repeats while waiting is set.
    /// </summary>
    private float repeatTimer = 0f;
    private bool waiting = false;
    /// <summary>
    /// Set while the renderer is hidden, so the texture can be redrawn when it becomes visible
    /// again.
    /// </summary>
    private bool meshRendererWasDisabled;

    public bool Playing { get { return currentAnimation != null; } }

    public string CurrentAnimationName { get { if (currentAnimation != null) return currentAnimation.name; return ""; } }
    /// <summary>
    /// The format is name*frame*timer in hundredths of a second, so "walk*3*12" means frame 3 with
    /// 0.12 s on the timer; "-" means nothing is playing.
    /// </summary>
    public string SaveString { get { if (currentAnimation != null) return CurrentAnimationName + "*" + currentFrame.ToString() + "*" + ((int)(intervalTimer.CurrentTime * 100)).ToString(); return "-"; } }

    public void SetOverrideFrame(int frame)
    {
        overrideFrame = frame;
        // Reapplies the texture at once, so the override shows without waiting for a tick.
        SetFrame(currentFrame);
    }

    public void ClearOverrideFrame()
    {
        overrideFrame = -1;
        SetFrame(currentFrame);
    }

    public Material MeshMaterial
    {
        get
        {
            return material;
        }
    }

    public void LoadSaveString(string val)
    {
        if (val == "-")
        {
            Stop();
            return;
        }

        // Order matters: PlayAnimation restarts the timer and may pick a random frame, so the
        // saved frame and time are applied after it. Clearing defaultFrame keeps a later Reset
        // from jumping to it.
        string[] splitted = val.Split("*");
        defaultFrame = -1;
        PlayAnimation(splitted[0]);
        SetFrame(int.Parse(splitted[1]));
        intervalTimer.SetTime(int.Parse(splitted[2]) / 100f);
    }

    private void CheckMaterial()
    {
        if (this.material != null)
            return;

        // Outside play mode the shared material is used; in play mode renderer.material yields a
        // per-renderer instance, so offset changes affect only this object.
        if (!Application.isPlaying)
        {
            this.material = meshRenderer.sharedMaterial;
            return;
        }

        this.material = meshRenderer.material;
    }

    private void Start()
    {
        if (meshRenderer == null)
            meshRenderer = GetComponent<MeshRenderer>();
        if (material == null)
            Init();

        // Reset runs after Init, so the starting animation or frame can be drawn right away.
        Reset();
        if (controlParent == null)
            controlParent = transform;
    }

    private void OnEnable()
    {
        // Playback restarts only when the component itself is enabled.
        if (!string.IsNullOrEmpty(animationToPlayOnEnable) && enabled)
            PlayAnimation(animationToPlayOnEnable);
    }

    private System.Collections.IEnumerator PlayWithDelay(string animationName, float delay)
    {
        yield return new WaitForSeconds(delay);

        PlayAnimation(animationName);
    }

    /// <summary>
    /// Picks the starting state by priority: defaultAnimation (at once, or after a random delay up
    /// to one interval sample), else defaultFrame, else the first entry when
    /// playFirstAnimationByDefault is set, else nothing, returning early.
    /// </summary>
    public void Reset()
    {
        if (defaultAnimation != "")
        {
            if (startDefaultAnimationWithRandomDelay)
            {
                AnimationData data = FindAnimation(defaultAnimation);
                if (data != null)
                    StartCoroutine(PlayWithDelay(defaultAnimation, Random.Range(0f, data.animationInterval.Random)));

                // This frame is shown while the delayed animation has not started yet.
                if (defaultFrame >= 0)
                    SetFrame(defaultFrame);
            }
            else
            {
                PlayAnimation(defaultAnimation);
            }
        }
        else if (defaultFrame >= 0)
        {
            SetFrame(defaultFrame);
        }
        else if (playFirstAnimationByDefault && animationData.Length > 0)
        {
            PlayAnimation(animationData[0].name);
        }
        else
            return;

        if (currentAnimation != null)
        {
            // A positive minimum interval puts the timer at a random phase and enters the wait
            // state, so each instance starts at its own point.
            if (currentAnimation.animationInterval.min > 0f)
            {
                intervalTimer.SetCurrentTimePercent(Random.Range(0f, 1f));
                waiting = true;
            }

            // The integer Random.Range excludes its upper bound, so endFrame itself is never the
            // random start when it lies above startFrame.
            if (startWithRandomFrame)
                currentFrame = Random.Range(currentAnimation.startFrame, currentAnimation.endFrame);
        }

        UpdateTexture();
    }

    private void Init()
    {
        CheckMaterial();

        // Each cell covers 1/columns by 1/rows of the texture; 4 columns and 2 rows give a scale
        // of (0.25, 0.5).
        scaleFactor.x = 1f / (float)columns;
        scaleFactor.y = 1f / (float)rows;
        this.material.mainTextureScale = scaleFactor;
        this.material.mainTextureOffset = Vector2.zero;
    }

    private void Update()
    {
        // fix for objects being enabled after being initialized
        if (!meshRenderer.enabled && !meshRendererWasDisabled)
            meshRendererWasDisabled = true;

        // UpdateTexture does nothing while the renderer is disabled, so the texture is redrawn
        // once the renderer is enabled again.
        if (meshRendererWasDisabled && meshRenderer.enabled)
        {
            meshRendererWasDisabled = false;
            if (this.material == null)
                Init();

            UpdateTexture();
        }

        if (animationEnded)
            return;
        if (animationData.Length == 0)
            return;

        if (currentAnimation == null)
        {
            return;
        }

        // During a pause between repeats nothing advances; when the pause ends, playback restarts
        // at startFrame.
        if (waiting)
        {
            repeatTimer -= Time.deltaTime;
            if (repeatTimer <= 0f)
            {
                currentFrame = currentAnimation.startFrame;
                waiting = false;
            }
            else
                return;
        }

        if (intervalTimer.Ticks())
        {
            // Events fire for the frame being left, before the frame changes.
            if (currentAnimation.frameEvents.Length > 0)
            {
                foreach (AnimationData.AnimationEvent frameEvent in currentAnimation.frameEvents)
                {
                    if (frameEvent.frameIndex == currentFrame)
                    {
                        frameEvent.onFrameEnd.Invoke();
                    }
                }
            }

            // An event handler may have stopped or replaced the animation, so the current one is
            // checked again.
            if (currentAnimation == null)
                return;

            bool triggerNextFrame = false;
            // Forward ranges trigger one step past endFrame, backward ranges on reaching it, and
            // single-frame ranges on every tick; 0 to 3 shows 0, 1, 2, 3 and triggers when the
            // count reaches 4.
            if (currentAnimation.startFrame < currentAnimation.endFrame)
            {
                currentFrame++;

                triggerNextFrame = currentFrame > currentAnimation.endFrame;
            }
            else if (currentAnimation.startFrame > currentAnimation.endFrame)
            {
                currentFrame--;

                triggerNextFrame = currentFrame <= currentAnimation.endFrame;
            }
            else
            {
                triggerNextFrame = true;
            }

            // Computed before any wrap or clamp, so it tells whether this step landed on endFrame.
            bool lastFrame = currentFrame == currentAnimation.endFrame;

            if (triggerNextFrame)
            {
                if (currentAnimation.loop)
                {
                    // Looping with a positive interval range starts a pause; with stayOnLastFrame
                    // the frame is not reset to start until the pause ends.
                    if (currentAnimation.animationInterval.min > 0f && currentAnimation.animationInterval.max > 0f)
                    {
                        waiting = true;
                        repeatTimer = currentAnimation.animationInterval.Random;
                        if (!currentAnimation.stayOnLastFrame)
                            currentFrame = currentAnimation.startFrame;
                    }
                    else
                        currentFrame = currentAnimation.startFrame;
                }
                else
                {
                    // A finished one-shot animation is clamped to endFrame. Chaining, disabling
                    // and destroying controlParent all return before the texture update and the
                    // end callback; otherwise currentAnimation is dropped, the last frame stays on
                    // screen and Playing turns false.
                    currentFrame = currentAnimation.endFrame;
                    animationEnded = true;
                    if (!string.IsNullOrEmpty(currentAnimation.nextAnimation))
                    {
                        PlayAnimation(currentAnimation.nextAnimation);
                        return;
                    }

                    if (currentAnimation.disableOnEnd)
                    {
                        controlParent.gameObject.SetActive(false);
                        return;
                    }
                    else if (currentAnimation.destroyOnEnd)
                    {
                        GameObject.Destroy(controlParent.gameObject);
                        return;
                    }
                    else
                        currentAnimation = null;
                }
            }

            UpdateTexture();
            if (lastFrame && onAnimaionEndCallback != null)
            {
                // The callback is cleared before it runs, so it can register a new one, for
                // instance through PlayAnimation, without that one being wiped. For a 0 to 3 range
                // it fires on the tick that shows frame 3.
                UnityEngine.Events.UnityAction cb = onAnimaionEndCallback;
                onAnimaionEndCallback = null;
                cb();
            }
        }
    }

    public void Stop()
    {
        // Setting animationEnded makes Update return early until PlayAnimation resets it.
        currentAnimation = null;
        animationEnded = true;
    }

    /// <summary>
    /// Shows an animation's end frame without starting it; the current animation is left untouched.
    /// </summary>
    public void SetLastFrameFromAnimation(string animationName)
    {
        if (meshRenderer == null || material == null)
            Init();

        AnimationData animation = FindAnimation(animationName);
        if (animation != null)
        {
            currentFrame = animation.endFrame;
            UpdateTexture();
        }
    }

    public void SetFirstFrame()
    {
        // Always reruns Init, which resets the offset, then shows atlas frame 0 whatever the
        // animation's range is.
        Init();
        currentFrame = 0;

        UpdateTexture();
    }

    public int CurrentFrame { get { return currentFrame; } }
    public int CurrentFrameIndex
    {
        get
        {
            if (currentAnimation == null)
                return currentFrame;

            // Gives the position within the current range: startFrame 4 and currentFrame 6 give 2,
            // and backward ranges give negative values.
            return currentFrame - currentAnimation.startFrame;
        }
    }
    public float Timer { get { return intervalTimer.CurrentTime; } }
    public void SetFrame(int frameIndex)
    {
        if (material == null)
            Init();

        currentFrame = frameIndex;
        UpdateTexture();
    }

    /// <summary>
    /// Returns the first entry with a matching name, or null.
    /// </summary>
    public AnimationData FindAnimation(string animationName)
    {
        foreach (AnimationData animation in animationData)
        {
            if (animation.name == animationName)
            {
                return animation;
            }
        }

        return null;
    }

    public void SetOnAnimationEndCallback(UnityEngine.Events.UnityAction animationEndCallback = null)
    {
        onAnimaionEndCallback = animationEndCallback;
    }

    public void PlayAnimationWithFrameIndex(string animation, int frameIndex)
    {
        PlayAnimation(animation);
        // The index is counted from startFrame and overrides any random start frame that
        // PlayAnimation picked.
        currentFrame = currentAnimation.startFrame + frameIndex;
    }

    /// <summary>
    /// Replaces the end callback even when none is given, so a call without one clears the previous
    /// callback. An unknown name leaves currentAnimation null, which Update treats as nothing to
    /// play.
    /// </summary>
    public void PlayAnimation(string animationName, UnityEngine.Events.UnityAction animationEndCallback = null)
    {
        if (material == null)
        {
            Init();
        }

        waiting = false;
        repeatTimer = 0f;
        onAnimaionEndCallback = animationEndCallback;
        currentAnimation = FindAnimation(animationName);
        if (currentAnimation != null)
        {
            intervalTimer.SetInterval(currentAnimation.animationSpeed);
            intervalTimer.Restart();
            currentFrame = currentAnimation.startFrame;
            UpdateTexture();
            animationEnded = false;
        }

        if (currentAnimation == null)
        {
            Debug.Log("TEST");
        }

        if (currentAnimation == null)
            return;

        // A positive minimum interval delays the first run by a random time between zero and one
        // interval sample.
        if (currentAnimation.animationInterval.min > 0f)
        {
            waiting = true;
            repeatTimer = Random.Range(0f, currentAnimation.animationInterval.Random);
        }

        // Either the component-wide flag or the per-animation flag picks a random start frame,
        // overriding the startFrame set above.
        if (startWithRandomFrame || currentAnimation.startWithRandomFrame)
            currentFrame = Random.Range(currentAnimation.startFrame, currentAnimation.endFrame);
    }

    private void UpdateTexture()
    {
        if (!meshRenderer.enabled)
            return;

        int tempFrame = currentFrame;
        if (overrideFrame >= 0)
            tempFrame = overrideFrame;

        // frame / columns is the atlas row counted from the top and frame % columns the column,
        // while the y offset counts from the bottom, hence rows - col - 1. With 4 columns and 2
        // rows, frame 5 gives offset (0.25, 0) and frame 0 gives (0, 0.5), the top-left cell.
        int col = tempFrame / columns;
        int row = tempFrame % columns;
        material.mainTextureOffset = scaleFactor * new Vector2(row, rows - col - 1);
    }

    public bool IsCurrentAnimation(string name)
    {
        if (currentAnimation == null)
            return false;
        else
            return currentAnimation.name == name;
    }

    /// <summary>
    /// Sets the elapsed time within the current frame's interval.
    /// </summary>
    internal void SetTimer(float time)
    {
        intervalTimer.SetTime(time);
    }
}
