// Stand-in for the Unity engine's player loop: the player and the tests call RunFrame to run one frame of the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class Timed
        {
            public float time;
            public Object target;      // destroyed at that time
            public MonoBehaviour owner; // or: owner.method called at that time
            public string method;
        }

        static readonly List<Timed> s_Timed = new List<Timed>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static List<Action> s_Next = new List<Action>();
        static int s_FrameCount;

        public static event Action OnReset;

        // null: PlayerPrefs are not persisted (tests); the player sets a path.
        public static string PrefsFile;

        public static int FrameCount { get { return s_FrameCount; } }

        // The exceptions that game code threw during frames (logged and swallowed, as in Unity).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        // One frame: scheduled actions, Start, FixedUpdate, Update, coroutines and Invoke timers, LateUpdate, OnGUI, end of frame, the destroy queue.
        public static void RunFrame()
        {
            s_FrameCount++;
            if (s_FrameCount > 1) Time.Advance();
            List<Action> next = s_Next;
            s_Next = new List<Action>();
            foreach (Action a in next)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e, null); }  // logged, and the frame goes on, as in Unity
            }
            Lifecycle.RunStarts();
            Lifecycle.Broadcast("FixedUpdate");
            Lifecycle.Broadcast("Update");
            RunTimers();
            Coroutine.RunAll(false);
            Lifecycle.Broadcast("LateUpdate");
            Lifecycle.Broadcast("OnGUI");
            Coroutine.RunAll(true);
            SceneManagement.SceneManager.EndOfFrame();
            while (s_DestroyQueue.Count > 0)
            {
                Object o = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                Object.DestroyImmediate(o);
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        // Runs frames until done() answers true (checked before each frame) or maxFrames have run.
        public static bool RunUntil(Func<bool> done, int maxFrames = 20000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
            }
            return done();
        }

        public static void NextFrame(Action a) { s_Next.Add(a); }

        // Destroys every object and clears scenes, schedules, Time, PlayerPrefs (in memory) and the Random seed.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
                if (go && go.transform.parent == null) Object.DestroyImmediate(go);
            GameObject.s_All.Clear();
            Lifecycle.Clear();
            Coroutine.s_Running.Clear();
            s_Timed.Clear();
            s_DestroyQueue.Clear();
            s_Next = new List<Action>();
            s_FrameCount = 0;
            Exceptions.Clear();
            Time.Reset();
            PlayerPrefs.Clear();
            Resources.Clear();
            Random.InitState(0);
            SceneManagement.SceneManager.Reset();
            if (OnReset != null) OnReset();
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t <= 0f) { if (!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj); }
            else s_Timed.Add(new Timed { time = Time.time + t, target = obj });
        }

        internal static void QueueInvoke(MonoBehaviour owner, string method, float t)
        {
            s_Timed.Add(new Timed { time = Time.time + t, owner = owner, method = method });
        }

        static void RunTimers()
        {
            foreach (Timed t in s_Timed.ToArray())
            {
                if (Time.time < t.time) continue;
                s_Timed.Remove(t);
                if (t.target != null) QueueDestroy(t.target, 0f);
                else if (t.owner) Lifecycle.Send(t.owner, t.method);
            }
        }
    }
}
