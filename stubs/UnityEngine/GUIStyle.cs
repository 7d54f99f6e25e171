// Stand-in for Unity's IMGUI style types (Unity engine): GUIStyle, GUIStyleState, GUIContent, GUISkin,
// GUILayoutOption, FontStyle, TextAnchor, FocusType. Sizes are estimated from the text (about 0.55
// x fontSize per character, fontSize + 4 per line) - enough for layout maths, no real font.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FocusType { Keyboard = 1, Passive = 2 }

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
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState();
        public GUIStyleState onHover = new GUIStyleState();
        public GUIStyleState onActive = new GUIStyleState();
        public GUIStyleState onFocused = new GUIStyleState();
        public RectOffset padding = new RectOffset();
        public RectOffset margin = new RectOffset();
        public RectOffset border = new RectOffset();
        public RectOffset overflow = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText;
        public bool wordWrap;
        public float fixedWidth;
        public float fixedHeight;
        public bool stretchWidth = true;
        public bool stretchHeight;
        public Vector2 contentOffset;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; richText = other.richText;
            wordWrap = other.wordWrap; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; contentOffset = other.contentOffset;
        }
        public GUIStyle(string styleName) { name = styleName ?? ""; }
        private static RectOffset Copy(RectOffset r) => r == null ? new RectOffset() : new RectOffset(r.left, r.right, r.top, r.bottom);

        private static GUIStyle s_none;
        public static GUIStyle none => s_none ??= new GUIStyle("none");

        public static implicit operator GUIStyle(string str) => GUI.skin.GetStyle(str);

        internal float LineHeight => (fontSize > 0 ? fontSize : 13) + 4f;
        internal float CharWidth => (fontSize > 0 ? fontSize : 13) * 0.55f;
        public float lineHeight => LineHeight;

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

        public override string ToString() => $"GUIStyle '{name}'";
    }

    [Serializable]
    public partial class GUIContent
    {
        public string m_Text = "";
        public string m_Tooltip = "";
        public Texture m_Image;

        public GUIContent() { }
        public GUIContent(string text) { m_Text = text ?? ""; }
        public GUIContent(string text, string tooltip) { m_Text = text ?? ""; m_Tooltip = tooltip ?? ""; }
        public GUIContent(string text, Texture image) { m_Text = text ?? ""; m_Image = image; }
        public GUIContent(string text, Texture image, string tooltip) { m_Text = text ?? ""; m_Image = image; m_Tooltip = tooltip ?? ""; }
        public GUIContent(Texture image) { m_Image = image; }
        public GUIContent(GUIContent src) { m_Text = src.m_Text; m_Tooltip = src.m_Tooltip; m_Image = src.m_Image; }

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public string tooltip { get => m_Tooltip; set => m_Tooltip = value ?? ""; }
        public Texture image { get => m_Image; set => m_Image = value; }

        public static readonly GUIContent none = new GUIContent("");
        public override string ToString() => m_Text;
    }

    public sealed partial class GUISkin : Object
    {
        public GUIStyle label, button, toggle, box, window, textField, textArea, scrollView,
            verticalScrollbar, horizontalScrollbar, verticalScrollbarThumb, horizontalScrollbarThumb, verticalSlider, horizontalSlider;
        public GUIStyle[] customStyles = Array.Empty<GUIStyle>();

        public GUISkin()
        {
            m_name = "StandInSkin";
            label = new GUIStyle("label") { fontSize = 13, wordWrap = true, normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) }, padding = new RectOffset(2, 2, 2, 2) };
            button = new GUIStyle("button") { fontSize = 13, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) }, padding = new RectOffset(6, 6, 3, 3), margin = new RectOffset(4, 4, 4, 4) };
            toggle = new GUIStyle("toggle") { fontSize = 13, normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) }, padding = new RectOffset(15, 0, 3, 0) };
            box = new GUIStyle("box") { fontSize = 13, alignment = TextAnchor.UpperCenter, padding = new RectOffset(4, 4, 4, 4) };
            window = new GUIStyle("window") { fontSize = 13, alignment = TextAnchor.UpperCenter, padding = new RectOffset(8, 8, 20, 8) };
            textField = new GUIStyle("textfield") { fontSize = 13, padding = new RectOffset(3, 3, 3, 3) };
            textArea = new GUIStyle("textarea") { fontSize = 13, wordWrap = true, padding = new RectOffset(3, 3, 3, 3) };
            scrollView = new GUIStyle("scrollview");
            verticalScrollbar = new GUIStyle("verticalscrollbar") { fixedWidth = 15f, stretchWidth = false };
            horizontalScrollbar = new GUIStyle("horizontalscrollbar") { fixedHeight = 15f };
            verticalScrollbarThumb = new GUIStyle("verticalscrollbarthumb") { fixedWidth = 15f };
            horizontalScrollbarThumb = new GUIStyle("horizontalscrollbarthumb") { fixedHeight = 15f };
            verticalSlider = new GUIStyle("verticalslider");
            horizontalSlider = new GUIStyle("horizontalslider");
        }

        public GUIStyle GetStyle(string styleName) => FindStyle(styleName) ?? GUIStyle.none;
        public GUIStyle FindStyle(string styleName)
        {
            if (string.IsNullOrEmpty(styleName)) return null;
            foreach (var s in new[] { label, button, toggle, box, window, textField, textArea, scrollView, verticalScrollbar, horizontalScrollbar, verticalScrollbarThumb, horizontalScrollbarThumb, verticalSlider, horizontalSlider })
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (var s in customStyles) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
    }

    /// <summary>A layout option (GUILayout.Width(...), Height, ExpandWidth, ...).</summary>
    public sealed partial class GUILayoutOption
    {
        public enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }
        public readonly Type type;
        public readonly object value;
        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }
}
