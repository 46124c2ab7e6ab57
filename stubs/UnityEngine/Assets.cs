// Stand-in for the Unity engine's assets (Resources, ResourceRequest, AsyncOperation, ScriptableObject, Sprite, Texture, Material, AudioClip, AnimationCurve, WWW): blank placeholders, no files and no network.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;

        public bool isDone { get { return m_IsDone; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    // Prefabs and art are not in the sources: a load answers a blank placeholder named after the path's last part.
    public static class Resources
    {
        // Loading the same path again answers the same asset, as in Unity.
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object cached;
            string key = typeof(T).FullName + ":" + path;
            if (s_Loaded.TryGetValue(key, out cached) && cached != null) return (T)cached;
            T asset = Create<T>(path);
            s_Loaded[key] = asset;
            return asset;
        }

        internal static void Clear() { s_Loaded.Clear(); }

        static T Create<T>(string path) where T : Object
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T)))
            {
                // A prefab: a GameObject outside the scene, so its components do not run until it is instantiated.
                GameObject go = new GameObject(name);
                go.m_Asset = true;
                if (typeof(T) == typeof(GameObject)) return go as T;
                return go.AddComponent(typeof(T)) as T;
            }
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return asset;
        }

        // No folder holds any asset.
        public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest { m_Asset = Load<T>(path), m_IsDone = true };
        }

        public static void UnloadAsset(Object assetToUnload) { }
    }

    public class ScriptableObject : Object { }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public sealed class Texture2D : Texture
    {
        internal Texture2D() { }
    }

    public sealed class Sprite : Object
    {
        Rect m_Rect;
        Vector2 m_Pivot;

        internal Sprite() { }

        public Rect rect { get { return m_Rect; } }

        // In pixels, from the sprite's bottom left corner.
        public Vector2 pivot { get { return m_Pivot; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.name = texture.name;
            s.m_Rect = rect;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return s;
        }
    }

    public class Material : Object { }

    public sealed class AudioClip : Object
    {
        internal float m_Length;

        internal AudioClip() { }

        public float length { get { return m_Length; } }
    }

    // A straight line from (0,0) to (1,1) (the curves are set in the inspector).
    public class AnimationCurve
    {
        public float Evaluate(float time) { return Mathf.Clamp01(time); }
    }

    // There is no network: done at once, with an error.
    public sealed class WWW : CustomYieldInstruction
    {
        public WWW(string url) { Debug.Log("WWW " + url + ": no network"); }

        public string error { get { return "Cannot connect to destination host (no network)"; } }
        public string text { get { return ""; } }
        public Texture2D texture { get { return null; } }
    }
}
