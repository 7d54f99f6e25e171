// Stand-in for Unity's IMGUI style types (Unity engine): GUIStyle, GUIStyleState, GUIContent, GUISkin,
// GUILayoutOption, FontStyle, TextAnchor. Sizes are estimated from the text (about 0.55 x fontSize
// per character, fontSize + 4 per line) - enough for layout maths, no real font.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only Bold is declared; Unity also has Normal = 0, Italic = 2 and BoldAndItalic = 3.
    /// </summary>
    public enum FontStyle { Bold = 1 }
    /// <summary>
    /// Only two of Unity's nine anchors are declared, each with its Unity number.
    /// </summary>
    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

    [Serializable]
    public sealed partial class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    [Serializable]
    public sealed partial class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText;
        public bool wordWrap;
        public float fixedWidth;
        public float fixedHeight;
        public bool stretchWidth = true;

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy();
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; richText = other.richText;
            wordWrap = other.wordWrap; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
        }
        public GUIStyle(string styleName) { name = styleName ?? ""; }

        private static GUIStyle s_none;
        public static GUIStyle none => s_none ??= new GUIStyle("none");

        internal float LineHeight => (fontSize > 0 ? fontSize : 13) + 4f;
        internal float CharWidth => (fontSize > 0 ? fontSize : 13) * 0.55f;

        public Vector2 CalcSize(GUIContent content)
        {
            string text = GUI.PlainText(content?.text);
            float w = 0f; int lines = 1;
            foreach (var line in text.Split('\n')) { w = Math.Max(w, line.Length * CharWidth); }
            lines = text.Split('\n').Length;
            return new Vector2(fixedWidth > 0 ? fixedWidth : w + padding.horizontal,
                               fixedHeight > 0 ? fixedHeight : lines * LineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            string text = GUI.PlainText(content?.text);
            float inner = Math.Max(1f, width - padding.horizontal);
            int lines = 0;
            foreach (var line in text.Split('\n'))
            {
                float w = line.Length * CharWidth;
                lines += wordWrap ? Math.Max(1, (int)Math.Ceiling(w / inner)) : 1;
            }
            return lines * LineHeight + padding.vertical;
        }
    }

    [Serializable]
    public partial class GUIContent
    {
        public string m_Text = "";
        public string m_Tooltip = "";

        public GUIContent(string text) { m_Text = text ?? ""; }
        public GUIContent(string text, string tooltip) { m_Text = text ?? ""; m_Tooltip = tooltip ?? ""; }

        /// <summary>
        /// Text and tooltip are read-only in this stub; Unity's GUIContent lets both be set.
        /// </summary>
        public string text => m_Text;
        public string tooltip => m_Tooltip;

        public static readonly GUIContent none = new GUIContent("");
    }

    public sealed partial class GUISkin : Object
    {
        public GUIStyle label, button, toggle, scrollView, verticalScrollbar;

        public GUISkin()
        {
            m_name = "StandInSkin";
            label = new GUIStyle("label") { fontSize = 13, wordWrap = true, normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) }, padding = new RectOffset(2, 2, 2, 2) };
            button = new GUIStyle("button") { fontSize = 13, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) }, padding = new RectOffset(6, 6, 3, 3) };
            toggle = new GUIStyle("toggle") { fontSize = 13, normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) }, padding = new RectOffset(15, 0, 3, 0) };
            scrollView = new GUIStyle("scrollview");
            verticalScrollbar = new GUIStyle("verticalscrollbar") { fixedWidth = 15f, stretchWidth = false };
        }
    }

    /// <summary>A layout option (GUILayout.Width(...), Height, ExpandWidth).</summary>
    public sealed partial class GUILayoutOption
    {
        public enum Type { fixedWidth, fixedHeight, stretchWidth }
        public readonly Type type;
        public readonly object value;
        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }
}
