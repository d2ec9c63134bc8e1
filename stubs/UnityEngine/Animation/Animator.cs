// Stand-in for UnityEngine (AnimationModule): Animator parameters and the played state kept as state; a state's clip (the
// controller's clip of the state's name) sends its animation events and sets the active state its curves give ("m_IsActive",
// the only curves evaluated); the controller's transitions taken when their parameter holds their value; StateMachineBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public float frameRate = 60f;
        public AnimationEvent[] events = new AnimationEvent[0];
        public WrapMode wrapMode; // ClampForever: the state holds its last frame (no exit transition)
        internal readonly List<(string path, AnimationCurve curve)> activeCurves = new List<(string, AnimationCurve)>();

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (type == typeof(GameObject) && propertyName == "m_IsActive") activeCurves.Add((relativePath, curve));
        }
    }

    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
        public AnimatorTransition[] transitions = new AnimatorTransition[0];
    }

    // A transition of the controller's state machine: from a state (any state when none) to another, once the parameter holds the
    // value (a bool as 1 or 0, an int), or once the trigger of that name is set (the transition uses it up).
    public class AnimatorTransition
    {
        public string from, to, parameter;
        public int value = 1;
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;
        public int fullPathHash => nameHash;
        public int shortNameHash => nameHash;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop => false;
        public bool IsName(string name) => name != null && Animator.StringToHash(name) == nameHash;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        public AnimatorCullingMode cullingMode;
        public RuntimeAnimatorController runtimeAnimatorController;
        public float playbackTime;

        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly HashSet<int> triggers = new HashSet<int>();
        int stateHash;
        float stateStart, stateOffset, eventsDoneUntil;

        static readonly Dictionary<string, int> hashes = new Dictionary<string, int>();
        public static int StringToHash(string name)
        {
            lock (hashes)
            {
                if (hashes.TryGetValue(name, out int h)) return h;
                uint x = 2166136261;
                foreach (char ch in name) x = (x ^ ch) * 16777619;
                return hashes[name] = (int)x;
            }
        }

        float Clock => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        // The state's clip: the controller's clip of the state's name; a state without one lasts one second.
        AnimationClip Clip
        {
            get
            {
                if (runtimeAnimatorController != null)
                    foreach (var clip in runtimeAnimatorController.animationClips)
                        if (clip != null && StringToHash(clip.name) == stateHash) return clip;
                return null;
            }
        }
        float Length => Clip != null && Clip.length > 0f ? Clip.length : 1f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            nameHash = stateHash,
            length = Length,
            speed = speed,
            normalizedTime = stateOffset + (Clock - stateStart) * speed / Length,
        };

        // The clip's events whose time has been reached call the methods of that name on this object's scripts; its active
        // curves set their objects' active state; a clip that has ended goes back to the controller's first clip (its default
        // state), as an exit-time transition would, unless it holds its last frame.
        void Update()
        {
            var clip = Clip;
            if (clip == null) return;
            float now = (stateOffset + (Clock - stateStart) * speed / Length) * Length;
            foreach (var (path, curve) in clip.activeCurves)
                if (transform.Find(path) is Transform target) target.gameObject.SetActive(curve.Evaluate(now) > 0.5f);
            if (clip.events == null) return;
            foreach (var e in clip.events)
                if (e.time > eventsDoneUntil - 1e-5f && e.time <= now)
                    gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
            eventsDoneUntil = Mathf.Max(eventsDoneUntil, now + 1e-5f);
            var first = runtimeAnimatorController.animationClips[0];
            if (now >= Length && first != clip && clip.wrapMode != WrapMode.ClampForever) Play(first.name);
        }

        // After the scripts' updates, as Unity evaluates the state machine: the first transition whose condition holds from the
        // current state (before any is played, the default state: the first clip) plays its target state.
        void LateUpdate()
        {
            if (runtimeAnimatorController == null || runtimeAnimatorController.transitions.Length == 0) return;
            int current = stateHash == 0 ? StringToHash(runtimeAnimatorController.animationClips[0].name) : stateHash;
            foreach (var t in runtimeAnimatorController.transitions)
            {
                int id = StringToHash(t.parameter);
                if (t.from != null && StringToHash(t.from) != current || StringToHash(t.to) == current) continue;
                int value = bools.TryGetValue(id, out bool b) ? (b ? 1 : 0) : ints.TryGetValue(id, out int n) ? n : 0;
                if (!triggers.Remove(id) && value != t.value) continue;
                Play(t.to);
                return;
            }
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            bool same = stateNameHash == stateHash;
            stateHash = stateNameHash;
            if (float.IsNegativeInfinity(normalizedTime)) { if (!same) { stateStart = Clock; stateOffset = 0f; eventsDoneUntil = 0f; } }
            else { stateStart = Clock; stateOffset = normalizedTime; eventsDoneUntil = normalizedTime * Length; }
        }

        public void StopPlayback() { }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
            => Play(stateName, layer, float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset);

        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out bool v) && v;
        public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => floats[StringToHash(name)] = value;
        public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out float v) ? v : 0f;
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => ints.TryGetValue(StringToHash(name), out int v) ? v : 0;
        public int GetInteger(int id) => ints.TryGetValue(id, out int v) ? v : 0;
        public void SetTrigger(string name) => triggers.Add(StringToHash(name));
        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(string name) => triggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => triggers.Remove(id);
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
