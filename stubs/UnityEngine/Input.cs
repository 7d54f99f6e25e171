// Stand-in for UnityEngine.Input (Unity engine): keyboard, mouse buttons, wheel and mouse position.
// Host hooks (take effect at the start of the next EngineLoop.Frame):
//   Input.PressKey(KeyCode)  - down that frame (GetKeyDown and GetKey true), GetKeyUp the frame after;
//     pressed again the next frame, it is a new press (down and up that frame)
//   Input.HoldKey(KeyCode) / Input.ReleaseKey(KeyCode) - keep a key held over several frames
//   Input.PressMouse(int button) - mouse button 0/1/2 clicked for one frame (also KeyCode.Mouse0..)
//   Input.Scroll(float delta) - mouse wheel delta for one frame (mouseScrollDelta.y, "Mouse ScrollWheel")
//   Input.mousePosition is settable (screen pixels, origin bottom-left).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> s_queued = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_holding = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static float s_queuedScroll, s_scroll;

        public static Vector3 mousePosition { get; set; } = new Vector3(960f, 540f, 0f);
        public static Vector2 mouseScrollDelta => new Vector2(0f, s_scroll);
        public static bool anyKey => s_held.Count > 0;
        public static bool anyKeyDown => s_down.Count > 0;
        public static bool mousePresent => true;
        public static string inputString { get; private set; } = "";

        // ---- host hooks ----
        public static void PressKey(KeyCode key) => s_queued.Add(key);
        public static void HoldKey(KeyCode key) { s_holding.Add(key); s_queued.Add(key); }
        public static void ReleaseKey(KeyCode key) => s_holding.Remove(key);
        public static void PressMouse(int button) => s_queued.Add(KeyCode.Mouse0 + button);
        public static void Scroll(float delta) => s_queuedScroll += delta;

        internal static void BeginFrame()
        {
            var prev = new HashSet<KeyCode>(s_held);
            s_down.Clear();
            s_held.Clear();
            s_up.Clear();
            foreach (var k in s_queued)
            {
                if (!prev.Contains(k)) s_down.Add(k);
                // Pressed again right after a one-frame press: released and pressed between frames.
                else if (!s_holding.Contains(k)) { s_down.Add(k); s_up.Add(k); }
            }
            s_held.UnionWith(s_queued);
            s_held.UnionWith(s_holding);
            foreach (var k in prev) if (!s_held.Contains(k)) s_up.Add(k);
            var sb = new System.Text.StringBuilder();
            foreach (var k in s_down)
                if ((int)k >= 32 && (int)k < 127) sb.Append((char)k);
                else if (k == KeyCode.Return || k == KeyCode.KeypadEnter) sb.Append('\n');
            inputString = sb.ToString();
            s_queued.Clear();
            s_scroll = s_queuedScroll;
            s_queuedScroll = 0f;
        }

        internal static void ResetAll()
        {
            s_queued.Clear(); s_holding.Clear(); s_down.Clear(); s_held.Clear(); s_up.Clear();
            s_scroll = s_queuedScroll = 0f;
        }

        // ---- queries ----
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetKeyDown(string name) => TryParse(name, out var k) && GetKeyDown(k);
        public static bool GetKey(string name) => TryParse(name, out var k) && GetKey(k);
        public static bool GetKeyUp(string name) => TryParse(name, out var k) && GetKeyUp(k);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? s_scroll * 0.1f : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        private static bool TryParse(string name, out KeyCode key)
        {
            key = KeyCode.None;
            if (string.IsNullOrEmpty(name)) return false;
            if (name.Length == 1) { key = (KeyCode)char.ToLowerInvariant(name[0]); return true; }
            return System.Enum.TryParse(name.Replace(" ", ""), true, out key);
        }
    }
}
