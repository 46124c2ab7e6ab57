/*
 * Manages a daily friend-invite list with a reward once rewardAmount invites are sent. Open shows
 * loading and, unless the target is already reached, reuses cached friends or fetches invitable
 * friends together with the server's invite count. InstantiateList turns friends into
 * InviteListData, skips ids stored in PlayerPrefs as already invited, and feeds the pooled scroll.
 * Selection lives in m_inviteListData, which row handlers, SelectRandom, SendInvite and
 * UpdatePreviewBar all share. SendInvite sends the request, records the ids, updates the server
 * count and grants spins once the count reaches the target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;
using Firebase.Analytics;
using DBData;

public class InviteFriendList : MVCElement
{
	[Header("Loading states")]
	public GameObject m_pnlInvites;
	public GameObject m_pnlNoInvites;
	public Transform m_objectPool;
	public GameObject listItemPrefab;
	public GameObject m_loading;
	public TMP_InputField m_inputSearch;

	public ScrollRect friendsScoll;
	public TextMeshProUGUI m_inviteAmountText;
	public Slider m_inviteSlider;
	public Slider m_previewInviteSlider;
	public Button m_button;
	public CountdownTimerRoutineText m_timer;

	/// <summary>
	/// The invite count from the server for today; a value of 0 or less is treated as a new day.
	/// </summary>
	int sent;
	public const int rewardAmount = 40;
	/// <summary>
	/// End of the countdown, set to the next midnight of server time; it stays default until a
	/// server reply arrives.
	/// </summary>
	private DateTime m_endTime;

	public delegate void OnLoadingFinished();
	public OnLoadingFinished OnLoadingFinishedEvent;

	public UI_VerticalPoolScroll scrollPool;

	/// <summary>
	/// Data for one friend. OnChange copies it onto whichever pooled row shows it, so selection has
	/// to be stored here.
	/// </summary>
	public class InviteListData : DataInfo
	{
		public FacebookPlugin.UserInfo userInfo;
		public bool IsSelected;

		public void OnChange(GameObject gObject)
		{
			var info = gObject.GetComponent<InviteFriendHUDHandler>();
			info.FillWithData(userInfo, IsSelected);
		}
	}

	private List<InviteListData> m_inviteListData = new List<InviteListData>();
	public List<InviteListData> GetInviteListData { get { return m_inviteListData; } }

	private IList<FacebookPlugin.UserInfo> m_facebokFriends = new List<FacebookPlugin.UserInfo>();
	private string ArealdyInvitePPKey = "InviteFriendList_AlreadyInvited";

	private void Awake()
	{
		// The already-invited list is wiped on every Awake.
		ClearAlreadyInvited();
	}

	public void Open()
	{
		m_button.interactable = false;

		app.hudManager.screenNavigationHandler.ResetLateralMenus();
		app.hudManager.interactionManager.DisableGestures();

		ClearList();
		ShowLoading();

		// When the target is already reached, CheckInvitationReward shows the no-more-invites
		// panel and nothing is loaded.
		if (!CheckInvitationReward())
		{
			//Check if already have data
			if (m_facebokFriends.Count > 0)
			{
				PopulateFriends(m_facebokFriends);
			}
			else
			{
				CheckInvitableFriends();
			}
		}
	}

	void CheckInvitableFriends()
	{
		Social.GetInvitableFriends(this.addAction<IList<FacebookPlugin.UserInfo>, InviteInfo, DateTime>((friends, inviteInfo, serverTime) =>
		{
			MVCApplication.instance.model.UserModel.InviteInfo = inviteInfo;

			// Drops the time of day and adds one day; for example, server time 15:30 on day N
			// gives 00:00 on day N + 1.
			m_endTime = new DateTime(serverTime.Year, serverTime.Month, serverTime.Day).AddDays(1);

			sent = inviteInfo.AmountInvited;

			//clear already invited list if new day
			if (sent <= 0)
			{
				ClearAlreadyInvited();
			}

			if (!CheckInvitationReward())
			{
				PopulateFriends(friends);
				UpdatePreviewBar();
			}
		}), this.addAction<int>((code) =>
		{
			// With m_endTime still default, no countdown starts here.
			ShowNoMoreInvites();
		}));
	}

	private void PopulateFriends(IList<FacebookPlugin.UserInfo> friends)
	{
		m_facebokFriends = friends;
		StartCoroutine(InstantiateList(friends));
	}

	public void FilterSearch(string value)
	{
		// Stops any list build in progress so that two coroutines do not fill the data at once.
		// Matching is a case-insensitive substring test: "an" matches both "Ann" and "Dana".
		StopAllCoroutines();
		ClearList();
		m_loading.Activate();

		if (!string.IsNullOrEmpty(m_inputSearch.text))
		{
			var tempFriends = new List<FacebookPlugin.UserInfo>();

			for (var i = 0; i < m_facebokFriends.Count; i++)
			{
				if (m_facebokFriends[i].displayName.IndexOf(m_inputSearch.text, System.StringComparison.OrdinalIgnoreCase) >= 0)
				{
					tempFriends.Add(m_facebokFriends[i]);
				}
			}

			StartCoroutine(InstantiateList(tempFriends));
		}
		else
		{
			StartCoroutine(InstantiateList(m_facebokFriends));
		}
	}

	public void ClearList()
	{
		scrollPool.ResetComponent();
		m_inviteListData.Clear();
	}

	public void SelectRandom(bool selected)
	{
		if (m_inviteListData.Count <= 0)
		{
			return;
		}

		// Selects at most the invites still needed, starting from the top of the list. For
		// example, 35 sent with 10 friends selects 5; at or past the target the count is zero or
		// less and nothing changes.
		int count = Mathf.Min(rewardAmount - sent, m_inviteListData.Count);

		for (var i = 0; i < count; i++)
		{
			m_inviteListData[i].IsSelected = selected;
		}

		// Only active pooled rows are updated here; other rows take their state from the data when
		// shown.
		var items = scrollPool.GetItems();
		for (var i = 0; i < items.Count; i++)
		{
			if (items[i].gameObject.activeInHierarchy)
			{
				var info = items[i].GetComponent<InviteFriendHUDHandler>();
				var data = m_inviteListData.Find((d) => d.userInfo.facebookId.Equals(info.Id));
				info.m_toggle.isOn = data.IsSelected;
				info.IsSelected = true;
			}
		}


		UpdatePreviewBar();
	}

	public void SendInvite()
	{
		var ids = new List<string>();

		foreach (var item in m_inviteListData)
		{
			if (item.IsSelected)
			{
				ids.Add(item.userInfo.facebookId);
			}
		}

		// Nothing is sent once today's target is reached.
		if (sent < rewardAmount)
		{
			FacebookPlugin.Instance.SendRequest(ids, "invitation", () =>
			{
				AddIdsToAlreadyInvited(ids);

				m_inputSearch.text = string.Empty;

				// Rebuilding from the full cached list drops the newly invited ids, because
				// InstantiateList skips them.
				StartCoroutine(InstantiateList(m_facebokFriends));

				SocialManager.instance.UpdateInvites(ids.Count, (inviteInfo, serverTime) =>
				{
					MVCApplication.instance.model.UserModel.InviteInfo = inviteInfo;
					app.controller.questController.EventProgress(QuestType.InviteAction, QuestSources.Any, "Any", ids.Count);

					m_endTime = new DateTime(serverTime.Year, serverTime.Month, serverTime.Day).AddDays(1);

					sent = inviteInfo.AmountInvited;

					//clear already invited list if new day
					if (sent <= 0)
					{
						ClearAlreadyInvited();
					}

					InventoryManager.instance.GetResources(this.addAction<Dictionary<UserResources, double>>((resources) =>
					  {
						  FirebaseAnalytics.LogEvent("Friend_Invite",
						  new Parameter("spins", resources[UserResources.Spins]),
						  new Parameter("coins", resources[UserResources.Cash]),
						  new Parameter("AmountInvited", (long)sent));

					  }), true, true);

					// Spins are granted in this reply once the server count reaches rewardAmount.
					if (sent >= rewardAmount)
					{
						var spinsAmount = 20;

						InventoryManager.instance.AddResource(UserResources.Spins, spinsAmount,this.addAction(()=>
						{
							Dictionary<string, string> parameters = new Dictionary<string, string>();
							parameters.Add("Resource", UserResources.Spins.ToString());
							parameters.Add("Resource_Value", spinsAmount.ToString());
							parameters.Add("Source", "InviteFriends");
							AnalyticsPlugin.LogEvent("Resource_Earn", parameters);

							var spinGO = MonoBehaviour.Instantiate(MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinEffectPrefab);
							spinGO.transform.SetParent(MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinAnchor, false);
							spinGO.GetComponent<ResourceEffect>().ShowEarnResourceIcon(
								UserResources.Spins,
								spinsAmount,
								MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinAnchor.position,
								1,
								false
							);

							app.view.rouletteView.UpdateSpinsValueHUD();
						}));
					}

					// Refreshes the counter and switches to the no-more-invites panel if the
					// target is reached.
					CheckInvitationReward();
				});
			});
		}
	}

	private IEnumerator InstantiateList(IList<FacebookPlugin.UserInfo> friends)
	{
		ClearList();
		var alreadyInvited = GetAlreadyInvitedIds();

		// With no friends, loading ends but neither the invites panel nor the no-invites panel is
		// shown.
		if (friends.Count <= 0)
		{
			scrollPool.ResetComponent();
			LoadingFinished();
			yield break;
		}

		friendsScoll.content.ResetPosition();
		m_inviteListData.Clear();

		for (var i = 0; i < friends.Count; i++)
		{
			if (alreadyInvited.Contains(friends[i].facebookId))
			{
				continue;
			}

			var data = new InviteListData();

			data.userInfo = friends[i];
			data.IsSelected = false;

			m_inviteListData.Add(data);
		}

		// The invites panel is activated, and one frame passes, before the scroll pool is
		// initialised.
		ShowInvites();

		yield return null;

		scrollPool.Init(m_inviteListData.Cast<DataInfo>().ToList());

		LoadingFinished();
	}

	private bool CheckInvitationReward()
	{
		m_inviteAmountText.text = sent + "/" + rewardAmount;
		// Progress toward the target; for example, 10 sent gives 0.25.
		m_inviteSlider.value = (float)sent / rewardAmount;

		var checkRewards = sent >= rewardAmount;

		if (checkRewards) ShowNoMoreInvites();

		return checkRewards;
	}

	private void ShowLoading()
	{
		m_loading.Activate();
		m_pnlInvites.Deactivate();
		m_pnlNoInvites.Deactivate();
	}

	private void ShowInvites()
	{
		m_button.interactable = true;

		LoadingFinished();
		m_pnlInvites.Activate();
		m_pnlNoInvites.Deactivate();
	}

	private void ShowNoMoreInvites()
	{
		m_button.interactable = false;

		LoadingFinished();
		m_pnlInvites.Deactivate();
		m_pnlNoInvites.Activate();

		// The countdown starts only after a server reply has set m_endTime; when it ends, the list
		// is fetched again.
		if (m_endTime != default(DateTime))
		{
			m_timer.StartTimer(m_endTime, 1, () =>
			{
				CheckInvitableFriends();
			});
		}
	}

	private void LoadingFinished()
	{
		m_loading.SetActive(false);
		if (OnLoadingFinishedEvent != null)
		{
			OnLoadingFinishedEvent();
		}
	}

	private void AddIdsToAlreadyInvited(List<string> ids)
	{
		var alreadyInvited = GetAlreadyInvitedIds();

		for (var i = 0; i < ids.Count; i++)
		{
			if (!alreadyInvited.Contains(ids[i]))
			{
				alreadyInvited.Add(ids[i]);
			}
		}

		// Stores the merged ids as a JSON array string, which GetAlreadyInvitedIds reads back
		// through each element's str.
		var listJSON = JSONObject.Create();

		for (var i = 0; i < alreadyInvited.Count; i++)
		{
			listJSON.Add(alreadyInvited[i]);
		}

		var json = listJSON.ToString();

		Debug.Log(json);
		PlayerPrefs.SetString(ArealdyInvitePPKey, json);
	}

	private List<string> GetAlreadyInvitedIds()
	{
		var retorno = new List<string>();

		var json = PlayerPrefs.GetString(ArealdyInvitePPKey, string.Empty);

		// A missing key gives an empty list.
		if (!string.IsNullOrEmpty(json))
		{
			var listJSON = JSONObject.Create(json, -2, false, false);

			for (var i = 0; i < listJSON.list.Count; i++)
			{
				retorno.Add(listJSON.list[i].str);
			}
		}

		return retorno;
	}

	private void ClearAlreadyInvited()
	{
		PlayerPrefs.DeleteKey(ArealdyInvitePPKey);
	}

	public void UpdatePreviewBar()
	{
		int c = 0;

		foreach (var item in m_inviteListData)
		{
			if (item.IsSelected)
			{
				c++;
			}
		}

		// The preview adds selected friends to sent. For example, 30 sent with 4 selected shows
		// 34/40 in blue on the preview slider, while the main slider stays at 30.
		var preview = sent + c;

		m_previewInviteSlider.value = (float)preview / rewardAmount;
		m_inviteAmountText.text = preview != sent ? "<color=blue>" + preview + "</color>/" + rewardAmount : preview + "/" + rewardAmount;
	}
}
