// Stand-in for UnityEngine.GUI (Unity engine): immediate-mode GUI driven by
// EngineLoop. Each frame GUI.RunOnGUIPasses calls every active MonoBehaviour's OnGUI once per pass:
//   Layout; then MouseDrag if GUI.PendingDrag is set; then MouseUp if GUI.PendingClick is set and
//   matches a control; then Repaint (Event.current.type tells the pass). GUI.Window calls its
//   function right away inside each pass, with window-local coordinates.
// Host hooks:
//   GUI.PendingClick (string)  - text of the button/toggle to click next frame. The control whose
//       plain text (rich-text tags removed) equals it, else starts with it, wins; windows are searched
//       front first. "ANCHOR > TEXT" picks the first control matching TEXT after a control matching
//       ANCHOR in the same window (e.g. "Silo Range > +"). In the MouseUp pass that Button returns
//       true / that Toggle returns the flipped value. Cleared after the frame; GUI.LastClickResult
//       says what happened.
//   GUI.PointAt (string)       - the mouse rests on the control matching this text (same rules, any
//       control kind) until changed; GUI.tooltip is that control's tooltip while drawing.
//   GUI.PendingDrag (Vector2?) - GUI.DragWindow in the front window moves it by this many pixels
//       next frame (front window: the last one brought to front or newly opened). Cleared after.
//   GUI.LastFrameControls      - labels, buttons and toggles drawn in the last Repaint pass,
//       with their window's title (the window's own title, else its first label).
// Layout is estimated (rows of ~22 px, text width from the style), enough for rects and tooltips.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static partial class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>One control drawn by IMGUI (for the host's 'screen' command).</summary>
        public sealed partial class ControlRecord
        {
            public string Window = "";
            public int WindowId;
            public string Kind = "";   // label, button, toggle
            public string Text = "";
            public string PlainText = "";
            public string Tooltip = "";
            public bool Enabled = true;
            public bool? On;
            public Rect Rect;
            public int Index;
            public override string ToString()
            {
                string s = Kind == "toggle" ? $"[{(On == true ? "x" : " ")}] {PlainText}" : Kind == "button" ? $"[{PlainText}]" : PlainText;
                if (!Enabled) s += " (disabled)";
                return s;
            }
        }

        private sealed partial class WindowCtx
        {
            public int Id;
            public Rect Rect;
            public string Title = "";
            public int Count;
            public Vector2 Drag;
            public int RecordStart;
        }

        // ---- host hooks ----
        public static string PendingClick;
        public static string PointAt;
        public static Vector2? PendingDrag;
        public static string LastClickResult { get; private set; }
        public static IReadOnlyList<ControlRecord> LastFrameControls => s_last;

        // ---- state ----
        private static List<ControlRecord> s_last = new List<ControlRecord>();
        private static List<ControlRecord> s_records = new List<ControlRecord>();
        private static EventType s_pass = EventType.Layout;
        private static bool s_inPass;
        private static WindowCtx s_win;
        private static int s_rootCount;
        private static ControlRecord s_clickTarget, s_pointTarget;
        private static bool s_clickDone;
        private static int? s_dragTarget;
        private static bool s_dragDone;
        private static readonly List<int> s_windowOrder = new List<int>();
        private static readonly HashSet<int> s_seen = new HashSet<int>();
        private static GUISkin s_skin;
        private static string s_tooltip = "";

        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get => s_skin ??= new GUISkin(); set => s_skin = value; }
        public static string tooltip { get => s_tooltip; set => s_tooltip = value ?? ""; }

        // ---------------------------------------------------------------- frame driver
        internal static void RunOnGUIPasses(List<MonoBehaviour> behaviours)
        {
            s_seen.Clear();
            s_textureDraws = 0;
            s_pointTarget = PointAt != null ? Resolve(PointAt, s_last, false) : null;
            RunPass(EventType.Layout, behaviours);
            var layout = s_records;
            if (PointAt != null) s_pointTarget = Resolve(PointAt, layout, false);

            if (PendingDrag.HasValue)
            {
                s_dragTarget = FrontWindow();
                s_dragDone = false;
                if (s_dragTarget.HasValue) RunPass(EventType.MouseDrag, behaviours);
                s_dragTarget = null;
                PendingDrag = null;
            }

            if (PendingClick != null)
            {
                var target = Resolve(PendingClick, layout, true);
                if (target == null) LastClickResult = $"nothing to click matches '{PendingClick}'";
                else if (!target.Enabled) LastClickResult = $"'{target.PlainText}' is disabled";
                else
                {
                    s_clickTarget = target;
                    s_clickDone = false;
                    RunPass(EventType.MouseUp, behaviours);
                    LastClickResult = s_clickDone ? $"clicked '{target.PlainText}'" : $"'{target.PlainText}' did not take the click";
                    s_clickTarget = null;
                }
                PendingClick = null;
            }

            RunPass(EventType.Repaint, behaviours);
            s_last = s_records;
            s_windowOrder.RemoveAll(id => !s_seen.Contains(id));
            Event.current = null;
        }

        private static void RunPass(EventType type, List<MonoBehaviour> behaviours)
        {
            s_pass = type;
            s_records = new List<ControlRecord>();
            s_rootCount = 0;
            s_tooltip = "";
            s_inPass = true;
            try
            {
                foreach (var b in behaviours)
                {
                    if (b.m_destroyed || !b.isActiveAndEnabled) continue;
                    var e = new Event(type) { m_mousePosition = PointerFor(0) };
                    if (type == EventType.MouseDrag && PendingDrag.HasValue) e.m_delta = PendingDrag.Value;
                    Event.current = e;
                    enabled = true;
                    GUILayout.ResetGroups();
                    s_win = null;
                    EngineLoop.CallMessage(b, "OnGUI", null);
                }
            }
            finally
            {
                s_inPass = false;
                s_win = null;
                GUILayout.ResetGroups();
            }
        }

        private static int? FrontWindow()
        {
            foreach (var id in s_windowOrder) if (s_seen.Contains(id)) return id;
            return null;
        }

        /// <summary>Where the mouse is, in the coordinates of the given window (0 = screen).</summary>
        private static Vector2 PointerFor(int windowId)
        {
            var t = s_pass == EventType.MouseUp && s_clickTarget != null ? s_clickTarget : s_pointTarget;
            if (t == null || t.WindowId != windowId) return new Vector2(-10000f, -10000f);
            return t.Rect.center;
        }

        // ---------------------------------------------------------------- matching
        private static readonly Regex Tags = new Regex("<[^>]+>", RegexOptions.Compiled);

        /// <summary>Text without rich-text tags, trimmed.</summary>
        public static string PlainText(string text) => text == null ? "" : Tags.Replace(text, "").Trim();

        private static ControlRecord Resolve(string query, List<ControlRecord> records, bool clickable)
        {
            if (string.IsNullOrWhiteSpace(query) || records == null) return null;
            string anchor = null, text = query.Trim();
            int sep = text.IndexOf(" > ", StringComparison.Ordinal);
            if (sep >= 0) { anchor = text.Substring(0, sep).Trim(); text = text.Substring(sep + 3).Trim(); }

            var ordered = new List<ControlRecord>();
            foreach (var id in s_windowOrder) foreach (var r in records) if (r.WindowId == id) ordered.Add(r);
            foreach (var r in records) if (!ordered.Contains(r)) ordered.Add(r);

            Func<string, string, bool>[] rules =
            {
                (have, want) => have == want,
                (have, want) => have.StartsWith(want, StringComparison.Ordinal),
                (have, want) => have.StartsWith(want, StringComparison.OrdinalIgnoreCase),
            };
            foreach (var rule in rules)
            {
                int armedWindow = int.MinValue;
                foreach (var r in ordered)
                {
                    if (anchor != null && r.PlainText.StartsWith(anchor, StringComparison.OrdinalIgnoreCase))
                    {
                        armedWindow = r.WindowId;
                        continue;
                    }
                    if (clickable && r.Kind != "button" && r.Kind != "toggle") continue;
                    if (anchor != null && armedWindow != r.WindowId) continue;
                    if (rule(r.PlainText, text)) return r;
                }
            }
            return null;
        }

        private static bool Same(ControlRecord a, ControlRecord b) => a != null && b != null && a.WindowId == b.WindowId && a.Index == b.Index;

        // ---------------------------------------------------------------- recording
        internal static ControlRecord Record(string kind, GUIContent content, Rect rect, bool? on)
        {
            content ??= GUIContent.none;
            var rec = new ControlRecord
            {
                Kind = kind,
                Text = content.text ?? "",
                PlainText = PlainText(content.text),
                Tooltip = content.tooltip ?? "",
                Enabled = enabled,
                On = on,
                Rect = rect,
                WindowId = s_win?.Id ?? 0,
                Window = s_win?.Title ?? "",
                Index = s_win != null ? s_win.Count++ : s_rootCount++,
            };
            s_records.Add(rec);
            if (Same(rec, s_pointTarget) && !string.IsNullOrEmpty(rec.Tooltip)) s_tooltip = rec.Tooltip;
            return rec;
        }

        /// <summary>True in the MouseUp pass for the clicked control (and uses the event).</summary>
        internal static bool TakeClick(ControlRecord rec)
        {
            var e = Event.current;
            if (s_pass != EventType.MouseUp || e == null || e.type != EventType.MouseUp || !rec.Enabled || !Same(rec, s_clickTarget)) return false;
            e.Use();
            s_clickDone = true;
            return true;
        }

        // ---------------------------------------------------------------- controls (absolute rects)
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("label", content, position, null);

        private static int s_textureDraws;
        /// <summary>Number of textures drawn in the current frame's passes so far.</summary>
        public static int TextureDrawCount => s_textureDraws;
        public static void DrawTexture(Rect position, Texture image)
        {
            if (image != null && s_pass == EventType.Repaint) s_textureDraws++;
        }

        // ---------------------------------------------------------------- windows
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent title, GUIStyle style)
        {
            if (!s_inPass || func == null) return clientRect;
            if (!s_windowOrder.Contains(id)) s_windowOrder.Insert(0, id);
            s_seen.Add(id);
            var outer = s_win;
            var e = Event.current;
            var savedMouse = e?.m_mousePosition ?? Vector2.zero;
            var ctx = new WindowCtx { Id = id, Rect = clientRect, Title = PlainText(title?.text), RecordStart = s_records.Count };
            s_win = ctx;
            bool savedEnabled = enabled;
            int savedGroups = GUILayout.GroupDepth;
            if (e != null) e.m_mousePosition = PointerFor(id);
            try
            {
                func(id);
            }
            finally
            {
                GUILayout.TrimGroups(savedGroups);
                enabled = savedEnabled;
                s_win = outer;
                if (e != null) e.m_mousePosition = savedMouse;
            }
            // The window's title: its own, else the first label drawn in it.
            string name = ctx.Title;
            if (string.IsNullOrEmpty(name))
                for (int i = ctx.RecordStart; i < s_records.Count; i++)
                    if (s_records[i].WindowId == id && s_records[i].Kind == "label" && s_records[i].PlainText.Length > 0) { name = s_records[i].PlainText; break; }
            for (int i = ctx.RecordStart; i < s_records.Count; i++)
                if (s_records[i].WindowId == id) s_records[i].Window = name ?? "";
            var result = clientRect;
            result.x += ctx.Drag.x;
            result.y += ctx.Drag.y;
            return result;
        }

        /// <summary>Moves the window being drawn by the pending drag (front window, MouseDrag pass).</summary>
        public static void DragWindow(Rect position)
        {
            var e = Event.current;
            if (s_win == null || s_pass != EventType.MouseDrag || s_dragDone || s_dragTarget != s_win.Id || e == null || e.type != EventType.MouseDrag) return;
            s_win.Drag = e.m_delta;
            s_dragDone = true;
            e.Use();
        }

        public static void BringWindowToFront(int windowID)
        {
            s_windowOrder.Remove(windowID);
            s_windowOrder.Insert(0, windowID);
        }
    }
}
