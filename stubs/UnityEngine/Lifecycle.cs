// Stand-in for the Unity engine's message dispatch: Awake, OnEnable, Start, Update, OnDisable, OnDestroy... found by name through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        // Every live MonoBehaviour, in the order they were added (the order Update runs in).
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        // Enabled components waiting for their Start.
        internal static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();

        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        // Walks up the base types (private methods of base classes too), as Unity does; stops at MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.FullName + "::" + name + "/" + parameters;
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) { found = m; break; }
            s_Methods[key] = found;
            return found;
        }

        // Calls the message if the component declares it; an exception is logged and the frame goes on, as in Unity.
        internal static object Send(Component c, string message, params object[] args)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return null;
            MethodInfo m = FindMethod(c.GetType(), message, args.Length);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(c, args.Length == 0 ? null : args);
                if (result is IEnumerator && message == "Start") mb.StartCoroutine((IEnumerator)result);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, c);
                return null;
            }
        }

        internal static void Register(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) s_Behaviours.Add(mb);
        }

        internal static void OnComponentAdded(Component c)
        {
            Register(c);
            if (c.m_GameObject.activeInHierarchy) Activate(c);
        }

        // Awake once, then OnEnable when the component is enabled; Start is queued for the next frame.
        static void Activate(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b == null || c.m_EnableCalled || !b.isActiveAndEnabled) return;
            c.m_EnableCalled = true;
            Send(c, "OnEnable");
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !mb.m_Started && !s_PendingStart.Contains(mb)) s_PendingStart.Add(mb);
        }

        static void Deactivate(Component c)
        {
            if (c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                Send(c, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_GameObject == null || !b.m_GameObject.activeInHierarchy || b.m_Destroyed) return;
            if (b.m_Enabled) Activate(b); else Deactivate(b);
        }

        // The GameObject's activeInHierarchy changed: walk it and the children that follow it.
        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || go.activeInHierarchy != active) continue;
                if (active) Activate(c);
                else
                {
                    Deactivate(c);
                    if (c is MonoBehaviour) Coroutine.StopAll((MonoBehaviour)c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && !child.m_Destroyed && go.activeInHierarchy == active)
                    ActiveChanged(child.m_GameObject, active);
        }

        internal static void OnComponentDestroyed(Component c)
        {
            Deactivate(c);
            if (c.m_Awoken) Send(c, "OnDestroy");
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            Coroutine.StopAll(mb);
            s_Behaviours.Remove(mb);
            s_PendingStart.Remove(mb);
        }

        // Start for the components enabled since the last frame, including any that those Starts add.
        internal static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                MonoBehaviour mb = s_PendingStart[0];
                s_PendingStart.RemoveAt(0);
                if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                Send(mb, "Start");
            }
        }

        // Update, LateUpdate, FixedUpdate, OnGUI: on every started, active and enabled behaviour.
        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.isActiveAndEnabled) Send(mb, message);
        }

        internal static void Clear()
        {
            s_Behaviours.Clear();
            s_PendingStart.Clear();
        }
    }
}
