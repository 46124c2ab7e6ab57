/*
 * Drives the tutorial version of island play by overriding IslandsController. It advances
 * TutorialManager steps on gameplay notifications and builds scripted attack and steal targets. It
 * runs the attack and steal transitions as MethodSequencer queues and limits building upgrades.
 * attackNumber and isFirstAttack carry state between calls. AttackStartProcess increments the
 * count, and its first-attack queue clears the flag through SetFirstAttackFalse. Until that queued
 * step runs, GenerateIslandToAttack keeps producing the mockup target. After it runs, the tutorial
 * switches to bot islands with one shield and the revenge prompt. TutorialManager is found by
 * scene search on each use rather than cached.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TutorialIslandsController : IslandsController {

	public Island mockupIsland = null;
	public int attackNumber = 0;
	public bool isFirstAttack = true;

	public override void OnInGamePlayNotification(string action, UnityEngine.Object target, params object[] data)
	{
		// Looked up on each notification; it is used only by the cases below.
		TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();
		switch (action)
		{

			case "cash.king.guess":
			case "cash.king.dummy.guess":
			tutorialManager.SetGameStatus(GameStatus.TUTORIAL_STEP7);
			break;


			// After one AttackStartProcess call attackNumber is 1 and selects step 3; from the
			// second attack on it selects step 8.
			case "choose.target":
			if (attackNumber <= 1)
			{
				tutorialManager.SetGameStatus(GameStatus.TUTORIAL_STEP3);
			}
			else
			{
				tutorialManager.SetGameStatus(GameStatus.TUTORIAL_STEP8);
			}
			break;

		}

		// Runs for every action, matched or not, after the tutorial step is set.
		base.OnInGamePlayNotification(action, target, data);
	}

	/// <summary>
	/// Builds the attack target asynchronously and calls islandReadyCB, when given, only after the
	/// HUD has been filled.
	/// </summary>
	public override void GenerateIslandToAttack (GameStatus gameStatus, Action islandReadyCB = null)
	{
		if (isFirstAttack)
		{
			// The first target is a copy built from a fresh Island with number 0 and no shields,
			// so the first attack starts with no shields to break.
			mockupIsland = new Island();
			mockupIsland.IslandNumber = 0;
			mockupIsland.Shields = 0;

			// Five equal chances of 4 and five false technology flags go to the copy.
			List<int> islandChances = new List<int>() { 4, 4, 4, 4, 4 };
			List<bool> technologies = new List<bool>();
			for (int i = 0; i < 5; i++)
			{
				technologies.Add(false);
			}

			IslandUtils.CopyIsland(
				app.model.IslandsModel.AttackIsland.gameObject,
				mockupIsland,
				mockupIsland.IslandNumber,
				islandChances,
				technologies,
				() =>
				{
					// Schedules the attack tutorial message 7 seconds after the copy completes.
					this.ExecuteDelayed(PopupMessageAttack, 7.0f);

                    DBData.SocialInfo attackSocial = new DBData.SocialInfo(string.Empty, string.Empty);
                    // Random.Range with ints excludes the upper bound, so the name ends in a
                    // number from 15650 to 78879.
                    attackSocial.DisplayName = "Guest " + UnityEngine.Random.Range(15650, 78880);

                    app.hudManager.popUpsHandler.attackTargetSocialHUD.StartSocialPanel(attackSocial, false);
					app.hudManager.popUpsHandler.attackTargetSocialHUD.userStars.text = 25.ToString();
					app.hudManager.upperHUDHandler.attackSelectionPanel.GetComponent<SocialHUDHandler>().userPicture.userPicture.sprite = app.inGameObjectReferences.defaultProfilePicture;
					if (islandReadyCB != null)
					{
						islandReadyCB();
					}
				}
			);
		}

		else
		{
			IslandUtils.GenerateIslandToAttack(app.model.IslandsModel.AttackIsland, () =>
			{
                // Later targets get one shield; the revenge message follows 6 seconds after the
                // island is ready.
                app.model.IslandsModel.AttackIsland.Shields = 1;

				app.hudManager.popUpsHandler.attackTargetSocialHUD.StartSocialPanel(DBData.SocialInfo.FromBot(), false);
				app.hudManager.popUpsHandler.attackTargetSocialHUD.userStars.text = IslandUtils.GetStarsFromIslands(app.model.IslandsModel.AttackIsland).ToString();

				this.ExecuteDelayed(PopupMessageRevenge, 6.0f);

				if (islandReadyCB != null)
				{
					islandReadyCB();
				}
			});
		}
	}

	/// <summary>
	/// Shows localized "tutorial_message_6" with the owl sound.
	/// </summary>
	public void PopupMessageAttack()
	{
		string message = Localization.Instance.GetText("tutorial_message_6");
		List<string> popupList = new List<string>() { message };

		TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();
		SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");
		tutorialManager.tutorialMessageHUD.OpenTutorialMessage(popupList);
	}

	/// <summary>
	/// Like PopupMessageAttack with "tutorial_message_9", and it passes
	/// SetTutorialHandToRevengePosition to OpenTutorialMessage as its second argument.
	/// </summary>
	public void PopupMessageRevenge()
	{
		string message = Localization.Instance.GetText("tutorial_message_9");
		List<string> popupList = new List<string>() { message };

		TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();
		SoundManager.instance.PlaySoundEffect("Play_Owl_Tutorial");
		tutorialManager.tutorialMessageHUD.OpenTutorialMessage(popupList, SetTutorialHandToRevengePosition);
	}

	public override void AttackStartProcess()
	{
		// Incremented before anything is queued, so later checks of attackNumber ≤ 1 in
		// OnInGamePlayNotification and BackFromAttackProcess see this attack counted.
		attackNumber++;

		var methodSequence = new MethodSequencer();

		if (isFirstAttack)
		{
			// Only the first attack prepares the social list for the tutorial and queues the flag
			// clear; the other steps match the later branch.
			methodSequence.AddToQueue(app.hudManager.popUpsHandler.attackSocialList.PrepareForTutorial, 0.0f);
			methodSequence.AddToQueue(SetFirstAttackFalse, 0.0f);
			methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.rouletteHUDHandler.MoveObject, 0.25f);
			methodSequence.AddToQueue(app.view.deckView.SetDeckToAttackMode, 1.0f);
			methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.MoveIslandOut, 0.0f);
			methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.GoToAttackHUD, 0.25f);
			methodSequence.AddToQueue(app.view.rouletteView.PlaySkyMovementAnimation, 0.0f);
			methodSequence.AddToQueue(app.hudManager.upperHUDHandler.MoveAttackHUD, 0.0f);
		}

		else
		{
			methodSequence.AddToQueue(app.hudManager.popUpsHandler.attackSocialList.ResetPanelInformationAfterTutorial, 0.0f);
			methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.rouletteHUDHandler.MoveObject, 0.25f);
			methodSequence.AddToQueue(app.view.deckView.SetDeckToAttackMode, 1.0f);
			methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.MoveIslandOut, 0.0f);
			methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.GoToAttackHUD, 0.25f);
			methodSequence.AddToQueue(app.view.rouletteView.PlaySkyMovementAnimation, 0.0f);
			methodSequence.AddToQueue(app.hudManager.upperHUDHandler.MoveAttackHUD, 0.0f);
		}


		// The shared tail runs after either branch: it enables touches, enables the attack buttons
		// for the current AttackIsland, then disables gestures.
		methodSequence.AddToQueue(app.hudManager.interactionManager.EnableAllTouches, 2.0f);
		methodSequence.AddToQueue(EnableAttackButtons, app.model.IslandsModel.AttackIsland, 0.0f);

		methodSequence.AddToQueue(app.hudManager.interactionManager.DisableGestures, 0.0f);

		methodSequence.StartSequence(this);

	}

	/// <summary>
	/// A single fixed sequence for every steal, ending with the dummy choose buttons on the cash
	/// king HUD.
	/// </summary>
	protected override void StartStealProcess()
	{
		var methodSequence = new MethodSequencer();


		methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.rouletteHUDHandler.MoveObject, 0.0f);
		methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.MoveIslandOut, 1.0f);
		methodSequence.AddToQueue(app.hudManager.upperHUDHandler.mainGameplayStats.StartUIMovement, 0f);
		methodSequence.AddToQueue(app.view.rouletteView.PlaySkyMovementAnimation, 0.0f);
		methodSequence.AddToQueue(app.view.deckView.SetDeckToStealMode, 0.2f);

		methodSequence.AddToQueue(app.hudManager.popUpsHandler.FadeScreen, 1.3f);
		methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.GoToCashKingHUD, 0.0f);

		// Both deck calls receive false as their argument, so the deck renderer and deck stay off
		// for the dummy steal.
		methodSequence.AddToQueue(app.view.deckView.EnableDeckRenderer, false, 1.0f);

		methodSequence.AddToQueue(app.hudManager.interactionManager.EnableAllTouches, 0.25f);

		methodSequence.AddToQueue(app.hudManager.interactionManager.DisableGestures, 0.0f);

		methodSequence.AddToQueue(app.view.deckView.ShowDeck, false, 1.0f);
		methodSequence.AddToQueue(app.hudManager.screenNavigationHandler.cashKingHUDHandler.ActivateDummyChooseButtons, 0.75f);

		methodSequence.StartSequence(this);
	}

	/// <summary>
	/// Leaves the attack HUD, clears the social lists and hides the main options panel.
	/// </summary>
	public override void BackFromAttackProcess()
	{
		app.hudManager.screenNavigationHandler.BackFromAttackHUD();
		app.hudManager.popUpsHandler.attackSocialList.ClearAllLists();

		TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();

		app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.panelRect.gameObject.Deactivate();
		// Only after the first attack has the count at 1, so the roulette idle hand comes back 2
		// seconds later.
		if (attackNumber <= 1)
		{
			this.ExecuteDelayed(tutorialManager.ActivateHandOnRouletteIdle, 2.0f);
		}
	}

	/// <summary>
	/// Needs mockupIsland, which exists only after the first-attack branch of
	/// GenerateIslandToAttack has run.
	/// </summary>
	public void AddShieldToMockUp()
	{
		mockupIsland.Shields = 1;
	}

	/// <summary>
	/// Ignores gameStatus and always generates dummy islands, forwarding islandReadyCB when given.
	/// </summary>
	public override void GenerateIslandsToSteal(GameStatus gameStatus, Action islandReadyCB = null)
	{
		IslandUtils.GenerateDummyIslandsToSteal(() =>
		{
			if (islandReadyCB != null)
			{
				islandReadyCB();
			}
		});
	}

	private void SetFirstAttackFalse()
	{
		isFirstAttack = false;
	}

	/// <summary>
	/// Points the tutorial hand and overlay mask at the revenge button and sets the hand's tap to
	/// call OverrideRevengeButtonAction.
	/// </summary>
	private void SetTutorialHandToRevengePosition()
	{
		TutorialManager _tutorialManager = FindObjectOfType<TutorialManager>();
		var _handTarget = app.hudManager.popUpsHandler.attackSocialList.revengeButton.transform.position;

		// set the hand position
		_tutorialManager.tutorialHandManager.handSpineFingerTip.position = new Vector3(_handTarget.x, _handTarget.y, _handTarget.z);
		// set the hand spine animation to "tap"
		_tutorialManager.tutorialHandManager.SetHandSpineAnimation("tap", 0.0f);
		_tutorialManager.tutorialHandManager.SetHandTapGesture();
		_tutorialManager.tutorialHandManager._currentHandAction = () =>
		{
			_tutorialManager.OverrideRevengeButtonAction();
		};

		// set overlay position
		_tutorialManager.overlayMask.position = _handTarget;
		// Enable the overlay
		_tutorialManager.overlayWithMask.Activate();
		_tutorialManager.tutorialHandManager.handSpine.gameObject.Activate();
	}

	/// <summary>
	/// Hides the tutorial hand before the base behaviour runs.
	/// </summary>
	public override void DisableAttackButtons(Island island)
	{
		var tutorialManager = FindObjectOfType<TutorialManager>();
		tutorialManager.tutorialHandManager.DisableHand();
		base.DisableAttackButtons(island);
	}

	/// <summary>
	/// The price is that of the next building: Buildings[0] when none is active, else the entry
	/// after the active index.
	/// </summary>
	protected override void UpgradeBuilding(BuildingBase buildingBase, BuildPopUpItem buildPopUpItem)
	{
		double price = 0;
		if (buildingBase.CurrentActiveBuilding == null)
		{
			price = buildingBase.Buildings[0].Price;
		}
		else
		{
			price = buildingBase.Buildings[buildingBase.CurrentActiveBuildingNumber + 1].Price;
		}

		InventoryManager.instance.CanBuy(DBData.UserResources.Cash, price, this.addAction<bool>((bool canBuy) =>
		{
			// Upgrades only when affordable and while the active building number is below 4;
			// otherwise only the generic button sound plays.
			if (canBuy && buildingBase.CurrentActiveBuildingNumber < 4)
			{
				Instantiate(app.inGameObjectReferences.builders, buildingBase.transform.position, Quaternion.identity);
				BuildingUpgradeAnimation(buildPopUpItem);
                SoundManager.instance.PlaySoundEffect("Build_Build");
                // A built base scales the old building down and its replacement up. An unbuilt
                // base is marked built and its first active building is chosen from Buildings.
                if (buildingBase.IsBuilt)
				{
					//Old Building
					buildingBase.CurrentActiveBuilding.gameObject.AddComponent<ScaleDownBuilding>();
					//New Building
					buildingBase.UpdateCurrentActiveBuilding();
					buildingBase.CurrentActiveBuilding.gameObject.AddComponent<ScaleUpBuilding>();
				}
				else if (!buildingBase.IsBuilt)
				{
					buildingBase.IsBuilt = true;
					buildingBase.UpdateCurrentActiveBuildingNumber();
					buildingBase.CurrentActiveBuilding = buildingBase.Buildings[buildingBase.CurrentActiveBuildingNumber];
					buildingBase.CurrentActiveBuilding.gameObject.AddComponent<ScaleUpBuilding>();
				}
				buildingBase.UpdateCurrentSprite();

				// Read after the swap, so amount is the price of the building now active, and that
				// building's type is what gets purchased.
				double amount = buildingBase.CurrentActiveBuilding.Price;
				UserDB.PurchaseIslandBuilding(buildingBase.Island.IslandNumber, (int)buildingBase.CurrentActiveBuilding.BuildingType, amount,
					(userResources, treasures, activeIsland) =>
					{
						// On a successful purchase, local resources and treasure are refreshed
						// before the star spawns and the progression check uses the same amount.
						InventoryManager.instance.UpdateAllLocalResources(userResources, true);
						InventoryManager.instance.UpdateLocalTreasure(treasures);

						SpawnStar(buildingBase.CurrentActiveBuilding.transform.position);

						CheckBuildingProgression(buildingBase, amount);
					},
					null);
			}
			else
			{
				SoundManager.instance.PlaySoundEffect("Button_generic_var01");
			}
		}));
	}
}
