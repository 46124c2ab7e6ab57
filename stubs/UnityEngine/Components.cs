// Stand-in for the Unity engine's built-in components (Animator, Animation, AudioSource, ParticleSystem, Renderer, Camera, Canvas) and GUI/LayerMask bits: plain state holders, nothing drawn or heard.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal float m_Length;

        public float length { get { return m_Length; } }
    }

    // Keeps the state and parameters it is given; there are no clips, so a state lasts no time.
    public class Animator : Behaviour
    {
        internal string m_State;
        internal readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        internal readonly List<string> m_Triggers = new List<string>();

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public void Play(string stateName) { m_State = stateName; }

        public void SetBool(string name, bool value) { m_Parameters[name] = value; }

        public void SetInteger(string name, int value) { m_Parameters[name] = value; }

        /// <summary>
        /// Each call appends, so a trigger set twice is listed twice. In Unity a trigger is one
        /// flag that stays set until a transition uses it.
        /// </summary>
        public void SetTrigger(string name) { m_Triggers.Add(name); }
    }

    public sealed class Animation : Behaviour { }

    // Playing lasts the clip's length in game time (for ever when looping); nothing is heard.
    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;
        float m_StartTime;
        float m_Time;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public float time { set { m_Time = value; m_StartTime = Time.time; } }

        public bool isPlaying
        {
            // This counts in game time and ignores pitch. Unity's audio runs in real time,
            // unaffected by Time.timeScale, and a pitch of 2 ends a clip in half its length.
            get { return m_Playing && m_Clip != null && (loop || Time.time - m_StartTime + m_Time < m_Clip.length); }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
        }
    }

    // Simulates no particles: it only knows whether it is playing.
    public sealed class ParticleSystem : Component
    {
        bool m_Playing;

        public struct MainModule
        {
            /// <summary>
            /// Always 1000, Unity's default for a new system. In Unity this value is set per
            /// system.
            /// </summary>
            public int maxParticles { get { return 1000; } }
        }

        public struct Particle
        {
            public float remainingLifetime { get; set; }
        }

        public MainModule main { get { return new MainModule(); } }

        public bool isPlaying { get { return m_Playing; } }

        public void Play() { m_Playing = true; }

        public void Stop() { m_Playing = false; }

        public int GetParticles(Particle[] particles) { return 0; }

        public void SetParticles(Particle[] particles, int size) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingOrder { get; set; }
    }

    public class MeshRenderer : Renderer { }

    // The screen's size in pixels, one world unit to a pixel, centred on the camera's position.
    public sealed class Camera : Behaviour
    {
        // The first active camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.s_All)
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// The viewport rect is not used. Unity gives the pixel size of the camera's own viewport,
        /// which matches the screen only for a full-screen camera.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(position.x - pixelWidth / 2f + c.x, position.y - pixelHeight / 2f + c.y, position.z + c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(position.x - c.x + pixelWidth / 2f, position.y - c.y + pixelHeight / 2f, position.z - c.z);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        readonly GUIStyleState m_Normal = new GUIStyleState();

        public GUIStyle() { }

        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get { return m_Normal; } }
        public int fontSize { get; set; }
    }

    // Nothing is drawn.
    public class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public struct LayerMask
    {
        // The engine's built-in layer names; the game's own layers are project data and are not known here.
        public static string LayerToName(int layer)
        {
            switch (layer)
            {
                case 0: return "Default";
                case 1: return "TransparentFX";
                case 2: return "Ignore Raycast";
                case 4: return "Water";
                case 5: return "UI";
                default: return "";
            }
        }
    }

    public struct RaycastHit2D { }
}
