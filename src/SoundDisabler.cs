using UnityEngine;

/// <summary>
/// Sits on a pooled AudioSource and gives it back to SoundManager's pool once it has stopped: a
/// one-shot effect when its clip ends, music when its fade-out stops it. Looping sounds stopped by
/// StopLoopingFX are pushed there first, and Push deactivates the object, so a source goes back
/// once per play even when it holds several of these.
/// </summary>
public class SoundDisabler : MonoBehaviour
{
    AudioSource m_source;

    void Awake()
    {
        m_source = GetComponent<AudioSource>();
    }

    void Update()
    {
        if (!m_source.isPlaying)
        {
            SoundManager.instance.pool.Push(m_source);
        }
    }
}
