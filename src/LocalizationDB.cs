/*
 * Fetches the language list through a named GameSparks script and downloads a localization string
 * over HTTP for a language index and player, handing each result to a callback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using RSG;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Responses;
using UnityEngine;
using DBData;

public class LocalizationDB
{
    public static void GetJson(Action<List<DBData.Language>> languageCB, Action<string> errorCB = null)
    {
        GamesparksPlugin.Instance.GetRawFromDB(
            "GetLanguages",
            response => 
            {
                List<DBData.Language> list = new List<DBData.Language>();
                // Without a "result" key the callback still runs, with an empty list.
                if (response.ScriptData.ContainsKey("result"))
                {
                    List<GSData> dataList = response.ScriptData.GetGSDataList("result");
                    foreach (GSData data in dataList)
                    {
                        list.Add(DBData.Language.FromJson(data.JSON));
                    }
                }
            languageCB.Invoke(list);
            },
            errorCB);
    }

    public static IEnumerator GetLocalization(int languageIndex, string playerId, Action<string> languageCB)
    {
        string url = "https://YOUR_GAMESPARKS_API_KEY.preview.gamesparks.net/callback/YOUR_GAMESPARKS_API_KEY/localization/YOUR_CALLBACK_SECRET?language={0}&playerId={1}";

        // Preview builds use the preview host and all other builds use the live host; both take
        // the language index and player id as query values.
        if (!GameSparksSettings.PreviewBuild)
        {
            url = "https://YOUR_GAMESPARKS_API_KEY.live.gamesparks.net/callback/YOUR_GAMESPARKS_API_KEY/localization/YOUR_CALLBACK_SECRET?language={0}&playerId={1}";
        }

        WWW http = new WWW(string.Format(url, languageIndex, playerId));
        
        yield return http;

        // On a download error the coroutine logs the error and ends without calling languageCB.
        if (!string.IsNullOrEmpty(http.error))
        {
            Debug.LogError("Localization download failed: " + http.error);
            yield break;
        }
        
        string json = http.text.EncodeGS();
        
        // Order matters here: escaped newlines become real ones first, then every remaining
        // backslash is dropped. For example, a\nb becomes a, newline, b; reversing the steps would
        // give anb.
        json = json.Replace("\\n", "\n");
        
        json = json.Replace("\\", string.Empty);

        languageCB.Invoke(json);

        yield break;
    }
}
