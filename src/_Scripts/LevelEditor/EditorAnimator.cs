/*
 * Plays short scale animations on editor objects from a reusable pool of slots. Animate_Create
 * claims a free slot through the static instance. Update advances every occupied slot each frame,
 * sets its transform's scale from curveCreate and frees the slot once time reaches 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditorAnimator : MonoBehaviour
{
    class AnimationDef
    {
        public Transform transform;
        public AnimationType type;
        public float time;

        public void Clear()
        {
            transform = null;
            type = AnimationType.none;
            time = 0;
        }
        public void Setup(Transform target, AnimationType animationType)
        {
            transform = target;
            type = animationType;
            time = 0;
        }
    }

    enum AnimationType
    {
        none = -1,
        create
    }

    static EditorAnimator instance;
    public float animationSpeed = 4;
    public int poolSize = 30;
    /// <summary>
    /// A slot is free when its transform is null. Awake pre-fills poolSize cleared slots, and
    /// GetFreeAnimationIndex appends a new one when all are taken.
    /// </summary>
    List<AnimationDef> animations = new List<AnimationDef>();

    [Header("Curves")]
    public AnimationCurve curveCreate;

    void Awake()
    {
        instance = this;

        for (int i = 0; i < poolSize; ++i)
        {
            animations.Add(new AnimationDef());
            animations[i].Clear();
        }
    }

    void Start()
    {
        
    }

    void Update()
    {
        foreach(AnimationDef a in animations)
        {
            if (a.transform == null)
                continue;

            // With animationSpeed 4, time reaches 1 after 0.25 seconds. The curve is sampled at no
            // more than 1, so the last frame lands exactly on the curve's end.
            a.time += Time.deltaTime * animationSpeed;
            float time = a.time > 1f ? 1f : a.time;

            if(a.type == AnimationType.create)
            {
                a.transform.localScale = Vector3.one * curveCreate.Evaluate(time);
            }

            if (a.time >= 1f)
                a.Clear();
        }
    }

    int GetFreeAnimationIndex()
    {
        int index = 0;
        foreach (AnimationDef a in animations)
        {
            if (a.transform == null) return index;
            ++index;
        }

        animations.Add(new AnimationDef());
        animations[index].Clear();

        return index;
    }

    public static void Animate_Create(Transform objectTransform)
    {
        int index = instance.GetFreeAnimationIndex();

        instance.animations[index].Setup(objectTransform, AnimationType.create);
        // The start scale is applied at once, so the object is not drawn at full size for a frame
        // before Update runs.
        instance.animations[index].transform.localScale = Vector3.one * instance.curveCreate.Evaluate(0f);
    }
}
