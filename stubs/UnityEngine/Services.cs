// Stand-in for the Unity engine's services (Time, Random, PlayerPrefs, Application, Screen, Input, Debug, AndroidJavaObject): plain and repeatable, with no device behind them.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static long s_Steps;

        // A fixed step, so that runs repeat exactly.
        public static float deltaTime { get { return 1f / 30f; } }

        public static float time { get { return (float)(s_Steps / 30.0); } }

        internal static void Advance() { s_Steps++; }
        internal static void Reset() { s_Steps = 0; }
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random(0);

        public static void InitState(int seed) { s_Random = new System.Random(seed); }

        public static float Range(float minInclusive, float maxInclusive)
        {
            // NextDouble never reaches 1, so maxInclusive itself never comes back here, unlike
            // Unity's inclusive float Range.
            return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? s_Random.Next(minInclusive, maxExclusive) : minInclusive;
        }
    }

    // A dictionary; Save writes it as JSON to EngineLoop.PrefsFile when that is set, and it is read from there on first use.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static bool s_Loaded;

        static Dictionary<string, object> Values
        {
            get
            {
                if (!s_Loaded)
                {
                    s_Loaded = true;
                    if (EngineLoop.PrefsFile != null && File.Exists(EngineLoop.PrefsFile))
                        foreach (KeyValuePair<string, JToken> kv in JObject.Parse(File.ReadAllText(EngineLoop.PrefsFile)))
                            s_Values[kv.Key] = kv.Value.Type == JTokenType.Integer ? (object)kv.Value.Value<int>() : kv.Value.Value<string>();
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = value; }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        // The engine saves on quit; the player calls this before it exits.
        public static void Save()
        {
            if (EngineLoop.PrefsFile != null) File.WriteAllText(EngineLoop.PrefsFile, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        internal static void Clear()
        {
            s_Values.Clear();
            s_Loaded = false;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        English = 10,
        Unknown = 42
    }

    // An Android phone with English as its language.
    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        /// <summary>
        /// These are fixed values; in Unity they come from the project's player settings.
        /// </summary>
        public static string identifier { get { return "com.example.game"; } }
        public static string version { get { return "1.0.0"; } }

        // There is no browser: the URL is logged.
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed portrait size; Unity reports the device's actual resolution.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public TouchPhase phase { get; internal set; }
        public Vector2 position { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    // No input device: no touches, no keys, no mouse buttons.
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static bool anyKey { get { return false; } }
        public static string inputString { get { return ""; } }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    // Writes to standard output.
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }

        /// <summary>
        /// Unlike Unity's public method, this one is internal and also adds the exception to
        /// EngineLoop.Exceptions.
        /// </summary>
        internal static void LogException(Exception e, Object context)
        {
            Console.WriteLine("Exception" + (context != null ? " in " + context : "") + ": " + e);
            EngineLoop.Exceptions.Add(e);
        }
    }

    // There is no Java VM: objects are made, calls do nothing and answer the default value.
    public class AndroidJavaObject
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        public T Call<T>(string methodName, params object[] args) { return default(T); }

        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }

        public T GetStatic<T>(string fieldName)
        {
            // An object-valued static field gives a new object named class plus "." plus field,
            // and any other type gives the default value; Unity reads the Java field.
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(m_ClassName + "." + fieldName);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
