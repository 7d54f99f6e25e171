// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script component whose messages (Awake,
// Start, Update, LateUpdate, OnGUI, OnDestroy) EngineLoop calls by name; Invoke / InvokeRepeating /
// IsInvoking by method name; coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal readonly List<InvokeEntry> m_invokes = new List<InvokeEntry>();
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        internal sealed partial class InvokeEntry
        {
            public string Method;
            public float Due;
            public float Repeat; // < 0: once
        }

        // ---- invoke ----
        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new InvokeEntry { Method = methodName, Due = Time.time + System.Math.Max(0f, time), Repeat = -1f });
        }
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new InvokeEntry { Method = methodName, Due = Time.time + System.Math.Max(0f, time), Repeat = System.Math.Max(0f, repeatRate) });
        }
        public bool IsInvoking(string methodName) => m_invokes.Exists(e => e.Method == methodName);

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            var co = new Coroutine(this, routine);
            // Unity logs the same error but returns null. This stub returns a Coroutine that is
            // already marked done, so a null test on the result gives the opposite answer to
            // Unity.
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
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.m_done = true;
            m_coroutines.Remove(routine);
        }
        public void StopAllCoroutines()
        {
            foreach (var co in m_coroutines) co.m_done = true;
            m_coroutines.Clear();
        }
    }
}
