// Stand-in for UnityEngine.GameObject (Unity engine): a named object with a Transform and components,
// active/inactive state (activeInHierarchy follows the parents), layer, component lookup by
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

        public GameObject(string name)
        {
            m_name = name ?? "";
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.Register(this);
        }

        public Transform transform => m_transform;
        /// <summary>
        /// This stub keeps any int; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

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

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Descendants(includeInactive)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            foreach (var go in Descendants(includeInactive))
                foreach (var c in go.m_components) if (!c.m_destroyed && c is T t) l.Add(t);
            return l.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (var go in Ancestors(includeInactive)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default;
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

        internal override void DestroyNow() => EngineLoop.DestroyGameObjectNow(this);
    }
}
