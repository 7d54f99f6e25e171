// Stand-in for UnityEngine.GUILayout (Unity engine): automatic-layout IMGUI controls. Controls are
// placed by a small layout estimate (vertical/horizontal groups, areas, scroll views; Width/Height
// options honoured) and recorded through GUI (see GUI.cs for the click/point/drag hooks).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class GUILayout
    {
        private sealed partial class Group
        {
            public bool Horizontal;
            public bool IsArea;
            public float StartX, StartY, X, Y, Width, MaxW, MaxH;
            public float? FixedHeight;
        }

        private static readonly List<Group> s_groups = new List<Group>();
        internal static int GroupDepth => s_groups.Count;
        internal static void ResetGroups() => s_groups.Clear();
        internal static void TrimGroups(int depth) { while (s_groups.Count > depth) s_groups.RemoveAt(s_groups.Count - 1); }

        /// <summary>
        /// One fixed gap separates controls here; Unity uses each style's margins instead.
        /// </summary>
        private const float Spacing = 4f;

        private static Group Top
        {
            get
            {
                if (s_groups.Count == 0) s_groups.Add(new Group { Width = Screen.width });
                return s_groups[s_groups.Count - 1];
            }
        }

        /// <summary>
        /// Rects are handed out in one pass as each control is called. Unity measures all controls
        /// in a Layout event before placing any, so sizes here cannot depend on later controls.
        /// </summary>
        private static Rect Place(float w, float h)
        {
            var g = Top;
            var r = new Rect(g.X, g.Y, w, h);
            if (g.Horizontal) { g.X += w + Spacing; g.MaxH = Math.Max(g.MaxH, h); }
            else { g.Y += h + Spacing; g.MaxW = Math.Max(g.MaxW, w); }
            return r;
        }

        private static Rect ControlRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            style ??= GUIStyle.none;
            var g = Top;
            float? w = null, h = null;
            bool? expandW = null;
            if (options != null)
                foreach (var o in options)
                    switch (o.type)
                    {
                        case GUILayoutOption.Type.fixedWidth: w = (float)o.value; break;
                        case GUILayoutOption.Type.fixedHeight: h = (float)o.value; break;
                        case GUILayoutOption.Type.stretchWidth: expandW = (int)o.value != 0; break;
                    }
            var size = style.CalcSize(content);
            float width = w ?? (style.fixedWidth > 0 ? style.fixedWidth
                : (!g.Horizontal && (expandW ?? style.stretchWidth)) ? Math.Max(size.x, g.Width) : size.x);
            float height = h ?? (style.fixedHeight > 0 ? style.fixedHeight : Math.Max(size.y, style.CalcHeight(content, width)));
            return Place(width, height);
        }

        private static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            var parent = Top;
            float? fixedW = null, fixedH = null;
            if (options != null)
                foreach (var o in options)
                {
                    if (o.type == GUILayoutOption.Type.fixedWidth) fixedW = (float)o.value;
                    if (o.type == GUILayoutOption.Type.fixedHeight) fixedH = (float)o.value;
                }
            s_groups.Add(new Group
            {
                Horizontal = horizontal,
                StartX = parent.X, StartY = parent.Y, X = parent.X, Y = parent.Y,
                Width = fixedW ?? (parent.Horizontal ? Math.Max(0f, parent.Width - (parent.X - parent.StartX)) : parent.Width),
                FixedHeight = fixedH,
            });
        }

        private static void EndGroup(bool horizontal)
        {
            if (s_groups.Count == 0) { Debug.LogError($"GUILayout: End{(horizontal ? "Horizontal" : "Vertical")} without a Begin."); return; }
            var g = s_groups[s_groups.Count - 1];
            s_groups.RemoveAt(s_groups.Count - 1);
            if (g.IsArea) { Debug.LogError("GUILayout: EndHorizontal/EndVertical closed an area."); return; }
            float w = g.Horizontal ? Math.Max(0f, g.X - g.StartX - Spacing) : g.MaxW;
            float h = g.FixedHeight ?? (g.Horizontal ? g.MaxH : Math.Max(0f, g.Y - g.StartY - Spacing));
            Place(w, h);
        }

        // ---- groups ----
        public static void BeginHorizontal(params GUILayoutOption[] options) => BeginGroup(true, options);
        public static void EndHorizontal() => EndGroup(true);
        public static void BeginVertical(params GUILayoutOption[] options) => BeginGroup(false, options);
        public static void EndVertical() => EndGroup(false);

        public static void BeginArea(Rect screenRect) =>
            s_groups.Add(new Group { IsArea = true, StartX = screenRect.x, StartY = screenRect.y, X = screenRect.x, Y = screenRect.y, Width = screenRect.width, FixedHeight = screenRect.height });
        public static void EndArea()
        {
            for (int i = s_groups.Count - 1; i >= 0; i--)
                if (s_groups[i].IsArea) { TrimGroups(i); return; }
            Debug.LogError("GUILayout: EndArea without a BeginArea.");
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) =>
            BeginScrollView(scrollPosition, false, false, GUIStyle.none, GUI.skin.verticalScrollbar, GUI.skin.scrollView, options);
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background, params GUILayoutOption[] options)
        {
            // The view's controls are laid out in a vertical group; every one counts as visible.
            BeginGroup(false, options);
            // This stub only clamps negative offsets and does no clipping; Unity also limits the
            // position to the content's scroll range.
            return new Vector2(Math.Max(0f, scrollPosition.x), Math.Max(0f, scrollPosition.y));
        }
        public static void EndScrollView() => EndGroup(false);

        // ---- spacing ----
        public static void Space(float pixels)
        {
            var g = Top;
            if (g.Horizontal) g.X += pixels; else g.Y += pixels;
        }
        public static void FlexibleSpace()
        {
            // Pushes the rest of a horizontal row to the right edge of its group.
            var g = Top;
            // This stub only moves the cursor to at least the group's midpoint, and does nothing
            // in vertical groups. Unity's FlexibleSpace takes the leftover space in either
            // direction.
            if (g.Horizontal) g.X = Math.Max(g.X, g.StartX + g.Width * 0.5f);
        }

        // ---- controls ----
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(new GUIContent(text), style, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.Record("label", content, ControlRect(content, style, options), null);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(new GUIContent(text), style, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.TakeClick(GUI.Record("button", content, ControlRect(content, style, options), null));

        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) =>
            GUI.TakeClick(GUI.Record("toggle", content, ControlRect(content, GUI.skin.toggle, options), value)) ? !value : value;

        // ---- options ----
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0);
    }
}
