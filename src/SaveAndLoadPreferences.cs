using UnityEngine;


public class SaveAndLoadPreferences : MVCElement {

    /// <summary>
    /// The last Awake to run sets instance, and the object persists across scene loads.
    /// </summary>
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
    /// Despite its name, this reads back the key written by the overload above.
    /// </summary>
    public string SetPlayerPrefValue()
    {
        return PlayerPrefs.GetString("PlayerPref_Constant");
    }
}
