// Stand-in for Unity's coroutine types (Unity engine): Coroutine and WaitForSeconds. A coroutine
// yields null (next frame), a WaitForSeconds or a nested IEnumerator. EngineLoop steps the running
// ones once per frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class WaitForSeconds
    {
        public float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class Coroutine
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        // When the top of the stack's WaitForSeconds ends.
        internal float m_waitUntilTime = float.NegativeInfinity;
        internal int m_lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        /// <summary>Runs the coroutine until its next wait; returns false once it has ended.</summary>
        internal bool Step()
        {
            if (m_done) return false;
            m_lastStepFrame = Time.frameCount;
            if (Time.time + 1e-4f < m_waitUntilTime) return true;
            m_waitUntilTime = float.NegativeInfinity;
            while (m_stack.Count > 0 && !m_done)
            {
                var top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return false;
                }
                if (m_done) return false;
                if (!more) { m_stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case null:
                        return true;
                    case WaitForSeconds w:
                        m_waitUntilTime = Time.time + w.m_Seconds;
                        return true;
                    case IEnumerator nested:
                        m_stack.Push(nested);
                        continue;
                    default: // any other value: next frame
                        return true;
                }
            }
            Finish();
            return false;
        }

        private void Finish()
        {
            m_done = true;
            m_owner?.m_coroutines.Remove(this);
        }
    }
}
