using System;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine.Purchasing.MiniJSON;

/// <summary>
/// Ads utils clases : store the infomation of how many times a video can be reproduced per resource per day
/// </summary>
public static class AdsUtils
{
  /// <summary>
  /// Must be filled before any lookup here; every method indexes or searches it without a null
  /// check.
  /// </summary>
  public static List<ResourcesAdsInfo> resourcesList = null;  //list with all resource information

    //Stored for next world update without networking
    public static List<DBData.AdsInfo>   cachedAdsInfo;         // cahed ads for next request
    public static int                       currentAdIndex;     // set to the its value for the current index
    public static int                       rewardedVideoTimer;

    public static bool adsAvailable = false;
    public static int curDay = 0;

    static Action<int> afs = null;

    public static ResourcesAdsInfo GetResourceInfoByName(string resourceName)
    {
        // Matches on the enum's name, so the string must spell an AdsResource member exactly; no
        // match returns null.
        return resourcesList.Find(x => x.type.ToString() == resourceName);
    }

    public static ResourcesAdsInfo GetResourceInfoByName(DBData.AdsResource resourceName)
    {
        return resourcesList.Find(x => x.type == resourceName);
    }

    public static void PopulateCachedAdsInfo(List<DBData.AdsInfo> adsInfo, int day)
    {
        // Kept so PopulateResourceList can run later without a fresh server list.
        cachedAdsInfo = adsInfo;
        curDay = day;
    }

    public static void PopulateResourceList(List<DBData.AdsInfo> adsInfo = null)
    {
        // Returns only when both the given list and the cache are empty; a non-null but empty
        // argument with a filled cache still runs the loop below over the empty argument.
        if (adsInfo == null || adsInfo.Count == 0)
        {
            if (cachedAdsInfo == null || cachedAdsInfo.Count == 0)
            {
                return;
            }
        }

        if (adsInfo == null)
        {
            // A null argument falls back to the cached list.
            adsInfo = cachedAdsInfo;
        }

        for (int i = 0; i < resourcesList.Count; i++)
        {
            // Resources with no server entry keep their current counters.
            DBData.AdsInfo a = adsInfo.Find(x => resourcesList[i].type == x.Resource);
            if (a != null)
            {
                resourcesList[i].lastInteraction = a.LastInteractionDate;

                // A stored day other than curDay starts a new refresh, so the server's watch count
                // is discarded.
                if (resourcesList[i].HasTimeToRefreshPassed)
                {
                    resourcesList[i].videosPerRefreshWatched = 0;
                }
                else
                {
                    resourcesList[i].videosPerRefreshWatched = a.WatchedTimes;
                }
            }

        }
    }

    private static void UpdateResourceStats(string resourceName)
    {
        ResourcesAdsInfo R = GetResourceInfoByName(resourceName);

        // Any day change, forward or back, resets the count.
        bool check = !(curDay == R.lastInteraction);

        if (check)
        {
            R.videosPerRefreshWatched = 0;
        }
    }

    private static void UpdateResourceStats(ResourcesAdsInfo rai)
    {
        bool check = !(curDay == rai.lastInteraction);

        if (check)
        {
            rai.videosPerRefreshWatched = 0;
        }
    }

    /// <summary>
    /// Check if it is possible to show the ad given the time
    /// <para> Description: Check the <see cref="ResourcesAdsInfo"/> with the __resource for the current time; <para>
    /// if the time has passed we time to show the videos again reseting the number of videos seen
    /// </para>
    /// <para> After the check if we haven't reached the maximum amount for videos we return true.
    /// False otherwise </para>
    /// </summary>
    /// <param name="resourceName"> Resource of the reward from the ad video</param>
    /// <returns>If can show (true) or not (false)</returns>
    public static bool CanShowAd(string resourceName)
    {
        // Throws if the name matches no resource, since the null result is used directly.
        ResourcesAdsInfo R = GetResourceInfoByName(resourceName);

        // Clears the watch count first when the day changed, so yesterday's views do not block
        // today.
        UpdateResourceStats(R);

        if (!R.HasWatchedAllVideosPerRefresh)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Simple mechanisim to get the reward total for the ad
    /// </summary>
    /// <param name="resourceName">Resource of the reward</param>
    /// <returns>Reward</returns>
    public static int GetResourcesReward(string resourceName)
    {
        ResourcesAdsInfo R = GetResourceInfoByName(resourceName);

        // Flat reward per video, not scaled by views.
        return R.valuePerVideo;
    }

    /// <summary>
    /// Refresh the total amount of available videos for refresh.
    /// <para> Description: Goes to each known <see cref="ResourcesAdsInfo"/> and stores the current 
    ///     time , set to zero the number os videos that have been seen per refresh
    /// </para>
    /// </summary>
    public static void UpdateListVideosWatched()
    {
        for (int i = 0; i < resourcesList.Count; i++)
        {
            // Only entries from an earlier day are stamped with curDay; entries already on today
            // keep their counts.
            if (resourcesList[i].HasTimeToRefreshPassed)
            {
                resourcesList[i].videosPerRefreshWatched = 0;
                resourcesList[i].lastInteraction = curDay;
            }
        }
    }

    /// <summary>
    /// Gets the index associated with the next not watched video ad
    /// </summary>
    /// <param name="indexCB"> action to be peformed after the calculation is done</param>
    public static void GetIndexUpdate(Action<int> indexCB)
    {
        // Outside default gameplay no ad is offered and the callback gets -1 immediately.
        if (MVCApplication.instance.gameStatus != GameStatus.GAMEPLAY_DEFAULT)
        {
            indexCB(-1);
            return;
        }

        InventoryManager.instance.GetResources(
           MVCApplication.instance
           .addAction<Dictionary<DBData.UserResources, double>>
           (usrResources =>
           {
               // -1 means no resource qualifies.
               int index = -1;

               for (int i = 0; i < resourcesList.Count; i++)
               {
                   if (!resourcesList[i].HasWatchedAllVideosPerRefresh)
                   {
                       // The current ad's resource is only taken if nothing else has been found,
                       // so offers rotate away from it when possible.
                       if (i != currentAdIndex || (i == currentAdIndex && index == -1))
                       {
                           // Each resource is offered only when the player is low on it: Spins at
                           // 5 or fewer, power-ups under 5, Keys once past the first island.
                           if (resourcesList[i].type == DBData.AdsResource.Spins && MVCApplication.instance.model.RouletteModel.SpinsLeft <= 5)
                           {
                               index = i;
                           }
                           else if (resourcesList[i].type == DBData.AdsResource.Keys && MVCApplication.instance.model.IslandsModel.PlayerIsland.IslandNumber > 0)
                           {
                               index = i;
                           }
                           else if (resourcesList[i].type == DBData.AdsResource.PowerShot && usrResources[DBData.UserResources.CPowerShot] < 5)
                           {
                               index = i;
                           }
                           else if (resourcesList[i].type == DBData.AdsResource.EasySteal && usrResources[DBData.UserResources.CEasySteal] < 5)
                           {
                               index = i;
                           }
                       }
                   }
                   
                   // Stops at the first qualifying resource other than the current one; a match on
                   // the current index keeps searching for an alternative.
                   if (i != currentAdIndex && index != -1)
                   {
                       break;
                   }
               }

               if (index != -1)
               {
                   FirebaseAnalytics.LogEvent(
                     "Ads_VideoOffered", 
                      new Parameter[] {
                            new Parameter("ResourceOffered", resourcesList[index].ToString()),
                            new Parameter("Placement", "RouletteBunny"),
                            new Parameter("OfferedNumber", resourcesList[index].videosPerRefreshWatched.ToString()),
                      }
                   );
                   GetResourceByAdsResource(resourcesList[index].type, (rsc, value) =>
                   {
                       string m_eventKey = "Ads";
                       Dictionary<string, string> m_metrics = new Dictionary<string, string>();
                       m_metrics.Add("Island_Progress", ((int)(IslandUtils.PlayerIslandCompletedPercentage() * 100)).ToString());
                       m_metrics.Add("Screen", FlowManager.CurrentScreen);
                       m_metrics.Add("Wallet_Shields", usrResources[DBData.UserResources.Shields].ToString());
                       m_metrics.Add("Resource", rsc.ToString());
                       m_metrics.Add("Resource_Value", value.ToString());
                       m_metrics.Add("Resource_Value_Wallet", usrResources[rsc].ToString());
                       m_metrics.Add("Status", "Offered");

                       AnalyticsPlugin.LogEvent(m_eventKey, m_metrics);
                   });
               }

               // Always called, with -1 when nothing qualifies.
               indexCB(index);
           })
           ,
       true, true);
    }

    public static void UpdateIndex()
    {
        GetIndexUpdate(index =>
        {
            // Stored before adsAvailable, so GetCurrentResource must only be called while
            // IsAdAvailable is true; -1 would index out of range.
            currentAdIndex = index;

            if (currentAdIndex >= 0)
            {
                adsAvailable = true;
            }
            else
            {
                adsAvailable = false;
            }
        });
    }

    public static ResourcesAdsInfo GetCurrentResource()
    {
        // Throws when currentAdIndex is -1.
        return resourcesList[currentAdIndex];
    }

    public static bool IsAdAvailable()
    {
        return adsAvailable;
    }

    public static void GetResourceByAdsResource(DBData.AdsResource adsResources, Action<DBData.UserResources, double> resourceCB)
    {
        if (adsResources == DBData.AdsResource.None)
        {
            // None reports Cash with 0, then still falls through to the lookup below, which calls
            // nothing for None.
            resourceCB(DBData.UserResources.Cash, 0);
        }
        {
            InventoryManager.instance.GetResources((usrResources) =>
            {
                switch (adsResources)
                {
                    case DBData.AdsResource.Spins:
                        resourceCB(DBData.UserResources.Spins, usrResources[DBData.UserResources.Spins]);
                        break;
                    case DBData.AdsResource.Keys:
                       resourceCB(DBData.UserResources.Keys, usrResources[DBData.UserResources.Keys]);
                        break;
                    case DBData.AdsResource.PowerShot:
                        resourceCB(DBData.UserResources.CPowerShot, usrResources[DBData.UserResources.CPowerShot]);
                        break;
                    case DBData.AdsResource.EasySteal:
                        resourceCB(DBData.UserResources.CEasySteal, usrResources[DBData.UserResources.CEasySteal]);
                        break;
                    default:
                        break;
                }
            }, true, false);
        }
    }

}

/// <summary>
/// Class that holds the information for the vidoes seen per resource including the time
/// the player stop watching advertising
/// </summary>
public class ResourcesAdsInfo
{
    public DBData.AdsResource type; //type of resource
    /// <summary>
    /// Daily cap; HasWatchedAllVideosPerRefresh is true once the watched count reaches it.
    /// </summary>
    public int videosPerRefresh; //available videos per refresh
    public int valuePerVideo; //value associate with the video of the resource
    /// <summary>
    /// Day number compared against AdsUtils.curDay, not a time of day.
    /// </summary>
    public int lastInteraction; //last time the the associated resource with the videos has been shown
    public int videosPerRefreshWatched; //amount of videos that for the player have seen

    public bool HasWatchedAllVideosPerRefresh { get { return videosPerRefresh <= videosPerRefreshWatched; } }

    /// <summary>
    /// True on any day different from curDay.
    /// </summary>
    public bool HasTimeToRefreshPassed { get { return !(AdsUtils.curDay == lastInteraction); } }

}
