/*
 * Runs a leaderboard popup with a friends tab and a global tab. Open checks the social login
 * first. On success it activates the panel, disables gestures and loads the friends tab; on
 * failure it removes the screen and opens the associate popup. _showing records which tab is
 * loaded, so asking again for the same tab does nothing, and Close resets it. Both tabs draw row
 * objects from m_items through GetItemFromPool, and ClearList only hides those rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Responses;
using DBData;

public class FriendsLeaderboard : MVCElement
{
	[SerializeField]
	private GameObject m_leaderboardItem;

	[SerializeField]
	private Transform m_itemParent;

	[SerializeField]
	private GameObject m_loading;

	[SerializeField]
	private GameObject m_connectedGo;

	private enum showing
	{
		CLOSED,
		FRIENDS,
		GLOBAL,
	}

	/// <summary>
	/// CLOSED means no tab is loaded, which lets either Fill method run.
	/// </summary>
	private showing _showing = showing.CLOSED;

	public Toggle m_friendToggle;
	public Toggle m_globalToggle;

	private List<FriendLeadeboardItem> m_items = new List<FriendLeadeboardItem>();

	/// <summary>
	/// Registers BackButton while the panel is enabled; OnDisable removes it again.
	/// </summary>
	public void OnEnable()
	{
		m_friendToggle.GetComponent<SetToggleGraphicState>().SetAnimation(m_friendToggle.isOn);
		m_globalToggle.GetComponent<SetToggleGraphicState>().SetAnimation(m_globalToggle.isOn);

		app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
		SoundManager.instance.TransitionAudioSnapshots("Generic Overlay", SoundManager.instance.shortSnapshotTransitionTime);
		SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
	}

	public void OnDisable()
	{
		app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
		SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
		SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
	}

	public void BackButton()
	{
		// Ignores the back press unless the panel is active in the hierarchy.
		if (this.gameObject.activeInHierarchy)
		{
			Close();
		}
	}

	public void Open()
	{
		FlowManager.SetScreen(FlowManager.screen.Leaderboards);

		SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
		FacebookPlugin.Instance.CheckLogin(() =>
		{
			// Resetting to CLOSED first stops FillLeaderboard from returning early when the
			// friends tab was loaded before.
			_showing = showing.CLOSED;
			gameObject.Activate();
			app.hudManager.screenNavigationHandler.ResetLateralMenus();
			app.hudManager.interactionManager.DisableGestures();

			FillLeaderboard();
		}, (code) =>
		{
			FlowManager.RemoveScreen(FlowManager.screen.Leaderboards);
			app.hudManager.popUpsHandler.facebookPopup.OpenAssociate();
		});
	}

	public void Close()
	{
		FlowManager.BackPreviousScreen();

		// Toggles are switched off and the state is set to CLOSED, so the next Open reloads the
		// friends tab.
		m_friendToggle.isOn = false;
		m_globalToggle.isOn = false;

		_showing = showing.CLOSED;
		gameObject.Deactivate();
		ClearList();
		app.hudManager.interactionManager.EnableGestures();
	}

	public void ShowLoading()
	{
		ClearList();
		m_loading.Activate();
		m_connectedGo.Deactivate();
	}

	/// <summary>
	/// Returns the pooled row at index, or creates and appends one when index is at or past the
	/// pool size. Callers ask for 0, 1, 2 and so on in order, so the pool grows by one for each new
	/// index. This class never destroys rows.
	/// </summary>
	public FriendLeadeboardItem GetItemFromPool(int index)
	{
		FriendLeadeboardItem item;

		if (index < m_items.Count)
		{
			item = m_items[index];
		}
		else
		{
			GameObject go = Instantiate(m_leaderboardItem, m_itemParent, false);
			item = go.GetComponent<FriendLeadeboardItem>();

			m_items.Add(item);
		}

		return item;
	}

	public void FillLeaderboard()
	{
		// Returns at once if the friends tab is already shown, so repeated toggle events do not
		// fetch again.
		if (_showing == showing.FRIENDS)
		{
			return;
		}

		m_friendToggle.isOn = true;
		_showing = showing.FRIENDS;

		ShowLoading();

		SocialManager.instance.GetAttackFriendList((friends) =>
		{
			m_loading.Deactivate();
			m_connectedGo.Activate();

			InventoryManager.instance.GetResources(this.addAction<Dictionary<UserResources, double>>(resources =>
			{
				SocialManager.instance.GetSocialInfo(this.addAction<SocialInfo>(socialInfo =>
				{
					// Copies the friend list and appends the player, built from their own
					// resources and social info, so the player is ranked among their friends.
					var tempFriends = new List<AttackFriend>(friends);
					tempFriends.Add(new AttackFriend(string.Empty, resources, null, socialInfo));

					// Sorts by Exp, highest first. For example, Exp values 50, 120 and 80 give
					// ranks 1, 2 and 3 to 120, 80 and 50.
					tempFriends.Sort((a, b) => b.UserResources[UserResources.Exp].CompareTo(a.UserResources[UserResources.Exp]));

					// Rows past tempFriends.Count stay hidden by ShowLoading, so a shorter list
					// leaves no stale rows.
					for (int i = 0; i < tempFriends.Count; i++)
					{
						FriendLeadeboardItem item = GetItemFromPool(i);
						item.gameObject.Activate();

						item.FillData(i + 1, (int)tempFriends[i].UserResources[UserResources.Exp], tempFriends[i].SocialInfo);
					}
				}));
			}), true, true);
		}, true);
	}

	public void FillLeaderboardGlobal()
	{
		if (_showing == showing.GLOBAL)
		{
			return;
		}

		m_globalToggle.isOn = true;
		_showing = showing.GLOBAL;

		ShowLoading();
		SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

		// Requests the "stars" leaderboard. Each row shows the server's rank and the entry's
		// "value" number.
		GamesparksPlugin.Instance.GetLeaderboard("stars", (LeaderboardDataResponse response) =>
		{
			m_loading.Deactivate();
			m_connectedGo.Activate();

			var entries = response.Data;
			int row = 0;
			// Row indices count up from 0 however the server ranks run.
			foreach (var entry in entries)
			{
				// Rows are filled in the order received, so tied or skipped ranks still get their
				// own row; the server rank is only shown.
				FriendLeadeboardItem item = GetItemFromPool(row++);

				// Only the display name and the FB external id are filled in; the row picture is
				// looked up from that id.
				var socialInfo = new SocialInfo(string.Empty, string.Empty);

				socialInfo.DisplayName = entry.UserName;
				socialInfo.FacebookId = entry.ExternalIds.GetString("FB");

				item.gameObject.Activate();

				item.FillData((int)entry.Rank.Value, (int)entry.GetNumberValue("value").Value, socialInfo);
			}
		});
	}

	private void ClearList()
	{
		// Rows are hidden rather than destroyed so that GetItemFromPool can reuse them.
		foreach (var item in m_items)
		{
			item.gameObject.Deactivate();
		}
	}
}
