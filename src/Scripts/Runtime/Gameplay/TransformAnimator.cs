/*
 * Runs short one-shot animations on any transform through static calls: scale blinks, z-axis
 * shakes, y-axis rotations and local moves. Each Play method reuses the pooled entry already
 * driving that transform, or takes a free one, then fills it and marks it playing. Update advances
 * every playing entry with unscaled time, writes the curve result straight into the target and
 * releases the entry once its time reaches 1. Entries are keyed by target, so a new request on a
 * busy transform replaces whatever was running on it, except a rotation request, which is dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class TransformAnimator : MonoBehaviour
{
    public enum AnimationType
    {
        blink,
        shake,
        rotate,
        localMove,

        squeezeBlink
    }

    private class TransformAnimation
    {
        /// <summary>
        /// A null target marks the entry free; a finished entry keeps its type and values until it
        /// is reused.
        /// </summary>
        public Transform target;
        public float time = 0f;
        public float speed = 1f;

        public AnimationType type;
        /// <summary>
        /// Amount for each type: extra scale for blinks (negated for squeeze), peak z angle for
        /// shakes, y degrees for rotations.
        /// </summary>
        public float targetValue = 1.5f;
        public float startValue;

        public bool playing = false;

        public Vector3 targetPos;
        public Vector3 startPos;
    }

    /// <summary>
    /// Set in Awake; the static Play methods go through it.
    /// </summary>
    private static TransformAnimator instance;

    [Header("Settings")]
    public int bufferSize = 10;

    [Header("Curves")]
    public AnimationCurve curveBlink;
    public AnimationCurve curveShake;
    public AnimationCurve curveRotate;
    public AnimationCurve curveLocalMove;

    /// <summary>
    /// Count of occupied entries, raised when a Play call takes a new entry and lowered in
    /// OnAnimationEnd.
    /// </summary>
    public int activeAnimations = 0;

    private List<TransformAnimation> animations = new List<TransformAnimation>();

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        for(int i = 0; i < bufferSize; i++)
        {
            animations.Add(new TransformAnimation());
        }
    }

    void Update()
    {
        for (int i = 0; i < animations.Count; i++)
        {
            TransformAnimation a = animations[i];
            if(a.playing)
            {
                // Unity's == null also catches a target destroyed mid-animation, which frees the
                // entry instead of writing to it.
                if(a.target == null || a.target.gameObject == null)
                {
                    OnAnimationEnd(a);
                    continue;
                }

                // Each animation lasts 1/speed seconds of real time: the default blink speed 6
                // lasts about 0.17 s, whatever the timeScale.
                a.time += Time.unscaledDeltaTime * a.speed;
                float value = a.time > 1f ? 1f : a.time;

                switch (a.type)
                {
                    case AnimationType.blink:
                        // Scale is built around one, not around the target's earlier scale:
                        // extraScale 0.15 with the curve at 1 gives 1.15, and the squeeze
                        // variant's negated value gives 0.85.
                        a.target.localScale = Vector3.one + Vector3.one * a.targetValue * curveBlink.Evaluate(value);
                        break;
                    case AnimationType.squeezeBlink:
                        a.target.localScale = Vector3.one + Vector3.one * a.targetValue * curveBlink.Evaluate(value);
                        break;
                    case AnimationType.shake:
                        a.target.localRotation = Quaternion.Euler(Vector3.forward * a.targetValue * curveShake.Evaluate(value));
                        break;
                    case AnimationType.rotate:
                        // Rotation is absolute around y: the angle captured at request time plus
                        // angle times the curve.
                        a.target.localRotation = Quaternion.Euler(Vector3.up * (a.startValue + a.targetValue * curveRotate.Evaluate(value)));
                        break;
                    case AnimationType.localMove:
                        // Interpolates from the local position captured at request time to
                        // targetPosition.
                        a.target.localPosition = a.startPos + (a.targetPos - a.startPos) * curveLocalMove.Evaluate(a.time);
                        break;
                }

                if(a.time >= 1f)
                {
                    OnAnimationEnd(a);
                }
            }
        }
    }

    private void OnAnimationEnd(TransformAnimation animation)
    {
        // Clearing the target is what returns the entry to the pool.
        animation.target = null;
        animation.playing = false;
        animation.time = 0f;
        activeAnimations--;
    }

    private TransformAnimation GetFreeAnimation(bool createIfDoesntExist = true)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i].target == null)
            {
                return animations[i];
            }
        }

        // Every caller uses the default, so a Play call always gets an entry.
        if(createIfDoesntExist)
        {
            animations.Add(new TransformAnimation());
            return animations[animations.Count - 1];
        }

        return null;
    }

    /// <summary>
    /// Returns the first entry whose target is this same transform reference.
    /// </summary>
    private TransformAnimation FindAnimation(Transform target)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i].target == target)
            {
                return animations[i];
            }
        }

        return null;
    }

    public static void PlayBlinkAnimation(Transform target, float speed = 6f, float extraScale = 0.15f)
    {
        if (instance == null)
            return;

        TransformAnimation animData = instance.FindAnimation(target);
        if (animData == null)
        {
            animData = instance.GetFreeAnimation();
            instance.activeAnimations++;
        }

        animData.type = AnimationType.blink;
        animData.target = target;
        animData.targetValue = extraScale;
        animData.speed = speed;
        animData.time = 0f;
        animData.playing = true;
    }

    public static void PlaySqueezeBlinkAnimation(Transform target, float speed, float extraScale)
    {
        if (instance == null)
            return;

        TransformAnimation animData = instance.FindAnimation(target);
        if (animData == null)
        {
            animData = instance.GetFreeAnimation();
            instance.activeAnimations++;
        }

        animData.type = AnimationType.squeezeBlink;
        animData.target = target;
        // Negating the extra scale makes the shared blink formula shrink the target instead of
        // growing it.
        animData.targetValue = -extraScale;
        animData.speed = speed;
        animData.time = 0f;
        animData.playing = true;
    }

    public static void PlayShakeAnimation(Transform target, float speed, float maxAngleOffset)
    {
        TransformAnimation animData = instance.FindAnimation(target);
        if (animData == null)
        {
            animData = instance.GetFreeAnimation();
            instance.activeAnimations++;
        }

        animData.type = AnimationType.shake;
        animData.target = target;
        animData.targetValue = maxAngleOffset;
        animData.speed = speed;
        animData.time = 0f;
        animData.playing = true;
    }

    public static void PlayRotateAnimation(Transform target, float speed, float angle)
    {
        TransformAnimation animData = instance.FindAnimation(target);
        // A rotation request on a transform that already has an entry is ignored, so a running
        // rotation finishes instead of restarting from a partial angle.
        if (animData != null) return;

        if (animData == null)
        {
            animData = instance.GetFreeAnimation();
            instance.activeAnimations++;
        }

        animData.type = AnimationType.rotate;
        animData.target = target;
        // Captured so the rotation is added to the current y angle.
        animData.startValue = target.localEulerAngles.y;
        animData.targetValue = angle;
        animData.speed = speed;
        animData.time = 0f;
        animData.playing = true;
    }

    public static void PlayLocalMove(Transform target, Vector3 targetPosition, float speed)
    {
        TransformAnimation animData = instance.FindAnimation(target);
        if (animData == null)
        {
            animData = instance.GetFreeAnimation();
            instance.activeAnimations++;
        }

        animData.type = AnimationType.localMove;
        animData.target = target;
        animData.startValue = target.localEulerAngles.y;
        animData.startPos = target.localPosition;
        animData.targetPos = targetPosition;
        animData.speed = speed;
        animData.time = 0f;
        animData.playing = true;
    }
}
