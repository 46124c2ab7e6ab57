/*
 * Wraps the game's server calls for one player. Each static method packs its arguments into a
 * GSRequestData, or into one or two plain values, and sends them through GamesparksPlugin.Instance
 * under an event name. Its response delegate then reads the matching sections of ScriptData back
 * into DBData model objects. A missing section falls back to an empty JSON string, a freshly
 * constructed object, an empty list or a null GSData before reaching FromJson or a DBUtils
 * converter, so the callback is still invoked with built values. Results reach callers only
 * through callbacks after the server replies, and the error callback is handed straight to the
 * plugin. The class keeps no state of its own, though a few methods also write to MVCApplication's
 * model, game status or quest controller, or to Firebase Analytics.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;
using DBData;
using UnityAsync;
using UnityEngine;
using Firebase.Analytics;

/// <summary>
/// Holds no fields and every member is static, so the order of calls between methods is set by
/// callers and by when each reply arrives, not by this class.
/// </summary>
public class UserDB {
	/// <summary>
	/// Gets the user, if it doesn't exist, sets the first most important info that will be populated in GameSparks
	/// </summary>
	/// <param name="info">Social info.</param>
	/// <param name="gameVersion">Game version.</param>
	/// <param name="language">Language.</param>
	/// <param name="userCB">User C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void UpdateUser(SocialInfo info, int gameVersion, int language, Action<User> userCB, Action<string> errorCB = null) {
		// GameSparksSerializer turns SocialInfo into nested GS data, so it travels as an object
		// under the SocialInfo key rather than as a JSON string.
		GSRequestData infoSocialData = GameSparksSerializer.ObjectToGSData(info);
		GSRequestData data = new GSRequestData();
		data.AddObject("SocialInfo",infoSocialData);
		data.AddNumber ("GameVersion",gameVersion);
		data.AddNumber ("Language", language);
		// The root check runs on the device at send time, so the flag reflects the device state at
		// the moment UpdateUser is called.
		data.AddBoolean ("Root",RootUtils.IsRoot());

		// Everything below runs inside this delegate once the plugin delivers the reply; errorCB
		// is passed through unchanged alongside it.
		GamesparksPlugin.Instance.SendJsonTODB("UpdateUser", data, delegate(LogEventResponse response) {

			// Sections are assigned in the order they are parsed. Order matters only for
			// DaysSinceInstallation further down, which reads user.Treasures and so needs
			// Treasures parsed first.
			User user = new User();

			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}
			// A null usrResourcesData is passed through as it is, so the empty case is left to
			// DBUtils.UserResourcesFromGSData.
			user.UserResources = DBUtils.UserResourcesFromGSData(usrResourcesData);

			// Each JSON section follows the same pattern. It starts from string.Empty and is
			// replaced only when ScriptData exists, has the key and the key holds an object, so
			// FromJson receives an empty string for any absent section.
			string activeIslandJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("ActiveIsland") && response.ScriptData.GetGSData("ActiveIsland") != null) {
				activeIslandJson = response.ScriptData.GetGSData("ActiveIsland").JSON;
			}
			user.ActiveIsland = ActiveIsland.FromJson(activeIslandJson);

			string treasuresJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("Treasures") && response.ScriptData.GetGSData("Treasures") != null ) {
				treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
			}
			user.Treasures = Treasures.FromJson(treasuresJson);

			string workersBankJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("WorkersBank") && response.ScriptData.GetGSData("WorkersBank") != null) {
				workersBankJson = response.ScriptData.GetGSData("WorkersBank").JSON;
			}
			user.WorkersBank = WorkersBank.FromJson(workersBankJson);

			// CompletedIsland arrives as one object keyed per island, the layout
			// UpdateCompletedIsland writes as CompletedIsland.<Id>. Each entry's JSON becomes one
			// list item, in the key order of BaseData.
			List<CompletedIsland> completedIslands = new List<CompletedIsland>();
			if(response.ScriptData != null && response.ScriptData.ContainsKey("CompletedIsland") && response.ScriptData.GetGSData("CompletedIsland") != null) {
				GSData completedIslandData = response.ScriptData.GetGSData("CompletedIsland");
				foreach(string key in completedIslandData.BaseData.Keys) {
					completedIslands.Add (CompletedIsland.FromJson(completedIslandData.GetGSData(key).JSON));
				}
			}
			user.CompletedIsland = completedIslands;

			string cashKingJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("CashKing") && response.ScriptData.GetGSData("CashKing") != null ) {
				cashKingJson = response.ScriptData.GetGSData("CashKing").JSON;
			}
			user.CashKing = CashKing.FromJson(cashKingJson);

			string playerStatusJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("PlayerStatus") && response.ScriptData.GetGSData("PlayerStatus") != null ) {
				playerStatusJson = response.ScriptData.GetGSData("PlayerStatus").JSON;
			}
			user.PlayerStatus = PlayerStatus.FromJson(playerStatusJson);

			string rouletteInfoJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("RouletteInfo") && response.ScriptData.GetGSData("RouletteInfo") != null ) {
				rouletteInfoJson = response.ScriptData.GetGSData("RouletteInfo").JSON;
			}
			user.RouletteInfo = RouletteInfo.FromJson(rouletteInfoJson);

			List<AdsInfo> adsInfo = new List<AdsInfo>();
			// Unlike the sections above, AdsInfo is tested for a non-empty JSON string and is
			// converted from GSData by DBUtils rather than through FromJson.
			if(response.ScriptData != null && response.ScriptData.ContainsKey("AdsInfo") && !string.IsNullOrEmpty (response.ScriptData.GetGSData("AdsInfo").JSON)) {
				adsInfo = DBUtils.AdsInfoFromGSData(response.ScriptData.GetGSData("AdsInfo"));
			}
			user.AdsInfo = adsInfo;

			// InviteInfo defaults to a new instance, not to FromJson of an empty string, and is
			// replaced only when its JSON is non-empty.
			InviteInfo inviteInfo = new InviteInfo();
			if(response.ScriptData != null && response.ScriptData.ContainsKey("InviteInfo") && !string.IsNullOrEmpty (response.ScriptData.GetGSData("InviteInfo").JSON)) {
				inviteInfo = InviteInfo.FromJson(response.ScriptData.GetGSData("InviteInfo").JSON);
			}
			user.InviteInfo = inviteInfo;

			List<Friend> friends = new List<Friend>();
			// Friends is the only section that also requires the response to have no errors. When
			// the response has errors the list stays empty even if a Friends entry is present.
			if(!response.HasErrors && response.ScriptData != null && response.ScriptData.ContainsKey("Friends")) {
				GSData friendsData = response.ScriptData.GetGSData("Friends");
				foreach (string key in friendsData.BaseData.Keys) {
					friends.Add(Friend.FromJson(friendsData.GetGSData(key).JSON));
				}
			}
			user.Friends = friends;

			List<Pet> pets = new List<Pet>();
			// Pets is checked only for the key, then converted from GSData by DBUtils.
			if (response.ScriptData != null && response.ScriptData.ContainsKey("Pets")) {
				pets = DBUtils.PetsFromGSData(response.ScriptData.GetGSData("Pets"));
			}
			user.Pets = pets;

			GSData statsData = null;
			// Stats follows the same null-passing pattern as UserResources: a missing section
			// reaches StatsFromGSData as null.
			if(response.ScriptData.GetGSData("Stats") != null) {
				statsData = response.ScriptData.GetGSData("Stats");
			}
			user.Stats = DBUtils.StatsFromGSData(statsData);

			// DailyOffers and UserQuests default to freshly constructed objects and are replaced
			// only when the key is present.
			DailyOffers dailyOffers = new DailyOffers();
			if (response.ScriptData != null && response.ScriptData.ContainsKey("DailyOffers")) {
				dailyOffers = DailyOffers.FromJson(response.ScriptData.GetGSData("DailyOffers").JSON);
			}
			user.DailyOffers = dailyOffers;

			UserQuests quests = new UserQuests();
			if (response.ScriptData != null && response.ScriptData.ContainsKey("UserQuests")) {
				quests = UserQuests.FromJson(response.ScriptData.GetGSData("UserQuests").JSON);
			}
			user.UserQuests = quests;

			// update firebase UserProperties DaysSinceInstallation parameter
			if (response.ScriptData != null && response.ScriptData.GetDouble("CreationDate").HasValue) {
				// CreationDate and Treasures.CurDate are both millisecond values converted by
				// DBUtils. The day count therefore uses the current date carried in Treasures
				// rather than the device clock, which is why Treasures must already be parsed.
				DateTime creationDate = DBUtils.DateTimeFromMilliseconds(response.ScriptData.GetDouble("CreationDate").Value);
				DateTime curDate = DBUtils.DateTimeFromMilliseconds(user.Treasures.CurDate);
				// The cast truncates toward zero. A gap of 2 days 20 hours (2.83 days) gives 2. A
				// CurDate earlier than CreationDate gives a negative count.
				int daysSinceInstallation = (int)(curDate - creationDate).TotalDays;
				FirebaseAnalytics.SetUserProperty("DaysSinceInstallation", daysSinceInstallation.ToString ());
			}
			string analyticsJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.GetGSData("Analytics") != null) {
				analyticsJson = response.ScriptData.GetGSData("Analytics").JSON;
			}
			// Analytics is both stored on the User and checked below for a stolen-gold amount to
			// report.
			DBData.Analytics analytics = DBData.Analytics.FromJson(analyticsJson);
			user.Analytics = analytics;
			// Only a positive StolenGoldToLog is logged, as a spend-virtual-currency event for
			// Coins with item name Stolen. Zero or negative values log nothing.
			if (analytics.StolenGoldToLog > 0) {
				FirebaseAnalytics.LogEvent(
					FirebaseAnalytics.EventSpendVirtualCurrency,
					new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
					new Parameter(FirebaseAnalytics.ParameterValue, analytics.StolenGoldToLog),
					new Parameter(FirebaseAnalytics.ParameterItemName, "Stolen"));
			}

			// userCB runs last, after the Firebase property and event calls, with every User
			// section assigned.
			userCB(user);
		}, errorCB);
	}

	/// <summary>
	/// Writes SocialInfo through the generic SetUserJsonData event. The empty delegate means a
	/// successful write reports nothing back to the caller.
	/// </summary>
	public static void UpdateSocialInfo(SocialInfo socialInfo, Action<string> errorCB = null) {
		GSRequestData socialData = new GSRequestData ();
		socialData.AddObject ("SocialInfo", GameSparksSerializer.ObjectToGSData(socialInfo));

		GamesparksPlugin.Instance.SendJsonTODB ("SetUserJsonData", socialData, 
			delegate(LogEventResponse result) {
				/// No callback needed
			}, errorCB);
	}

	/// <summary>
	/// Sets the resource.
	/// </summary>
	/// <param name="resource">Resource.</param>
	/// <param name="amount">Amount.</param>
	/// <param name="resourceCB">Resource C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void SetResource(UserResources resource, double amount, Action<Dictionary<UserResources, double>> resourceCB, Action<string> errorCB = null) {
		// Sets, rather than adds to, one resource field. The path is UserResources. followed by
		// the enum name, so a member named X writes UserResources.X = amount. The updated resource
		// map comes back under result, not under UserResources.
		GamesparksPlugin.Instance.SendNumToDB("SetUserNumberData", "UserResources." + resource.ToString(), amount, delegate(LogEventResponse response) {
			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("result") != null) {
				usrResourcesData = response.ScriptData.GetGSData("result");
			}
			resourceCB.Invoke(DBUtils.UserResourcesFromGSData(usrResourcesData));
		}, errorCB);
	}

	/// <summary>
	/// Updates the resource.
	/// </summary>
	/// <param name="resource">Resource.</param>
	/// <param name="amount">Amount.</param>
	/// <param name="resourceCB">Resource C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void UpdateResources(UserResources resource, double amount, Action<Dictionary<UserResources, double>, PlayerStatus, RouletteInfo> resourceCB, Action<string> errorCB = null) {
		// Uses the same path scheme as SetResource but through IncrementUserData, so amount is
		// sent as a delta. The reply also carries PlayerStatus and RouletteInfo, parsed with the
		// usual empty-string fallback.
		GamesparksPlugin.Instance.SendNumToDB("IncrementUserData", "UserResources." + resource.ToString(), amount, delegate(LogEventResponse response) {
			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}
			string playerStatusJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("PlayerStatus") && response.ScriptData.GetGSData("PlayerStatus") != null ) {
				playerStatusJson = response.ScriptData.GetGSData("PlayerStatus").JSON;
			}
			string rouletteInfoJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("RouletteInfo") && response.ScriptData.GetGSData("RouletteInfo") != null ) {
				rouletteInfoJson = response.ScriptData.GetGSData("RouletteInfo").JSON;
			}
			Dictionary<UserResources, double> resources = DBUtils.UserResourcesFromGSData(usrResourcesData);
			PlayerStatus playerStatus = PlayerStatus.FromJson(playerStatusJson);
			RouletteInfo rouletteInfo = RouletteInfo.FromJson (rouletteInfoJson);
			resourceCB.Invoke(resources, playerStatus, rouletteInfo);
		}, errorCB);
	}

	/// <summary>
	/// Sends the resource path, value and multiplier together as a JSON payload for
	/// IncrementUserDataWithSpin. The code here does nothing with the multiplier beyond sending it,
	/// and reply parsing matches UpdateResources.
	/// </summary>
	public static void UpdateResourcesWithSpins(UserResources resource, double amount, int multiplier, Action<Dictionary<UserResources, double>, PlayerStatus, RouletteInfo> resourceCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		data.AddString ("resource", "UserResources." + resource.ToString ());
		data.AddNumber ("value", amount);
		data.AddNumber ("multiplier", multiplier);
		GamesparksPlugin.Instance.SendJsonTODB("IncrementUserDataWithSpin", data, delegate(LogEventResponse response) {
			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}
			string playerStatusJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("PlayerStatus") && response.ScriptData.GetGSData("PlayerStatus") != null ) {
				playerStatusJson = response.ScriptData.GetGSData("PlayerStatus").JSON;
			}
			string rouletteInfoJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("RouletteInfo") && response.ScriptData.GetGSData("RouletteInfo") != null ) {
				rouletteInfoJson = response.ScriptData.GetGSData("RouletteInfo").JSON;
			}
			Dictionary<UserResources, double> resources = DBUtils.UserResourcesFromGSData(usrResourcesData);
			PlayerStatus playerStatus = PlayerStatus.FromJson(playerStatusJson);
			RouletteInfo rouletteInfo = RouletteInfo.FromJson (rouletteInfoJson);
			resourceCB.Invoke (resources, playerStatus, rouletteInfo);
		}, errorCB);
	}

	public static void GetSpins(Action<int, DateTime, DateTime, GameStatus> spinsAvailable, Action<string> errorCB = null) {
		// Each value starts from a default that is kept when ScriptData or that field is missing.
		// The defaults are zero spins, a next-spin time of 1970-01-01, the device's local current
		// time and NOT_STARTED.
		GamesparksPlugin.Instance.SendRequest("GetSpins", delegate(LogEventResponse response) {
			int spins = 0;
			DateTime nextSpinTime = new DateTime(1970, 1, 1);
			DateTime currentTime = DateTime.Now;
			GameStatus gameStatus = GameStatus.NOT_STARTED;
			if (response.ScriptData != null) {
				// When CurrentTime is present it replaces the local DateTime.Now. The caller then
				// receives nextSpinTime and currentTime from the same server source and can
				// compare them directly.
				if (response.ScriptData.GetDouble("CurrentTime").HasValue) {
					currentTime = DBUtils.DateTimeFromMilliseconds (response.ScriptData.GetDouble ("CurrentTime").Value);
				}
				if (response.ScriptData.GetDouble("NextSpinEarned").HasValue) {
					nextSpinTime = DBUtils.DateTimeFromMilliseconds (response.ScriptData.GetDouble ("NextSpinEarned").Value);
				}
				if (response.ScriptData.GetDouble("Spins").HasValue) {
					spins = response.ScriptData.GetInt ("Spins").Value;
				}
				if (response.ScriptData.GetNumber("GameStatus").HasValue) {
					// GameStatus arrives as an int and is mapped to the enum by
					// PlayerStatus.ConvertGameStatus.
					gameStatus = PlayerStatus.ConvertGameStatus (response.ScriptData.GetInt ("GameStatus").Value);
				}
			}
			spinsAvailable.Invoke (spins, nextSpinTime, currentTime, gameStatus);
		}, errorCB);
	}

	/// <summary>
	/// nextSpin is sent as milliseconds counted from 1970 by DBUtils.MillisecondsFrom1970. The
	/// reply returns only the resource map.
	/// </summary>
	public static void AddSpins(int spins, DateTime nextSpin, Action<Dictionary<UserResources, double>> resourcesCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData ();
		data.AddNumber ("Spins", spins);
		data.AddNumber ("NextSpinEarned", DBUtils.MillisecondsFrom1970 (nextSpin));

		GamesparksPlugin.Instance.SendJsonTODB("AddSpins", data, delegate(LogEventResponse response) {
			GSData usrResourcesData = null;
			if (response.ScriptData.GetGSData ("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData ("UserResources");
			}
			resourcesCB.Invoke (DBUtils.UserResourcesFromGSData (usrResourcesData));
		}, errorCB);
	}

	/// <summary>
	/// Gets the resources.
	/// </summary>
	/// <param name="resourceCB">Resource C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GetResources(Action<Dictionary<UserResources, double>> resourceCB, Action<string> errorCB = null) {
		// GetFromDB asks GetUserData for the UserResources field alone. A reply without that field
		// yields UserResourcesFromGSData(null).
		GamesparksPlugin.Instance.GetFromDB("GetUserData", "UserResources", delegate(LogEventResponse response) {
			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}
			resourceCB.Invoke(DBUtils.UserResourcesFromGSData(usrResourcesData));
		}, errorCB);
	}

	/// <summary>
	/// Gets the user resources and treasures
	/// </summary>
	/// <param name="treasureCB">Resource C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GetCashWithTreasure(Action<double, Treasures> treasureCB, Action<string> errorCB = null) {
		// cash and treasureJson are declared outside the delegate and captured by it. They start
		// at 0 and an empty string and are overwritten only from the nested result object. A reply
		// missing result, UserResources, Cash or Treasures still invokes treasureCB with those
		// defaults.
		double cash = 0.0d;
		string treasureJson = string.Empty;
		GamesparksPlugin.Instance.SendRequest("GetCashWithTreasure", delegate(LogEventResponse response) {
			if(response.ScriptData != null && response.ScriptData.ContainsKey("result")) {
				GSData responseData = response.ScriptData.GetGSData("result");
				if(responseData != null) {
					if(responseData.ContainsKey("UserResources")) {
						GSData userResourcesData = responseData.GetGSData("UserResources");
						// Cash is copied only when both the key and a numeric double value exist;
						// otherwise it stays 0.
						if(userResourcesData.ContainsKey("Cash")) {
							if(userResourcesData.GetDouble("Cash").HasValue) {
								cash = userResourcesData.GetDouble("Cash").Value;
							}
						}
					}
					if(responseData.ContainsKey("Treasures")) {
						treasureJson = responseData.GetGSData("Treasures").JSON;
					}
				}
			}

			treasureCB.Invoke(cash, Treasures.FromJson(treasureJson));

		}, errorCB);
	}

	/// <summary>
	/// Sends the whole chest slot list as enum names, along with the remaining money spent and the
	/// progress index, and returns the Treasures from the reply.
	/// </summary>
	public static void UpdateRegularChests(double remainingMoneySpent, List<IChest> chests, int currentIndex, Action<Treasures> treasuresCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		// ConvertAll keeps the order of chests, so each slot's position in the request matches its
		// list index here.
		data.AddStringList("ChestSlots", chests.ConvertAll<string>((IChest c) => { return c.chestType.ToString(); } ));
		data.AddNumber("MoneySpent", remainingMoneySpent);
		data.AddNumber("IndexProgress", currentIndex);
		GamesparksPlugin.Instance.SendJsonTODB("UpdateRegularChests", data, 
			delegate(LogEventResponse response) {
				string treasuresJson = string.Empty;
				if(response.ScriptData != null && response.ScriptData.ContainsKey("Treasures")){
					treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
				}
				treasuresCB.Invoke(Treasures.FromJson(treasuresJson));
			}, errorCB);
	}

	public static void MoveOldChestsToRegularChest(List<IChest> chests, Action<Treasures> treasuresCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		// Holds four counters, one per chest type index, and each chest subtracts one from its
		// type's counter. For example, two chests of type index 1 and one of index 3 give {0, -2,
		// 0, -1}. chestType values must cast to 0 through 3, otherwise the list indexer throws
		// ArgumentOutOfRangeException.
		List<int> neededChestSlots  = new List<int>() { 0, 0, 0, 0 };
		for(int i = 0; i < chests.Count; ++i) {
			IChest chest = chests[i];
			neededChestSlots[(int)chest.chestType]--;
		}
		data.AddNumberList("OldChests", neededChestSlots);
		// The same chests are also sent by name as the RegularChests list. One input list
		// therefore produces both the OldChests counts and the new regular chest names.
		data.AddStringList("RegularChests", chests.ConvertAll<string>((IChest c) => { return c.chestType.ToString(); } ));
		GamesparksPlugin.Instance.SendJsonTODB("MoveOldChestsToRegularChest", data, 
			delegate(LogEventResponse response) {
				string treasuresJson = string.Empty;
				if(response.ScriptData != null && response.ScriptData.ContainsKey("Treasures")){
					treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
				}
				treasuresCB.Invoke(Treasures.FromJson(treasuresJson));
			}, errorCB);
	} 

	/// <summary>
	/// Sends the two slot numbers as given. The reply's Treasures is returned, or FromJson of an
	/// empty string when ScriptData or Treasures is missing.
	/// </summary>
	public static void SwapRegularChest(int oldChest, int newChest, Action<Treasures> treasuresCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		data.AddNumber("OldChest", oldChest);
		data.AddNumber("NewChest", newChest);
		GamesparksPlugin.Instance.SendJsonTODB("SwapRegularChest", data, 
			delegate(LogEventResponse response) {
				string treasuresJson = string.Empty;
				if(response.ScriptData != null && response.ScriptData.ContainsKey("Treasures")){
					treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
				}
				treasuresCB.Invoke(Treasures.FromJson(treasuresJson));
			}, errorCB);
	}

	/// <summary>
	/// Opens a chest
	/// </summary>
	/// <param name="resources">Resource C.</param>
	/// <param name="oldChest">Old chest</param>
	/// <param name="keysSpent">Keys spent.</param>
	/// <param name="resourceCB">Resource C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void OpenChest(Dictionary<UserResources, double> resources, IChest oldChest, int keysSpent, Action<Dictionary<UserResources, double>> resourceCB, Action<string> errorCB = null) {
		// Flattens the resource dictionary into an object keyed by enum name, so one entry X with
		// value 100 sends {X: 100}. An empty dictionary sends an empty object.
		GSRequestData usrResourcesData = new GSRequestData();
		foreach(KeyValuePair<UserResources, double> resource in resources) {
			usrResourcesData.AddNumber(resource.Key.ToString(), resource.Value);
		}

		List<int> neededChestSlots  = new List<int>() { 0, 0, 0, 0 };
		// Uses the same four-slot counter as MoveOldChestsToRegularChest with only the opened
		// chest decremented, so a chest of type index 2 sends {0, 0, -1, 0}. The same 0 to 3 range
		// rule applies.
		neededChestSlots[(int)oldChest.chestType] -= 1;

		GSRequestData data = new GSRequestData();
		data.AddObject("UserResources", usrResourcesData);
		data.AddNumber("Keys", keysSpent);
		data.AddNumberList("Chests", neededChestSlots);

		// Declared before the send and captured by the delegate. The updated resources come back
		// under result, as in SetResource.
		GSData usrResourcesBackData = null;
		GamesparksPlugin.Instance.SendJsonTODB("OpenChest", data, delegate(LogEventResponse response) {
				if(response.ScriptData.GetGSData("result") != null) {
					usrResourcesBackData = response.ScriptData.GetGSData("result");
				}
				resourceCB.Invoke(DBUtils.UserResourcesFromGSData(usrResourcesBackData));
			}, errorCB);
	}

	/// <summary>
	/// Unlike OpenChest, the chest travels by type name, and no key count or slot counters are
	/// sent. The reply carries both UserResources and Treasures, and both are handed to resourceCB
	/// together.
	/// </summary>
	public static void OpenRegularChest(Dictionary<UserResources, double> resources, RegularChest chest, Action<Dictionary<UserResources, double>, Treasures> resourceCB, Action<string> errorCB = null) {
		GSRequestData usrResourcesData = new GSRequestData();
		foreach(KeyValuePair<UserResources, double> resource in resources) {
			usrResourcesData.AddNumber(resource.Key.ToString(), resource.Value);
		}

		GSRequestData data = new GSRequestData();
		data.AddObject("UserResources", usrResourcesData);
		data.AddString("Chest", chest.chestType.ToString());

		GSData usrResourcesBackData = null;
		GamesparksPlugin.Instance.SendJsonTODB("OpenRegularChest", data, delegate(LogEventResponse response) {
				if(response.ScriptData.GetGSData("UserResources") != null) {
					usrResourcesBackData = response.ScriptData.GetGSData("UserResources");
				}
				Dictionary<UserResources, double> resourcesObtained = DBUtils.UserResourcesFromGSData(usrResourcesBackData);
				string treasuresJson = string.Empty;
				if(response.ScriptData.GetGSData("Treasures") != null) {
					treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
				}
				Treasures treasures = Treasures.FromJson(treasuresJson);
				resourceCB.Invoke(resourcesObtained, treasures);
			}, errorCB);
	}

	/// <summary>
	/// Sends the chest type by enum name and returns the Treasures from the reply, which falls back
	/// to empty JSON when absent.
	/// </summary>
	public static void DiscardRegularChest(Chest chestType, Action<Treasures> treasuresCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		data.AddString("Chest", chestType.ToString());
		GamesparksPlugin.Instance.SendJsonTODB("DiscardRegularChest", data, delegate(LogEventResponse response) {
			string treasuresJson = string.Empty;
			if(response.ScriptData.GetGSData("Treasures") != null) {
				treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
			}
			treasuresCB.Invoke(Treasures.FromJson(treasuresJson));
		}, errorCB);
	}

		
	public static void UpdateCompletedIsland(CompletedIsland island, Action<string> errorCB = null) {
		GSRequestData completedIslandData = new GSRequestData();
		// Writes one island under the dotted path CompletedIsland.<Id>, so id 3 goes to
		// CompletedIsland.3. This per-key layout is the one UpdateUser, PurchaseWorker and
		// GetWorkersBank iterate when reading islands back.
		completedIslandData.AddObject("CompletedIsland." + island.Id.ToString(), GameSparksSerializer.ObjectToGSData(island));

		GamesparksPlugin.Instance.SendJsonTODB ("SetUserJsonData", completedIslandData, 
			delegate(LogEventResponse result) {
				/// No callback needed
			}, errorCB);
	}

	/// <summary>
	/// Purchases the island building
	/// </summary>
	/// <param name="islandNumber">Island number.</param>
	/// <param name="buildingId">Building identifier.</param>
	/// <param name="price">Price.</param>
	/// <param name="purchaseCB">Purchase C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void PurchaseIslandBuilding(int islandNumber, int buildingId, double price, Action<Dictionary<UserResources, double>, Treasures, ActiveIsland> purchaseCB, Action<string> errorCB = null) {
		// Sends island, building and price, and returns the resources, Treasures and ActiveIsland
		// from the reply together, so the caller can replace all three at once.
		GSRequestData data = new GSRequestData();
		data.AddNumber("IslandId", islandNumber);
		data.AddNumber("BuildingId", buildingId);
		data.AddNumber ("Price", price);

		// Spending quest progress is reported before the request is sent and does not depend on
		// its outcome. The cast truncates price, so 149.9 counts as 149.
		MVCApplication.instance.controller.questController.EventProgress (
			QuestType.SpendResource, QuestSources.Any, "Any", (int)price);

		GamesparksPlugin.Instance.SendJsonTODB("PurchaseIslandBuilding", data, 
			delegate(LogEventResponse response) {
				GSData usrResourcesData = null;
				if(response.ScriptData.GetGSData("UserResources") != null) {
					usrResourcesData = response.ScriptData.GetGSData("UserResources");
				}
				Dictionary<UserResources, double> usrResources = DBUtils.UserResourcesFromGSData(usrResourcesData);

				string treasuresJson = string.Empty;
				if(response.ScriptData.GetGSData("Treasures") != null) {
					treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
				}
				Treasures treasures = Treasures.FromJson(treasuresJson);

				string activeIslandJson = string.Empty;
				if(response.ScriptData.GetGSData("ActiveIsland") != null) {
					activeIslandJson = response.ScriptData.GetGSData("ActiveIsland").JSON;
				}

				ActiveIsland activeIsland = ActiveIsland.FromJson(activeIslandJson);

				purchaseCB.Invoke(usrResources, treasures, activeIsland);
			}, errorCB);
	}

	/// <summary>
	/// Purchases a worker on any island
	/// </summary>
	/// <param name="islandNumber">Island number.</param>
	/// <param name="price">Price.</param>
	/// <param name="purchaseCB">Purchase C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void PurchaseWorker(int islandNumber, double price, Action<Dictionary<UserResources, double>, List<CompletedIsland>, Treasures, DBData.Analytics> purchaseCB, Action<string> errorCB = null) {
		// Price is sent with the island id. The reply's CompletedIsland object is expanded into a
		// list the same way as in UpdateUser, and Analytics is parsed for the caller rather than
		// logged here.
		GSRequestData data = new GSRequestData();
		data.AddNumber("IslandId", islandNumber);
		data.AddNumber ("Price", price);

		GamesparksPlugin.Instance.SendJsonTODB("PurchaseWorker", data, 
			delegate(LogEventResponse response) {
				GSData usrResourcesData = null;
				if(response.ScriptData.GetGSData("UserResources") != null) {
					usrResourcesData = response.ScriptData.GetGSData("UserResources");
				}
				Dictionary<UserResources, double> usrResources = DBUtils.UserResourcesFromGSData(usrResourcesData);

				List<CompletedIsland> islands = new List<CompletedIsland>();
				if(response.ScriptData != null && response.ScriptData.ContainsKey("CompletedIsland") && response.ScriptData.GetGSData("CompletedIsland") != null) {
					GSData completedIslandData = response.ScriptData.GetGSData("CompletedIsland");
					foreach(string key in completedIslandData.BaseData.Keys) {
						islands.Add (CompletedIsland.FromJson(completedIslandData.GetGSData(key).JSON));
					}
				}

				string treasuresJson = string.Empty;
				if(response.ScriptData.GetGSData("Treasures") != null) {
					treasuresJson = response.ScriptData.GetGSData("Treasures").JSON;
				}
				Treasures treasures = Treasures.FromJson(treasuresJson);

				string analyticsJson = string.Empty;
				if(response.ScriptData.GetGSData("Analytics") != null) {
					analyticsJson = response.ScriptData.GetGSData("Analytics").JSON;
				}

				purchaseCB.Invoke(usrResources, islands, treasures, DBData.Analytics.FromJson(analyticsJson));
			}, errorCB);
	}

	/// <summary>
	/// Guesses the king's secret.
	/// </summary>
	/// <param name="buildindId">Building identifier.</param>
	/// <param name="activeIslandCB">Active island C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GuessSecret(int buildindId, Action<ActiveIsland> activeIslandCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		// The key here is lowercase buildingId, unlike the BuildingId key sent by
		// PurchaseIslandBuilding, AttackTarget and PowerShot.
		data.AddNumber("buildingId", buildindId);
		GamesparksPlugin.Instance.SendJsonTODB("GuessSecret", data, delegate(LogEventResponse response) {

			string activeIslandJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("ActiveIsland") && response.ScriptData.GetGSData("ActiveIsland") != null) {
				activeIslandJson = response.ScriptData.GetGSData("ActiveIsland").JSON;
			}

			activeIslandCB.Invoke(ActiveIsland.FromJson(activeIslandJson));
		}, errorCB);
	}

	public static void CompleteActiveIsland(int islandId, Action<DBData.Analytics> responseCB, Action<string> errorCB = null) {
		// Uses the SendRequest overload that takes the island id directly instead of a
		// GSRequestData. Analytics falls back to empty JSON when absent.
		GamesparksPlugin.Instance.SendRequest("CompleteActiveIsland", islandId, delegate(LogEventResponse response) {
			string analyticsJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.GetGSData("Analytics") != null) {
				analyticsJson = response.ScriptData.GetGSData("Analytics").JSON;
			}
			responseCB.Invoke(DBData.Analytics.FromJson(analyticsJson));
		}, errorCB);
	}

	/// <summary>
	/// Updates the workers bank.
	/// </summary>
	/// <param name="amount">Amount.</param>
	/// <param name="errorCB">Error C.</param>
	public static void UpdateWorkersBank(long amount, Action<string> errorCB = null) {
		// Sends amount under the Amount key, and a successful reply reports nothing to the caller.
		GamesparksPlugin.Instance.SendNumToDB ("UpdateWorkersBank", "Amount", amount, 
			delegate(LogEventResponse result) {
				/// No callback needed
			}, errorCB);
	}

	public static void GetWorkersBank(Action<WorkersBank, List<CompletedIsland>> workersBankCB, Action<string> errorCB = null) {
		// Returns both the bank and the completed islands from one reply. Islands are expanded per
		// key as in UpdateUser, and either part falls back to empty when absent.
		GamesparksPlugin.Instance.SendRequest("GetWorkersBank", delegate(LogEventResponse response) {
			string workersBankJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("WorkersBank") && response.ScriptData.GetGSData("WorkersBank") != null) {
				workersBankJson = response.ScriptData.GetGSData("WorkersBank").JSON;
			}
			List<CompletedIsland> islands = new List<CompletedIsland>();
			if(response.ScriptData != null && response.ScriptData.ContainsKey("CompletedIsland") && response.ScriptData.GetGSData("CompletedIsland") != null) {
				GSData completedIslandData = response.ScriptData.GetGSData("CompletedIsland");
				foreach(string key in completedIslandData.BaseData.Keys) {
					islands.Add (CompletedIsland.FromJson(completedIslandData.GetGSData(key).JSON));
				}
			}
			workersBankCB.Invoke(WorkersBank.FromJson(workersBankJson), islands);
		}, errorCB);
	}

	/// <summary>
	/// Updates the stats of the user
	/// </summary>
	/// <param name="stat">Stat.</param>
	/// <param name="amountToAdd">Amount to add.</param>
	/// <param name="errorCB">Error C.</param>
	public static void UpdateStats(Stats stat, int amountToAdd, Action<string> errorCB = null) {
		// Adds amountToAdd to Stats.<enum name> through the same IncrementUserData event
		// UpdateResources uses. Nothing is returned on success.
		GamesparksPlugin.Instance.SendNumToDB ("IncrementUserData", "Stats." + stat.ToString(), amountToAdd, 
			delegate(LogEventResponse result) {
				/// No callback needed
			}, errorCB);
	}

	/// <summary>
	/// Gets the stats for the user
	/// </summary>
	/// <param name="statsCB">Stats C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GetStats(Action<Dictionary<Stats, double>> statsCB, Action<string> errorCB = null) {
		// Reads only the Stats field through GetUserData. A missing field is passed to
		// StatsFromGSData as null.
		GamesparksPlugin.Instance.GetFromDB("GetUserData", "Stats", delegate(LogEventResponse response) {
				GSData statsData = null;
				if(response.ScriptData.GetGSData("Stats") != null) {
					statsData = response.ScriptData.GetGSData("Stats");
				}
				statsCB.Invoke(DBUtils.StatsFromGSData(statsData));
			}, errorCB);
	}

	/// <summary>
	/// Gets the attack target from the back-end. 
	/// The target is not checked for immunity or cashKing. If gameStatus is NOT_STARTED, we don't need it for this calls.
	/// </summary>
	/// <param name="gameStatus">Game status.</param>
	/// <param name="targetCB">Target C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GetAttackTarget(GameStatus gameStatus, Action<string, Dictionary<UserResources, double>, ActiveIsland, SocialInfo> targetCB, Action<string> errorCB = null) {
		// Passes string.Empty as the user id to the full overload.
		GetAttackTarget (string.Empty, gameStatus, targetCB, errorCB);
	}

	/// <summary>
	/// Gets the attack target from the back-end.
	/// If userId.Empty, then we go and search for an attack target (random). If userId is not empty, then we check with the back-end to see if this player can be attacked. 
	/// This can happen if the user is reattacking (revenge) or if the user has magnet on.
	/// </summary>
	/// <param name="userId">User identifier.</param>
	/// <param name="gameStatus">Game status.</param>
	/// <param name="targetCB">Target C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GetAttackTarget(string userId, GameStatus gameStatus, Action<string, Dictionary<UserResources, double>, ActiveIsland, SocialInfo> targetCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		// userId is sent under target even when it is empty, and gameStatus travels as its int
		// value.
		data.AddString ("target", userId);
		data.AddNumber ("gameStatus", (int)gameStatus);

		GamesparksPlugin.Instance.SendJsonTODB("GetAttackTarget", data, delegate(LogEventResponse response) {
			// All four results start from empty values, so a reply without ScriptData still
			// invokes targetCB. In that case the id is empty and the objects are built from empty
			// input, which means an empty targetId indicates that the reply carried no Id.
			string targetId = string.Empty;
			string activeIslandJson = string.Empty;
			string socialInfoJson = string.Empty;
			GSData usrResourcesData = null;
			if(response.ScriptData != null) {
				if(response.ScriptData.ContainsKey("Id")) {
					targetId = response.ScriptData.GetString("Id");
				}

				if(response.ScriptData.GetGSData("UserResources") != null) {
					usrResourcesData = response.ScriptData.GetGSData("UserResources");
				}

				if(response.ScriptData.ContainsKey("ActiveIsland")  && response.ScriptData.GetGSData("ActiveIsland") != null) {
					activeIslandJson = response.ScriptData.GetGSData("ActiveIsland").JSON;
				}

				if(response.ScriptData.ContainsKey("SocialInfo") && response.ScriptData.GetGSData("SocialInfo") != null) {
					socialInfoJson = response.ScriptData.GetGSData("SocialInfo").JSON;
				}
			}
			Dictionary<UserResources, double> usrResources = DBUtils.UserResourcesFromGSData(usrResourcesData);

			SocialInfo socialInfo = SocialInfo.FromJson(socialInfoJson);

			ActiveIsland activeIsland = ActiveIsland.FromJson(activeIslandJson);

			targetCB.Invoke(targetId, usrResources, activeIsland, socialInfo);
		}, errorCB);
	}

	/// <summary>
	/// Attacks a target, adding cash to the back-end and changing gameStatus.
	/// </summary>
	/// <param name="targetId">Target identifier.</param>
	/// <param name="islandId">Island identifier.</param>
	/// <param name="buildingId">Building identifier.</param>
	/// <param name="cash">Cash.</param>
	/// <param name="destroyed">Destroyed.</param>
	/// <param name="errorCB">Error C.</param>
	public static void AttackTarget(string targetId, int islandId, int buildingId, double cash, int destroyed, GameStatus nextStatus, Action<string> errorCB = null) {
		// nextStatus is sent with the attack, so the new game status travels in the same request.
		// MVCApplication's local gameStatus is not touched here, unlike in UpdateGameplayStatus.
		GSRequestData data = new GSRequestData ();
		data.AddString ("Target", targetId);
		data.AddNumber ("IslandId", islandId);
		data.AddNumber ("BuildingId", buildingId);
		data.AddNumber ("Cash", cash);
		data.AddNumber ("Destroyed", destroyed);
		data.AddNumber("GameStatus", (int)nextStatus);
		GamesparksPlugin.Instance.SendJsonTODB("AttackTarget", data, delegate(LogEventResponse response) {
				/// No callback needed
			}, errorCB);
	}

	/// <summary>
	/// Attacks a target, adding cash to the back-end and changing gameStatus.
	/// </summary>
	/// <param name="targetId">Target identifier.</param>
	/// <param name="islandId">Island identifier.</param>
	/// <param name="buildingId">Building identifier.</param>
	/// <param name="cash">Cash.</param>
	/// <param name="destroyed">Destroyed.</param>
	/// <param name="errorCB">Error C.</param>
	public static void PowerShot(string targetId, int islandId, int buildingId, double cash, int destroyed, GameStatus nextStatus, Action<string> errorCB = null) {
		// Builds exactly the same payload as AttackTarget; only the PowerShot event name differs.
		GSRequestData data = new GSRequestData ();
		data.AddString ("Target", targetId);
		data.AddNumber ("IslandId", islandId);
		data.AddNumber ("BuildingId", buildingId);
		data.AddNumber ("Cash", cash);
		data.AddNumber ("Destroyed", destroyed);
		data.AddNumber("GameStatus", (int)nextStatus);
		GamesparksPlugin.Instance.SendJsonTODB("PowerShot", data, delegate(LogEventResponse response) {}, errorCB);
	}
		
	/// <summary>
	/// Gets the cash king.
	/// </summary>
	/// <param name="min">minimum amount of cash</param>
	/// <param name="max">maximum amount of cash</param>
	/// <param name="cashKingCB">Cash king C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GetCashKing(int min, int max, Action<CashKing> cashKingCB, Action<string> errorCB = null) {
		// min and max go through the SendRequest overload taking two values. cashKingCB runs only
		// when ScriptData is present, so a reply without it calls neither callback from this code.
		GamesparksPlugin.Instance.SendRequest("GetCashKing", min, max, delegate(LogEventResponse response) {
			if(response.ScriptData != null) {
				string cashKingJson = string.Empty;
				if(response.ScriptData.GetGSData("CashKing") != null) {
					cashKingJson = response.ScriptData.GetGSData("CashKing").JSON;
				}
				cashKingCB.Invoke(CashKing.FromJson(cashKingJson));
			}
		}, errorCB);
	}
		
	/// <summary>
	/// Gets a list of targets to steal from, that includes the cashKing if one exists.
	/// </summary>
	/// <param name="gameStatus">Game status.</param>
	/// <param name="stealtargetsCB">Steal targets C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void GetStealTargets(GameStatus gameStatus, Action<List<StealIsland>> stealtargetsCB, Action<string> errorCB = null) {
		// The AddNumber call returns the same GSRequestData, so the request is built and assigned
		// in one expression.
		GSRequestData data = new GSRequestData().AddNumber ("gameStatus", (int)gameStatus);

		GamesparksPlugin.Instance.SendJsonTODB("GetStealTargets", data, delegate(LogEventResponse response) {
			List<StealIsland> targets = new List<StealIsland>();
			// Targets are collected only when the reply has CashKing. Without it the callback
			// receives an empty list and Others is never read, and with it the cash king is always
			// entry 0.
			if(response.ScriptData != null && response.ScriptData.ContainsKey("CashKing")) {
				// cash king always appears first in the list
				CashKing cashKing = CashKing.FromJson(response.ScriptData.GetGSData("CashKing").JSON);
				string cashKingIslandJson = string.Empty;
				if(response.ScriptData.ContainsKey("CashKingIsland") && response.ScriptData.GetGSData("CashKingIsland") != null) {
					cashKingIslandJson = response.ScriptData.GetGSData("CashKingIsland").JSON;
				}
				ActiveIsland cashKingIsland = ActiveIsland.FromJson(cashKingIslandJson);
				// The cash king entry is flagged true and takes its id, cash and social info from
				// CashKing, with its island taken from CashKingIsland.
				targets.Add(new StealIsland(cashKing.Id, true, cashKing.Cash, cashKingIsland, cashKing.SocialInfo));
				List<GSData> others = response.ScriptData.GetGSDataList("Others");
				if(others != null){
					foreach (GSData otherData in others) {
						// other cash targets
						string id = otherData.GetGSData("_id").GetString("$oid");
						// Cash is read as an int here. In this loop only SocialInfo has a presence
						// check; it falls back to empty JSON.
						int cash = otherData.GetGSData("UserResources").GetInt("Cash").Value;
						string socialInfoJson = string.Empty;
						if(otherData.ContainsKey("SocialInfo") && otherData.GetGSData("SocialInfo") != null) {
							socialInfoJson = otherData.GetGSData("SocialInfo").JSON;
						}
						SocialInfo socialInfo = SocialInfo.FromJson(socialInfoJson);
						ActiveIsland activeIsland = ActiveIsland.FromJson(otherData.GetGSData("ActiveIsland").JSON);
						// Other targets are flagged false and appended in the order of the Others
						// list, after the cash king.
						targets.Add(new StealIsland(id, false, cash, activeIsland, socialInfo));
					}
				}
			}
			stealtargetsCB.Invoke(targets);

		}, errorCB);
	}

	/// <summary>
	/// Steals cash form a target.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="amount">Amount.</param>
	/// <param name="cashCB">Cash C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void StealTarget(string target, int amount, bool foundCashKing, GameStatus nextStatus, Action<double> cashCB, Action<string> errorCB = null) {
		// Sends the amount, whether the cash king was found and the next game status together. The
		// reply's result is read as a long and widened to double for cashCB.
		GSRequestData data = new GSRequestData();
		data.AddString("Target", target);
		data.AddNumber("Cash", amount);
		data.AddBoolean("FoundCashKing", foundCashKing);
		data.AddNumber("GameStatus", (int)nextStatus);
		GamesparksPlugin.Instance.SendJsonTODB("StealTarget", data, 
			delegate(LogEventResponse response) {
				cashCB.Invoke((double)response.ScriptData.GetLong("result").Value);
			}, errorCB);
	}

	public static void UpdateKeys(int keys, int keySeconds, Action<string> errorCB = null) {
		// Sends the key count and key seconds as two plain values through SendRequest. Nothing is
		// returned to the caller.
		GamesparksPlugin.Instance.SendRequest("UpdateKeys", keys, keySeconds, delegate(LogEventResponse response) {
			//No callback needed
		}, errorCB);
	}

	public static void UpdateGameplayStatus(GameStatus status, Action<string> errorCB = null, bool updateLocalStatus = true) {
		// The local status changes before the request and stays changed even if errorCB later
		// fires. Pass false to write only to the server.
		if (updateLocalStatus) {
			MVCApplication.instance.gameStatus = status;
		}

		// The status is stored as its int value at PlayerStatus.GameStatus.
		GamesparksPlugin.Instance.SendNumToDB("SetUserNumberData", "PlayerStatus.GameStatus", (int)status, delegate(LogEventResponse response) {
			//No callback needed
		}, errorCB);
	}

	public static void UpdateRouletteType(RouletteType rouletteType, Action<string> errorCB = null) {
		// Unlike UpdateGameplayStatus there is no opt-out. The local model takes the new type
		// first, and then the enum name is written to PlayerStatus.RouletteType.
		MVCApplication.instance.model.UserModel.RouletteType = rouletteType;

		GamesparksPlugin.Instance.SendStrToDB("SetUserStringData", "PlayerStatus.RouletteType", rouletteType.ToString(), delegate(LogEventResponse response) {
			//No callback needed
		}, errorCB);
	}

	/// <summary>
	/// Switchs to special roulette.
	/// </summary>
	/// <param name="rouletteInfoCB">Roulette info C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void SwitchToSpecialRoulette(Action<RouletteInfo> rouletteInfoCB, Action<string> errorCB = null) {
		// Sends no payload. The RouletteInfo from the reply, or FromJson of an empty string, is
		// passed to rouletteInfoCB.
		GamesparksPlugin.Instance.SendRequest("SwitchToSpecialRoulette", delegate(LogEventResponse response) {
			string rouletteInfoJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("RouletteInfo") && response.ScriptData.GetGSData("RouletteInfo") != null ) {
				rouletteInfoJson = response.ScriptData.GetGSData("RouletteInfo").JSON;
			}
			rouletteInfoCB(RouletteInfo.FromJson(rouletteInfoJson));
		}, errorCB);
	}

	/// <summary>
	/// Sets the immunity.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="playerStatusCB">Player status C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void SetImmunity(string type, Action<PlayerStatus> playerStatusCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData ();
		// type is sent as given under Type. The PlayerStatus reply is used only when its JSON is
		// non-empty.
		data.Add ("Type", type);

		GamesparksPlugin.Instance.SendJsonTODB("SetImmunity", data, delegate(LogEventResponse response) {
			string updatedPlayerStatusJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("PlayerStatus") && !string.IsNullOrEmpty(response.ScriptData.GetGSData("PlayerStatus").JSON)) {
				updatedPlayerStatusJson = response.ScriptData.GetGSData("PlayerStatus").JSON;
			}
			playerStatusCB(PlayerStatus.FromJson(updatedPlayerStatusJson));
		}, errorCB);
	}

	public static void SetWatchAds(AdsResource resource, bool canUpdateTime, int watchedTimes, int amount,  Action<List<AdsInfo>, Dictionary<UserResources, double>> adsInfoCB) {
		// The values are added with Add rather than the typed helpers. This method takes no error
		// callback, and null is passed to the plugin in its place.
		GSRequestData data = new GSRequestData ();
		data.Add ("adsResource", resource);
		data.Add ("canUpdateTime", canUpdateTime);
		data.Add ("watchedTimes", watchedTimes);
		data.Add ("resourceAmount", amount);

		GamesparksPlugin.Instance.SendJsonTODB ("WatchAd", data, delegate(LogEventResponse response) {
			List<AdsInfo> adsInfo = new List<AdsInfo>();
			// AdsInfo is converted from GSData by DBUtils, and an absent or empty section leaves
			// an empty list. The updated resources are returned alongside it.
			if(response.ScriptData != null && response.ScriptData.ContainsKey("AdsInfo") && !string.IsNullOrEmpty (response.ScriptData.GetGSData("AdsInfo").JSON)) {
				GSData adsInfoData = response.ScriptData.GetGSData("AdsInfo");
				adsInfo = DBUtils.AdsInfoFromGSData(adsInfoData);
			}

			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}

			adsInfoCB.Invoke(adsInfo, DBUtils.UserResourcesFromGSData(usrResourcesData));
		}, null);
	}

	public static void UpdateInvites(int amountInvited, Action<InviteInfo, DateTime> inviteInfoCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData ();
		// amountInvited is the only payload. The reply yields both InviteInfo and the server time.
		data.Add ("amountInvited", amountInvited);

		GamesparksPlugin.Instance.SendJsonTODB ("UpdateInvites", data, delegate(LogEventResponse response) {
			string inviteInfoJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("InviteInfo") && !string.IsNullOrEmpty (response.ScriptData.GetGSData("InviteInfo").JSON)) {
				inviteInfoJson = response.ScriptData.GetGSData("InviteInfo").JSON;
			}

			// Defaults to 1970-01-01 00:00:00 when ServerTime is missing or not numeric; otherwise
			// the value is converted from milliseconds by DBUtils.
			DateTime serverTime = new DateTime (1970, 1, 1, 0, 0, 0);
			if (response.ScriptData != null && response.ScriptData.ContainsKey("ServerTime")) {
				if(response.ScriptData.GetNumber("ServerTime").HasValue) {
					serverTime = DBUtils.DateTimeFromMilliseconds(response.ScriptData.GetNumber("ServerTime").Value);
				}
			}

			inviteInfoCB.Invoke(InviteInfo.FromJson(inviteInfoJson), serverTime);
		}, errorCB);
	}

	/// <summary>
	/// Takes a DisposableAction and calls its Run with the parsed results. No error callback is
	/// accepted, so null goes to the plugin.
	/// </summary>
	public static void ReceivedInviteReward(int invites, DisposableAction<Dictionary<UserResources, double>, InviteInfo> rewardsCB) {
		GSRequestData data = new GSRequestData ();
		data.AddNumber ("Invites", invites);

		GamesparksPlugin.Instance.SendJsonTODB ("ReceivedInviteReward", data, delegate(LogEventResponse response) {
			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}
			Dictionary<UserResources, double> resources = DBUtils.UserResourcesFromGSData(usrResourcesData);

			string inviteInfoJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("InviteInfo") && response.ScriptData.GetGSData("InviteInfo") != null) {
				inviteInfoJson = response.ScriptData.GetGSData("InviteInfo").JSON;
			}

			rewardsCB.Run(resources, InviteInfo.FromJson(inviteInfoJson));
		}, null);
	}

	public static void UpdateInGameTutorial(InGamePlayTutorial inGamePlayTutorial) {
		GSRequestData data = new GSRequestData ();
		// Sends a dotted field path and the enum's int value to SendUserJsonArrayData.
		// UpdateSingleTimeChest uses the same event with PlayerStatus.SingleTimeChests.
		data.Add ("Field", "PlayerStatus.InGamePlayTutorials");
		data.Add("Value", (int)inGamePlayTutorial);

		GamesparksPlugin.Instance.SendJsonTODB ("SendUserJsonArrayData", data, delegate(LogEventResponse response) {
			// No need for a response
		}, null);
	}

	public static void UpdateSingleTimeChest(SingleTimeChest singleTimeChest, Action singleTimechestCB) {
		GSRequestData data = new GSRequestData ();
		data.Add ("Field", "PlayerStatus.SingleTimeChests");
		data.Add  ("Value", (int)singleTimeChest);

		GamesparksPlugin.Instance.SendJsonTODB ("SendUserJsonArrayData", data, delegate(LogEventResponse response) {
			// singleTimechestCB takes no arguments and only signals that the reply arrived; there
			// is no error callback.
			singleTimechestCB.Invoke();
		}, null);
	}

	public static void UpdateRouletteUpgradeNumber(UserResources resource, Action<Dictionary<UserResources, double>, PlayerStatus, RouletteInfo> upgradeCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData ();
		data.Add ("Resource", resource);

		GamesparksPlugin.Instance.SendJsonTODB ("UpgradeRoulette", data, delegate(LogEventResponse response) {
			// upgradeCB runs only when ScriptData is present. Otherwise the reply is dropped
			// without calling either callback from here.
			if(response.ScriptData != null) {
			    GSData usrResourcesData = null;
			    if(response.ScriptData.GetGSData("UserResources") != null) {
			    	usrResourcesData = response.ScriptData.GetGSData("UserResources");
			    }
			    Dictionary<UserResources, double> resources = DBUtils.UserResourcesFromGSData(usrResourcesData);

			    string playerStatusJson = string.Empty;
			    if(response.ScriptData != null && response.ScriptData.ContainsKey("PlayerStatus") && response.ScriptData.GetGSData("PlayerStatus") != null ) {
			    	playerStatusJson = response.ScriptData.GetGSData("PlayerStatus").JSON;
			    }
			    PlayerStatus playerStatus = PlayerStatus.FromJson(playerStatusJson);

			    string rouletteInfoJson = string.Empty;
			    if(response.ScriptData != null && response.ScriptData.ContainsKey("RouletteInfo") && response.ScriptData.GetGSData("RouletteInfo") != null ) {
			    	rouletteInfoJson = response.ScriptData.GetGSData("RouletteInfo").JSON;
			    }
			    RouletteInfo rouletteInfo = RouletteInfo.FromJson (rouletteInfoJson);
			    
			    upgradeCB.Invoke(resources, playerStatus, rouletteInfo);
			
			}

		}, errorCB);
	}

	public static void ConsumeResourcesSetStatus(UserResources resource, GameStatus gameStatus, Action<bool, Dictionary<UserResources, double>> responseCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData ();
		data.Add ("Resource", resource);
		data.Add ("GameStatus", (int)gameStatus);

		// Sends the resource enum and the game status as an int in one request, so the consumption
		// and the status change travel together.
		GamesparksPlugin.Instance.SendJsonTODB ("ConsumeResourcesSetStatus", data, delegate(LogEventResponse response) {
			
			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}
			Dictionary<UserResources, double> resources = DBUtils.UserResourcesFromGSData(usrResourcesData);

			// The flag defaults to false when ScriptData is missing or result is not a boolean.
			// Both branches call responseCB with the parsed resources.
			if(response.ScriptData != null && response.ScriptData.GetBoolean("result").HasValue) {
				responseCB.Invoke(response.ScriptData.GetBoolean("result").Value, resources);
			} else {
				responseCB.Invoke(false, resources);
			}

		}, errorCB);
	}

	public static void GetPets(Action<List<Pet>> petsCB, Action<string> errorCB = null) {
		// Reads only the Pets field, and an absent or null Pets section leaves an empty list.
		GamesparksPlugin.Instance.GetFromDB("GetUserData", "Pets", delegate(LogEventResponse response) {
			List<Pet> pets = new List<Pet>();
			if (response.ScriptData != null && response.ScriptData.ContainsKey("Pets") && response.ScriptData.GetGSData("Pets") != null) {
				pets = DBUtils.PetsFromGSData(response.ScriptData.GetGSData("Pets"));
			}
			petsCB.Invoke (pets);
		}, errorCB);
	}

	public static void LevelUpPet(PetType petType, Action<List<Pet>, Dictionary<UserResources, double>> levelUpCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData ();
		data.Add ("PetType", petType.ToString ());

		// The reply carries the updated pet list and resources together, so the caller can update
		// both at once.
		GamesparksPlugin.Instance.SendJsonTODB ("LevelUpPet", data, delegate(LogEventResponse response) {
			List<Pet> pets = new List<Pet>();
			if (response.ScriptData != null && response.ScriptData.ContainsKey("Pets")) {
				pets = DBUtils.PetsFromGSData(response.ScriptData.GetGSData("Pets"));
			}
			GSData usrResourcesData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesData = response.ScriptData.GetGSData("UserResources");
			}

			levelUpCB.Invoke(pets, DBUtils.UserResourcesFromGSData(usrResourcesData));

		}, errorCB);
	}

	public static void SelectPet(PetType petType, Action<PlayerStatus> selectPetCB, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData ();
		data.Add ("PetType", petType.ToString ());

		// Only PlayerStatus is read back; the pet type is sent by its enum name.
		GamesparksPlugin.Instance.SendJsonTODB ("SelectPet", data, delegate(LogEventResponse response) {

			string playerStatusJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("PlayerStatus") && response.ScriptData.GetGSData("PlayerStatus") != null ) {
				playerStatusJson = response.ScriptData.GetGSData("PlayerStatus").JSON;
			}

			selectPetCB.Invoke(PlayerStatus.FromJson(playerStatusJson));

		}, errorCB);
	}


	/// <summary>
	/// Buys the daily offer and adds the specified resources to user
	/// </summary>
	/// <param name="dailyOfferId">Daily offer identifier.</param>
	/// <param name="userResources">User's resources.</param>
	/// <param name="resourcesCB">Resources's C.</param>
	/// <param name="errorCB">Error C.</param>
	public static void BuyDailyOffer(string dailyOfferId, Dictionary<UserResources, double> userResources, Action<Dictionary<UserResources, double>, double> resourcesCB, Action<string> errorCB = null) {
		// Routes to the private IncrementUserResources with the offer id, so the request also
		// carries DailyOfferId, and resourcesCB receives the server time as well.
		IncrementUserResources(userResources, resourcesCB, dailyOfferId, errorCB);
	}

	public static void IncrementUserResources(Dictionary<UserResources, double> userResources, Action<Dictionary<UserResources, double>> resourcesCB, Action<string> errorCB = null) {
		// Drops the server time from the private overload's callback and passes an empty offer id,
		// which keeps DailyOfferId out of the request.
		IncrementUserResources (userResources, (usrResources, serverTime) => resourcesCB.Invoke(usrResources), string.Empty, errorCB);
	}

	private static void IncrementUserResources(Dictionary<UserResources, double> userResources, Action<Dictionary<UserResources, double>, double> resourcesCB, string daiLyOfferId, Action<string> errorCB = null) {
		GSRequestData data = new GSRequestData();
		GSRequestData usrResourcesData = new GSRequestData();
		// The resource dictionary is flattened into an object keyed by enum name, as in OpenChest.
		foreach(KeyValuePair<UserResources, double> resource in userResources) {
			usrResourcesData.AddNumber(resource.Key.ToString(), resource.Value);
		}
		data.AddObject("UserResources", usrResourcesData);
		if (!string.IsNullOrEmpty (daiLyOfferId)) {
			// One specific offer id is renamed to StarterPack before sending; every other
			// non-empty id is sent unchanged.
			data.AddString ("DailyOfferId", daiLyOfferId.Equals ("kingboom_offer_starter1") ? "StarterPack" : daiLyOfferId);
		}

		GamesparksPlugin.Instance.SendJsonTODB("IncrementUserResources", data, delegate(LogEventResponse response) {
			GSData usrResourcesBackData = null;
			if(response.ScriptData.GetGSData("UserResources") != null) {
				usrResourcesBackData = response.ScriptData.GetGSData("UserResources");
			}
			Dictionary<UserResources, double> resources = DBUtils.UserResourcesFromGSData(usrResourcesBackData);

			// serverTime stays 0 when absent or not numeric, and it is passed on as the raw double
			// rather than converted to DateTime.
			double serverTime = 0;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("ServerTime")) {
				if(response.ScriptData.GetDouble("ServerTime").HasValue) {
					serverTime = response.ScriptData.GetDouble("ServerTime").Value;
				}
			}

			resourcesCB.Invoke(resources, serverTime);

		}, errorCB);
	}

	public static void SetAnalytics(Dictionary<string, double> setFields, Dictionary<string, double> incFields, Action<DBData.Analytics> responseCB, Action<string> errorCB = null) {
		// Packs the two dictionaries into SetFields and IncFields objects keyed by the given
		// names. Both dictionaries must be non-null because their Keys are enumerated, and an
		// empty one sends an empty object.
		GSRequestData data = new GSRequestData();
		GSRequestData setData = new GSRequestData();
		foreach(string key in setFields.Keys) {
			setData.AddNumber(key, setFields[key]);
		}
		GSRequestData incData = new GSRequestData();
		foreach(string key in incFields.Keys) {
			incData.AddNumber(key, incFields[key]);
		}
		data.AddObject("SetFields", setData);
		data.AddObject("IncFields", incData);

		GamesparksPlugin.Instance.SendJsonTODB("SetAnalytics", data, delegate(LogEventResponse response) {
			string analyticsJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("Analytics")) {
				analyticsJson = response.ScriptData.GetGSData("Analytics").JSON;
			}

			responseCB.Invoke(DBData.Analytics.FromJson(analyticsJson));
		}, errorCB);
	}

	public static void SetPetQuest(PetType petType, PetQuest quest, bool adsSkipped, Action<UserQuests> responseCB, Action<string> errorCB = null) {
		// The quest is serialized by GameSparksSerializer as a nested object. The whole UserQuests
		// comes back from the reply, not just the pet's entry.
		GSRequestData data = new GSRequestData();
		data.AddString("PetType", petType.ToString());
		data.AddObject("PetQuest", GameSparksSerializer.ObjectToGSData(quest));
		data.Add("AdsSkipped", adsSkipped);

		GamesparksPlugin.Instance.SendJsonTODB("SetPetQuest", data, delegate(LogEventResponse response) {
			string questJson = string.Empty;
			if(response.ScriptData != null && response.ScriptData.ContainsKey("UserQuests")) {
				questJson = response.ScriptData.GetGSData("UserQuests").JSON;
			}
			responseCB.Invoke(UserQuests.FromJson(questJson));
		}, errorCB);
	}

	public static void SetPetQuestProgression(PetType petType, double value, Action responseCB, Action<string> errorCB = null ) {
		// The path is built from the pet type's enum name, so a type named X writes
		// UserQuests.PetQuestList.X.Progression. responseCB receives no data.
		GamesparksPlugin.Instance.SendNumToDB ("SetUserNumberData", "UserQuests.PetQuestList." + petType + ".Progression", value, 
			delegate(LogEventResponse response) {
				responseCB();
			}, errorCB);
	}

	public static void GetPurcahseInfo(Action<PurchasesInfo> purchaseInfoCB, Action<string> errorCB = null) {
		// Reads only the PurchasesInfo field, and a missing field leaves a new PurchasesInfo.
		GamesparksPlugin.Instance.GetFromDB("GetUserData", "PurchasesInfo", delegate(LogEventResponse response) {
			PurchasesInfo purchasesInfo = new PurchasesInfo ();
			if (response.ScriptData != null && response.ScriptData.ContainsKey("PurchasesInfo") && response.ScriptData.GetGSData("PurchasesInfo") != null) {
				purchasesInfo = PurchasesInfo.FromJson(response.ScriptData.GetGSData("PurchasesInfo").JSON);
			}
			purchaseInfoCB.Invoke (purchasesInfo);
		}, errorCB);
	}

	public static void SetItemPurchased(string itemId, ItemPurchased purchased, Action<PurchasesInfo> purchaseInfoCB, Action<string> errorCB = null) {
		// The item id and the serialized purchase record are sent together. The full PurchasesInfo
		// from the reply replaces the caller's copy through purchaseInfoCB.
		GSRequestData data = new GSRequestData();
		data.AddString ("ItemId", itemId);
		data.AddObject ("ItemPurchased", GameSparksSerializer.ObjectToGSData(purchased));

		GamesparksPlugin.Instance.SendJsonTODB ("SetItemPurchased", data, delegate(LogEventResponse response) {
			PurchasesInfo purchasesInfo = new PurchasesInfo ();
			if (response.ScriptData != null && response.ScriptData.ContainsKey("PurchasesInfo") && response.ScriptData.GetGSData("PurchasesInfo") != null) {
				purchasesInfo = PurchasesInfo.FromJson(response.ScriptData.GetGSData("PurchasesInfo").JSON);
			}
			purchaseInfoCB.Invoke (purchasesInfo);
		}, errorCB);
	}
}
