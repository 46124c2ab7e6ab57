/*
 * Joins Facebook plugin calls with GameSparks script requests to build social model objects for
 * the game. A typical path asks Facebook for friend ids, sends them to a server script, parses
 * each returned entry, filters or sorts the results, and hands the list to a callback. Callbacks
 * are either plain Actions or DisposableActions fired with Run. Several failure paths fall back to
 * empty results or default values rather than reporting an error.
 */
using System;
using System.Collections.Generic;
using RSG;
using GameSparks.Core;
using DBData;
using GameSparks.Api.Responses;

public class Social
{
    /// <summary>
    /// Asks the server for another user's UserResources and SocialInfo by id, then reports Exp cast
    /// to int together with the social info; missing keys give 0 and an empty SocialInfo.
    /// </summary>
    public static void GetUserStars(string id, Action<int, SocialInfo> responseCB)
    {
        GSRequestData data = new GSRequestData()
        .AddStringList("keys", new List<string>{"UserResources", "SocialInfo"});

        GamesparksPlugin.Instance.SendJsonTODB(id, "GetUserDataArray", data,
        response => {
            // With a null ScriptData, responseCB is not called; request errors are only logged.
            if(response.ScriptData != null)
            {
                int exp = 0;
                SocialInfo socialInfo = new SocialInfo(string.Empty, string.Empty);

                if(response.ScriptData.ContainsKey("UserResources"))
                {
                    // The Exp value is a double truncated by the cast, so 1520.9 becomes 1520.
                    exp = (int)DBUtils.UserResourcesFromGSData(response.ScriptData.GetGSData("UserResources"))[UserResources.Exp];
                }
                if(response.ScriptData.ContainsKey("SocialInfo"))
                {
                    socialInfo = SocialInfo.FromJson(response.ScriptData.GetGSData("SocialInfo").JSON);
                }

                responseCB.Invoke(exp, socialInfo);
            }            
        },
        error=>{
            UnityEngine.Debug.Log(error);
        });
    }

    /// <summary>
    /// A logged-in user gets their Facebook name and id. When the login check fails, a random guest
    /// name with an empty Facebook id is returned instead.
    /// </summary>
    public static void GetSocialInfo(Action<SocialInfo> socialInfoCB)
    {
        FacebookPlugin.Instance.CheckLogin
        (
        ()=>{
            FacebookPlugin.Instance.GetUserInfo(info=>{
                SocialInfo socialInfo = new SocialInfo(string.Empty, string.Empty);
                socialInfo.DisplayName = info.displayName;
                socialInfo.FacebookId = info.facebookId;
                socialInfoCB.Invoke(socialInfo);
            });
        },
        code=>{
            SocialInfo socialInfo = new SocialInfo(string.Empty, string.Empty);
            // The int overload of Random.Range excludes its upper bound, so the suffix never
            // reaches it; the name is not checked for uniqueness.
            socialInfo.DisplayName = "Guest"+UnityEngine.Random.Range(0,31220983);
            socialInfo.FacebookId = string.Empty;
            socialInfoCB.Invoke(socialInfo);
        });
    }

    /// <summary>
    /// Facebook errors pass their own code to errorCB, while server errors become UNKNOWN_DB_ERROR.
    /// </summary>
    public static void GetFriends(DisposableAction<List<Friend>> friendsCB, DisposableAction<int> errorCB = null)
    {
        List<Friend> friendList = new List<Friend>();
        FacebookPlugin.Instance.GetFriends(
        fbFriends=>{
            // The analytics property records the Facebook friend count before any server
            // filtering.
            Firebase.Analytics.FirebaseAnalytics.SetUserProperty("FriendsPlaying", fbFriends.Count.ToString());
            // With no Facebook friends the server call is skipped and an empty list is returned.
            if(fbFriends.Count > 0)
            {    
                List<string> fbIds = new List<string>();

                foreach(FacebookPlugin.UserInfo info in fbFriends)
                {
                    fbIds.Add(info.facebookId);
                }

                GSRequestData data = new GSRequestData().AddStringList("fbids", fbIds);

                GamesparksPlugin.Instance.SendJsonTODB("UpdateFriends", data,
                response =>
                {
                    // A response with errors or no data still runs friendsCB, with an empty list.
                    if(!response.HasErrors && response.ScriptData != null)
                    {
                        if(response.ScriptData.ContainsKey("Friends"))
                        {
                            GSData friendsGSData = response.ScriptData.GetGSData("Friends");

                            foreach (string key in friendsGSData.BaseData.Keys)
                            {
                                Friend friend = Friend.FromJson(friendsGSData.GetGSData(key).JSON);
                                // The server's Friends object is keyed by arbitrary strings. Only
                                // entries whose Facebook id came from this Facebook query are
                                // kept: server friends A, B and C, with Facebook returning ids for
                                // A and C, yield A and C.
                                if(fbIds.Contains(friend.SocialInfo.FacebookId))
                                {
                                    friendList.Add(friend);
                                }
                            }
                        }
                    }
                    friendsCB.Run(friendList);
                },
                error=>{
                    if(errorCB != null)
                        errorCB.Run(ErrorCode.UNKNOWN_DB_ERROR);
                });   
            }
            else
            {
                friendsCB.Run(friendList);
            }
        },
        code =>
        {
            if(errorCB != null)
                errorCB.Run(code);
        });
    }

    public static void GetInvitableFriends(DisposableAction<IList<FacebookPlugin.UserInfo>, InviteInfo, DateTime> friendsCB, DisposableAction<int> errorCB = null)
    {
        FacebookPlugin.Instance.GetInvitableFriends(
        friends=>{
            // Invitable friends reach friendsCB only after UserDB.UpdateInvites, called with 0,
            // returns the invite info and the server time.
            UserDB.UpdateInvites(0,
            (inviteInfo, serverTime)=>{
                friendsCB.Run(friends, inviteInfo, serverTime);
            });
        },
        code =>
        {
            if(errorCB!=null)
                errorCB.Run(code);
        });
    }

    /// <summary>
    /// The Facebook error path and the no-friends path both end in friendsCB with an empty list,
    /// but a server reply with errors or no "result" does not call it.
    /// </summary>
    public static void GetAttackFriendList(Action<List<AttackFriend>> friendsCB)
    {
        List<AttackFriend> attackFriends = new List<AttackFriend>();
        FacebookPlugin.Instance.GetFriends(
            fbFriends => 
            {
                if (fbFriends.Count > 0)
                {
                    List<string> fbIds = new List<string>();

                    foreach (FacebookPlugin.UserInfo info in fbFriends)
                    {
                        fbIds.Add(info.facebookId);
                    }

                    GamesparksPlugin.Instance.GetRawFromDB("GetUserIdFromFB", fbIds,
                        response =>
                        {
                            if (!response.HasErrors && response.ScriptData != null && response.ScriptData.ContainsKey("result"))
                            {
                                List<GSData> resultData = response.ScriptData.GetGSDataList("result");
                                foreach (GSData data in resultData)
                                {
                                    // The user id is read from the $oid field of the nested _id
                                    // object.
                                    string id = data.GetGSData("_id").GetString("$oid");
                                    // Missing sections are passed on as empty strings or an empty
                                    // resource dictionary, so every result entry still yields an
                                    // AttackFriend.
                                    string json = string.Empty;
                                    Dictionary<DBData.UserResources, double> resources = new Dictionary<UserResources, double>();
                                    string islandJson = string.Empty;
                                    if (data.ContainsKey("SocialInfo"))
                                    {
                                        json = data.GetGSData("SocialInfo").JSON;
                                    }
                                    if (data.ContainsKey("UserResources"))
                                    {
                                        resources = DBData.DBUtils.UserResourcesFromGSData(data.GetGSData("UserResources"));
                                    }
                                    if (data.ContainsKey("ActiveIsland"))
                                    {
                                        islandJson = data.GetGSData("ActiveIsland").JSON;
                                    }
                                    attackFriends.Add(new AttackFriend(id, resources, ActiveIsland.FromJson(islandJson), DBData.SocialInfo.FromJson(json)));
                                }
                                friendsCB.Invoke(attackFriends);
                            }
                        },
                        error =>
                        {
                        });
                }
                else
                {
                    friendsCB.Invoke(attackFriends);
                }
            },
            code =>
            {
                friendsCB.Invoke(attackFriends);
            }
       );
    }

    public static void GetRevenges(Action<List<Revenge>> revengesCB, Action errorCB = null)
    {
        GamesparksPlugin.Instance.SendRequest("GetRevenges",
        response =>
        {
            // revengesCB is called only when the response has no errors, has data and has a result
            // key; errorCB runs only when the request itself fails.
            if(!response.HasErrors && response.ScriptData != null && response.ScriptData.ContainsKey("result"))
            {    
                List<Revenge> revengeList = new List<Revenge>();

                GSData result = response.ScriptData.GetGSData("result");
                // Revenges arrive as an object keyed by arbitrary strings inside result; a result
                // without Revenges gives an empty list.
                if(result != null && result.ContainsKey("Revenges"))
                {
                    GSData revengeData = result.GetGSData("Revenges");

                    foreach (string key in revengeData.BaseData.Keys)
                    {
                        revengeList.Add(Revenge.FromJson(revengeData.GetGSData(key).JSON));
                    }
                }

                // Sorting compares b to a, so the newest LastInteraction comes first: times of
                // 10:00 and 12:00 end up ordered 12:00, then 10:00.
                revengeList.Sort((Revenge a, Revenge b) => b.LastInteraction.CompareTo(a.LastInteraction));

                revengesCB.Invoke(revengeList);
            }
        },
        error=>{
            if(errorCB != null)
                errorCB.Invoke();
        });
    }
    
    public static void GetPicture(string facebookId, DisposableAction<UnityEngine.Sprite> textureCB)
    {
        // A null or empty id returns the default profile sprite at once, without asking Facebook.
        if(string.IsNullOrEmpty(facebookId))
        {
            textureCB.Run(MVCApplication.instance.inGameObjectReferences.defaultProfilePicture);
            return;
        }

        FacebookPlugin.Instance.GetPicture(facebookId, textureCB);
    }

    public static void SendEnergy(List<string> targetIds, DisposableAction sentCB)
	{
        GSRequestData data = new GSRequestData().AddStringList("targets", targetIds);
		GamesparksPlugin.Instance.SendJsonTODB(
			"SendEnergy", 
			data,
			response=>{
				// sentCB runs on any successful response; failures are ignored, so it never runs
				// for them.
				sentCB.Run();
			},
			error=>{});
	}

    public static void CollectEnergy(List<string> targetIds, DisposableAction<Dictionary<UserResources,double>> resourcesCB)
	{
		GSRequestData data = new GSRequestData().AddStringList("targets", targetIds);
		GamesparksPlugin.Instance.SendJsonTODB(
			"CollectEnergy",
			data,
			response=>{
				GSData resourcesData = null;
				// When UserResources is absent, null is handed to UserResourcesFromGSData.
				if(response.ScriptData.GetGSData("UserResources") != null)
				{
					resourcesData = response.ScriptData.GetGSData("UserResources");
				}
				resourcesCB.Run(DBData.DBUtils.UserResourcesFromGSData(resourcesData));
			},
			error=>{});
	}

    public static void AcceptInvites(string myFacebookId, List<SocialInfo> facebookids)
    {
        // An empty list sends nothing; otherwise the server receives the Facebook id of every
        // invite sender plus the caller's own.
        if (facebookids.Count > 0)
        {
            List<string> targets = new List<string>();
            for (int i = 0; i < facebookids.Count; i++)
            {
                targets.Add(facebookids[i].FacebookId);
            }

            GSRequestData data = new GSRequestData().AddStringList("targets", targets).AddString("facebookId", myFacebookId);
            GamesparksPlugin.Instance.SendJsonTODB(
                "AcceptInvite",
                data,
                response =>
                {
                },
                error =>
                {
                });
        }
    }
}
