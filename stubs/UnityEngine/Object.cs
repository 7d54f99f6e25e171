// Stand-in for UnityEngine.Object (Unity engine): names, instance ids, Unity's "== null" for destroyed
// objects, deferred Destroy / DestroyImmediate, Instantiate (hierarchy clone with field remap, see
// Cloner.cs), FindObjectsOfType / FindObjectsByType and DontDestroyOnLoad.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's FindObjectsSortMode also has InstanceID. Here None is the only value, and
    /// FindObjectsByType ignores the mode.
    /// </summary>
    public enum FindObjectsSortMode { None = 0 }

    public partial class Object
    {
        private static int s_nextId = 1;
        // Bookkeeping of the stand-in (not copied by Instantiate).
        internal int m_instanceId;
        internal string m_name = "";
        internal bool m_destroyed;
        internal bool m_dontDestroyOnLoad;

        public Object() { m_instanceId = s_nextId++; }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) => m_name = value ?? "";

        public int GetInstanceID() => m_instanceId;

        public override string ToString() => m_destroyed ? "null" : $"{name} ({GetType().Name})";
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && m_destroyed);
        public override int GetHashCode() => m_instanceId;

        private static bool IsNullish(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNullish(a), bn = IsNullish(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNullish(o);

        // ---- destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNullish(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNullish(obj)) return;
            obj.DestroyNow();
        }
        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNullish(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity applies DontDestroyOnLoad only to root objects and warns for any other. This
            // stub instead marks the root of a child's hierarchy, and it marks the target too.
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
            target.m_dontDestroyOnLoad = true;
        }

        // ---- instantiate ----
        public static GameObject Instantiate(GameObject original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) => Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);

        // ---- find ----
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in EngineLoop.FindAll(typeof(T), false)) list.Add((T)o);
            return list.ToArray();
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
    }
}
