using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Loading scene's script, where the game starts: it makes the application object with its
/// persistent managers, signs in to the server, loads the game config, the bundle versions and the languages, then
/// loads the intro on the device's first start (no device id stored before the sign-in) and the main scene on later
/// starts. A failed step takes the connection's own close path.
/// </summary>
public class LoadingScene : MonoBehaviour
{
    public LoadingOverlay loadingOverlay;
    public SFXData soundsScriptable;
    public List<string> audioSnapshots;
    public UnityEngine.Audio.AudioMixer audioMixer;

    void Start()
    {
        MVCApplication app = MVCApplication.instance;
        if (!app)
        {
            GameObject go = new GameObject("Application");
            go.SetActive(false);
            app = go.AddComponent<MVCApplication>();
            app.scenesManager = go.AddComponent<ScenesManager>();
            app.scenesManager.loadingOverlay = loadingOverlay;
            loadingOverlay.transform.SetParent(go.transform);
            go.AddComponent<InventoryManager>();
            SoundManager sound = go.AddComponent<SoundManager>();
            sound.soundsScriptable = soundsScriptable;
            sound.audioMixer = audioMixer;
            sound.sfxHolder = go.AddComponent<AudioSource>();
            sound.availableSnapshotsStrings = audioSnapshots;
            go.AddComponent<SaveAndLoadPreferences>();
            go.AddComponent<Localization>();
            go.AddComponent<SocialManager>();
            go.AddComponent<AssetsManager>();
            go.SetActive(true);
            app.AwakeApplication();
        }

        bool firstStart = !PlayerPrefs.HasKey(ExtendedDeviceAuthentication.GUID_KEY);
        GamesparksPlugin.Instance.Authenticate(success =>
        {
            if (!success)
            {
                GamesparksPlugin.Instance.CloseConnection();
                return;
            }
            Debug.Log("Authenticated as " + GamesparksPlugin.Instance.UserID);
            MetaDB.GetJson(json =>
            {
                app.serverJsonManager = new JSONManager(json);
                AssetsManager.instance.LoadBundlesVersion(() =>
                {
                    Localization.Instance.LoadLanguages(() =>
                    {
                        Debug.Log("Language: " + Localization.Instance.GetCurrentLanguage.Name);
                        app.scenesManager.LoadScene(firstStart ? Scenes.IntroScene : Scenes.MainScene);
                    });
                });
            });
        });
    }
}
