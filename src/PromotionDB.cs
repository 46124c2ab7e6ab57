/*
 * Loads promotions from a GameSparks script and keeps only those whose Version passes
 * VersionManager.StringVersionCheck.
 */
using System;
using System.Collections.Generic;
using RSG;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Responses;
using UnityEngine;
using DBData;

public class PromotionDB
{
    public static void GetPromotions(Action<List<Promotion>> promotionsCB, Action<string> errorCB = null)
    {
        GamesparksPlugin.Instance.GetRawFromDB(
            "GetPromotions",
            response => 
            {
                // promotionsCB runs only when the response carries a "Promotions" key; otherwise
                // neither callback here is called.
                if (response != null && response.ScriptData != null && response.ScriptData.ContainsKey("Promotions"))
                {   
                    List<Promotion> list = new List<Promotion>();
                    List<GSData> dataList = response.ScriptData.GetGSDataList("Promotions");
                    // Kept promotions stay in the order the server sent them.
                    for (var i = 0; i < dataList.Count; i++)
                    {
                        // Entries without a Version field are skipped, not treated as matching
                        // every version.
                        if (dataList[i].ContainsKey("Version") && VersionManager.StringVersionCheck(dataList[i].GetString("Version")))
                        {
                            list.Add(Promotion.FromJson(dataList[i].JSON));
                        }
                    }
                    promotionsCB.Invoke(list);
                }
            },
            errorCB);
    }
}
