// Stand-in for Unity's coroutine types (Unity engine): Coroutine, YieldInstruction, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, WaitUntil,
// WaitWhile. A coroutine yields null (next frame), a WaitForSeconds, a nested IEnumerator, or another
// Coroutine (waits until it ends). EngineLoop steps the running ones once per frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        public float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        /// <summary>Frames this instruction has kept its coroutine waiting (Reset zeroes it).</summary>
        public int waitedFrames;
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext()
        {
            bool wait = keepWaiting;
            if (wait) waitedFrames++;
            return wait;
        }
        public void Reset() => waitedFrames = 0;
    }

    public sealed partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime;
        private float m_until = -1f;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1f;
                return false;
            }
        }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        // What the top of the stack waits for.
        internal float m_waitUntilTime = float.NegativeInfinity;
        internal Coroutine m_waitFor;
        internal int m_lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        public bool IsDone => m_done;

        /// <summary>Runs the coroutine until its next wait; returns false once it has ended.</summary>
        internal bool Step()
        {
            if (m_done) return false;
            m_lastStepFrame = Time.frameCount;
            if (m_waitFor != null)
            {
                if (!m_waitFor.m_done) return true;
                m_waitFor = null;
            }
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
                    case Coroutine c:
                        if (!c.m_done) { m_waitFor = c; return true; }
                        continue;
                    case IEnumerator nested: // nested routine or CustomYieldInstruction
                        m_stack.Push(nested);
                        if (nested is CustomYieldInstruction) return true;
                        continue;
                    default: // WaitForEndOfFrame, WaitForFixedUpdate and any other value: next frame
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
