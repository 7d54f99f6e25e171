// Stand-in for UnityEngine.GameObject (Unity engine): a named object with a Transform and components,
// active/inactive state (activeInHierarchy follows the parents), layer and tag, component lookup by
// type or interface on itself, its children or its parents.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name ?? "";
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.Register(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        // Used by the cloner: no Transform creation side effects beyond the object itself.
        internal GameObject(string name, bool forClone)
        {
            m_name = name ?? "";
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.Register(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool isStatic { get; set; }

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            var before = EngineLoop.SnapshotActive(this);
            m_activeSelf = value;
            EngineLoop.ApplyActivation(this, before);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_transform;
            foreach (var req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var rt = ((RequireComponent)req).m_Type0;
                if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is Collider col) Physics.Register(col);
            EngineLoop.OnComponentAdded(c);
            return c;
        }
        internal void AttachClonedComponent(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is Collider col) Physics.Register(col);
        }

        public T GetComponent<T>() { foreach (var c in m_components) if (!c.m_destroyed && c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in m_components) if (!c.m_destroyed && c.GetType().Name == type) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in m_components) if (!c.m_destroyed && c is T t) results.Add(t); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) l.Add(c); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Descendants(includeInactive)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var go in Descendants(includeInactive)) { var c = go.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var go in Descendants(includeInactive))
                foreach (var c in go.m_components) if (!c.m_destroyed && c is T t) results.Add(t);
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            foreach (var go in Descendants(includeInactive))
                foreach (var c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (var go in Ancestors(includeInactive)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (var go in Ancestors(includeInactive)) { var c = go.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            foreach (var go in Ancestors(includeInactive))
                foreach (var c in go.m_components) if (!c.m_destroyed && c is T t) l.Add(t);
            return l.ToArray();
        }

        /// <summary>This object and every descendant, depth first (skipping inactive ones unless asked).</summary>
        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (m_destroyed) yield break;
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<GameObject>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                yield return go;
                var kids = go.m_transform.m_children;
                for (int i = kids.Count - 1; i >= 0; i--)
                {
                    var k = kids[i].m_gameObject;
                    if (k.m_destroyed) continue;
                    if (!includeInactive && !k.m_activeSelf) continue;
                    stack.Push(k);
                }
            }
        }

        internal IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                var go = t.m_gameObject;
                if (go.m_destroyed) yield break;
                if (!includeInactive && !go.activeInHierarchy) continue;
                yield return go;
            }
        }

        // ---- messages / lookup ----
        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && !c.m_destroyed) EngineLoop.CallMessage(mb, methodName, value);
        }

        public static GameObject Find(string name)
        {
            foreach (var go in EngineLoop.AllGameObjects())
                if (go.activeInHierarchy && go.m_name == name) return go;
            return null;
        }

        internal override void DestroyNow() => EngineLoop.DestroyGameObjectNow(this);
    }
}
