/*
 * Acts as the global audio singleton. It plays one-shot and looping effects and background music
 * through pooled copies of sfxHolder, and it switches AudioMixer snapshots using a stack so it can
 * go back. Awake claims the instance, loads the effect and music lists from the scriptable data
 * and reads the mute flags; Start builds the pool and resolves the snapshots, so nothing can be
 * played before Start. Playback runs from a name lookup through CreateSound or CreateMusic to
 * pool.Pop. Active sources are tracked by name in two dictionaries so they can be stopped, and
 * only StopLoopingFX returns sources to the pool. Music volume fades in and out in coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance; // Static singleton instance

    public List<SoundEffect> soundEffects = new List<SoundEffect>();
    public List<SoundEffect> musicsAndLoopables = new List<SoundEffect>();
    /// <summary>
    /// Keyed by sound name; CreateSound stops and pools the earlier source before starting the
    /// same looping sound again.
    /// </summary>
    private Dictionary<string, AudioSource> activeMusicsAndLoopables = new Dictionary<string, AudioSource>();
    private Dictionary<string, AudioSource> activeSFX = new Dictionary<string, AudioSource>();
    public List<string> availableSnapshotsStrings = new List<string>();
    public List<AudioMixerSnapshot> availableSnapshots = new List<AudioMixerSnapshot>();
    public List<AudioMixerSnapshot> previousSnapshots = new List<AudioMixerSnapshot>();
    public AudioMixerSnapshot currentSnapshot;
    public SFXData soundsScriptable;
    public SFXData petSoundScriptable;

    private enum MixerSnapshots
    {
        group1,
        group2,
        group3
    }

    private List<SoundEffect> playingMusics;
    private SoundEffect playingMusic;
    private AudioSource currentBGMusic;
	private string currentBGName;
    public float shortSnapshotTransitionTime = 0.1f;
    public float longSnapshotTransitionTime = 0.5f;

    public AudioSource sfxHolder;
    public AudioSource musicHolder;
    public AudioSource ambienceHolder;
    public AudioMixer audioMixer;
    public SFXPool pool;

    public bool isSFXMute;
    public bool isMusicMute;

    void Awake()
    {
        // Check for existing AudioManager instance
        if (instance != null && instance != this)
        {
            // Destroy duplicate instances
            Destroy(this);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            soundEffects = soundsScriptable.sfxList;
            musicsAndLoopables = soundsScriptable.musicList;
            SetDefaultVolumeValues();
            // The saved settings choices (SettingsHUDHandler), a missing one counting as on.
            isMusicMute = PlayerPrefs.GetInt("Settings_Music", 1) == 0;
            isSFXMute = PlayerPrefs.GetInt("Settings_Sound", 1) == 0;
        }
    }

    /// <summary>
    /// Each entry is overwritten in Awake by SetDefaultVolumeValues with the mixer's current value
    /// for that exposed parameter name.
    /// </summary>
    Dictionary<string, float> defaultVolumes = new Dictionary<string, float> {
        {"ambVol", 0f},
        {"musicVol", 0f},
        {"vignVol", 0f },
        {"uiVol", 0f},
        {"sfxVol", 0f }
    };

    void Start()
    {
        if (instance && instance == this)
        {
            // Only the surviving instance builds the pool and snapshot list.
            pool = new SFXPool(sfxHolder);

            for (int i = 0; i < availableSnapshotsStrings.Count; i++)
            {
                availableSnapshots.Add(audioMixer.FindSnapshot(availableSnapshotsStrings[i]));
            }
        }

    }

    public void SetDefaultVolumeValues()
    {
        // parse the method to get rid of de keys and store it in an array for not throwing an exception when modifying the dictionary
        foreach (var volume in defaultVolumes.Keys.ToArray())
        {
            float value = 0f;
            audioMixer.GetFloat(volume, out value);
            defaultVolumes[volume] = value;
        }
    }

    #region Play SFX

    public void PlaySoundEffect(string sfxName)
    {
        SoundEffect sfx = GetSoundEffectByName(sfxName);
        if (sfx != null && !isSFXMute)
        {
            StartCoroutine(CreateSound(sfx, sfx.delay));
        }
    }

    public void PlayLocution(PetType petType, PetSounds petSound)
    {
        // Any active effect whose name contains this pet type is stopped before the new locution
        // loads.
        StopPetSounds(petType);
        AssetsManager.instance.AssignLocution(sfxData => {
            // The name is built as Pet_{type}_{sound} and looked up in the data handed over by
            // AssetsManager, not in soundEffects.
            SoundEffect sfx = GetSoundEffectByName($"Pet_{petType.ToString()}_{petSound.ToString()}", sfxData);
            if (sfx != null && !isSFXMute)
            {
                StartCoroutine(CreateSound(sfx, sfx.delay));
            }
        });
    }

    public void KillSFXs()
    {
        // This only stops the sources; they stay in activeSFX and are not pooled.
        foreach (var sfx in activeSFX)
        {
            if (sfx.Value)
            {
                sfx.Value.Stop();
            }
        }
    }

    IEnumerator CreateSound(SoundEffect sound, float delay)
    {
        yield return new WaitForSeconds(delay);

        AudioSource _audioSource = pool.Pop();
        _audioSource.clip = RandomizeSFX(sound);
        // Pooled sources may have been used before, so playback is reset to the start.
        _audioSource.time = 0;

        _audioSource.gameObject.AddComponent<SoundDisabler>();

        _audioSource.outputAudioMixerGroup = sound.audioMixerGroup;

        // Randomisation also lowers volume to 0.25–0.35; other sounds get the holder's pitch and
        // volume back.
        _audioSource.pitch = sfxHolder.pitch;
        _audioSource.volume = sfxHolder.volume;
        if (sound.hasPitchRandomization) {
            _audioSource.pitch = UnityEngine.Random.Range(0.98f, 1.01f);
            _audioSource.volume = UnityEngine.Random.Range(0.25f, 0.35f);
        }

        if (sound.isLoop)
        {
            StopLoopingFX(sound.name);
            activeMusicsAndLoopables[sound.name] = _audioSource;
            _audioSource.loop = true;
        }
        else
        {
            // A new one-shot replaces any earlier entry with the same name, so StopSFX reaches
            // only the latest source.
            activeSFX[sound.name] = _audioSource;
        }

        _audioSource.gameObject.SetActive(true);
        // Parenting under the manager keeps the source alive across scene loads along with the
        // DontDestroyOnLoad object.
        _audioSource.transform.SetParent(gameObject.transform);

        _audioSource.gameObject.GetComponent<SoundDisabler>().enabled = true;

        _audioSource.Play();
    }

    void CreateMusic(SoundEffect music)
    {
        AudioSource _audioSource = pool.Pop();
        _audioSource.clip = RandomizeSFX(music);
        _audioSource.outputAudioMixerGroup = music.audioMixerGroup;

        _audioSource.gameObject.AddComponent<SoundDisabler>();

        // Only looping music becomes musicHolder, which CrossFadeMusics fades out later.
        // currentBGMusic is set in every case.
        if (music.isLoop)
        {
            activeMusicsAndLoopables[music.name] = _audioSource;
            musicHolder = _audioSource;
            playingMusic = music;
            _audioSource.loop = true;
        }

        currentBGMusic = _audioSource;
        _audioSource.gameObject.SetActive(true);
        _audioSource.transform.SetParent(gameObject.transform);        
        StartCoroutine(AudioFadeIn(_audioSource));
    }

    public void PlayBGMusic(string musicName)
    {
		StopBGMusic ();
		// The name is remembered even while muted, so UnMuteMusic can start it later.
		currentBGName = musicName;
        SetBGMusic(musicName);
    }

    public void StopBGMusic()
    {
		if (currentBGMusic != null && currentBGMusic.isPlaying)
		{
            StartCoroutine(AudioFadeOut(currentBGMusic));
        }
    }

	private void SetBGMusic(string musicName)
	{  
        SoundEffect musicSound = GetMusicByName(musicName);
        if (!isMusicMute && musicSound != null)
		{
			CreateMusic(musicSound);
		}
    }

    public void CrossFadeMusics(string newMusic)
    {
        // While muted, or when the name is not in the music list, the current music is left alone.
        if (!isMusicMute && musicsAndLoopables.Find(x => x.name == newMusic) != null)
        {
            // musicHolder is empty until CreateMusic runs, and after its source returns to the
            // pool.
            if (musicHolder != null)
                StartCoroutine(AudioFadeOut(musicHolder));
			SetBGMusic(newMusic);
        }
    }

    IEnumerator AudioFadeIn(AudioSource audioSource)
    {
        if (!isMusicMute)
        {
            audioSource.volume = 0;
            // Starts at a random point in the clip. Volume rises 0.3 per second until it reaches
            // 0.5, which takes about 1.7 seconds from silence.
            audioSource.time = UnityEngine.Random.Range(0f, audioSource.clip.length);

            if (audioSource != null)
            {
                while (audioSource != null && audioSource.volume < 0.5)
                {
                    audioSource.volume += Time.deltaTime * 0.3f;
                    yield return null;
                }
            }
        }
    }

    IEnumerator AudioFadeOut(AudioSource audioSource)
    {
        if (!isMusicMute)
        {
            // Falls 0.5 per second, so a source at 0.5 goes silent in about one second. The
            // stopped source is neither pooled nor removed from the dictionaries.
            while (audioSource.volume > 0f)
            {
                audioSource.volume -= Time.deltaTime * 0.5f;
                yield return null;
            }
            audioSource.Stop();
        }
    }

    AudioClip RandomizeSFX(SoundEffect sfx)
    {
        int length = sfx.audioClip.Count;
        // The int form of Random.Range excludes the upper bound, so 3 clips give index 0, 1 or 2.
        // An empty clip list makes the index lookup throw.
        int randomIndex = UnityEngine.Random.Range(0, length);
        return sfx.audioClip[randomIndex];
    }

    SoundEffect GetMusicByName(string musicName)
	{ 
        var length = musicsAndLoopables.Count;
        for (var i = 0; i < length; i++)
        {
            if (musicsAndLoopables[i].name == musicName)
            {
                return musicsAndLoopables[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches the given data's list, or soundEffects when none is given; the first match wins. If
    /// nothing matches it logs an error and returns null.
    /// </summary>
    SoundEffect GetSoundEffectByName(string sfxName, SFXData _data = null) {
        List<SoundEffect> sfxList;
        if (_data == null)
        {
            sfxList = soundEffects;
        } else
        {
            sfxList = _data.sfxList;
        }
        var length = sfxList.Count;
        for (var i = 0; i < length; i++)
        {
            if (sfxList[i].name == sfxName)
            {
                return sfxList[i];
            }
        }
        Debug.LogError("Sound not found " + sfxName);
        return null;
    }

    public void MuteMusic()
    {
        // The fade has to start before the flag is set, because AudioFadeOut checks isMusicMute
        // when it begins.
        StopBGMusic();
        isMusicMute = true;
    }

    public void UnMuteMusic()
    {
        isMusicMute = false;
		PlayBGMusic(currentBGName);
    }

    public void MuteSFX()
    {
        isSFXMute = true;
    }

    public void UnMuteSFX()
    {
        isSFXMute = false;
    }

    #endregion

    #region Audio SNAPSHOT Transition

    public void TransitionAudioSnapshots(string snapshotName, float transitionTime, bool isSaving = false, string lastSnapshot = null)
    {
        // Only snapshots resolved in Start can be found here, by name.
        var currentSnap = availableSnapshots.Find(x => x.name == snapshotName);
        currentSnap.TransitionTo(transitionTime);

        // When saving, lastSnapshot (looked up by name) is pushed if given; otherwise the current
        // snapshot is pushed, falling back to "Default".
        if (isSaving)
        {
            if (currentSnapshot == null) {
                currentSnapshot = audioMixer.FindSnapshot("Default");
            }

            if (lastSnapshot != null)
            {
                previousSnapshots.Add(audioMixer.FindSnapshot(lastSnapshot));
            }
            else
            {
                previousSnapshots.Add(currentSnapshot);
            }
        }

        currentSnapshot = currentSnap;
    }

    public void TransitionBackSnapshot(float transitionTime)
    {
        AudioMixerSnapshot snapshot;

        // Pops the most recently saved snapshot; with an empty stack it returns to "Default".
        if (previousSnapshots.Count > 0)
        {
            snapshot = previousSnapshots[previousSnapshots.Count - 1];
            previousSnapshots.RemoveAt(previousSnapshots.Count - 1);
        } else
        {
            snapshot = audioMixer.FindSnapshot("Default");
        }

        snapshot.TransitionTo(transitionTime);
        currentSnapshot = snapshot;
    }
    #endregion

    #region Stop FX and try to save to pool

    public void StopLoopingFX(string name)
    {
        AudioSource source = null;
        activeMusicsAndLoopables.TryGetValue(name, out source);

        if (source != null)
        {
            source.Stop();
            pool.Push(source);
            activeMusicsAndLoopables.Remove(name);
            // Clearing musicHolder stops CrossFadeMusics from fading a source that is back in the
            // pool.
            if (source == musicHolder)
                musicHolder = null;
        }
    }

    public void StopSFX(string name) {
        AudioSource source = null;
        activeSFX.TryGetValue(name, out source);

        // The entry stays in activeSFX and the source is not pooled.
        if (source != null) {
            source.Stop();
        }
    }

    public void StopAllSounds()
    {
        // The keys are copied because StopLoopingFX removes entries during the loop.
        // StopAllCoroutines then also cancels delayed CreateSound calls and any running fades.
        foreach (var sound in activeMusicsAndLoopables.Keys.ToArray())
        {
            StopLoopingFX(sound);
        }

        StopAllCoroutines();
    }

    public void StopPetSounds(PetType petType) {
        foreach (var sound in activeSFX.Keys.ToArray()) {
            // This is a substring match, so any effect name that contains the pet type's text is
            // stopped.
            if (sound.Contains(petType.ToString())) {
                StopSFX(sound);
            }
        }
    }

    /// <summary>
    /// Hands out AudioSource copies of the prefab, taking from the front of the list. When the list
    /// is empty, Pop makes five inactive spares plus one to return, so the first Pop instantiates
    /// six and leaves five pooled. Push appends to the list and the pool never destroys a source.
    /// </summary>
    public class SFXPool
    {
        private AudioSource gameObjectPrefab;
        private List<AudioSource> fxPool = new List<AudioSource>();
        int fxBuffer = 5;

        public SFXPool(AudioSource gameObjectPrefab)
        {
            this.gameObjectPrefab = gameObjectPrefab;
        }

        public AudioSource Pop(bool isActive=false) {
            if (fxPool.Count > 0)
            {
                AudioSource go = fxPool[0];
                go.loop = false;
                fxPool.RemoveAt(0);
                go.gameObject.SetActive(isActive);
                
                return go;
            }

            for (int i = 0; i < fxBuffer; i++) {
                // New copies are parented under SoundManager.instance, so the instance must
                // already be set.
                AudioSource go = GameObject.Instantiate(gameObjectPrefab, SoundManager.instance.gameObject.transform);
                go.gameObject.SetActive(false);
                fxPool.Add(go);
            }

            AudioSource fx = GameObject.Instantiate(gameObjectPrefab, SoundManager.instance.gameObject.transform);
            fx.gameObject.SetActive(isActive);
            return fx;
        }

        public void Push(AudioSource go, bool isActive = false)
        {
            go.loop = false;
            go.gameObject.SetActive(isActive);
            fxPool.Add(go);
        }
    }

    #endregion

}
