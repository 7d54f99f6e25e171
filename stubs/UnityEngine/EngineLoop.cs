// Stand-in for Unity's player loop (Unity engine), the host hook that drives the stand-in engine.
// EngineLoop.Frame() runs one frame of fixed dt (DeltaTime = 0.05 s, simulated time):
//   1. advance Time (time, deltaTime, frameCount, realtimeSinceStartup), Input.BeginFrame
//   2. Start (once, before the first Update of an active and enabled MonoBehaviour)
//   3. Update
//   4. due Invoke / InvokeRepeating calls, then coroutines (each resumed at most once per frame)
//   5. LateUpdate
//   6. OnGUI passes (GUI.RunOnGUIPasses: Layout, MouseUp if a click is pending, Repaint)
//   7. deferred Object.Destroy (OnDestroy).
// Awake runs when a component becomes active in the hierarchy (at AddComponent or Instantiate if the
// object is active, else at activation). Messages are found by name by reflection on any
// MonoBehaviour (public or private, inherited). Exceptions thrown by a message are logged through
// Debug.LogException and the loop goes on, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>Simulated seconds per frame.</summary>
        public static float DeltaTime = 0.05f;

        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float due)> s_pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Runs frames until 'seconds' of simulated time have passed (at least one frame).</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / DeltaTime - 1e-4));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.Advance(DeltaTime);
            Input.BeginFrame();
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_gameObjects.RemoveAll(g => g.m_destroyed);

            RunStarts();
            // Unlike Unity, this loop never calls FixedUpdate or any physics message, so a
            // behaviour's FixedUpdate never runs here.
            foreach (var b in s_behaviours.ToArray())
                if (b.m_started && b.isActiveAndEnabled) CallMessage(b, "Update", null);

            RunInvokes();
            RunCoroutines();

            foreach (var b in s_behaviours.ToArray())
                if (b.m_started && b.isActiveAndEnabled) CallMessage(b, "LateUpdate", null);

            var guis = new List<MonoBehaviour>();
            foreach (var b in s_behaviours)
                if (b.isActiveAndEnabled && FindMethod(b.GetType(), "OnGUI", 0) != null) guis.Add(b);
            GUI.RunOnGUIPasses(guis);

            RunDestroys();
        }

        private static void RunStarts()
        {
            // Start may create new behaviours; their Start runs in the same pass.
            for (int guard = 0; guard < 16; guard++)
            {
                bool any = false;
                foreach (var b in s_behaviours.ToArray())
                {
                    if (b.m_started || !b.m_awoken || !b.isActiveAndEnabled) continue;
                    b.m_started = true;
                    any = true;
                    CallMessage(b, "Start", null);
                }
                if (!any) break;
            }
        }

        private static void RunInvokes()
        {
            float now = Time.time;
            foreach (var b in s_behaviours.ToArray())
            {
                if (b.m_destroyed || b.m_invokes.Count == 0) continue;
                foreach (var e in b.m_invokes.ToArray())
                {
                    if (b.m_destroyed) break;
                    if (e.Due > now + 1e-5f || !b.m_invokes.Contains(e)) continue;
                    if (e.Repeat < 0f) b.m_invokes.Remove(e);
                    else
                    {
                        e.Due = e.Repeat > 0f ? e.Due + e.Repeat : now;
                        if (e.Due <= now + 1e-5f) e.Due = now + DeltaTime * 0.5f; // at most once per frame
                    }
                    CallMessage(b, e.Method, null);
                }
            }
        }

        private static void RunCoroutines()
        {
            int frame = Time.frameCount;
            foreach (var b in s_behaviours.ToArray())
            {
                if (b.m_destroyed || b.m_coroutines.Count == 0) continue;
                foreach (var co in b.m_coroutines.ToArray())
                    if (!co.m_done && co.m_lastStepFrame != frame) co.Step();
            }
        }

        private static void RunDestroys()
        {
            float now = Time.time;
            for (int guard = 0; guard < 8 && s_pendingDestroy.Count > 0; guard++)
            {
                var due = s_pendingDestroy.FindAll(p => p.due <= now + 1e-5f);
                if (due.Count == 0) break;
                s_pendingDestroy.RemoveAll(p => p.due <= now + 1e-5f);
                foreach (var p in due)
                    if (!p.obj.m_destroyed) p.obj.DestroyNow();
            }
        }

        // ---------------------------------------------------------------- registry
        internal static void Register(GameObject go) => s_gameObjects.Add(go);
        internal static void RegisterBehaviour(MonoBehaviour b) => s_behaviours.Add(b);

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            bool wantGo = type.IsAssignableFrom(typeof(GameObject)) && type != typeof(object);
            foreach (var go in s_gameObjects)
            {
                if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (wantGo) { result.Add(go); if (type == typeof(GameObject)) continue; }
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            return result;
        }

        // ---------------------------------------------------------------- messages
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_methods.TryGetValue(key, out var m)) return m;
            m = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argCount && !mi.IsGenericMethodDefinition) { m = mi; break; }
                if (m != null) break;
            }
            s_methods[key] = m;
            return m;
        }

        /// <summary>Calls a message by name (no argument, or one when 'arg' is given) if the behaviour has it.</summary>
        public static object CallMessage(MonoBehaviour b, string name, object arg)
        {
            if (b is null || b.m_destroyed) return null;
            var m = arg != null ? FindMethod(b.GetType(), name, 1) ?? FindMethod(b.GetType(), name, 0) : FindMethod(b.GetType(), name, 0);
            if (m == null) return null;
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---------------------------------------------------------------- activation
        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            if (c.m_gameObject.activeInHierarchy) Awaken(c);
        }

        private static void Awaken(Component c)
        {
            if (c.m_awoken || c.m_destroyed) return;
            c.m_awoken = true;
            // Only Awake is sent here. In Unity, a component that becomes active and enabled also
            // gets OnEnable right after Awake, and gets OnDisable when it is deactivated. This
            // stub sends neither, not here, in ApplyActivation or on destroy.
            if (c is MonoBehaviour mb) CallMessage(mb, "Awake", null);
        }

        internal static HashSet<GameObject> SnapshotActive(GameObject root)
        {
            var set = new HashSet<GameObject>();
            foreach (var go in root.Descendants(false)) set.Add(go);
            return set;
        }

        /// <summary>Awakes the objects under root that became active; stops the coroutines of those that became inactive.</summary>
        internal static void ApplyActivation(GameObject root, HashSet<GameObject> before)
        {
            foreach (var go in new List<GameObject>(root.Descendants(true)))
            {
                if (go.m_destroyed) continue;
                bool was = before.Contains(go), now = go.activeInHierarchy;
                if (was == now) continue;
                foreach (var c in go.m_components.ToArray())
                {
                    if (c.m_destroyed || go.m_destroyed) continue;
                    if (now)
                    {
                        if (!go.activeInHierarchy) break;
                        Awaken(c);
                    }
                    else if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
        }

        // ---------------------------------------------------------------- destroy
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject."); return; }
            s_pendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void DestroyGameObjectNow(GameObject root)
        {
            if (root == null || root.m_destroyed) return;
            var all = new List<GameObject>();
            var stack = new Stack<GameObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                if (g.m_destroyed) continue;
                all.Add(g);
                foreach (var k in g.m_transform.m_children) stack.Push(k.m_gameObject);
            }
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) CallMessage(mb, "OnDestroy", null);
            foreach (var g in all)
            {
                foreach (var c in g.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour mb) { mb.m_invokes.Clear(); mb.StopAllCoroutines(); }
                }
                g.m_destroyed = true;
            }
            root.m_transform.m_parent?.m_children.Remove(root.m_transform);
        }

        internal static void DestroyComponentNow(Component c)
        {
            if (c.m_destroyed) return;
            if (c is Transform) { DestroyGameObjectNow(c.m_gameObject); return; }
            if (c is MonoBehaviour mb)
            {
                if (mb.m_awoken) CallMessage(mb, "OnDestroy", null);
                mb.m_invokes.Clear();
                mb.StopAllCoroutines();
            }
            c.m_destroyed = true;
            c.m_gameObject?.m_components.Remove(c);
        }
    }
}
