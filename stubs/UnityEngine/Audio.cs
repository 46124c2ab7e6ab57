// Stand-in for the Unity engine's audio mixer (UnityEngine.Audio): snapshots by name, exposed parameters read as 0; nothing is heard.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixer m_Mixer;

        // The mixer switches to this snapshot at once.
        public void TransitionTo(float timeToReach)
        {
            if (m_Mixer != null) m_Mixer.m_Current = this;
        }
    }

    public class AudioMixer : Object
    {
        internal AudioMixerSnapshot m_Current;

        // The snapshots are mixer data: one is made, with that name, the first time it is asked for.
        readonly System.Collections.Generic.Dictionary<string, AudioMixerSnapshot> m_Snapshots = new System.Collections.Generic.Dictionary<string, AudioMixerSnapshot>();

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot s;
            if (!m_Snapshots.TryGetValue(name, out s))
            {
                s = new AudioMixerSnapshot { m_Mixer = this };
                s.name = name;
                m_Snapshots[name] = s;
            }
            return s;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return false;
        }
    }
}
