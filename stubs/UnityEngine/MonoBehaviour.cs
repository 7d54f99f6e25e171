// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script component whose messages (Awake,
// OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, ...) EngineLoop calls by name;
// Invoke / InvokeRepeating / CancelInvoke / IsInvoking by method name; coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal bool m_onEnabled; // OnEnable called and OnDisable not yet
        internal readonly List<InvokeEntry> m_invokes = new List<InvokeEntry>();
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        internal sealed partial class InvokeEntry
        {
            public string Method;
            public float Due;
            public float Repeat; // < 0: once
        }

        public bool useGUILayout { get; set; } = true;

        // ---- invoke ----
        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new InvokeEntry { Method = methodName, Due = Time.time + System.Math.Max(0f, time), Repeat = -1f });
        }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new InvokeEntry { Method = methodName, Due = Time.time + System.Math.Max(0f, time), Repeat = System.Math.Max(0f, repeatRate) });
        }
        public void CancelInvoke() => m_invokes.Clear();
        public void CancelInvoke(string methodName) => m_invokes.RemoveAll(e => e.Method == methodName);
        public bool IsInvoking() => m_invokes.Count > 0;
        public bool IsInvoking(string methodName) => m_invokes.Exists(e => e.Method == methodName);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            var co = new Coroutine(this, routine);
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                co.m_done = true;
                return co;
            }
            m_coroutines.Add(co);
            co.Step(); // runs up to the first yield right away, as Unity does
            return co;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var r = EngineLoop.CallMessage(this, methodName, null) as IEnumerator;
            return r != null ? StartCoroutine(r) : null;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.m_done = true;
            m_coroutines.Remove(routine);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in m_coroutines.ToArray())
                if (co.m_root == routine) StopCoroutine(co);
        }
        public void StopAllCoroutines()
        {
            foreach (var co in m_coroutines) co.m_done = true;
            m_coroutines.Clear();
        }

        public static void print(object message) => Debug.Log(message);
    }
}
