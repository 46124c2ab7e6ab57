/*
 * Requests the meta JSON for the version string held in remote config, which defaults to
 * Application.version until fetched values are activated.
 */
using System;
using RSG;
using GameSparks.Api;
using GameSparks.Core;
using GameSparks.Api.Responses;

public class MetaDB
{

    public static string CurVersion
    {
        get{ return RemoteConfigPlugin.Instance.GetStringValue("version"); }
    }

    public static void GetJson(Action<string> jsonCB, Action<string> errorCB = null)
    {
        GSRequestData gameData = new GSRequestData();
		gameData.AddString("version", CurVersion);

        GamesparksPlugin.Instance.GetRawFromDB("GetMetaJson", gameData, response=>{
			// A response without "json" yields an empty string, not an error.
			if(!response.ScriptData.ContainsKey("json"))
			{
				jsonCB.Invoke(string.Empty);
			}
			else
			{
				jsonCB.Invoke(response.ScriptData.GetGSData("json").JSON);	
			}
			}, errorCB);
    }
}
