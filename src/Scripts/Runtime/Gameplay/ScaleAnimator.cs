/*
 * Scales a transform uniformly by a curve sampled over a 0..1 timer, either once on request or in
 * a loop with a rest between runs. Start picks the mode from interval: a positive interval starts
 * looping at once, otherwise the component stays paused until Play or PlayReverse. Update advances
 * the timer at speed and, when looping, waits interval seconds after each run before resetting it.
 */
using UnityEngine;

public class ScaleAnimator : MonoBehaviour
{
    [Tooltip("Transform that will be animated - if none is provided, default transform will be used.")]
    public Transform targetTransform;
    public AnimationCurve animationCurve = AnimationCurve.Linear(0, 1, 1, 1);
    public float speed = 3f;
    [Tooltip("If interval is provided (greater than 0), animation will start by default and it will loop every 'interal' seconds.")]
    public float interval = -1f;
    public bool useUnscaledTime = true;

    public bool setRandomTimeOnStart = false;

    private bool UsingInterval => interval > 0f;

    private float intervalTimer = 0f;
    private float animationTimer = 0f;
    private bool Ended => animationTimer >= 1f;

    private bool pause = false;
    private bool reverse = false;
    public bool Playing => !pause && (UsingInterval || animationTimer > 0f);

    private void Start()
    {
        if (targetTransform == null)
        {
            targetTransform = transform;
        }

        intervalTimer = interval;
        pause = !UsingInterval;

        if (setRandomTimeOnStart)
        {
            animationTimer = Random.Range(0f, interval);
        }
    }

    private void Update()
    {
        if (pause) return;
        // Without an interval a finished run stays finished; Play(true) or Restart is needed to
        // replay it.
        if (Ended && !UsingInterval) return;

        float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

        // One loop cycle lasts 1/speed plus interval: with speed 3 and interval 2, that is about
        // 0.33 s of animation followed by 2 s of rest.
        if (Ended)
        {
            intervalTimer += deltaTime;

            if (intervalTimer >= interval)
            {
                animationTimer = 0f;
            }
        }
        else
        {
            animationTimer += deltaTime * speed;
            UpdateAnimation();

            if (Ended)
            {
                intervalTimer = 0;
            }
        }
    }

    private void UpdateAnimation()
    {
        float value = animationCurve.Evaluate(Mathf.Clamp(animationTimer, 0f, 1f));

        // Reverse mirrors the curve's output rather than running time backwards.
        if (reverse) value = 1f - value;

        targetTransform.localScale = Vector3.one * value;
    }

    public void Play(bool fromStart = false)
    {
        reverse = false;
        pause = false;
        if (fromStart) animationTimer = 0f;
    }

    public void PlayReverse(bool fromStart = false)
    {
        reverse = true;
        pause = false;
        if (fromStart) animationTimer = 0f;
    }

    public void Pause(bool set)
    {
        pause = set;
    }

    public void Stop()
    {
        animationTimer = 0f;
        UpdateAnimation();
        Pause(true);
    }

    public void Restart()
    {
        Stop();
        Pause(false);
    }
}
