/*
 * Drives main-scene startup after login. It blocks touches, fetches the social identity and
 * updates the server user, then copies the returned record into inventory, quests, island and
 * model state through nested callbacks. Once news, pets, promotions and Facebook requests are
 * handled, DataLoaded loads the roulette sprites. For players past the early tutorial whose island
 * is unfinished, it also fills the application's startup queue with news, chest, pet, tutorial and
 * bundle steps, each of which hands control back through NextStartupStep.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Purchasing;
using DBData;

public class MVCMainScene : MVCScene {
	public GameObject tutorialManager;
	public override void StartScene ()
	{
		// Touches are disabled before any loading starts, so the player cannot interact while
		// server data is still arriving.
		this.application.hudManager.interactionManager.DisableAllTouches();
		base.StartScene ();
		InAppPlugin.Instance.GetProducts(products => {
		});
		SocialManager.instance.GetSocialInfo (DActionExtension.addAction<SocialInfo> (this, (SocialInfo socialInfo) => {
			// Everything below runs inside this callback, using the server user returned by
			// UpdateUser as its source.
			UserDB.UpdateUser (socialInfo, VersionManager.CurrentVersion,Localization.Instance.GetCurrentLanguage._id, delegate (User user) {
				// Firebase User Properties
				Firebase.Analytics.FirebaseAnalytics.SetUserProperty("BuildVersion",Application.version);
				Firebase.Analytics.FirebaseAnalytics.SetUserProperty("SessionNumber",user.Analytics.Session.ToString());
				Firebase.Analytics.FirebaseAnalytics.SetUserProperty("TotalWheelUpgrades",user.RouletteInfo.RouletteUpgradeNumber.ToString());

				application.AfterLogin ();
				
				InventoryManager.instance.PreloadInventory (user.UserResources, user.Treasures);
				application.controller.questController.PreloadQuests (user.UserQuests);

				Island islandClone = new Island ();
				islandClone.IslandNumber = user.ActiveIsland.Id;
				// Model fields are filled only in the island copy callback, after the active
				// island's buildings and damage have been copied onto the player island.
				IslandUtils.CopyIsland (application.model.IslandsModel.PlayerIsland.gameObject, islandClone, islandClone.IslandNumber, user.ActiveIsland.Buildings, user.ActiveIsland.Damaged, ()=>{
					application.model.IslandsModel.Secret = user.ActiveIsland.Secret;

					// Firebase User Properties
					Firebase.Analytics.FirebaseAnalytics.SetUserProperty("Island",user.ActiveIsland.Id.ToString());

					application.model.TreasuresModel.LoadModel (user.Treasures);
					application.model.IslandsIdleModel.PiggyBankAmount = user.WorkersBank.Amount;
					// CurrentDate is set here because the ads cache below uses its day and the
					// roulette's server time difference is measured against it.
					application.model.IslandsIdleModel.LastInteraction = DBUtils.DateTimeFromMilliseconds(user.WorkersBank.LastInteraction);
					application.model.IslandsIdleModel.CurrentDate = DBUtils.DateTimeFromMilliseconds(user.WorkersBank.CurrentDate);

					foreach (CompletedIsland item in user.CompletedIsland) {
						application.model.IslandsIdleModel.WorkersPerIslands.Insert (item.Id, item.Workers);
					}

					SocialManager.instance.PreloadCashKing (user.CashKing);

					AdsUtils.PopulateCachedAdsInfo (user.AdsInfo, application.model.IslandsIdleModel.CurrentDate.Day);
					// Local UTC minus server date, so a local 12:00:05 against a server 12:00:00
					// gives five seconds.
					application.model.RouletteModel.ServerTimeDifference = DateTime.UtcNow - application.model.IslandsIdleModel.CurrentDate;
					application.model.UserModel.PlayerStatus = user.PlayerStatus;
					application.gameStatus = user.PlayerStatus.GameStatus;
					// Clamps to the last wheel upgrade index, so 7 upgrades with 5 entries in
					// wheelUpgradeOrder give level 4.
					application.model.RouletteModel.rouletteUpgradeLevel = Mathf.Min (user.RouletteInfo.RouletteUpgradeNumber, application.model.RouletteModel.wheelUpgradeOrder.Count - 1);

					CheckTutorialStatus (user);

					// Spins used is total spins minus spins left, so 120 total and 20 remaining
					// give 100.
					InventoryManager.instance.spinsUsed = user.Stats [DBData.Stats.TotalSpins] - user.UserResources [DBData.UserResources.Spins];

					// Raises the friend-gift notification if any friend has energy, stopping at
					// the first one.
					for (int i = 0; i < user.Friends.Count; i++) {
						if (user.Friends [i].HasEnergy) {
							application.model.InGameplayModel.canNotify [(int)EGameplayNotifications.FriendGifts] = true;
							break;
						}
					}

					application.model.UserModel.activePet = user.PlayerStatus.ActivePet;
					application.model.UserModel.pets = user.Pets;
					application.model.UserModel.RouletteType = user.RouletteInfo.RouletteType;
					application.model.UserModel.SingleTimeChests = user.PlayerStatus.SingleTimeChests;
					application.model.UserModel.DailyOffers = user.DailyOffers;
					application.model.UserModel.UserQuests = user.UserQuests;
					application.model.UserModel.Analytics = user.Analytics;
					application.model.UserModel.InviteInfo = user.InviteInfo;
					application.controller.questController.CheckAllQuests();
					application.controller.questController.CheckQuestsTimers();
					application.hudManager.popUpsHandler.storePopup.CheckForNotification();

					// Below PERMANENT_UPGRADES_01 the tutorial runs, and at or below FIRST_WORKER
					// the main HUD is also hidden behind the gameplay overlay; past that status
					// the tutorial object is destroyed.
					if (user.PlayerStatus.GameStatus < GameStatus.PERMANENT_UPGRADES_01) {
						this.tutorialManager.Activate();
						this.tutorialManager.GetComponent<TutorialManager> ().StartTutorial();
						if (user.PlayerStatus.GameStatus <= GameStatus.FIRST_WORKER) {
							MVCApplication.instance.hudManager.DeactivateMainHUDElements();
							MVCApplication.instance.hudManager.bgOverlayGameplay.Activate();
						}

					} else {
						Destroy (this.tutorialManager.gameObject);
					}

					GamesparksPlugin.Instance.SetMsgListener();

					// Claims pending invite rewards, updates local inventory with the granted
					// resources and shows accepted friends in the newsfeed.
					if (user.InviteInfo.PendingRewards > 0) {
						UserDB.ReceivedInviteReward(user.InviteInfo.PendingRewards, DActionExtension.addAction<Dictionary<UserResources, double>, InviteInfo>(this, (resources, inviteInfo) =>
						{
							if(inviteInfo.FriendsAccepted.Count > 0)
							{
								FacebookPlugin.Instance.GetFriends(
									(friends) =>
									{
										var friendAccepted = new List<SocialInfo>();
										// Maps each accepted id to its Facebook friend's name,
										// keeping only the first match; ids with no matching
										// friend are left out.
										for(int i = 0; i < inviteInfo.FriendsAccepted.Count; i ++)
										{
											for(int j = 0; j < friends.Count; j ++)
											{
												if(inviteInfo.FriendsAccepted[i].Equals(friends[j].facebookId))
												{
													friendAccepted.Add(new SocialInfo(friends[j].facebookId, friends[j].displayName));
													break;
												}
											}
										}
										application.hudManager.popUpsHandler.newsfeedPopup.SetupFacebookInvites(friendAccepted);
									},null);
							}

							InventoryManager.instance.UpdateAllLocalResources(resources, true);

							Firebase.Analytics.FirebaseAnalytics.SetUserProperty("TotalAccepetedInvites",inviteInfo.TotalAcceptedInvites.ToString());
						}));
					}


					// These loads run one after another, each started from the previous callback,
					// and DataLoaded runs on success and on both Facebook failure paths, so
					// startup continues even when those calls fail.
					application.hudManager.popUpsHandler.newsfeedPopup.NewsPreload (() =>{
						application.controller.petController.CheckUpgradablePets (true, ()=> {
							application.controller.contextualPopupController.PreloadPromotions(()=>{
								FacebookPlugin.Instance.GetUserInfo(
									(userInfo) => {
										FacebookPlugin.Instance.GetAppRequests(requests =>
										{
											var invites = new List<SocialInfo>();
											foreach (var request in requests)
											{
												// Only requests whose data mentions "invitation"
												// count, and a sender already listed is not added
												// twice; every request is deleted whether or not it
												// was an invite.
												if(request.data.Contains("invitation") && !invites.Exists(r => r.FacebookId.Equals(request.from.facebookId)) )
												{
													invites.Add(new SocialInfo(request.from.facebookId, request.from.displayName));
												}

												FacebookPlugin.Instance.DeleteRequests(request.id,null);
											}

											Social.AcceptInvites(userInfo.facebookId, invites);

											DataLoaded();
										}, code =>
										{
											DataLoaded();
										});
									}, code => {
										DataLoaded ();
									});
							});
						});
					});
				});
			});
		}));
	}

	/// <summary>
	/// Everything after CallStart2 waits until the roulette sprites for the current world have
	/// loaded.
	/// </summary>
	private void DataLoaded()
	{
		application.CallStart2 ();

		LoadRouletteSlices (() => {
			application.hudManager.SetCanvasScalerMatchWidthOrHeight();
			if (application.model.RouletteModel.rouletteReference.gameObject.activeInHierarchy) {
				application.model.RouletteModel.FillRouletteData(application.model.UserModel.RouletteType);
			}
			// Only players at or past PERMANENT_UPGRADES_01 whose island is still incomplete get
			// startup steps queued; all others go straight to the closing steps.
			if (application.gameStatus >= GameStatus.PERMANENT_UPGRADES_01 && !application.controller.IslandController.IsIslandComplete(application.model.IslandsModel.PlayerIsland)) {
				if(application.hudManager.popUpsHandler.newsfeedPopup.CanOpen())
					application.startupQueue.Add (CheckNews);
				
				if (NeedsToCheckChests ()) {
					application.startupQueue.Add (CheckChests);
				}
				if (NeedsToCheckPets ()) {
					application.startupQueue.Add (CheckPets);
				}
				// The tutorial and bundle checks are asynchronous, so the closing steps repeat
				// inside this callback and run only after both answers arrive.
				application.hudManager.popUpsHandler.petPopup.StartupCheckLevelUpTutorial(needsCB=>
				{
					if(application.hudManager.popUpsHandler.petQuestsPopup.StartupCheckMissionsTutorial() || needsCB)
						application.startupQueue.Add (() => application.hudManager.CheckStartupTutorials());
					
					application.controller.contextualPopupController.CanShowPopups(PopupTypes.Bundle, (canShow)=>{
						if(canShow)
							application.startupQueue.Add (()=>application.controller.contextualPopupController.ShowPopup(PopupTypes.Bundle, application.NextStartupStep));

						// The queue is started only in GAMEPLAY_DEFAULT; in any other status the
						// queued steps wait.
						if (application.gameStatus == GameStatus.GAMEPLAY_DEFAULT) {
							application.StartStartupQueue ();
						}

						application.CallMVCStart();
						application.controller.questController.CheckQuestStatus();
						application.hudManager.multipleActionsIndicator.HideIcon();
						application.scenesManager.RemoveLoading ();
						application.InGamePlayNotify("update.value.from.server.island.idle");
					});
				});
			} else {
				application.CallMVCStart();
				application.controller.questController.CheckQuestStatus();
				application.hudManager.multipleActionsIndicator.HideIcon();
				application.scenesManager.RemoveLoading ();
				application.InGamePlayNotify("update.value.from.server.island.idle");
			}
		});

	}

	private void LoadRouletteSlices(Action callback)
	{
		application.view.rouletteView.SetRouletteSpritePerWorld (callback);
	}

	/// <summary>
	/// Levels up each pet reported as unlockable, then advances the startup queue.
	/// </summary>
	private void CheckPets()
	{
		List<PetType> unlockablePets = application.controller.petController.GetUnlockablesPets ();
		foreach (var item in unlockablePets) {
			application.controller.petController.LevelUpPet (item);
		}
		application.NextStartupStep();
	}

	private bool NeedsToCheckPets()
	{
		List<PetType> unlockablePets = application.controller.petController.GetUnlockablesPets ();
		if (unlockablePets.Count > 0) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every path ends in NextStartupStep, either directly or from a chest popup callback.
	/// </summary>
	private void CheckChests()
	{
		// Slots beyond the maximum are opened in the popup, so with a maximum of 4 and 6 slots,
		// slots 4 and 5 become regular chests.
		if (application.model.TreasuresModel.ChestSlots.Count > GetChestUtils.GetMaxAmountChest()) {
			List<IChest> chestToOpen = new List<IChest>();
			for (int i = GetChestUtils.GetMaxAmountChest (); i < application.model.TreasuresModel.ChestSlots.Count; i++) {
				chestToOpen.Add (new RegularChest (application.model.TreasuresModel.ChestSlots [i]));
			}
			application.hudManager.popUpsHandler.chestPopUp.ActivatePopUp (chestToOpen, () =>
			{
				application.NextStartupStep ();
			});
		}
		else {
			List<IChest> oldChests = new List<IChest>();
			// Each wallet entry is a count for the chest type at that index, so [2, 0, 1] yields
			// two old chests of type 0 and one of type 2.
			for (int i = 0; i < application.model.TreasuresModel.ChestsWallet.Count; i++) {
				for (int j = 0; j < application.model.TreasuresModel.ChestsWallet [i]; j++) {
					oldChests.Add (new OldChest ((Chest)i));
				}
			}
			if (oldChests.Count > 0) {
				// With more old chests than free slots, the last free-slot-count chests move into
				// regular slots and the rest open in the popup. For example, a maximum of 4 with
				// one slot used leaves 3 free, so of five old chests, chests 2 to 4 move and
				// chests 0 and 1 are shown.
				int chestSlotsToUse = GetChestUtils.GetMaxAmountChest () - application.model.TreasuresModel.ChestSlots.Count;
				if (oldChests.Count > chestSlotsToUse) {
					UserDB.SetImmunity ("StealImmunityOnOpenOldChest", status => {
						application.model.UserModel.PlayerStatus = status;
					});
					UserDB.MoveOldChestsToRegularChest (oldChests.GetRange (oldChests.Count - chestSlotsToUse, chestSlotsToUse), application.model.TreasuresModel.LoadModel);
					oldChests.RemoveRange (oldChests.Count - chestSlotsToUse, chestSlotsToUse);
					application.hudManager.popUpsHandler.chestPopUp.ActivatePopupFromPreviousInventory (oldChests, ()=>
					{
						application.NextStartupStep ();
					});
				}
				else {
					// All old chests fit, so all of them move and the step ends without a popup.
					UserDB.MoveOldChestsToRegularChest (oldChests, application.model.TreasuresModel.LoadModel);
					application.NextStartupStep ();
				}
			}
			else {
				application.NextStartupStep ();
			}
		}
	}

	private void CheckNews()
	{
		application.hudManager.popUpsHandler.newsfeedPopup.TrytoGetNews (()=>{
			application.NextStartupStep();
		});
	}

	/// <summary>
	/// True when slots exceed the maximum or the wallet holds old chests; must stay consistent
	/// with CheckChests.
	/// </summary>
	private bool NeedsToCheckChests()
	{
		if (application.model.TreasuresModel.ChestSlots.Count > GetChestUtils.GetMaxAmountChest()) {
			return true;
		}

		// The list is built only to be counted and is non-empty exactly when some wallet entry is
		// positive.
		List<IChest> oldChests = new List<IChest>();
		for (int i = 0; i < application.model.TreasuresModel.ChestsWallet.Count; i++) {
			for (int j = 0; j < application.model.TreasuresModel.ChestsWallet [i]; j++) {
				oldChests.Add (new OldChest ((Chest)i));
			}
		}
		if (oldChests.Count > 0) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// The workers HUD flag has the opposite sense to the others: it is true when the IdleScreen
	/// tutorial is recorded.
	/// </summary>
	private void CheckTutorialStatus (User user)
	{
		if (user.PlayerStatus.InGamePlayTutorials.Contains(InGamePlayTutorial.IdleScreen))
			application.hudManager.screenNavigationHandler.workersHUDHandler.watchedTutorial = true;
		else
			application.hudManager.screenNavigationHandler.workersHUDHandler.watchedTutorial = false;
		
		if (user.PlayerStatus.InGamePlayTutorials.Contains(InGamePlayTutorial.TreasureScreen))
			application.hudManager.treasureHUDHandler.isFirstTime = false;
		else
			application.hudManager.treasureHUDHandler.isFirstTime = true;

		if (user.PlayerStatus.InGamePlayTutorials.Contains(InGamePlayTutorial.Missions))
			application.hudManager.popUpsHandler.petQuestsPopup.isFirstTime = false;
		else
			application.hudManager.popUpsHandler.petQuestsPopup.isFirstTime = true;

		if (user.PlayerStatus.InGamePlayTutorials.Contains(InGamePlayTutorial.PetRoom))
			application.hudManager.popUpsHandler.petPopup.isFirstTime = false;
		else
			application.hudManager.popUpsHandler.petPopup.isFirstTime = true;

	}

}
