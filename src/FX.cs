/*
 * Describes one named particle effect for a manager to set up and play. The manager points
 * particleReference at a spawned clone or a scene object, then FillFXParticleSystemList gathers
 * its ParticleSystem components. Play does nothing until that list has entries. Play activates and
 * starts every gathered system. For entries not marked play-once that have a prefab or scene
 * object, a coroutine hosted on the application instance then hides the reference once none of the
 * systems is still playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;


[Serializable]
public class FX
{
    [Header("Name used for script calls")]
    public string fxName;

    [Header("GameObject used for search parent object. Leave empty if not.")]
    public GameObject fxContainer;
    [Header("GameObject used for FX anchor point, to be set as parent. Leave empty if not.")]

    public string fxParent;
    [SerializeField]
    [Header("Use this if the particle needs to be instantiated. Leave empty if not.")]
    public GameObject particleObjPrefab;
    [HideInInspector]
    public GameObject particleReference;
    [Header("Use this if the particle is already on scene. Leave empty if not.")]
    public GameObject particleOnScene;
    [Header("Use this to play particle once, and then destroy. Must populate particleObjPrefab.")]
    public bool isPlayOnce;
    [Header("Check this if particle need to be scaled by the UI Canvas.")]

    public bool isUI;

    /// <summary>
    /// Only ever appended to here, never cleared, so a caller reusing the entry must clear it
    /// first.
    /// </summary>
    public List<ParticleSystem> fxParticleSystems;

    public float maxParticleDuration;

    public void FillFXParticleSystemList()
    {
        int particlesCount = 0;

        if (this == null || particleReference == null)
        {
            Debug.LogWarning("Particle reference not found");
            return;
        }

        if (particleReference.GetComponent<ParticleSystem>())
        {
            fxParticleSystems.Add(particleReference.GetComponent<ParticleSystem>());
        }

        ParticleSystem[] pss = particleReference.GetComponentsInChildren<ParticleSystem>();

        if (pss == null)
        {
            return;
        }

        particlesCount = pss.Length;

        if (particlesCount > 0)
        {
            for (int i = 0; i < particlesCount; i++)
            {
                fxParticleSystems.Add(pss[i]);
            }
        }
    }

    public void Play()
    {
        int particlesCount = fxParticleSystems.Count;

        if (particlesCount > 0)
        {
            if (particleReference)
            {
                particleReference.SetActive(true);
            }

            for (int i = 0; i < particlesCount; i++)
            {
                fxParticleSystems[i].transform.parent.gameObject.SetActive(true);
                fxParticleSystems[i].Play();
            }

            if (particleOnScene || HasToInstantiate() == true)
            {
                if (!isPlayOnce)

                    MVCApplication.instance.StartCoroutine(CheckForDisable());
            }
        }
    }
    /// <summary>
    /// Polls every 1.5 seconds, so the reference is hidden up to 1.5 seconds after the last system
    /// stops; e.g. a 2 s burst is still playing at the 1.5 s check and is hidden at the 3 s check.
    /// </summary>
    IEnumerator CheckForDisable()
    {
        while (IsPlaying())
        {
            yield return new WaitForSeconds(1.5f);
        }

        if (particleReference.gameObject)
        {
            particleReference.gameObject.Deactivate();
        }
    }

    bool IsPlaying()
    {
        for (int i = 0; i < fxParticleSystems.Count; i++)
        {
            if (fxParticleSystems[i] && fxParticleSystems[i].isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasToInstantiate()
    {
        return IsInstatiatedFX() && !isPlayOnce;
    }

    public bool IsInstatiatedFX()
    {
        // Uses Unity's object-to-bool conversion, which is true when a prefab is assigned and has
        // not been destroyed.
        return particleObjPrefab;
    }
}
