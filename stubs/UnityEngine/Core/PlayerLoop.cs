// Stand-in for UnityEngine (Unity engine core): the frame loop (PlayerLoopRunner), Time, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static bool inFixed;
        internal static float frameDeltaTime;
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDeltaTime;
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime { get; internal set; }
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        /// <summary>
        /// Same as deltaTime, with no smoothing, unlike Unity, which averages recent frame times.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Built from the simulated unscaled clock, which advances by FrameStep per RunFrame, not
        /// from wall-clock time as in Unity; WaitForSecondsRealtime waits on this simulated clock
        /// too.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;
        public static bool inFixedTimeStep => inFixed;
        /// <summary>
        /// Stored only: frame timing always uses FrameStep, unlike Unity, where a nonzero value
        /// fixes each frame's time step to its reciprocal.
        /// </summary>
        public static int captureFramerate { get; set; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
        public override void Reset() => until = -1f;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        internal Action onActivate;
        bool done;
        public bool isDone => done;
        /// <summary>
        /// Fixed values only (1 when done, 0.5 while waiting for activation to be allowed, 0.9 when
        /// activation is held back), while Unity reports actual load progress up to 0.9 before
        /// activation.
        /// </summary>
        public float progress => done ? 1f : allowSceneActivation ? 0.5f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal static AsyncOperation Completed() { var op = new AsyncOperation(); op.Complete(); return op; }
        internal void Complete()
        {
            if (done) return;
            onActivate?.Invoke();
            done = true;
            completed?.Invoke(this);
        }
        // Operations finish on the next frame (a scene waits for allowSceneActivation).
        internal readonly int frame = Time.frameCount;
        internal bool TryComplete() { if (!allowSceneActivation || Time.frameCount <= frame) return false; Complete(); return true; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int waitFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner; root = routine; this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Ready(PlayerLoopRunner.Phase phase)
        {
            switch (waitFor)
            {
                case WaitForEndOfFrame _: return phase == PlayerLoopRunner.Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == PlayerLoopRunner.Phase.Fixed;
            }
            if (phase != PlayerLoopRunner.Phase.Update || Time.frameCount <= waitFrame) return false;
            switch (waitFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Step()
        {
            while (stack.Count > 0 && !done)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, owner); done = true; break; }
                if (!moved) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (y is CustomYieldInstruction cy) { if (!cy.keepWaiting) continue; stack.Push(cy); y = null; }
                waitFor = y;
                waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }

    // The engine's frame loop: the host calls RunFrame() once per frame.
    public static class PlayerLoopRunner
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        class InvokeEntry { public MonoBehaviour target; public string method; public float at, repeat; }

        public static float FrameStep { get; set; } = 1f / 60f;
        internal static bool compactNeeded;
        static readonly List<Component> updatables = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly string[] loopMessages = { "Start", "Update", "LateUpdate", "FixedUpdate", "OnGUI" };

        internal static void Register(Component c)
        {
            foreach (var m in loopMessages) if (Component.HasMethod(c.GetType(), m)) { updatables.Add(c); return; }
        }

        public static void RunFrame()
        {
            Time.unscaledDeltaTime = FrameStep;
            Time.unscaledTime += FrameStep;
            Time.frameDeltaTime = Math.Min(FrameStep, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.frameDeltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            SceneManagement.SceneManager.ProcessPending();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f && Time.fixedDeltaTime > 0f)
            {
                Time.inFixed = true;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.fixedUnscaledTime = Time.fixedTime;
                try { Broadcast("FixedUpdate"); Physics.Simulate(Time.fixedDeltaTime); StepCoroutines(Phase.Fixed); }
                finally { Time.inFixed = false; }
            }
            Broadcast("Update");
            StepCoroutines(Phase.Update);
            RunInvokes();
            foreach (var op in operations.ToArray()) if (op.TryComplete()) operations.Remove(op);
            Broadcast("LateUpdate");
            Broadcast("OnGUI");
            GUI.pressedButton = null;
            StepCoroutines(Phase.EndOfFrame);
            SceneManagement.SceneManager.ProcessPending();
            EndOfFrame();
            Input.EndFrame();
        }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) RunFrame(); }
        /// <summary>
        /// Frames run on simulated time: each call advances the clocks by FrameStep regardless of
        /// real elapsed time, unlike Unity's player loop.
        /// </summary>
        public static void RunSeconds(float seconds) { for (float t = 0; t < seconds; t += FrameStep) RunFrame(); }

        static void RunStarts()
        {
            for (int i = 0; i < updatables.Count; i++)
                if (updatables[i] is MonoBehaviour mb && !mb.started && mb.isActiveAndEnabled) { mb.started = true; mb.Message("Start"); }
        }

        static void Broadcast(string message)
        {
            RunStarts();
            int count = updatables.Count;
            for (int i = 0; i < count && i < updatables.Count; i++)
            {
                var c = updatables[i];
                if (c.destroyed || !c.ActiveForMessages || !c.EnabledForMessages) continue;
                if (c is MonoBehaviour mb && !mb.started) continue;
                c.Message(message);
            }
        }

        // Destroys what Destroy() queued for the end of this frame (and delayed destroys now due).
        public static void EndOfFrame()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                var (obj, at) = destroyQueue[i];
                if (at >= 0f && Time.time < at) continue;
                destroyQueue.RemoveAt(i--);
                if (!obj.destroyed) obj.DestroyNow();
            }
            if (compactNeeded)
            {
                compactNeeded = false;
                updatables.RemoveAll(c => c.destroyed);
                GameObject.live.RemoveAll(g => g.destroyed);
                coroutines.RemoveAll(c => c.done);
                invokes.RemoveAll(e => e.target.destroyed);
            }
        }

        internal static void ScheduleDestroy(Object obj, float at) => destroyQueue.Add((obj, at));
        internal static void Track(AsyncOperation op) => operations.Add(op);

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        static void StepCoroutines(Phase phase)
        {
            int count = coroutines.Count;
            for (int i = 0; i < count && i < coroutines.Count; i++)
            {
                var c = coroutines[i];
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.Ready(phase)) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner && match(c)) c.done = true;
        }
        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat) =>
            invokes.Add(new InvokeEntry { target = target, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            invokes.RemoveAll(e => e.target == (object)target && (method == null || e.method == method));
        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            invokes.Exists(e => e.target == (object)target && (method == null || e.method == method));

        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (e.target.destroyed) { invokes.Remove(e); continue; }
                if (Time.time < e.at || !invokes.Contains(e)) continue;
                if (e.repeat > 0f) e.at += e.repeat; else invokes.Remove(e);
                if (e.target.gameObject.activeInHierarchy && !e.target.Message(e.method)) Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        // Clears every object, coroutine and clock (for a fresh start of the host or between tests).
        public static void Reset()
        {
            foreach (var go in GameObject.live.ToArray()) if (!go.destroyed && go.transform.parent == null) go.DestroyNow();
            EndOfFrame();
            GameObject.live.Clear(); updatables.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); operations.Clear();
            Time.time = Time.unscaledTime = Time.fixedTime = Time.fixedUnscaledTime = Time.levelLoadTime = 0f;
            Time.frameCount = 0; Time.timeScale = 1f;
            Application.QuitRequested = false;
        }
    }
}
