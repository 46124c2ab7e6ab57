// Stand-in for the Unity engine's scene manager (UnityEngine.SceneManagement): the list of loaded scene names; a scene's contents are engine data and are not loaded.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly string m_Name;

        internal Scene(string name) { m_Name = name; }

        public string name { get { return m_Name; } }
    }

    public static class SceneManager
    {
        class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public int frame;
            public AsyncOperation op;
        }

        // No scene is loaded until the player or a test loads one.
        static readonly List<string> s_Scenes = new List<string>();
        static readonly List<Pending> s_Pending = new List<Pending>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount { get { return s_Scenes.Count; } }

        public static Scene GetSceneAt(int index) { return new Scene(s_Scenes[index]); }

        // Done at the end of the frame after the one it is asked in; then sceneLoaded is raised.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_Pending.Add(new Pending { name = sceneName, mode = mode, frame = EngineLoop.FrameCount, op = op });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            s_Scenes.Remove(sceneName);
            return new AsyncOperation { m_IsDone = true };
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }

        internal static void EndOfFrame()
        {
            foreach (Pending p in s_Pending.ToArray())
            {
                if (EngineLoop.FrameCount <= p.frame) continue;
                s_Pending.Remove(p);
                if (p.mode == LoadSceneMode.Single) s_Scenes.Clear();
                s_Scenes.Add(p.name);
                p.op.m_IsDone = true;
                Debug.Log("Scene loaded: " + p.name);
                if (sceneLoaded == null) continue;
                foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
                {
                    try { handler(new Scene(p.name), p.mode); }
                    catch (System.Exception e) { Debug.LogException(e, null); }  // logged, as in Unity
                }
            }
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
        }
    }
}
