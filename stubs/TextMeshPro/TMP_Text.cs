// Stand-in for TMPro (TextMeshPro): text components holding their text and style, with a per-character mesh description (textInfo) built from the text; nothing is drawn.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    [Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public Color32 color;
    }

    public struct TMP_MeshInfo
    {
        public int vertexCount;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex richTextTag = new Regex("<[^<>]*>");

        string m_text = "";
        bool meshDirty = true;
        TMP_TextInfo m_TextInfo;

        public virtual string text
        {
            get { return m_text; }
            set { value = value ?? ""; if (value == m_text) return; m_text = value; meshDirty = true; }
        }

        public override Color color { get { return base.color; } set { base.color = value; meshDirty = true; } }
        public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }
        public float fontSize { get; set; } = 36f;
        /// <summary>
        /// Style, alignment, overflow and auto-sizing are only stored: they change neither textInfo
        /// nor the preferred sizes.
        /// </summary>
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableAutoSizing { get; set; }
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get; set; } = 99999;
        public TMP_FontAsset font { get; set; }
        public Vector4 margin { get; set; }
        public bool isRightToLeftText { get; set; }

        public void SetText(string sourceText) { text = sourceText; }

        // "{0}" takes the argument as it is; "{0:2}" gives it 2 decimals.
        public void SetText(string sourceText, float arg0, float arg1 = 0f, float arg2 = 0f)
        {
            var args = new[] { arg0, arg1, arg2 };
            text = Regex.Replace(sourceText ?? "", @"\{([0-2])(?::(\d+))?\}", m =>
            {
                float v = args[m.Groups[1].Value[0] - '0'];
                return m.Groups[2].Success ? v.ToString("F" + m.Groups[2].Value, CultureInfo.InvariantCulture) : v.ToString(CultureInfo.InvariantCulture);
            });
        }

        /// <summary>
        /// Any text between angle brackets is dropped here, while TMP strips only the tags it
        /// recognizes and shows others as text.
        /// </summary>
        public string GetParsedText() { return richText ? richTextTag.Replace(m_text, "") : m_text; }

        // The mesh is rebuilt when the text or color changed, as TMP does before it is drawn.
        public TMP_TextInfo textInfo { get { if (meshDirty || m_TextInfo == null) ForceMeshUpdate(); return m_TextInfo; } }

        /// <summary>
        /// Characters sit on a fixed grid, half an em wide and one em high, and break only at
        /// newlines; no font metrics, wrapping, alignment or margins are applied as they are in
        /// TMP.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            string s = GetParsedText();
            var info = m_TextInfo ?? new TMP_TextInfo();
            Color32 c = color;
            float w = fontSize * 0.5f, h = fontSize;
            info.characterCount = s.Length;
            info.characterInfo = new TMP_CharacterInfo[s.Length];
            var verts = new Vector3[s.Length * 4];
            var cols = new Color32[s.Length * 4];
            int visible = 0, line = 0, column = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                bool vis = !char.IsWhiteSpace(ch) && !char.IsControl(ch) && i < maxVisibleCharacters;
                info.characterInfo[i] = new TMP_CharacterInfo { character = ch, index = i, isVisible = vis, vertexIndex = visible * 4, color = c };
                if (vis)
                {
                    float x = column * w, y = -line * h;
                    int v = visible * 4;
                    verts[v] = new Vector3(x, y - h, 0f); verts[v + 1] = new Vector3(x, y, 0f);
                    verts[v + 2] = new Vector3(x + w, y, 0f); verts[v + 3] = new Vector3(x + w, y - h, 0f);
                    for (int k = 0; k < 4; k++) cols[v + k] = c;
                    visible++;
                }
                if (ch == '\n') { line++; column = 0; } else column++;
            }
            info.meshInfo = new[] { new TMP_MeshInfo { vertexCount = visible * 4, vertices = verts, colors32 = cols } };
            m_TextInfo = info;
            meshDirty = false;
        }

        // The edited vertex data would be sent to the renderer; here it stays in textInfo.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        public void UpdateVertexData() { }

        // Size estimate: half an em per character, one em per line.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var l in GetParsedText().Split('\n')) longest = Math.Max(longest, l.Length);
                return longest * fontSize * 0.5f + margin.x + margin.z;
            }
        }
        public float preferredHeight => (GetParsedText().Split('\n').Length) * fontSize + margin.y + margin.w;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
