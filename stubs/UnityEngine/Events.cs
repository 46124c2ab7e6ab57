// Stand-in for the Unity engine's events (UnityEngine.Events): UnityEvent keeps its listeners and Invoke calls them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    public abstract class UnityEventBase
    {
        // The listeners in the order added. With no scene data, the listeners the scene's wiring adds stand in
        // for the inspector's persistent ones, so SetPersistentListenerState(index) switches the index-th one.
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        internal readonly List<UnityEventCallState> m_States = new List<UnityEventCallState>();

        internal void Add(Delegate call)
        {
            m_Calls.Add(call);
            m_States.Add(UnityEventCallState.RuntimeOnly);
        }

        internal void Remove(Delegate call)
        {
            int i = m_Calls.LastIndexOf(call);
            if (i < 0) return;
            m_Calls.RemoveAt(i);
            m_States.RemoveAt(i);
        }

        // The listeners to call now (a copy, so a listener may add or remove others).
        internal List<Delegate> Live()
        {
            List<Delegate> live = new List<Delegate>();
            for (int i = 0; i < m_Calls.Count; i++)
                if (m_States[i] != UnityEventCallState.Off) live.Add(m_Calls[i]);
            return live;
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
            m_States.Clear();
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index >= 0 && index < m_States.Count) m_States[index] = state;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void Invoke()
        {
            foreach (Delegate d in Live()) ((UnityAction)d)();
        }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Live()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
