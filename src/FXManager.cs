/*
 * Holds the scene's FX entries, prepares them shortly after start and plays them by name. Start
 * delays setup by 0.2 seconds, or 0.4 when isUI is set, and UI setup first records the world scale
 * of the object tagged Finish for sizing clones. Setup gives each looping prefab entry a hidden
 * clone, or hides and adopts the entry's scene object, and PlayFX later starts the entry's
 * reference. PlayFXOnce spawns a fresh clone on every call. Name lookups take the first exact
 * match.
 */
using UnityEngine;
using UnityEngine.UI;


public class FXManager : MonoBehaviour
{

    public bool isUI;
    /// <summary>
    /// When set, clones are parented under this manager instead of under fxContainer's fxParent
    /// child.
    /// </summary>
    public bool isHUD;
    public bool playOnce;
    public FX[] fxList;
    /// <summary>
    /// Stays Vector3.zero until wait runs with isUI set, so UI clones made before that would be
    /// scaled to zero.
    /// </summary>
    Vector3 canvasScale;

    void Start()
    {
        if (!isUI)
        {
            // Invoked by method name, so renaming wait breaks setup without a compile error.
            Invoke("wait", 0.2f);
        }
        else if (isUI)
        {
            Invoke("wait", 0.4f);
        }
    }

    void wait()
    {
        if (isUI)
        {
            RectTransform finish = GameObject.FindGameObjectWithTag("Finish").GetComponent<RectTransform>(); ;
            canvasScale = finish.lossyScale;
        }
        SetupAllFX();
    }

    public void SetupAllFX() //Spawns and caches the necessary FX
    {
        for (int i = 0; i < fxList.Length; i++)
        {
            // Checked first, so an entry with both a looping prefab and a scene object uses the
            // clone.
            if (fxList[i].HasToInstantiate())
            {
                InstantiateFX(fxList[i]);
            }
            else if (fxList[i].particleOnScene)
            {
                SetFxOnScene(fxList[i]);
            }
        }
    }

    void InstantiateFX(FX fxToInstantiate)
    {
        GameObject clonedFX = Instantiate(fxToInstantiate.particleObjPrefab, transform, false);
        clonedFX.transform.SetParent(isHUD ? gameObject.transform : fxToInstantiate.fxContainer.transform.Find(fxToInstantiate.fxParent));
        clonedFX.Deactivate();
        if (isUI)
        {
            // E.g. a canvas world scale of (0.01, 0.01, 0.01) gives the clone a local scale of
            // (0.1, 0.1, 0.1).
            clonedFX.transform.localScale = canvasScale * 10;
            clonedFX.transform.localPosition = Vector3.zero;
        }
        fxToInstantiate.particleReference = clonedFX;
        // Must follow the assignment above, since the list is gathered from particleReference.
        fxToInstantiate.FillFXParticleSystemList();
    }

    void SetFxOnScene(FX fx)
    {
        // The list is not filled here; PlayFXOnScene gathers it when the effect is played.
        fx.particleReference = fx.particleOnScene;
        fx.particleOnScene.Deactivate();
    }

    public void PlayFXOnce(string fxName, Vector3 position, float destroyTimer = 3f, Transform parent = null)
    {
        FX particleSystem = GetFXByName(fxName);
        GameObject clonedFX = Instantiate(particleSystem.particleObjPrefab);
        particleSystem.particleReference = clonedFX;

        if (parent)
        {
            clonedFX.transform.SetParent(parent);
        }
        else
        {
            clonedFX.transform.SetParent(isHUD ? gameObject.transform : particleSystem.fxContainer.transform.Find(particleSystem.fxParent));
        }

        // A timer of -1 or lower keeps the clone; 0 destroys it at the end of the frame.
        if (destroyTimer > -1)
        {
            Destroy(clonedFX, destroyTimer);
        }

        if (!isUI)
        {
            clonedFX.transform.localScale = Vector3.one;
            clonedFX.transform.position = position;
        }
        else
        {
            clonedFX.transform.localScale = canvasScale * 10;
            clonedFX.transform.position = position;
        }
        // Cleared so the list holds only this clone's systems, not those of earlier clones.
        particleSystem.fxParticleSystems.Clear();
        particleSystem.FillFXParticleSystemList();
        PlayFX(fxName);
    }

    public void PlayFX(string fxName) //Play an FX, need FX name
    {
        FX particleSystem = GetFXByName(fxName);
        if (particleSystem.IsInstatiatedFX())
        {
            PlayAllParticles(particleSystem);
        }
        else
        {
            PlayFXOnScene(fxName);
        }
    }

    public void PlayFXOnScene(string fxName)
    {
        FX particleSystem = GetFXByName(fxName);
        particleSystem.particleReference = particleSystem.particleOnScene;
        particleSystem.FillFXParticleSystemList();
        PlayAllParticles(particleSystem);
    }

    void PlayAllParticles(FX particleSystem)
    {
        particleSystem.Play();
    }

    public void KillParentParticles(FX particleSystem)
    {
        KillAllParticles(particleSystem.particleReference.GetComponent<ParticleSystem>());
    }

    void KillAllParticles(ParticleSystem particleSystem)
    {
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
        int alive = particleSystem.GetParticles(particles);
        particleSystem.Stop();
        for (int i = 0; i < alive; i++)
        {
            // Stop halts emission, and a zero remaining lifetime makes the copied particles die
            // once they are written back.
            particles[i].remainingLifetime = 0;
        }
        particleSystem.SetParticles(particles, alive);
    }

    public void StopAllParticles(GameObject particleSystem)
    {
        int particlesCount = 0;
        ParticleSystem[] pss = particleSystem.GetComponentsInChildren<ParticleSystem>();

        if (pss == null)
        {
            return;
        }

        particlesCount = pss.Length;

        if (particlesCount > 0)
        {
            for (int i = 0; i < particlesCount; i++)
            {
                pss[i].Stop();
            }
        }
    }

    public FX GetFXByName(string fxName)
    {
        for (int i = 0; i < fxList.Length; i++)
        {
            if (fxList[i].fxName == fxName)
            {
                return fxList[i];
            }
        }
        return null;
    }

    public FX GetPlayOnceFXByName(string fxName)
    {
        for (int i = 0; i < fxList.Length; i++)
        {
            if (fxList[i].fxName == fxName)
            {
                return fxList[i];
            }
        }
        return null;
    }

}
