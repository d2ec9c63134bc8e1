// Stand-in for UnityEngine.InputSystem (Input System package): InputAction with its bindings, phase, value and callbacks.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace UnityEngine.InputSystem
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class InputAction
    {
        /// <summary>
        /// A null or empty name is stored as it is here, while Unity's constructor throws for one.
        /// </summary>
        [SerializeField, JsonProperty("name")] string m_Name;
        [SerializeField, JsonProperty("id")] Guid m_Id;
        [SerializeField, JsonProperty("type")] InputActionType m_Type;
        [SerializeField, JsonProperty("bindings")] internal List<InputBinding> m_Bindings = new List<InputBinding>();
        // Names of the scene methods this action calls (what a PlayerInput's "Invoke Unity Events" wiring holds).
        [JsonProperty("handlers")] public List<string> handlers = new List<string>();

        internal InputActionMap m_Map;
        object m_Value;
        InputControl m_Control;
        double m_Time;
        int m_PerformedFrame = -1, m_PressedFrame = -1, m_ReleasedFrame = -1;

        public InputAction() : this(null) { }

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            m_Name = name; m_Type = type; m_Id = Guid.NewGuid();
            if (binding != null) AddBinding(binding);
        }

        public string name => m_Name;
        public Guid id => m_Id;
        public InputActionType type => m_Type;
        public IReadOnlyList<InputBinding> bindings => m_Bindings.AsReadOnly();
        public InputActionMap actionMap => m_Map;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public InputControl activeControl => phase == InputActionPhase.Started || phase == InputActionPhase.Performed ? m_Control : null;
        public bool triggered => m_PerformedFrame == Time.frameCount;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void AddBinding(string path)
        {
            m_Bindings.Add(new InputBinding(path, m_Name));
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                Trigger(InputActionPhase.Canceled, null);
            enabled = false;
            phase = InputActionPhase.Disabled;
            m_Value = null;
        }

        // Host entry: the input script moved a control bound to this action. Raises started/performed/canceled
        // (only while enabled, as in Unity) and keeps the value for ReadValue. Returns whether it was raised.
        public bool Trigger(InputActionPhase newPhase, object value, InputControl control = null)
        {
            if (!enabled) return false;
            bool wasPressed = IsPressed();
            m_Value = value;
            m_Control = control;
            m_Time = Time.time;
            phase = newPhase;
            bool pressed = newPhase != InputActionPhase.Canceled && InputValue.IsPressed(value);
            if (pressed && !wasPressed) m_PressedFrame = Time.frameCount;
            if (!pressed && wasPressed) m_ReleasedFrame = Time.frameCount;
            if (newPhase == InputActionPhase.Performed) m_PerformedFrame = Time.frameCount;

            var context = new CallbackContext(this, newPhase, value, control, m_Time);
            switch (newPhase)
            {
                case InputActionPhase.Started: started?.Invoke(context); break;
                case InputActionPhase.Performed: performed?.Invoke(context); break;
                case InputActionPhase.Canceled: canceled?.Invoke(context); break;
            }
            if (newPhase == InputActionPhase.Canceled && enabled)
            {
                phase = InputActionPhase.Waiting;
                m_Value = null;
            }
            return true;
        }

        public TValue ReadValue<TValue>() where TValue : struct => InputValue.Convert<TValue>(m_Value);

        public object ReadValueAsObject() => m_Value;

        public bool IsPressed() => (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) && InputValue.IsPressed(m_Value);

        public bool WasPressedThisFrame() => m_PressedFrame == Time.frameCount;

        public bool WasReleasedThisFrame() => m_ReleasedFrame == Time.frameCount;

        public bool WasPerformedThisFrame() => m_PerformedFrame == Time.frameCount;

        public override string ToString() => (m_Map != null ? m_Map.name + "/" : "") + m_Name;

        internal void SetBinding(int index, InputBinding binding) => m_Bindings[index] = binding;

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (m_Id == Guid.Empty) m_Id = Guid.NewGuid();
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var b = m_Bindings[i];
                b.action = m_Name;
                if (b.id == Guid.Empty) b.id = Guid.NewGuid();
                m_Bindings[i] = b;
            }
        }

        public struct CallbackContext
        {
            readonly InputAction m_Action;
            readonly InputActionPhase m_Phase;
            readonly object m_Value;
            readonly InputControl m_Control;
            readonly double m_Time;

            public CallbackContext(InputAction action, InputActionPhase phase, object value, InputControl control = null, double time = 0)
            {
                m_Action = action; m_Phase = phase; m_Value = value; m_Control = control; m_Time = time;
            }

            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
            public InputControl control => m_Control;
            public double time => m_Time;
            /// <summary>
            /// Gives the time of this callback, the same as time. In Unity, startTime is when the
            /// action entered the Started phase, so it stays fixed across the later performed and
            /// canceled callbacks.
            /// </summary>
            public double startTime => m_Time;

            public TValue ReadValue<TValue>() where TValue : struct => InputValue.Convert<TValue>(m_Value);

            public object ReadValueAsObject() => m_Value;

            public bool ReadValueAsButton() => InputValue.IsPressed(m_Value);

            public override string ToString() => $"{{ action={m_Action} phase={m_Phase} value={m_Value} }}";
        }
    }

    // Converts the value an action carries (bool, number, Vector2) to what a reader asks for.
    internal static class InputValue
    {
        /// <summary>
        /// Fixed at 0.5 here. Unity takes the default button press point from the input settings
        /// (0.5 unless changed) and lets each control override it. With this value, a float of 0.4
        /// or a Vector2 (0.3, 0.3), whose length is about 0.42, counts as released.
        /// </summary>
        const float PressPoint = 0.5f;

        static float Magnitude(object v)
        {
            switch (v)
            {
                case null: return 0f;
                case bool b: return b ? 1f : 0f;
                case float f: return Math.Abs(f);
                case double d: return (float)Math.Abs(d);
                case int i: return Math.Abs(i);
                case Vector2 v2: return v2.magnitude;
                case Vector2Int vi: return new Vector2(vi.x, vi.y).magnitude;
                default: return 0f;
            }
        }

        public static bool IsPressed(object v) => Magnitude(v) >= PressPoint;

        static Vector2 AsVector2(object v)
        {
            switch (v)
            {
                case Vector2 v2: return v2;
                case Vector2Int vi: return new Vector2(vi.x, vi.y);
                default: return new Vector2(AsFloat(v), 0f);
            }
        }

        static float AsFloat(object v)
        {
            switch (v)
            {
                case null: return 0f;
                case bool b: return b ? 1f : 0f;
                case float f: return f;
                case double d: return (float)d;
                case int i: return i;
                default: return Magnitude(v);
            }
        }

        /// <summary>
        /// Converts between types loosely: a bool read as Vector2 gives (1, 0), and a Vector2 read
        /// as float gives its length. Unity instead throws InvalidOperationException when the
        /// requested type does not match the bound control's value type. Here only a type outside
        /// the listed ones throws, and only for a non-null value; a null value of such a type gives
        /// default.
        /// </summary>
        public static T Convert<T>(object v) where T : struct
        {
            if (v is T same) return same;
            object r;
            if (typeof(T) == typeof(float)) r = AsFloat(v);
            else if (typeof(T) == typeof(double)) r = (double)AsFloat(v);
            else if (typeof(T) == typeof(int)) r = Mathf.RoundToInt(AsFloat(v));
            else if (typeof(T) == typeof(bool)) r = IsPressed(v);
            else if (typeof(T) == typeof(Vector2)) r = AsVector2(v);
            else if (typeof(T) == typeof(Vector2Int))
            {
                var v2 = AsVector2(v);
                r = new Vector2Int(Mathf.RoundToInt(v2.x), Mathf.RoundToInt(v2.y));
            }
            else if (v == null) return default;
            else throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from a {v.GetType().Name}");
            return (T)r;
        }
    }
}
