/*
 * Keeps one persistent singleton that writes and reads a single string in PlayerPrefs under a
 * fixed key. Awake sets the static instance and keeps the object across scene loads.
 */
using UnityEngine;


public class SaveAndLoadPreferences : MVCElement {

    public static SaveAndLoadPreferences instance;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        CreateAllPlayerPreferences();
    }

    void CreateAllPlayerPreferences()
    {
    }

    public void SetPlayerPrefValue(string desiredString)
    {
        PlayerPrefs.SetString("PlayerPref_Constant", desiredString);
    }

    /// <summary>
    /// Reads back the key written by SetPlayerPrefValue.
    /// </summary>
    public string GetPlayerPrefValue()
    {
        return PlayerPrefs.GetString("PlayerPref_Constant");
    }
}
