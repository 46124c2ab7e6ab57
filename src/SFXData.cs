/*
 * A Unity asset that stores two lists of sound entries, each holding clips, looping, delay, pitch
 * randomization and a mixer group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
[CreateAssetMenu(fileName = "SFXData", menuName = "SFX Data", order = 6)]
public class SFXData : ScriptableObject
{
    public List<SoundEffect> sfxList;
    /// <summary>
    /// Music uses the same entry type as sfxList, so it carries the same settings.
    /// </summary>
    public List<SoundEffect> musicList;

}

[Serializable]
public class SoundEffect{
	public string name;
	public List<AudioClip> audioClip;
	public bool isLoop;
	public float delay; //delay sound between plays, useful for spammy sounds
	public bool hasPitchRandomization;
	public AudioMixerGroup audioMixerGroup;
}
