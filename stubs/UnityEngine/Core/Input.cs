// Stand-in for UnityEngine (Unity engine core): legacy Input driven by the host (Simulate* calls), KeyCode, Touch.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47, Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96, A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122, LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127, Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296, Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329, JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton7 = 337, JoystickButton8 = 338, JoystickButton9 = 339, JoystickButton10 = 340, JoystickButton11 = 341, JoystickButton12 = 342, JoystickButton13 = 343, JoystickButton14 = 344, JoystickButton15 = 345, JoystickButton16 = 346, JoystickButton17 = 347, JoystickButton18 = 348, JoystickButton19 = 349 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    // The host presses and releases keys between frames; *Down/*Up, inputString and deltas last one frame.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        static readonly StringBuilder typed = new StringBuilder();

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        /// <summary>
        /// Always true here, while Unity reports whether a mouse is actually detected.
        /// </summary>
        public static bool mousePresent => true;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static string inputString { get; private set; } = "";
        /// <summary>
        /// Always 0, so no touch is ever reported, unlike Unity, which counts the touches active
        /// this frame; GetTouch below throws for every index.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// Always empty, unlike Unity, which returns the text the IME is still composing.
        /// </summary>
        public static string compositionString => "";
        public static Vector2 compositionCursorPos { get; set; }
        public static IMECompositionMode imeCompositionMode { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButton(string buttonName) => ButtonKeys(buttonName).Exists(GetKey);
        public static bool GetButtonDown(string buttonName) => ButtonKeys(buttonName).Exists(GetKeyDown);
        public static bool GetButtonUp(string buttonName) => ButtonKeys(buttonName).Exists(GetKeyUp);
        public static float GetAxisRaw(string axisName)
        {
            if (axes.TryGetValue(axisName, out var v)) return v;
            switch (axisName)
            {
                // The keys are fixed here, while Unity reads axis definitions from the Input
                // Manager settings.
                case "Horizontal": return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1f : 0f);
                // An unknown axis name gives 0 in this stub, unlike Unity, which throws an
                // ArgumentException for an axis that is not set up.
                default: return 0f;
            }
        }
        /// <summary>
        /// Returns the raw value unsmoothed, unlike Unity, which applies sensitivity and gravity to
        /// keyboard axes so the value ramps between -1 and 1.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static void ResetInputAxes() { held.Clear(); axes.Clear(); }

        static List<KeyCode> ButtonKeys(string name)
        {
            switch (name)
            {
                case "Fire1": return new List<KeyCode> { KeyCode.Mouse0, KeyCode.LeftControl };
                case "Fire2": return new List<KeyCode> { KeyCode.Mouse1, KeyCode.LeftAlt };
                case "Fire3": return new List<KeyCode> { KeyCode.Mouse2, KeyCode.LeftShift };
                case "Jump": return new List<KeyCode> { KeyCode.Space };
                case "Submit": return new List<KeyCode> { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space };
                case "Cancel": return new List<KeyCode> { KeyCode.Escape };
                // An unknown button name gives an empty list, so GetButton is false, unlike Unity,
                // which throws an ArgumentException for a button that is not set up.
                default: return new List<KeyCode>();
            }
        }

        // "a", "space", "left shift", "up", "f1", "[1]", "mouse 0", "enter"... as Unity's key names.
        public static KeyCode KeyFromName(string name)
        {
            var n = (name ?? "").Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out var mb)) return KeyCode.Mouse0 + mb;
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.Return;
                case "[+]": return KeyCode.KeypadPlus;
                case "[-]": return KeyCode.KeypadMinus;
                case "[enter]": return KeyCode.KeypadEnter;
            }
            if (Enum.TryParse(n.Replace(" ", ""), true, out KeyCode k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // ---------- host side ----------
        public static void SimulateKeyDown(KeyCode key)
        {
            if (held.Add(key)) down.Add(key);
            var c = CharOf(key);
            if (c != '\0') typed.Append(held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift) ? char.ToUpperInvariant(c) : c);
        }
        public static void SimulateKeyUp(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void SimulateKeyPress(KeyCode key) { SimulateKeyDown(key); up.Add(key); held.Remove(key); }
        public static void SimulateText(string text) => typed.Append(text);
        public static void SimulateAxis(string axisName, float value) => axes[axisName] = value;
        public static void SimulateMouseScroll(Vector2 delta) => mouseScrollDelta += delta;
        public static void ReleaseAll() { foreach (var k in new List<KeyCode>(held)) SimulateKeyUp(k); axes.Clear(); }

        static char CharOf(KeyCode k)
        {
            if (k >= KeyCode.A && k <= KeyCode.Z) return (char)('a' + (k - KeyCode.A));
            if (k >= KeyCode.Space && k <= KeyCode.BackQuote) return (char)(int)k;
            if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return '\n';
            if (k == KeyCode.Backspace) return '\b';
            return '\0';
        }

        // Called by the frame loop: what was pressed before this frame is visible during it (inputString too); then cleared.
        internal static void BeginFrame() { inputString = typed.ToString(); typed.Clear(); }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear(); inputString = ""; mouseScrollDelta = Vector2.zero;
            axes.Remove("Mouse X"); axes.Remove("Mouse Y"); axes.Remove("Mouse ScrollWheel");
        }
    }
    public enum IMECompositionMode { Auto, On, Off }
}
