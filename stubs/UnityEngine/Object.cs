// Stand-in for the Unity engine (UnityEngine.Object): identity, Unity's fake null, Destroy, DontDestroyOnLoad, FindObjectOfType and Instantiate (the copying is in Cloner.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string m_Name;
        internal bool m_Destroyed;
        internal bool m_DontDestroy;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// The short type name is used here; Unity prints the full name, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        // Destroyed at the end of the frame, or after t seconds of game time.
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub; Unity refuses to destroy an
        /// asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        /// <summary>
        /// This stub marks the target's root GameObject as well; Unity only logs a warning for a
        /// GameObject that is not a root.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject;
            if (target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.Root().gameObject.m_DontDestroy = true;
            target.m_DontDestroy = true;
        }

        // Looks among the components (or GameObjects) of active GameObjects.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (go is T) return go as T;
                foreach (Component c in go.m_Components)
                    if (c is T && !c.m_Destroyed) return c as T;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Clone(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return Cloner.Clone(original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Cloner.Clone(original, null, false);
            Transform t = clone is GameObject ? (clone as GameObject).transform : clone is Component ? (clone as Component).transform : null;
            if (t != null) { t.position = position; t.localRotation = rotation; }
            return clone;
        }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
    }
}
