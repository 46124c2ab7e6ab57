/*
 * Runs the shop screen with three tabs: daily offers, items and gems. Open resets the tab to NONE,
 * blocks touches, builds offer views, switches to the requested tab, queues the owl Spine
 * animations and then fills the coin and gem texts from the inventory callback. Each ChangeTo
 * method points the panel, the FlowManager screens and the tab toggles at one tab, but runs the
 * full transition only when the tab really changes. Close callbacks from callers wait on a stack
 * and run newest first, either after the store closes or after the associate and invite popups
 * call back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DBData;
using Firebase.Analytics;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreHUDHandler : MVCElement
{
	/// <summary>
	/// NONE is the state Open sets so that the next ChangeTo call always sees a change. SetToggle
	/// leaves every button at Normal for it, and GetAnimationString maps it to Gems.
	/// </summary>
	public enum CurrentTab
	{
		NONE,
		Daily,
		Items,
		Gems
	}

	/// <summary>
	/// Reads the InventoryManager singleton on every access instead of keeping a reference.
	/// </summary>
	public InventoryManager m_inventoryManager
	{
		get
		{
			return InventoryManager.instance;
		}
	}

	/// <summary>
	/// Defaults to NONE. ChangeTo reads it as the tab being left, before the ChangeToX methods
	/// overwrite it.
	/// </summary>
	private CurrentTab currentTab;
	
	public SkeletonGraphic m_spine;

	public TextMeshProUGUI m_coinsText;
	public TextMeshProUGUI m_gemsText;

	public ScrollRect m_dailyGroup;
	public ScrollRect m_itemsGroup;
	public ScrollRect m_gemsGroup;

	public GameObject m_loading;

	public Button m_dailyToggleButton;
	public Button m_itemsToggleButton;
	public Button m_gemsToggleButton;

	public StoreConfirmationHUDHandler m_confirmationPopup;

	public GameObject m_mainStorePnl;
	public GameObject m_outOfGemsPopup;

	public GameObject m_dailyOfferRibbon;
	public GameObject m_dailyRewardsRibbon;
	
	public Transform m_bundleParent;
	
	public TextMeshProUGUI m_expireTimeText;
	public TimerRoutine m_expireTime;

	public GameObject m_joinFacebook;
	public GameObject m_inviteFacebook;

	public BundleItemView IAIBundlePrefab;
	public BundleItemView IAPBundlePrefab;
	public TieredBundleItemView IAITieredBundlePrefab;

	public ShopItemHUD IAIPrefab;
	public ShopItemHUD IAPPrefab;
	public ShopItemGroupHUD[] m_itemsSubGroups;

	private string PPLastDailyNotification = "StoreHUDHandler_LastDailyNotification";

	/// <summary>
	/// Promotion views built by LoadOffers. They are kept across opens, so an offer that already
	/// has a view is never instantiated again.
	/// </summary>
	private List<BundleItemView> m_promotionItems = new List<BundleItemView>();
	private List<TieredBundleItemView> m_tieredItems = new List<TieredBundleItemView>();
	/// <summary>
	/// Callbacks that callers pass in to run on close. Because this is a stack, the last one pushed
	/// runs first.
	/// </summary>
	private Stack<Action> m_onClose = new Stack<Action>();
	
	//MonoBehaviour events

	public void OnEnable ()
    {
		// BackButton stays registered with the interaction manager only while the store is
		// enabled; OnDisable removes it again.
		app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
		
		SoundManager.instance.TransitionAudioSnapshots("Shop Screen", SoundManager.instance.shortSnapshotTransitionTime, false);
		SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");

		// Reapplies the toggle highlight for the stored tab whenever the store is enabled.
		SetToggle(currentTab);
	}
	
	public void OnDisable()
	{
		app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
		SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
		SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
	}
	
	//Public methods
	
	public void BackButton()
	{
		Close();
	}
	
	public void Open()
	{
		Open(CurrentTab.Daily);
	}
	
	public void OpenItems()
	{
		Open(CurrentTab.Items);
	}
	
	public void OpenGems()
	{
		Open(CurrentTab.Gems);
	}
	
	public void EnableSpine(bool enable)
	{
		m_spine.gameObject.SetActive(enable);
	}
	
	public void Open(CurrentTab tabToOpen)
	{
		// Resetting to NONE makes the ChangeTo call below see a tab change. It therefore always
		// sets the FlowManager screen, shows one group and queues a transition, even when the
		// store reopens on the same tab.
		currentTab = CurrentTab.NONE;
		SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");

		gameObject.Activate();

		app.hudManager.screenNavigationHandler.ResetLateralMenus();
		app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.pnlMain.Deactivate();

		// Touches stay disabled until CloseWithoutAction enables them again.
		app.hudManager.interactionManager.DisableAllTouches();
		DismissLoading();

		// Adds any missing offer views and refills every item subgroup on each open.
		FillItems();

		if (tabToOpen == CurrentTab.Items)
		{
			ChangeToItems();
		}
		else if (tabToOpen == CurrentTab.Gems)
		{
			ChangeToGems();
		}
		else
		{
			ChangeToDaily();
		}
		
		EnableSpine(true);
		
		// SetAnimation replaces the Off and On queue that ChangeTo has just put on track 0. Coming
		// from NONE, that queue starts with Gems Off. Example: opening Items queues Shop Appear,
		// Gold On and a looping Idle Gold.
		m_spine.AnimationState.ClearTracks();
		m_spine.Initialize(false);

		m_spine.AnimationState.SetAnimation(0, "Shop Appear", false);
		SoundManager.instance.PlaySoundEffect("Play_Owl_Happy");
		m_spine.AnimationState.AddAnimation(0, GetAnimationString(tabToOpen) + " On", false, 0.0f);
		m_spine.AnimationState.AddAnimation(0, "Idle " + GetAnimationString(tabToOpen), true, 0.0f);
		m_spine.Update(0.0f);
		
		SetToggle(tabToOpen);

		// The texts read the Cash and Gems entries from the resource dictionary that the inventory
		// returns.
		m_inventoryManager.GetResources(this.addAction<Dictionary<UserResources, double>>(delegate(Dictionary<UserResources, double> usrResources)
		{
			m_coinsText.text = NumberFormatter.ToFormattedString(usrResources[UserResources.Cash]);
			m_gemsText.text = NumberFormatter.ToFormattedString(usrResources[UserResources.Gems]);
		}));
	}

	public void OpenConfirmation(ShopData.ShopItem item, Action onConfirm, Action onClose = null)
	{
		m_confirmationPopup.ShowConfirmation(item, onConfirm, onClose);
	}

	public void OpenConfirmation(ShopData.BundleItem item, Action onConfirm, Action onClose = null)
	{
		m_confirmationPopup.ShowConfirmation(item, onConfirm, onClose);
	}

	/// <summary>
	/// The order matters here. Open runs ChangeToGems, which hides the out-of-gems popup and shows
	/// the main panel, so the popup swap has to come after Open.
	/// </summary>
	public void OpenOutOfGems(Action onClose = null)
	{
		if (onClose != null)
		{
			m_onClose.Push(onClose);
		}

		OpenGems();
		
		m_outOfGemsPopup.Activate();
		m_mainStorePnl.Deactivate();
	}

	/// <summary>
	/// When the store was opened through OpenOutOfGems, currentTab is already Gems. In that case
	/// ChangeToGems only resets the scroll and the toggle and skips its transition block.
	/// </summary>
	public void CloseOutOfGems()
	{
		m_outOfGemsPopup.Deactivate();
		m_mainStorePnl.Activate();
		ChangeToGems();
	}

	// Internal Use Only
	private void CloseWithoutAction()
	{
		// Hides the store and restores touches and the main panel without running the queued
		// callbacks. OpenAssociate and ShowAndInvite run those callbacks later from their popup.
		base.gameObject.Deactivate();
		app.hudManager.interactionManager.EnableAllTouches();
		app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.pnlMain.Activate();
		app.hudManager.upperHUDHandler.UpdateMainTexts(0, 0);
		
		FlowManager.BackPreviousScreen();
	}

	// In this method we have to manage the order we execute the close methods that are sent from screens (i.e Create).
	public void Close()
	{
		// A back press while the out-of-gems popup is visible does not close the store. BackButton
		// is registered again, so the next press comes back here.
		if (!m_outOfGemsPopup.activeSelf)
		{
			CloseWithoutAction();

			// Callbacks run only after the store is hidden, newest first. A callback pushed while
			// the stack is draining also runs in this loop.
			while (m_onClose.Count > 0)
			{
				m_onClose.Pop()();
			}
		}
		else
		{
			app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
		}
	}
	
	public void ShowLoading()
	{
		m_loading.Activate();
	}
	
	public void DismissLoading()
	{
		m_loading.Deactivate();
	}
	
	public void ChangeToDaily()
	{
		// The scroll reset, popup hiding and toggle update happen on every call. The screen
		// change, sound, animation and group switch happen only when leaving another tab.
		m_dailyGroup.content.ResetPosition();
		m_outOfGemsPopup.Deactivate();
		m_mainStorePnl.Activate();
		m_confirmationPopup.gameObject.Deactivate();
		
		SetToggle(CurrentTab.Daily);

		if (currentTab != CurrentTab.Daily)
		{
			// Only one store screen is kept in FlowManager. The other two tab screens and
			// OutOfGems are removed before this tab's screen is set.
			FlowManager.RemoveScreen(FlowManager.screen.OutOfGems);
			FlowManager.RemoveScreen(FlowManager.screen.StoreItems);
			FlowManager.RemoveScreen(FlowManager.screen.StoreGems);
			FlowManager.SetScreen(FlowManager.screen.StoreDaily);

			SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
			// ChangeTo must run before currentTab is assigned, because it uses the old tab to pick
			// the Off animation.
			ChangeTo(CurrentTab.Daily);
			currentTab = CurrentTab.Daily;

			m_dailyGroup.gameObject.Activate();
			m_itemsGroup.gameObject.Deactivate();
			m_gemsGroup.gameObject.Deactivate();
			
			// Facebook cards are checked only when switching to Daily from another tab.
			CheckFacebookCards();
		}
	}
	
	public void ChangeToItems()
	{
		m_itemsGroup.content.ResetPosition();
		m_outOfGemsPopup.Deactivate();
		m_mainStorePnl.Activate();
		SetToggle(CurrentTab.Items);

		if (currentTab != CurrentTab.Items)
		{
			FlowManager.RemoveScreen(FlowManager.screen.OutOfGems);
			FlowManager.RemoveScreen(FlowManager.screen.StoreDaily);
			FlowManager.RemoveScreen(FlowManager.screen.StoreGems);
			FlowManager.SetScreen(FlowManager.screen.StoreItems);

			SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
			ChangeTo(CurrentTab.Items);
			currentTab = CurrentTab.Items;

			m_dailyGroup.gameObject.Deactivate();
			m_itemsGroup.gameObject.Activate();
			m_gemsGroup.gameObject.Deactivate();
		}
	}

	private void FillItems()
	{
		LoadOffers();

		for (int i = 0; i < m_itemsSubGroups.Length; i++)
		{
			m_itemsSubGroups[i].FillGroup();
		}
	}

	public void ChangeToGems()
	{
		m_gemsGroup.content.ResetPosition();
		m_outOfGemsPopup.Deactivate();
		m_mainStorePnl.Activate();
		m_confirmationPopup.gameObject.Deactivate();
		
		SetToggle(CurrentTab.Gems);

		if (currentTab != CurrentTab.Gems)
		{
			FlowManager.RemoveScreen(FlowManager.screen.OutOfGems);
			FlowManager.RemoveScreen(FlowManager.screen.StoreDaily);
			FlowManager.RemoveScreen(FlowManager.screen.StoreItems);
			FlowManager.SetScreen(FlowManager.screen.StoreGems);

			SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
			ChangeTo(CurrentTab.Gems);
			currentTab = CurrentTab.Gems;

			m_dailyGroup.gameObject.Deactivate();
			m_itemsGroup.gameObject.Deactivate();
			m_gemsGroup.gameObject.Activate();
		}
	}

	private void SetToggle(CurrentTab tab)
	{
		// Every toggle is first set to Normal and then only the chosen tab gets Pressed. For NONE,
		// all three stay Normal.
		m_dailyToggleButton.GetComponent<Animator>().SetTrigger("Normal");
		m_itemsToggleButton.GetComponent<Animator>().SetTrigger("Normal");
		m_gemsToggleButton.GetComponent<Animator>().SetTrigger("Normal");

		switch (tab)
		{
			case CurrentTab.Daily:
				m_dailyToggleButton.GetComponent<Animator>().SetTrigger("Pressed");
				break;
			case CurrentTab.Items:
				m_itemsToggleButton.GetComponent<Animator>().SetTrigger("Pressed");
				break;
			case CurrentTab.Gems:
				m_gemsToggleButton.GetComponent<Animator>().SetTrigger("Pressed");
				break;
		}
	}

	void LoadOffers()
	{
		// Bundle and tiered item definitions come from server JSON. Purchases are fetched before
		// promotions so that bought offers can be skipped.
		JSONObject bundlesObject = app.serverJsonManager.GetJSONObject("Bundles");
		JSONObject tieredItemsObject = app.serverJsonManager.GetJSONObject("TieredShopItems");
						
		app.controller.shopController.GetUserPurchases(purchasesInfo =>
		{
			app.controller.shopController.GetPromotions(promotions =>
			{
				// The promotion pass runs only when there are promotions and their count differs
				// from the number of views. Example: 3 promotions and 3 views skip the pass; 3
				// promotions and 2 views run it, and only the one that is unbought and has no view
				// is handled.
				if (promotions.Count > 0 && promotions.Count != m_promotionItems.Count)
				{
					for (int i = 0; i < promotions.Count; i++)
					{
						// If the item has been bought OR it's already in the list, it should be skipped.
						if (purchasesInfo.ItemsPurchased.ContainsKey(promotions[i].OfferID) || 
						    m_promotionItems.Exists(b => b.BundleItem.Id == promotions[i].OfferID))
						{
							continue;
						}

						// The ribbon turns on for any new, unbought promotion, even one whose ID
						// has no entry in the Bundles JSON.
						ActivateDailyOffer();

						if (bundlesObject.HasField(promotions[i].OfferID))
						{
							ShopData.BundleItem bundleItem = ShopData.BundleItem.Load(promotions[i].OfferID);

							BundleItemView view;

							// IAI bundles use the IAI prefab; every other kind uses the IAP
							// prefab.
							if(bundleItem.Kind == ShopData.ItemKind.IAI)
								view = Instantiate(IAIBundlePrefab, m_bundleParent, false);
							else
								view = Instantiate(IAPBundlePrefab, m_bundleParent, false);

							view.Setup(bundleItem);
							m_promotionItems.Add(view);
							
							if (promotions[i].ShowTimer)
							{
								view.SetupTimer(promotions[i].EndDate);
							}
						}

						// Logged once for each newly handled promotion, whether or not a view was
						// made for it.
						FirebaseAnalytics.LogEvent("OfferSpecialOffer_" + promotions[i].OfferID);
					}
				}

				// One view per tiered item, made on the first open, showing the bundle of its current tier.
				for (int i = m_tieredItems.Count; i < tieredItemsObject.keys.Count; i++)
				{
					ShopData.TieredItem tieredItem = ShopData.TieredItem.Load(tieredItemsObject.keys[i]);
					TieredBundleItemView view = Instantiate(IAITieredBundlePrefab, m_bundleParent, false);
					m_tieredItems.Add(view);
					// The view is a new local in each iteration, so each tier callback sets up its
					// own view with the bundle of that item's current tier.
					app.controller.shopController.GetCurrentTierItem(tieredItem.Id, bundleId => view.Setup(tieredItem, ShopData.BundleItem.Load(bundleId)));
				}
			});
		});
	}
	
	void CheckFacebookCards()
	{
		// When the login check succeeds, the join card is hidden and the invite card follows
		// invite progress. When it fails, the join card is shown and the invite card is hidden.
		FacebookPlugin.Instance.CheckLogin(() =>
		{
			// The invite card shows only below the rewardAmount goal of invited friends; at or above
			// it the daily rewards ribbon is hidden as well.
			if (app.model.UserModel.InviteInfo.AmountInvited < InviteFriendList.rewardAmount)
			{
				m_inviteFacebook.Activate();
			}
            else
            {
                m_dailyRewardsRibbon.Deactivate();
                m_inviteFacebook.Deactivate();
            }

        		m_joinFacebook.Deactivate();
             
		}, (int error) =>
		{
			{
				m_joinFacebook.Activate();
				m_inviteFacebook.Deactivate();
			}
		});
	}
	
	void ActivateDailyOffer()
	{
		m_dailyOfferRibbon.Activate();
	}

	public void DeactivateDailyOffers()
	{
		m_dailyOfferRibbon.Deactivate();
	}
	
	public void OpenAssociate()
	{
		// The store is hidden first. The queued callbacks run only when the associate popup calls
		// back.
		CloseWithoutAction();
		
		app.hudManager.popUpsHandler.facebookPopup.Associate(() =>
		{
			while (m_onClose.Count > 0)
			{
				m_onClose.Pop()();
			}
		});
	}
	
	public void ShowAndInvite()
	{
		// Same pattern as OpenAssociate: the store closes now and the callbacks run when the
		// social popup calls back.
		CloseWithoutAction();

		app.hudManager.popUpsHandler.socialPopup.ShowAndInvite(() =>
		{
			while (m_onClose.Count > 0)
			{
				m_onClose.Pop()();
			}
		});
	}
	
	//"private"-ish methods
	private void ChangeTo(CurrentTab nextTab)
	{
		// Queues on track 0 the leaving tab's Off animation, the new tab's On animation and then
		// the new tab's looping Idle. Example: going from Daily to Gems plays Spins Off, Gems On,
		// Idle Gems.
		EnableSpine(true);
		
		string currentAnimationString = GetAnimationString(currentTab);
		string nextAnimationString = GetAnimationString(nextTab);

		m_spine.AnimationState.SetAnimation(0, currentAnimationString + " Off", false);
		m_spine.AnimationState.AddAnimation(0, nextAnimationString + " On", false, 0.0f);
		m_spine.AnimationState.AddAnimation(0, "Idle " + nextAnimationString, true, 0.0f);
	}
	
	private string GetAnimationString(CurrentTab tab)
	{
		// Daily maps to Spins and Items to Gold. Anything else, including NONE, maps to Gems.
		switch (tab)
		{
			case CurrentTab.Daily:
				return "Spins";
			case CurrentTab.Items:
				return "Gold";
			default:
				return "Gems";
		}
	}
	
	public bool HasStarterPack()
	{
		// Both timestamps are stored in milliseconds and are converted with DBUtils before they
		// are compared.
		DateTime serverTime = DBUtils.DateTimeFromMilliseconds(app.model.UserModel.DailyOffers.ServerTime);
		DateTime timeBoughtStarterPack = DBUtils.DateTimeFromMilliseconds(app.model.UserModel.DailyOffers.LastTimeDailyRewardBought);
		
		JSONObject dailyOffersObject = app.serverJsonManager.GetJSONObject("DailyOffers");
		
		return timeBoughtStarterPack.Day != serverTime.Day // last time the starter daily reward was bought was not today
		       && serverTime > timeBoughtStarterPack // last time the starter daily reward was bought is not in the future
		       && !app.model.UserModel.DailyOffers.StarterPack; // the user is eligible for the starter pack
	}

	public void CheckForNotification()
	{
        // Clears the DailyRewards entry in canNotify, which is indexed by the enum's integer
        // value.
        app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.DailyRewards] = false;
	}
}
