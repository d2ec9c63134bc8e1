// Stand-in for UnityEngine.InputSystem (Input System package): binding overrides, display strings and interactive rebinding.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            var b = action.m_Bindings[bindingIndex];
            b.overridePath = path;
            action.SetBinding(bindingIndex, b);
        }

        public static void ApplyBindingOverride(this InputAction action, string newPath, string group = null, string path = null)
        {
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                var b = action.m_Bindings[i];
                if (b.isComposite) continue;
                if (group != null && !(b.groups ?? "").Split(';').Contains(group)) continue;
                if (path != null && b.path != path) continue;
                ApplyBindingOverride(action, i, newPath);
                return;
            }
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => ApplyBindingOverride(action, bindingIndex, null);

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.m_Bindings.Count; i++) RemoveBindingOverride(action, i);
        }

        // A composite shows its parts joined by '/', e.g. "W/A/S/D".
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            var bindings = action.m_Bindings;
            if (bindingIndex < 0 || bindingIndex >= bindings.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            if (!bindings[bindingIndex].isComposite) return bindings[bindingIndex].ToDisplayString();
            var parts = new List<string>();
            for (int i = bindingIndex + 1; i < bindings.Count && bindings[i].isPartOfComposite; i++)
                parts.Add(bindings[i].ToDisplayString());
            return string.Join("/", parts);
        }

        public static string GetBindingDisplayString(this InputAction action)
        {
            var shown = new List<string>();
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                if (action.m_Bindings[i].isPartOfComposite) continue;
                var s = GetBindingDisplayString(action, i);
                if (s.Length > 0) shown.Add(s);
            }
            return string.Join(" | ", shown);
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            var op = new RebindingOperation().WithAction(action);
            if (bindingIndex >= 0) op.WithTargetBinding(bindingIndex);
            return op;
        }

        // Waits for a control; the host delivers the pressed control with RebindingOperation.Complete(path).
        public sealed class RebindingOperation : IDisposable
        {
            public static RebindingOperation Active { get; private set; }

            InputAction m_Action;
            int m_TargetBinding = -1;
            readonly List<string> m_CancelPaths = new List<string>();
            readonly List<string> m_ExcludedPaths = new List<string>();
            Action<RebindingOperation> m_OnComplete, m_OnCancel, m_OnPotentialMatch;
            readonly List<InputControl> m_Candidates = new List<InputControl>();

            public InputAction action => m_Action;
            public InputControl selectedControl => m_Candidates.Count > 0 ? m_Candidates[0] : null;
            public IReadOnlyList<InputControl> candidates => m_Candidates.AsReadOnly();
            public float timeout { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }
            public float waitForAnother { get; private set; }

            public RebindingOperation WithAction(InputAction action) { m_Action = action; return this; }
            public RebindingOperation WithTargetBinding(int bindingIndex) { m_TargetBinding = bindingIndex; return this; }
            public RebindingOperation WithCancelingThrough(string binding) { m_CancelPaths.Add(binding); return this; }
            public RebindingOperation WithControlsExcluding(string path) { m_ExcludedPaths.Add(path); return this; }
            /// <summary>
            /// timeout and waitForAnother are only recorded here, and nothing reads them. In Unity
            /// the operation cancels once the timeout passes with no match, and after a match it
            /// waits that many extra seconds for a better candidate before completing.
            /// </summary>
            public RebindingOperation WithTimeout(float timeInSeconds) { timeout = timeInSeconds; return this; }
            public RebindingOperation OnMatchWaitForAnother(float seconds) { waitForAnother = seconds; return this; }
            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback) { m_OnPotentialMatch = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }

            public RebindingOperation Start()
            {
                // Only a missing action is refused here; Unity's Start also throws when the action
                // is enabled.
                if (m_Action == null) throw new InvalidOperationException("Must set action to rebind");
                started = true; completed = false; canceled = false;
                m_Candidates.Clear();
                Active = this;
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true; started = false;
                if (Active == this) Active = null;
                m_OnCancel?.Invoke(this);
            }

            // Host entry: the user actuated the control at `controlPath` ("<Keyboard>/space" or "/Keyboard/space")
            // while the active operation waits. Returns false when no operation waits.
            public static bool Complete(string controlPath)
            {
                var op = Active;
                if (op == null || !op.started) return false;
                op.Match(controlPath);
                return true;
            }

            void Match(string controlPath)
            {
                var control = InputControl.FromPath(controlPath);
                string layoutPath = control.layoutPath;
                if (m_ExcludedPaths.Contains(layoutPath)) return;
                m_Candidates.Clear();
                m_Candidates.Add(control);
                if (m_CancelPaths.Contains(layoutPath)) { Cancel(); return; }
                m_OnPotentialMatch?.Invoke(this);
                if (!started || completed || canceled) return;
                int index = m_TargetBinding;
                if (index < 0) index = Math.Max(0, m_Action.m_Bindings.FindIndex(b => !b.isComposite));
                m_Action.ApplyBindingOverride(index, layoutPath);
                completed = true; started = false;
                if (Active == this) Active = null;
                m_OnComplete?.Invoke(this);
            }

            public void Dispose()
            {
                if (Active == this) Active = null;
                started = false;
                m_Candidates.Clear();
            }
        }
    }
}
