/*
 * Loads player news and the news feed from GameSparks scripts, turns each result entry into a
 * typed object, and passes the list to a callback.
 */
using System;
using System.Collections.Generic;
using RSG;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Responses;
using UnityEngine;

public class NewsDB
{
    public static void GetNews(Action<List<INews>> newsCB, Action<string> error = null)
    {
        GamesparksPlugin.Instance.SendRequest(
            "GetNews",
            response => {

            List<INews> news = new List<INews>();
            // A null ScriptData or a missing "result" key still invokes newsCB, with an empty
            // list.
            if(response.ScriptData != null && response.ScriptData.ContainsKey("result"))
            {
                List<GSData> gsNews = response.ScriptData.GetGSDataList("result");
                foreach(GSData gsnew in gsNews)
                {   
                    // Entries are dispatched by their type string. Only "AttackNews" and
                    // "StealNews" are kept; any other type is dropped silently.
                    string type = gsnew.GetString("type");
                    if(type.Equals("AttackNews"))
                    {
                        news.Add(AttackNews.FromJson(gsnew.JSON));
                    }
                    if(type.Equals("StealNews"))
                    {
                        news.Add(StealNews.FromJson(gsnew.JSON));
                    }
                }
            }
                    
            newsCB.Invoke(news);
                
            },
            error);
    }

    public static void GetFeed(Action<List<FeedNews>> feedNewsCB, Action<string> error = null)
    {
        GSRequestData data = new GSRequestData();
        // The server receives the remote-config version and a fixed platform name of Android,
        // whatever platform is actually running.
        data.AddString("version",  MetaDB.CurVersion);
		data.AddString("appPlatform",  "Android");
        GamesparksPlugin.Instance.GetRawFromDB(
           "GetNewsFeed",
           data,
           response =>
           {
			   List<FeedNews> feedList = new List<FeedNews>();
               // As in GetNews, a missing result produces an empty list rather than an error
               // callback.
               if (response.ScriptData != null && response.ScriptData.ContainsKey("result"))
               {
                   List<GSData> feedResult = response.ScriptData.GetGSDataList("result");
                   foreach(GSData feed in feedResult)
                   {
                      feedList.Add(FeedNews.FromJson(feed.JSON));
                   }
               }
			   
			   feedNewsCB.Invoke(feedList);
           },
           error);
    }

}
