// Stand-in for UnityEngine.InputSystem (Input System package): InputControl, InputDevice, Keyboard, Mouse, Gamepad and Controls types.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal InputControl(string name, InputDevice device)
        {
            this.name = name;
            this.device = device ?? this as InputDevice;
        }

        public string name { get; }
        public InputDevice device { get; }
        public string path => device == this ? "/" + name : device.path + "/" + name;
        public string displayName => device == this ? name : InputControlNames.DisplayName(name);
        public string shortDisplayName => displayName;
        // "<Keyboard>/space": the form binding paths and overrides use.
        internal string layoutPath => device == this ? "<" + name + ">" : "<" + device.name + ">/" + name;

        /// <summary>
        /// Any name yields a control here: it is made on first use, cached on the device and always
        /// looked up from the device. The Input System's indexer instead searches below this
        /// control and throws KeyNotFoundException when nothing matches.
        /// </summary>
        public InputControl this[string path] => device.Child(path);

        public override string ToString() => path;

        // "<Keyboard>/space" or "/Keyboard/space" -> that control of the current device.
        internal static InputControl FromPath(string path)
        {
            InputControlNames.Split(path, out var deviceName, out var control);
            return InputDevice.Named(deviceName).Child(control);
        }
    }

    public class InputDevice : InputControl
    {
        static readonly Dictionary<string, InputDevice> s_Devices = new Dictionary<string, InputDevice>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, InputControl> m_Controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string name) : base(name, null) { }

        internal InputControl Child(string name)
        {
            if (!m_Controls.TryGetValue(name, out var c))
                m_Controls[name] = c = name.EndsWith("Stick") || name == "dpad" || name == "delta" || name == "position" || name == "scroll"
                    ? new Vector2Control(name, this) : (InputControl)new ButtonControl(name, this);
            return c;
        }

        internal static InputDevice Named(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "mouse": return Mouse.current;
                case "gamepad": return Gamepad.current;
                case "keyboard": case "": return Keyboard.current;
            }
            if (!s_Devices.TryGetValue(name, out var d)) s_Devices[name] = d = new InputDevice(name);
            return d;
        }
    }

    public class Keyboard : InputDevice
    {
        Keyboard() : base("Keyboard") { }
        /// <summary>
        /// current is never null for any of the three devices here, whereas in the Input System it
        /// is null while no such device is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
    }

    public class Mouse : InputDevice
    {
        Mouse() : base("Mouse") { }
        public static Mouse current { get; } = new Mouse();
    }

    public class Gamepad : InputDevice
    {
        Gamepad() : base("Gamepad") { }
        public static Gamepad current { get; } = new Gamepad();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal ButtonControl(string name, InputDevice device) : base(name, device) { }
    }

    public class Vector2Control : InputControl
    {
        internal Vector2Control(string name, InputDevice device) : base(name, device) { }
    }
}
