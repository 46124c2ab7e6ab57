/*
 * Builds the friend gift list and handles collecting and sending energy. Open clears old rows,
 * shows a loading state and asks SocialManager for friends, then spawns one row per friend under
 * the scroll content, or shows the empty panel when there are none. Rows whose friend has energy
 * waiting move to the top and turn the gift notification flag and icon on. The spawned row
 * handlers are kept in friendsHUDList, which CheckNotification, ClearList and CollectSendAll all
 * read. CollectSendAll splits the rows into ids to collect from and ids to send to, then passes
 * them to CollectEnergy and SendEnergy, which record claims locally and call the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Firebase.Analytics;
using DG.Tweening;
using DBData;

public class FriendGiftList : MVCElement
{
	[Header("Notifications")]
	public GameObject m_notificationIcon;

	[Header("Pooling")]
	public GameObject listItemPrefab;
	public ScrollRect friendsScoll;

	[Header("Loading states")]
	public GameObject m_loading;
	public GameObject m_noFriendsPanel;

	/// <summary>
	/// Row handlers created by Open and destroyed by ClearList; it has to be emptied before Open
	/// refills it, or old rows would stay on screen next to the new ones.
	/// </summary>
	private List<FriendGiftHUDHandler> friendsHUDList = new List<FriendGiftHUDHandler>();

	public void Open()
	{
		// Old rows are destroyed first so that reopening the panel does not show duplicates.
		ClearList();

		m_loading.SetActive(true);
		friendsScoll.gameObject.Deactivate();
		m_noFriendsPanel.Deactivate();

		SocialManager.instance.GetFriends(this.addAction<List<Friend>>((friends) =>
		{
			// The flag is reset before the loop and set back to true only if some friend has
			// energy, so it reflects this fetch alone.
			app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.FriendGifts] = false;
			m_notificationIcon.Deactivate();

			m_loading.SetActive(false);

			// An empty friend list shows the no-friends panel and keeps the scroll view hidden.
			if (friends.Count <= 0)
			{
				m_noFriendsPanel.Activate();
				friendsScoll.gameObject.Deactivate();
			}
			else
			{
				m_noFriendsPanel.Deactivate();
				friendsScoll.gameObject.Activate();

				foreach (var item in friends)
				{
					var go = Instantiate(listItemPrefab);
					var rect = go.GetComponent<RectTransform>();
					rect.SetParent(friendsScoll.content.transform);

					rect.ResetScale();
					rect.ResetPosition();

					if (item.HasEnergy)
					{
						app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.FriendGifts] = true;

						// Sibling index 0 puts rows with waiting energy at the top; with two such
						// friends, the later one in the list ends up first.
						rect.SetSiblingIndex(0);
						m_notificationIcon.Activate();
					}

					var listItem = go.GetComponent<FriendGiftHUDHandler>();
					listItem.FillSocialData(item);
					friendsHUDList.Add(listItem);
				}
			}
		}), this.addAction<int>((code) =>
		{
			// On failure only the spinner is hidden, so both the scroll view and the empty panel
			// stay hidden.
			m_loading.SetActive(false);
		}));
	}

	/// <summary>
	/// Recomputes the notification from the current rows: it is off unless at least one row still
	/// has energy.
	/// </summary>
	public void CheckNotification()
	{
		{
			app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.FriendGifts] = false;
			m_notificationIcon.Deactivate();

			for (int i = 0; i < friendsHUDList.Count; i++)
			{
				if (friendsHUDList[i].hasEnergy)
				{
					{
						app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.FriendGifts] = true;

						m_notificationIcon.Activate();
					}
				}
			}
		}
	}

	public void ClearList()
	{
		foreach (var item in friendsHUDList)
		{
			// DestroyImmediate removes each row in the same frame, before Open adds new rows under
			// the same content.
			DestroyImmediate(item.gameObject);
		}

		friendsHUDList.Clear();
	}

	/// <summary>
	/// Collects from every row with energy and sends to every row that can receive energy, in one
	/// press; a friend can be in both lists. For example, three rows, two with energy and one that
	/// can receive, give two ids to collect and one to send, and the spin effect shows 2.
	/// </summary>
	public void CollectSendAll()
	{
		app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.FriendGifts] = false;
		m_notificationIcon.Deactivate();

		SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

		List<string> idsToCollect = new List<string>();
		List<string> idsToSend = new List<string>();
		List<string> facebookIds = new List<string>();

		foreach (var item in friendsHUDList)
		{
			if (item.hasEnergy)
			{
				idsToCollect.Add(item.id);
			}

			if (item.canSendEnergy)
			{
				idsToSend.Add(item.id);
				facebookIds.Add(item.facebookId);
			}
		}

		if (idsToCollect.Count > 0)
		{
			// The spin effect is parented to the social popup's anchor and shows one spin per
			// friend collected from, before the server replies.
			var spinGO = Instantiate(MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinEffectPrefab);
			spinGO.transform.SetParent(MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinAnchor, false);
			spinGO.GetComponent<ResourceEffect>().ShowEarnResourceIcon(
				UserResources.Spins,
				idsToCollect.Count,
				MVCApplication.instance.hudManager.popUpsHandler.socialPopup.m_spinAnchor.position,
				1,
				false
			);

			CollectEnergy(idsToCollect);

			// Every row is told its energy was collected, not only the rows in idsToCollect.
			foreach (var item in friendsHUDList)
			{
				item.EnergyCollected();
			}
		}
		if (idsToSend.Count > 0)
		{
			SendEnergy(idsToSend, facebookIds);

			foreach (var item in friendsHUDList)
			{
				item.EnergySent();
			}
		}
	}

	/// <summary>
	/// A claimed flag per id and the claim day are written to PlayerPrefs before the server call,
	/// so these local marks remain even if the call fails.
	/// </summary>
	public void CollectEnergy(List<string> ids)
	{
		for (var i = 0; i < ids.Count; i++)
		{
			PlayerPrefs.SetInt("FriendGiftHUDHandler_Claimed_" + ids[i], 1);
		}

		// Only DateTime.UtcNow.Day is stored, which is the day of the month, so the same number
		// comes back each month.
		PlayerPrefs.SetInt("FriendGiftHUDHandler_TimeClaimed", DateTime.UtcNow.Day);

		Social.CollectEnergy(ids, this.addAction<Dictionary<UserResources, double>>((userResources) =>
		{
			FirebaseAnalytics.LogEvent("spin_collected");

			InventoryManager.instance.UpdateAllLocalResources(userResources, true);

			// The server's spin total replaces the roulette count; the int cast drops any
			// fraction.
			MVCApplication.instance.model.RouletteModel.spinsLeft = (int)userResources[UserResources.Spins];
			MVCApplication.instance.view.rouletteView.UpdateSpinsValueHUD();
		}));
	}

	/// <summary>
	/// Issues two requests with no ordering between them: a social request through FacebookPlugin
	/// keyed by facebookIds, and a server call keyed by database ids. CollectSendAll builds both
	/// lists in step.
	/// </summary>
	public void SendEnergy(List<string> bdIds, List<string> facebookIds)
	{
		FacebookPlugin.Instance.SendRequest(facebookIds, "energy", () =>
		{
		});

		Social.SendEnergy(bdIds, this.addAction(() =>
		{
			FirebaseAnalytics.LogEvent("spin_sent");
		}));
	}
}
