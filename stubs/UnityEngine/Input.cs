// Stand-in for UnityEngine.Input (Unity engine): keyboard, mouse buttons and wheel.
// Host hooks (take effect at the start of the next EngineLoop.Frame):
//   Input.PressKey(KeyCode)  - down that frame (GetKeyDown and GetKey true), GetKeyUp the frame after;
//     pressed again the next frame, it is a new press (down and up that frame)
//   Input.PressMouse(int button) - mouse button 0/1/2 clicked for one frame (also KeyCode.Mouse0..)
//   Input.Scroll(float delta) - mouse wheel delta for one frame (mouseScrollDelta.y)
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> s_queued = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static float s_queuedScroll, s_scroll;

        public static Vector2 mouseScrollDelta => new Vector2(0f, s_scroll);

        // ---- host hooks ----
        public static void PressKey(KeyCode key) => s_queued.Add(key);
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
                else { s_down.Add(k); s_up.Add(k); }
            }
            s_held.UnionWith(s_queued);
            foreach (var k in prev) if (!s_held.Contains(k)) s_up.Add(k);
            s_queued.Clear();
            s_scroll = s_queuedScroll;
            s_queuedScroll = 0f;
        }

        // ---- queries ----
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    }
}
