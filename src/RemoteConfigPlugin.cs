using UnityEngine;
using Firebase.RemoteConfig;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

public class RemoteConfigPlugin : MonoBehaviour
{
#region Unity Lifecycle

    private static RemoteConfigPlugin instance;

    /// <summary>
    /// Lazily creates a persistent GameObject holding the plugin and registers Remote Config
    /// defaults once, on first access.
    /// </summary>
    public static RemoteConfigPlugin Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject pluginObject = new GameObject("RemoteConfigPlugin");
                
                // add the behaviour to the game object
                instance = pluginObject.AddComponent<RemoteConfigPlugin>();
                
                DontDestroyOnLoad(pluginObject);

                Dictionary<string, object> defaults =
                    new Dictionary<string, object>();

                // These are the values that are used if we haven't fetched data from the
                // server
                // yet, or if we ask for values that the server doesn't have:
                defaults.Add("version", Application.version);

                FirebaseRemoteConfig.SetDefaults(defaults);
                
                Debug.Log(" LoadRemoteConfig " + defaults["version"]);
            }
            
            return instance;
        }
    }

    public void LoadRemoteConfig(Action onComplete)
    {
        StartCoroutine(FetchAndApply(onComplete));
    }

    /// <summary>Unity Coroutine which fetches and applies the new configuration.</summary>
    private System.Collections.IEnumerator FetchAndApply(Action onComplete)
    {
        // Fetch Remote Config Variables from the Firebase Project.  Variables that
        // are fetched but not "activated" are stored in a second virtual configuration.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync();
        while (!fetchTask.IsCompleted)
        {
            yield return null;
        }
        Debug.Log(" FirebaseRemoteConfig.ActivateFetched() ");
        // Copy the fetched variables to the active configuration.  Settings will not affect the
        // app until the ActivateFetched method is called.
        FirebaseRemoteConfig.ActivateFetched();

        onComplete();
    }

    /// <summary>
    /// Logs every lookup. An unknown key returns Remote Config's default value.
    /// </summary>
    public string GetStringValue(string key)
    {
        string value = FirebaseRemoteConfig.GetValue(key).StringValue;
        Debug.Log(" FirebaseRemoteConfig " + key + " :" + value);
        return value;
    }

#endregion
}
