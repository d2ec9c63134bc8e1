// Stand-in for UnityEngine.InputSystem (Input System package): InputBinding, action enums and control display names.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [JsonObject(MemberSerialization.OptIn)]
    public struct InputBinding
    {
        [JsonProperty("name")] public string name { get; set; }
        [JsonProperty("id")] public Guid id { get; set; }
        [JsonProperty("path")] public string path { get; set; }
        [JsonProperty("overridePath")] public string overridePath { get; set; }
        [JsonProperty("interactions")] public string interactions { get; set; }
        [JsonProperty("processors")] public string processors { get; set; }
        [JsonProperty("groups")] public string groups { get; set; }
        [JsonProperty("action")] public string action { get; set; }
        [JsonProperty("isComposite")] public bool isComposite { get; set; }
        [JsonProperty("isPartOfComposite")] public bool isPartOfComposite { get; set; }

        public InputBinding(string path, string action = null, string groups = null, string processors = null,
            string interactions = null, string name = null)
        {
            this.path = path; this.action = action; this.groups = groups; this.processors = processors;
            this.interactions = interactions; this.name = name;
            id = Guid.NewGuid(); overridePath = null; isComposite = false; isPartOfComposite = false;
        }

        public string effectivePath => overridePath ?? path;

        public string ToDisplayString() => InputControlNames.DisplayStringOfPath(effectivePath);

        public override string ToString() => (action != null ? action + ":" : "") + effectivePath;
    }

    // Turns control paths ("<Keyboard>/space", "/Mouse/leftButton") into the short names Unity shows.
    internal static class InputControlNames
    {
        /// <summary>
        /// A fixed table plus casing rules stands in for the names Unity takes from device layouts.
        /// Gamepad buttons therefore always show as A/B/X/Y and mouse buttons as LMB/RMB/MMB,
        /// whatever the device, while Unity's names vary by layout.
        /// </summary>
        static readonly Dictionary<string, string> Short = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "space", "Space" }, { "enter", "Enter" }, { "escape", "Escape" }, { "tab", "Tab" }, { "backspace", "Backspace" },
            { "leftShift", "Left Shift" }, { "rightShift", "Right Shift" }, { "leftCtrl", "Left Ctrl" },
            { "rightCtrl", "Right Ctrl" }, { "leftAlt", "Left Alt" }, { "rightAlt", "Right Alt" },
            { "upArrow", "Up Arrow" }, { "downArrow", "Down Arrow" }, { "leftArrow", "Left Arrow" },
            { "rightArrow", "Right Arrow" }, { "backquote", "`" }, { "minus", "-" }, { "equals", "=" },
            { "leftBracket", "[" }, { "rightBracket", "]" }, { "semicolon", ";" }, { "quote", "'" },
            { "comma", "," }, { "period", "." }, { "slash", "/" }, { "backslash", "\\" },
            { "leftButton", "LMB" }, { "rightButton", "RMB" }, { "middleButton", "MMB" },
            { "forwardButton", "Forward" }, { "backButton", "Back" }, { "scroll", "Scroll" },
            { "buttonSouth", "A" }, { "buttonEast", "B" }, { "buttonWest", "X" }, { "buttonNorth", "Y" },
            { "leftShoulder", "LB" }, { "rightShoulder", "RB" }, { "leftTrigger", "LT" }, { "rightTrigger", "RT" },
            { "leftStick", "LS" }, { "rightStick", "RS" }, { "leftStickPress", "LSB" }, { "rightStickPress", "RSB" },
            { "start", "Start" }, { "select", "Select" }, { "dpad", "D-Pad" },
        };

        // "<Keyboard>/space" or "/Keyboard/space" -> ("Keyboard", "space")
        public static void Split(string path, out string device, out string control)
        {
            device = ""; control = path ?? "";
            if (string.IsNullOrEmpty(path)) return;
            string p = path.TrimStart('/');
            int slash = p.IndexOf('/');
            if (slash < 0) { control = p; return; }
            device = p.Substring(0, slash).Trim('<', '>');
            control = p.Substring(slash + 1);
        }

        public static string DisplayName(string control)
        {
            if (string.IsNullOrEmpty(control)) return "";
            var parts = control.Split('/');
            var names = new List<string>();
            foreach (var part in parts)
            {
                if (Short.TryGetValue(part, out var s)) names.Add(s);
                else if (part.Length == 1) names.Add(part.ToUpperInvariant());
                else if (part.StartsWith("digit") && part.Length == 6) names.Add(part.Substring(5));
                else if (part.StartsWith("numpad")) names.Add("Num " + DisplayName(part.Substring(6)));
                else if (part.Length <= 3 && part[0] == 'f') names.Add(part.ToUpperInvariant());
                else names.Add(char.ToUpperInvariant(part[0]) + part.Substring(1));
            }
            return string.Join(" ", names);
        }

        public static string DisplayStringOfPath(string path)
        {
            Split(path, out _, out var control);
            return DisplayName(control);
        }
    }
}
