// Stand-in for the Unity engine's serializer as Instantiate and AddComponent use it: deep copy of a GameObject tree, and empty serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Skip = new object();

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject src = original as GameObject;
            if (original is Component) src = (original as Component).gameObject;
            if (src == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> originals = new List<Component>();
            GameObject root = CopyTree(src, map, originals);
            root.name = src.name + "(Clone)";
            root.m_ActiveSelf = false;
            foreach (Component c in originals) CopyFields(c, (Component)map[c], map);
            Transform rt = root.transform;
            // Only the world position is carried over, and the rotation stays the original's local
            // one. Unity's Instantiate gives the clone the original's world rotation too, here and
            // when worldPositionStays is set.
            if (parent == null) rt.m_LocalPosition = src.transform.position;
            else rt.SetParent(parent, worldPositionStays);
            if (parent != null && worldPositionStays) rt.position = src.transform.position;
            foreach (Component c in originals)
                if (!(c is Transform)) Lifecycle.Register((Component)map[c]);
            root.m_ActiveSelf = src.m_ActiveSelf;
            if (root.activeInHierarchy) Lifecycle.ActiveChanged(root, true);
            return (T)map[original];
        }

        // New GameObjects and blank components for the tree; fields are filled afterwards, when every copy exists.
        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<Component> originals)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform);
            go.tag = src.tag;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            Transform t = go.transform, st = src.transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalScale = st.m_LocalScale;
            t.m_LocalRotation = st.m_LocalRotation;
            map[st] = t;
            originals.Add(st);
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Behaviour b = copy as Behaviour;
                if (b != null) b.m_Enabled = ((Behaviour)c).m_Enabled;
                go.AttachComponent(copy);
                map[c] = copy;
                originals.Add(c);
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, originals);
                childCopy.transform.m_Parent = t;
                t.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // Fields the serializer keeps: public or [SerializeField] ones (every field of a stand-in type), not readonly or [NonSerialized].
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.DeclaringType.Assembly == typeof(Object).Assembly;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    object v = CopyValue(f.GetValue(src), map, 0);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            // A null stays null, even in a field of a [Serializable] class type. Unity's
            // serializer does not keep null there and makes a new instance.
            if (v == null) return null;
            Object o = v as Object;
            if (o != null)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (depth > 10) return Skip;
            // The copy gets a fresh, empty event, so listeners set in the inspector are lost.
            // Unity's Instantiate copies an event's persistent calls.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true);
            if (v is Delegate) return Skip;
            if (v is Array)
            {
                Array a = (Array)v;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, depth + 1);
                    if (e == Skip) return Skip;
                    copy.SetValue(e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    object e = CopyValue(item, map, depth + 1);
                    if (e == Skip) return Skip;
                    copy.Add(e);
                }
                return copy;
            }
            bool userType = t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
            // Any other struct, such as a game struct without [Serializable], is copied whole.
            // Unity's serializer leaves such fields out, so a real clone keeps their default
            // value.
            if (t.IsValueType && !userType && t.Assembly != typeof(Object).Assembly) return v;
            if (!userType && !(t.IsValueType && t.Assembly == typeof(Object).Assembly)) return Skip;
            // A [Serializable] class or struct: copied by value, field by field.
            object result = t.IsValueType ? v : (t.GetConstructor(Fields | BindingFlags.Instance, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t));
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    object fv = CopyValue(f.GetValue(v), map, depth + 1);
                    if (fv != Skip) f.SetValue(result, fv);
                }
            return result;
        }

        // Unity's serializer leaves serialized list, array and string fields empty rather than null; a list or array only
        // of an element type it serializes: primitive, string, enum, an engine object or value type, or [Serializable].
        static bool SerializedElement(Type t)
        {
            return t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == typeof(Object).Assembly) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void FillEmptySerializedFields(Component c)
        {
            for (Type t = c.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                    if (f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray && SerializedElement(ft.GetElementType())) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && SerializedElement(ft.GetGenericArguments()[0])) f.SetValue(c, Activator.CreateInstance(ft));
                }
        }
    }
}
