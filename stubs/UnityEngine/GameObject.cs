// Stand-in for the Unity engine (UnityEngine.GameObject): component list, active state, tags, AddComponent and the GetComponent family.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every live GameObject, in creation order (FindObjectOfType, tags, EngineLoop.Reset).
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Asset;     // a loaded prefab: outside the scene, never active in the hierarchy
        string m_Tag = "Untagged";

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Transform.m_Awoken = true;
            m_Components.Add(m_Transform);
            s_All.Add(this);
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get { return m_Transform; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf || m_Asset) return false;
                Transform p = m_Transform.m_Parent;
                return p == null || p.m_GameObject.activeInHierarchy;
            }
        }

        public string tag { get { return m_Tag; } set { m_Tag = value; } }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that no object carries gives null here, even when the tag is not defined;
            // Unity instead throws a UnityException for a tag that is not defined in its tag
            // manager.
            foreach (GameObject go in s_All)
                if (go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) Lifecycle.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        internal Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return MakeRectTransform();
            Component c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillEmptySerializedFields(c);
            AttachComponent(c);
            Lifecycle.OnComponentAdded(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        // Unity turns the Transform into a RectTransform when one is added (UI objects).
        internal RectTransform MakeRectTransform()
        {
            RectTransform rt = m_Transform as RectTransform;
            if (rt != null) return rt;
            Transform old = m_Transform;
            rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_Awoken = true;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children) child.m_Parent = rt;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            m_Components[0] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) return (T)(object)c;
            return default(T);
        }

        /// <summary>
        /// Internal in this stub, so game code cannot call it, whereas Unity's
        /// GetComponents&lt;T&gt;() is public.
        /// </summary>
        internal T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) found.Add((T)(object)c);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        // This object first, then its children depth first; inactive ones only when asked.
        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            // A loaded prefab is never active in the hierarchy, but its active parts are found, as in Unity.
            if (!includeInactive && !activeInHierarchy && !(m_ActiveSelf && m_Transform.Root().gameObject.m_Asset)) return;
            found.AddRange(GetComponents<T>());
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.m_GameObject.Collect(found, includeInactive);
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            DestroyTree();
            if (m_Transform.m_Parent != null) m_Transform.m_Parent.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
        }

        // Each component gets OnDisable (if enabled) and OnDestroy (if awoken), children after their parent.
        void DestroyTree()
        {
            foreach (Component c in m_Components.ToArray())
                if (!(c is Transform)) c.DestroyNow();
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.m_GameObject.DestroyTree();
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
            s_All.Remove(this);
        }
    }
}
