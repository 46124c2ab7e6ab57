/*
 * Fetches the "GetBundlesVersion" script data through GamesparksPlugin. It passes the "json"
 * entry's JSON text to jsonCB, or an empty string when that key is missing, and forwards request
 * errors to errorCB.
 */
using System;
using GameSparks.Api.Responses;
using UnityEngine;

public class BundlesVersionDB : MonoBehaviour
{
    public static void GetJson(Action<string> jsonCB, Action<string> errorCB = null)
    {
        GamesparksPlugin.Instance.GetRawFromDB("GetBundlesVersion",
            delegate(LogEventResponse response)
            {
                if (!response.ScriptData.ContainsKey("json"))
                {
                    jsonCB(string.Empty);
                    return;
                }
                
                jsonCB(response.ScriptData.GetGSData("json").JSON);
            },
            errorCB
        );
    }
}
