// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): a part attached to a
// GameObject; forwards name/transform and component lookup to its GameObject. Behaviour adds
// 'enabled'.

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        internal override string GetName() => m_gameObject != null ? m_gameObject.m_name : m_name;
        internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.m_name = value ?? ""; else m_name = value ?? ""; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);

        internal override void DestroyNow() => EngineLoop.DestroyComponentNow(this);
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        /// <summary>
        /// This stub only stores the flag; Unity also calls OnEnable or OnDisable when the object
        /// is active.
        /// </summary>
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isActiveAndEnabled => m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy;
    }
}
