// Stand-in for UnityEngine (Unity engine core): immediate-mode GUI, Gizmos and ScreenCapture (state only: nothing is drawn).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps GUI, Gizmos and style state without drawing anything. Drawing calls are empty, text
    /// fields and toggles hand back their input, and a button reports a click when its text equals
    /// GUI.pressedButton, which the check then clears.
    /// </summary>
    public class GUIContent
    {
        public string text, tooltip;
        public Texture image;
        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
        public static GUIContent none => new GUIContent();
    }
    public class GUIStyleState { public Color textColor { get; set; } = Color.black; public Texture2D background { get; set; } }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only font size and style, alignment, word wrap, rich text and the normal text
        /// color, whereas Unity's copy constructor copies the whole style, including the hover and
        /// active states.
        /// </summary>
        public GUIStyle(GUIStyle other) { if (other == null) return; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText; normal.textColor = other.normal.textColor; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
        public GUIStyleState active { get; } = new GUIStyleState();
        public static GUIStyle none => new GUIStyle();
    }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class GUILayoutOption { }

    // Immediate-mode calls draw nothing; a button is clicked when the host names its text in GUI.PressButton.
    public static class GUI
    {
        public static string pressedButton;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        internal static bool Pressed(string text) { if (text == null || pressedButton != text) return false; pressedButton = null; return enabled; }
        public static bool Button(Rect position, string text) => Pressed(text);
        public static bool Button(Rect position, string text, GUIStyle style) => Pressed(text);
        public static bool Button(Rect position, GUIContent content) => Pressed(content?.text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Pressed(content?.text);
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static string TextField(Rect position, string text) => text;
        public static bool Toggle(Rect position, bool value, string text) => value;
    }
    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Pressed(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Pressed(text);
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Space(float pixels) { }
        /// <summary>
        /// The returned option records no width (and Height records no height), unlike Unity, whose
        /// layout options carry their value.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
    }

    public static class ScreenCapture
    {
        // Writes a PNG of the screen's size, black and opaque (nothing is rendered); unlike Unity, at once rather than at the frame's end.
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int scale = Math.Max(1, superSize);
            var shot = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGB24, false);
            shot.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 0, 255), shot.width * shot.height).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            File.WriteAllBytes(filename, shot.EncodeToPNG());
        }
    }
}
