// Stand-in for the Unity engine's coroutines (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate): run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class CustomYieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame() { }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
        public WaitForFixedUpdate() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        // What it waits for: the frame it may resume in, a game time, the end of a frame, or another coroutine.
        int m_ResumeFrame;
        float m_ResumeTime;
        bool m_WaitEndOfFrame;
        Coroutine m_WaitFor;

        Coroutine() { }

        // Runs the routine at once up to its first yield, as Unity does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            s_Running.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            m_Done = true;
            s_Running.Remove(this);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (c.m_Owner == owner) c.Stop();
        }

        void Step()
        {
            bool more;
            try
            {
                more = m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, m_Owner);
                more = false;
            }
            if (m_Done) return;
            if (!more)
            {
                // A coroutine waiting for this one goes on in the same frame.
                Stop();
                foreach (Coroutine c in s_Running.ToArray())
                    if (c.m_WaitFor == this && !c.m_Done) c.Step();
                return;
            }
            object y = m_Routine.Current;
            m_ResumeFrame = EngineLoop.FrameCount + 1;
            m_ResumeTime = 0f;
            m_WaitEndOfFrame = false;
            m_WaitFor = null;
            if (y is WaitForSeconds) m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
            else if (y is WaitForEndOfFrame) { m_WaitEndOfFrame = true; m_ResumeFrame = EngineLoop.FrameCount; }
            else if (y is Coroutine) m_WaitFor = (Coroutine)y;
            else if (y is IEnumerator) m_WaitFor = Start(m_Owner, (IEnumerator)y);
        }

        bool Ready(bool endOfFrame)
        {
            if (m_WaitEndOfFrame != endOfFrame) return false;
            if (EngineLoop.FrameCount < m_ResumeFrame) return false;
            if (m_WaitFor != null) return m_WaitFor.m_Done;
            return Time.time >= m_ResumeTime;
        }

        // Resumes every coroutine whose wait is over (endOfFrame: the WaitForEndOfFrame ones).
        internal static void RunAll(bool endOfFrame)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (!c.m_Done && c.Ready(endOfFrame)) c.Step();
        }
    }
}
