using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using Firebase.Analytics;

public class GamesparksPlugin : MonoBehaviour
{
    public delegate void GamesparksInit();
    public delegate void AlreadyAuthenticated(bool authenticated);

	private int connectingTimer = 5;

	private int timeout = 30000;

	[SerializeField]
	private int _requests = 0;

	private bool m_available = false;
	public bool Available  { get { return m_available; } }

	private string m_userID = string.Empty;
	public string UserID { get { return m_userID; } }
	private List<Coroutine> m_requestRoutines = new List<Coroutine>();

	private static GamesparksPlugin s_instance = null;
	public static GamesparksPlugin Instance {
		get {
			if (s_instance == null)
			{
				GameObject go = new GameObject("GamesparksPlugin");
				go.AddComponent<GameSparksUnity>();
				s_instance = go.AddComponent<GamesparksPlugin>();
				GS.GameSparksAvailable += (available) => {

                    if (available)
                    {
                        s_instance.m_available = available;           
                    }
                    if (string.IsNullOrEmpty(s_instance.m_userID))
                        return;

                    if (!available)
                    {
                        if (!s_instance.tryToReconnect)
                        {
                            if (s_instance.m_dcRoutine != null)
                            {
                                s_instance.StopCoroutine(s_instance.m_dcRoutine);
                            }
                            s_instance.m_dcRoutine = s_instance.StartCoroutine(s_instance.DisconnectRoutine());                            
                        }                        
                    }
                    else
                    {                        
                        s_instance.StopReconnecting();
                    }
                };

                GS.GameSparksAuthenticated += (userId) =>
                {
                    if (string.IsNullOrEmpty(userId))
                        return;

                    if (userId != s_instance.m_userID || string.IsNullOrEmpty(s_instance.m_userID))
                    {
                        s_instance.m_userID = userId;
                        s_instance.StopReconnecting();
                        Firebase.Messaging.FirebaseMessaging.TokenReceived += (object sender, Firebase.Messaging.TokenReceivedEventArgs token) =>
                        {

#if UNITY_IOS
							new PushRegistrationRequest().SetDeviceOS("IOS").SetPushId(token.Token).Send((r2)=>{});
#else
                            new PushRegistrationRequest().SetDeviceOS("FCM").SetPushId(token.Token).Send((r2)=>{});
#endif
                        };
                    }
                };

				DontDestroyOnLoad(go);
			}
			return s_instance;
		}
	}

	public IEnumerator WaitGameSparksInstance()
	{
		while (Instance == null) yield return null;

		while (GS.Instance == null) yield return null;
	}

	public bool IsAuthenticated()
	{
		return GS.Authenticated;
	}

	public void SetMsgListener()
	{
		ScriptMessage.Listener += GSMsgListener;
	}

	private void GSMsgListener(ScriptMessage message)
	{
		GSRequestData requestData = new GSRequestData();
		requestData.AddStringList("keys", new List<string>()
		{
			"UserResources",
			"ActiveIsland",
			"Analytics"
		});
		if(MVCApplication.instance)
			s_instance.SendJsonTODB("GetUserDataArray", requestData, (response) =>
			{
				if (response.ScriptData != null)
				{
					if (response.ScriptData.ContainsKey("UserResources"))
						InventoryManager.instance.UpdateAllLocalResources(DBData.DBUtils.UserResourcesFromGSData(response.ScriptData.GetGSData("UserResources")), true);

					if (response.ScriptData.ContainsKey("ActiveIsland"))
					{
						DBData.ActiveIsland activeIsland = DBData.ActiveIsland.FromJson(response.ScriptData.GetGSData("ActiveIsland").JSON);

						Island island = new Island();
						island.IslandNumber = activeIsland.Id;
						MVCApplication.instance.model.IslandsModel.Secret = activeIsland.Secret;
						IslandUtils.CopyIsland(MVCApplication.instance.model.IslandsModel.PlayerIsland.gameObject, island, island.IslandNumber, activeIsland.Buildings, activeIsland.Damaged, () => {});
					}
					if (response.ScriptData.ContainsKey("Analytics"))
					{
						DBData.Analytics analytics = DBData.Analytics.FromJson(response.ScriptData.GetGSData("Analytics").JSON);
						if (analytics.StolenGoldToLog > 0)
						{
							Dictionary<string, double> pastValue = new Dictionary<string, double>() { { "StolenGoldToLog", 0 } };
							Dictionary<string, double> currentValue = new Dictionary<string, double>() { { "CoinsStolenOnIsland", analytics.StolenGoldToLog } };

							UserDB.SetAnalytics(pastValue, currentValue, (result) => 
							{
								Firebase.Analytics.FirebaseAnalytics.LogEvent(
										Firebase.Analytics.FirebaseAnalytics.EventSpendVirtualCurrency,
										new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
										new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, analytics.StolenGoldToLog),
										new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "Stolen")
								);
							}, null);
						}
					}
				}

				string text = string.Empty;
				GSData data = message.Data.GetGSData("data");
				string kind = data.GetString("kind");
				if (kind.Contains("attack"))
				{
					string building = Localization.Instance.GetText("buildings_" + ((BuildingType)data.GetInt("buildingId")).ToString().ToLower());
					text = string.Format(Localization.Instance.GetText("message_attack_takeDamage"), data.GetString("name"), building);
					MVCApplication.instance.InGamePlayNotify("take.damage", null, new object[0]);
				}
				else if (kind.Contains("defence"))
				{
					text = string.Format(Localization.Instance.GetText("message_attack_takeDefense"), data.GetString("name"));
					MVCApplication.instance.InGamePlayNotify("defend.damage", null, new object[0]);
				}
				else if (kind.Contains("steal"))
				{
                    int stolenAmount = Mathf.FloorToInt((float)data.GetNumber("amount"));
					text = string.Format(Localization.Instance.GetText("message_steal_gotStolen"), data.GetString("name"), NumberFormatter.ToFormattedString(stolenAmount, false));
				}

				MVCApplication.instance.hudManager.popUpsHandler.BottomMessageBox.SetToShow(text);
			}, (error) => {
                Debug.Log(error);
            });
	}

	public void AuthenticateFB(string accessToken, bool canSwitch, Action authCB, Action<AuthenticationResponse> errorCB )
	{
		new FacebookConnectRequest().SetAccessToken( accessToken ).SetDoNotLinkToCurrentPlayer( false ).SetSwitchIfPossible(true).SetErrorOnSwitch(!canSwitch ).Send( ( response ) =>
		{
			if ( !response.HasErrors )
			{
				authCB();
			}
			else
			{
				errorCB( response );
			};
		});
	}

	public void Authenticate(Action<bool> authCB)
	{
		FacebookPlugin.Instance.Logout(() =>
		{
			ExtendedDeviceAuthentication deviceAuthentication = new ExtendedDeviceAuthentication();
			deviceAuthentication.SetGUID();
			deviceAuthentication.Send((response) =>
			{
				if (response.HasErrors)
				{
					authCB(false);
				}
				else if (response.ScriptData != null && response.ScriptData.ContainsKey("FacebookId") && !string.IsNullOrEmpty(response.ScriptData.GetString("FacebookId")))
				{
					PlayerPrefs.DeleteKey("GameSpakrs_GUID");
					CloseConnection(switching: true);
					Authenticate((success) => {
						authCB(success);
					});
				}
				else
				{
					authCB(true);
				}
			});
		});
	}

	public void SendRequest(string scriptName, int intValue, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("intValue", intValue);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void SendRequest(string scriptName, int intValue1, int intValue2, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("intValue1", intValue1)
			.SetEventAttribute("intValue2", intValue2);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void SendRequest(string scriptName, string target, int intValue, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("target", target)
			.SetEventAttribute("intValue", intValue);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void SendRequest(string scriptName, string target, int intValue1, int intValue2, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("target", target)
			.SetEventAttribute("intValue1", intValue1)
			.SetEventAttribute("intValue2", intValue2);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void SendStrToDB(string scriptName, string key, string value, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("key", key)
			.SetEventAttribute("value", value);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void SendNumToDB(string scriptName, string key, double value, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("key", key)
			.SetEventAttribute("value", Convert.ToInt64(value));

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void SendJsonTODB(string scriptName, GSRequestData json, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("json", json);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}
	public void SendJsonTODB(string userId, string scriptName, GSRequestData json, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", userId)
			.SetEventAttribute("json", json);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void SendRequest(string scriptName, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void GetFromDB(string scriptName, string key, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", UserID)
			.SetEventAttribute("key", key);
		
		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}
	public void GetFromDB(string userId, string scriptName, string key, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
			.SetEventAttribute("id", userId)
			.SetEventAttribute("key", key);
		
		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}

	public void GetRawFromDB(string scriptName, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName);

		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}
	public void GetRawFromDB(string scriptName, GSRequestData json, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventAttribute("json", json)
			.SetEventKey(scriptName);
		
		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}
	public void GetRawFromDB(string scriptName, List<string> ids, Action<LogEventResponse> logSuccess, Action<string> logError)
	{
		LogEventRequest request = new LogEventRequest()
			.SetEventKey(scriptName)
		    .SetEventAttribute("strList", ids);
		
		SendGenericRequest<LogEventRequest, LogEventResponse>(request, logSuccess, logError);
	}
	public void GetLeaderboard(string lbName, Action<LeaderboardDataResponse> logSuccess, Action<string> logError = null)
	{
		LeaderboardDataRequest request = new LeaderboardDataRequest()
			.SetLeaderboardShortCode(lbName)
		    .SetEntryCount(20);
		
		SendGenericRequest<LeaderboardDataRequest, LeaderboardDataResponse>(request, logSuccess, logError);
	}

	private void SendGenericRequest<IN, OUT>(GSTypedRequest<IN, OUT> request, Action<OUT> successResponse, Action<string> errorResponse)
		where IN : GSTypedRequest<IN, OUT>
		where OUT : GSTypedResponse
	{
		if(request.JSONData.ContainsKey("id") && string.IsNullOrEmpty(request.JSONData["id"].ToString()))
		{
			Debug.LogWarning("Player was disconnected: Empty id.");
			CloseConnection();
			return;
		}

		for(int i = 0; i < m_requestRoutines.Count; i++)
		{
			StopCoroutine(m_requestRoutines[i]);
		}
		m_requestRoutines.Clear();
		m_requestRoutines.Add(StartCoroutine(RequestTimer()));

		_requests++;

		request.SetMaxResponseTimeInMillis(timeout);
		request.Send((response) =>
		{
			for(int i = 0; i < m_requestRoutines.Count; i++)
			{
				StopCoroutine(m_requestRoutines[i]);
			}
			m_requestRoutines.Clear();
			try
			{
				if (response.HasErrors)
				{
					if (errorResponse != null)
					{
						MVCApplication.instance.scenesManager.loadingOverlay.DismissOverlay();
                        errorResponse(response.Errors.JSON);
					}
					else
                        throw new Exception(response.Errors.JSON);
				} 
				else if (m_available)
				{
					MVCApplication.instance.scenesManager.loadingOverlay.DismissOverlay();
					successResponse(response);
				}
			}
			catch (Exception ex)
			{
				var requestError = request.JSONString +" : "+ ex.ToString();
				FirebaseAnalytics.LogEvent("ERROR", new Parameter("message", requestError));
				AnalyticsPlugin.LogError("Error", requestError, LogType.Error);
				Debug.LogWarning(requestError);
				if(ex.Message.Contains("WRONGVERSION"))
					CloseConnection(switching: false, closeType: GamesparksPlugin.CloseType.WrongVersion);
				else
					CloseConnection(switching: false, closeType: GamesparksPlugin.CloseType.UNKNOWN);
			}
		});
	}

	IEnumerator RequestTimer()
	{
		DateTime requestTime = System.DateTime.UtcNow;

		while ((System.DateTime.UtcNow - requestTime).Seconds < connectingTimer)
			yield return null;

		MVCApplication.instance.scenesManager.loadingOverlay.ShowOverlay();
	}

	private Coroutine m_dcRoutine;
	private bool tryToReconnect = false;
	IEnumerator DisconnectRoutine()
	{
		tryToReconnect = true;
		DateTime dc = System.DateTime.UtcNow;

		while (tryToReconnect)
		{
			yield return null;
			if (((System.DateTime.UtcNow - dc).TotalSeconds >= connectingTimer))
				MVCApplication.instance.scenesManager.loadingOverlay.ShowOverlay();

			if(((System.DateTime.UtcNow - dc).TotalMilliseconds >= timeout))
			{
				tryToReconnect = false;
				CloseConnection(closeType: GamesparksPlugin.CloseType.ConnectionLost);
				break;
			}
		}
	}

	public enum CloseType 
	{
		UNKNOWN,
		ConnectionLost,
		WrongVersion
	}
	public void CloseConnection(bool switching = false, CloseType closeType = CloseType.UNKNOWN)
	{
		if (!m_available)
			return;

		SoundManager.instance.StopAllSounds();
		ScriptMessage.Listener -= GSMsgListener;

		m_available = false;
		m_userID = string.Empty;
		StopReconnecting();
		StopAllCoroutines();
		SocialManager.instance.ResetSocial();

		if (switching)
		{
			MVCApplication.instance.StartCompleted = false;
			GS.Reset();
			MVCApplication.instance.scenesManager.LoadScene(Scenes.Loading);
		}
		else
        {
            if(closeType == CloseType.WrongVersion)
            {
                MVCApplication.instance.scenesManager.loadingOverlay.ShowConnectionFailDontClose(Localization.Instance.GetText("network_updateVersion"),
                () => 
                {
                    Application.OpenURL(Constants.StoreLink);
                });
            }
            else
            {
                if ((bool)MVCApplication.instance.scene && (bool)MVCApplication.instance.hudManager && (bool)MVCApplication.instance.hudManager.interactionManager)
                {
                    MVCApplication.instance.hudManager.interactionManager.DisableAllTouches();
                    MVCApplication.instance.hudManager.interactionManager.enabled = false;
                }
                string message = closeType == CloseType.ConnectionLost ? "network_connecting" : "network_serverError";
                MVCApplication.instance.scenesManager.loadingOverlay.ShowConnectionFailedPopup(Localization.Instance.GetText(message),
                () => 
                {
                    MVCApplication.instance.StartCompleted = false;
                    GS.Reset();
                    MVCApplication.instance.scenesManager.LoadScene(Scenes.Loading);
                });
            }			
        }
	}

	private void StopReconnecting()
	{
		if (m_dcRoutine != null)
		{
			StopCoroutine(m_dcRoutine);
			m_dcRoutine = null;
			tryToReconnect = false;
			MVCApplication.instance.scenesManager.loadingOverlay.DismissOverlay();
		}
	}

	void OnDisable()
	{
		GS.GameSparksAvailable = null;
		GS.GameSparksAuthenticated = null;
		ScriptMessage.Listener = null;
		StopAllCoroutines();
	}

	void OnDestroy()
	{
		GS.GameSparksAvailable = null;
		GS.GameSparksAuthenticated = null;
		ScriptMessage.Listener = null;
		StopAllCoroutines();
		s_instance = null;
	}
}
