// The Loading scene's contents, which the engine would load from scene data: the object with the
// start script, and the loading overlay with its serialized fields wired as the scene wires them.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Loading scene's objects in code. Load creates an inactive object, adds LoadingScene,
/// fills its overlay, sound data, mixer and snapshot names, then activates it. CreateOverlay builds
/// the overlay's child hierarchy the same way. Child and Set are shared helpers that IntroSceneData
/// also uses to add named children and to assign private serialized fields.
/// </summary>
public static class LoadingSceneData
{
    public static LoadingScene Load()
    {
        GameObject go = new GameObject("Loading");
        // The object stays inactive while its fields are assigned, so LoadingScene's Awake and
        // OnEnable run only at SetActive(true), once every field is already set.
        go.SetActive(false);
        LoadingScene loading = go.AddComponent<LoadingScene>();
        loading.loadingOverlay = CreateOverlay();
        loading.soundsScriptable = new SFXData { sfxList = new List<SoundEffect>(), musicList = new List<SoundEffect>() };
        loading.audioMixer = new UnityEngine.Audio.AudioMixer();
        loading.audioSnapshots = new List<string> { "Default", "Menu", "Generic Overlay", "Chest Pop Up", "Open Chest Overlay", "Pet Pop Up", "My Islands", "My Islands Overlay", "Shop Screen", "Shop Screen Overlay", "Battle", "Steal" };
        go.SetActive(true);
        return loading;
    }

    static LoadingOverlay CreateOverlay()
    {
        GameObject root = new GameObject("LoadingOverlay");
        // The overlay is also wired while inactive, so LoadingOverlay's Awake sees its private
        // fields already set.
        root.SetActive(false);
        LoadingOverlay overlay = root.AddComponent<LoadingOverlay>();
        Set(overlay, "m_root", Child(root, "Root"));
        Set(overlay, "m_fullscreenLoading", Child(root, "FullscreenLoading"));
        GameObject layer = Child(root, "Overlay");
        // The Overlay and ConnectionFail layers start hidden, so only the root and the fullscreen
        // loading show at first.
        layer.SetActive(false);
        Set(overlay, "m_loadingOverlay", layer);
        GameObject fail = Child(root, "ConnectionFail");
        fail.SetActive(false);
        Set(overlay, "m_connectionFail", fail);
        Set(overlay, "m_loadingBar", Child(root, "LoadingBar").AddComponent<Slider>());
        Set(overlay, "m_connectionFailText", Child(fail, "Text").AddComponent<TextMeshProUGUI>());
        Set(overlay, "m_button", Child(fail, "Button").AddComponent<Button>());
        overlay.m_loadingPrefab = new GameObject("LoadingAnimation");
        overlay.m_loadingPrefab.SetActive(false);
        overlay.m_loadingParent = Child(root, "LoadingParent").transform;
        overlay.m_loadingText = Child(root, "LoadingText");
        overlay.m_loadingText.AddComponent<TextMeshProUGUI>();
        overlay.m_subLoadingText = Child(root, "SubLoadingText");
        root.SetActive(true);
        return overlay;
    }

    internal static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    internal static void Set(object target, string field, object value)
    {
        // Reaches public and non-public instance fields by name. If the name is misspelled,
        // GetField returns null and this line throws a NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
