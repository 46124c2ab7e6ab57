using System;
using GameSparks.Api.Requests;
using UnityEngine;

/// <summary>
/// Device authentication under a GUID of the game's own, kept in PlayerPrefs so the player keeps
/// the same account between runs. GamesparksPlugin deletes the key to start a new account.
/// </summary>
public class ExtendedDeviceAuthentication : DeviceAuthenticationRequest
{
    public const string GUID_KEY = "GameSpakrs_GUID";

    public void SetGUID()
    {
        string guid = PlayerPrefs.GetString(GUID_KEY, string.Empty);
        if (string.IsNullOrEmpty(guid))
        {
            guid = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(GUID_KEY, guid);
            PlayerPrefs.Save();
        }
        SetDeviceId(guid);
    }
}
