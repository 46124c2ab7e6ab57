/*
 * Drives the idle islands screen: a horizontal scroll of islands, a workers panel for the selected
 * island, and a piggy bank that fills with idle gold. StartIdleScreen sets the screen, may launch
 * the idle tutorial, records the unlocked island and fills the texts and buttons. MoveNext and
 * MovePrevious advance the scroll manager and queue worker panel changes through a
 * MethodSequencer. RescuePiggyBank sets isRescuing, which freezes piggy updates until
 * Co_ResetSliders, started from ResetAfterRescue, has finished sliding the gold image down. Most
 * display steps check IsIdleLocked and blank or lock the UI when it is true.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class WorkersHUDHandler : MVCElement {

	public TextMeshProUGUI piggyText;
	public Slider piggyValueSlider;
	public GameObject workersPanel;
	public GameObject bottomHUDs;
	public Image lockerImage;
	public Button claimButton;
	public HorizontalScrollSnap horizontalScroll;
	public IdleWorkersHUDHandler idleWorkersHandler;
	public TextMeshProUGUI piggyMaxValueText;
	public TextMeshProUGUI piggyDailyTotalValueText;
	public SkeletonGraphic moneyCatSpine;

	/// <summary>
	/// Copied from the player's island number in StartIdleScreen and ActivateNextIsland.
	/// ResetAfterRescue repopulates worker slots only on pages below this number, and a value of 0
	/// keeps the claim button disabled.
	/// </summary>
	[SerializeField] public int currentUnlockedIslandNumber = 0;

	/// <summary>
	/// The gold image's local Y when the bank is empty; a full bank puts it at 0. Example: a
	/// half-full bank gives Lerp(-310, 0, 0.5) = -155.
	/// </summary>
	private float goldFinalPosition = -310.0f;
	public RectTransform goldImage;
	public GameObject goldScale;
	/// <summary>
	/// True from RescuePiggyBank until Co_ResetSliders ends, and reset again by StartIdleScreen.
	/// While it is set, UpdateIdlePiggyValue ignores incoming values.
	/// </summary>
	public bool isRescuing = false;
	public ParticleSystem coinParticles;
	public IdleScrollManager idleScrollManager;
	public bool isEnabled = false;
	public Animator workersPanelAnimator;
	/// <summary>
	/// Blocks the idle tutorial for one StartIdleScreen call, which then clears it.
	/// </summary>
	[HideInInspector] public bool fromIslandComplete = false;
	/// <summary>
	/// Set when the tutorial starts, so this instance never shows it again.
	/// </summary>
	[HideInInspector] public bool watchedTutorial = false;

    /// <summary>
    /// Functions
    /// </summary>
	public void StartIdleScreen()
	{
		FlowManager.SetScreen(FlowManager.screen.Idle);

		app.hudManager.interactionManager.EnableAllTouches();

		if (moneyCatSpine.gameObject.activeInHierarchy)
		{
			// The cat idle sound is scheduled one second later, and only if the cat is active in
			// the hierarchy.
			this.ExecuteDelayed<string>(SoundManager.instance.PlaySoundEffect, "Play_Cat_Idle", 1f);
		}

		SoundManager.instance.TransitionAudioSnapshots("My Islands", SoundManager.instance.shortSnapshotTransitionTime, true);

		// The tutorial needs island 2 or higher, no gold generated per second, a call that is not
		// coming from island completion, and a tutorial not yet shown.
		if (app.model.IslandsModel.PlayerIsland.IslandNumber >= 2 && IslandsIdleUtils.GetTotalGoldGeneratedPerSecond() <= 0 
		    && !fromIslandComplete && !watchedTutorial)
		{
			SetupIdleTutorial();
			app.hudManager.interactionManager.DisableGestures();
			watchedTutorial = true;
		}

		fromIslandComplete = false;

		isRescuing = false;
		// Stored before the scroll starts. -1 is the worker-count argument also used for the
		// current or a locked island in ActivateWorkersHUD.
		currentUnlockedIslandNumber = app.model.IslandsModel.PlayerIsland.IslandNumber;

		idleScrollManager.StartScroll();
		idleWorkersHandler.OpenIdleWorkerPanel(currentUnlockedIslandNumber, -1);

		InitiateButtonsAndTexts();
	}

	public void ShowWorkersHUD()
	{
		workersPanel.Activate();
	}

	public void HideWorkersHUD()
	{
		piggyText.gameObject.Deactivate();
		workersPanel.Deactivate();
	}
	
	public void MoveNext() 
	{
		// The panel animation and sound run only when the scroll manager reports that it actually
		// moved.
		if (idleScrollManager.MoveNext())
		{
			IdleIsland island = idleScrollManager.GetCurrentIdleIsland();
			ActivateWorkersHUD(island);

			workersPanelAnimator.SetTrigger("MoveNext");
			SoundManager.instance.PlaySoundEffect("Play_TransitionIslands_toRight");
		}
	}
	
	public void MovePrevious() 
	{
		if (idleScrollManager.MovePrevious())
		{
			IdleIsland island = idleScrollManager.GetCurrentIdleIsland();
			ActivateWorkersHUD(island);

			workersPanelAnimator.SetTrigger("MovePrevious");
			SoundManager.instance.PlaySoundEffect("Play_TransitionIslands_toLeft");
		}
	}

	private void ActivateWorkersHUD(IdleIsland idleIsland)
	{
		// Coming-soon islands only get their name text, queued with 0.4. Other islands close the
		// workers queued with 0, then reopen the panel for the current slider page queued with
		// 0.5.
		MethodSequencer sequencer = new MethodSequencer();
		
		if (idleIsland.isComingSoon)
		{
			sequencer.AddToQueue<string>(idleWorkersHandler.SetIslandNameText, "islandNames_comingSoon", 0.4f);
		}
		else
		{
			int sliderIndex = idleScrollManager.GetCurrentSliderPage();

			sequencer.AddToQueue(idleWorkersHandler.CloseWorkers, 0.0f);
			
			// Unlocked islands that are not the current one pass their stored count from
			// WorkersPerIslands; locked islands and the current one pass -1.
			if(!idleIsland.isLocked && !idleIsland.isCurrentIsland)
			{
				int workersPerPreviousIslands = app.model.IslandsIdleModel.WorkersPerIslands[sliderIndex];
				sequencer.AddToQueue(idleWorkersHandler.OpenIdleWorkerPanel, sliderIndex, workersPerPreviousIslands, 0.5f);
			}
			else
			{//Island closed or current
				sequencer.AddToQueue(idleWorkersHandler.OpenIdleWorkerPanel, sliderIndex, -1, 0.5f);
			}
		}
		
		sequencer.StartSequence(this);
	}

	public void UpdateIdlePiggyValue(double value)
	{
		// While rescuing, values are dropped so that only Co_ResetSliders moves the gold image.
		if (!isRescuing)
		{
			if (!IsIdleLocked())
			{
				piggyText.text = NumberFormatter.ToFormattedString(value);
				SetGoldPosition();
				CheckButtonActive();
			}
			else
			{
				piggyText.text = string.Empty;
			}
		}
	}

	public int GetCurrentActiveWorkersOnIsland()
	{
		// The current slider page also serves as the index into WorkersPerIslands.
		int islandIndex = idleScrollManager.GetCurrentSliderPage();
		return app.model.IslandsIdleModel.WorkersPerIslands[islandIndex];
	}

	public void WorkerBought()
	{
		int currentActiveWorkers = GetCurrentActiveWorkersOnIsland();

		idleWorkersHandler.ActivateHUD(currentActiveWorkers);

		foreach (IdleWorker worker in idleWorkersHandler.workers)
		{
			worker.EnableCoinFX(true);
		}

		// Activating the star to announce the next cost of producers. 
		this.ExecuteDelayed(idleWorkersHandler.buyWorkersHUDHandler.SpawnStar, 0.75f);
		// The star sound is scheduled 0.05 seconds before the star appears.
		this.ExecuteDelayed<string>(SoundManager.instance.PlaySoundEffect, "Build_SpawnStar", 0.7f);

		idleWorkersHandler.SpawnWorkerFX(currentActiveWorkers);
	}

	public void SetPiggyMaxValueText()
	{
		if (!IsIdleLocked())
		{
			string maxValueText = NumberFormatter.ToFormattedString((double)app.model.IslandsIdleModel.GetTotalPiggyBankLimit());
			// The total bank limit is shown after the localized map_max text.
			piggyMaxValueText.text = Localization.Instance.GetText("map_max") + maxValueText;
		}
		else
		{
			piggyMaxValueText.text = string.Empty;
		}
	}

	public void SetPiggyDailyTotalValueText()
	{
		if (!IsIdleLocked())
		{
			string dailyTotalValueText = NumberFormatter.ToFormattedString(IslandsIdleUtils.GetTotalGoldGeneratedPerDay());
			// Shown as the formatted daily total, a slash and the localized map_day text.
			piggyDailyTotalValueText.text = dailyTotalValueText + "/" + Localization.Instance.GetText("map_day");
		}
		else
		{
			piggyDailyTotalValueText.text = string.Empty;
		}
	}

	public void RescuePiggyBank()
	{
		app.Notify("collect.piggy.bank", null);
		
		isRescuing = true;
		// The claim button is disabled at once and stays disabled until CheckButtonActive runs
		// again.
		claimButton.interactable = false;

		moneyCatSpine.Initialize(false);
		// The cat plays activate once and then loops idle.
		moneyCatSpine.AnimationState.SetAnimation(0, "activate", false);
		moneyCatSpine.AnimationState.AddAnimation(0, "idle", true, 0.0f);

		SoundManager.instance.PlaySoundEffect("Play_Claim_Gold");
	}

	public void ResetAfterRescue()
	{
		int sliderIndex = idleScrollManager.GetCurrentSliderPage();
		
		// Only pages below the unlocked island number get their worker slots repopulated before
		// the gold slides down.
		if (sliderIndex < currentUnlockedIslandNumber)
		{
			int workersOnIsland = app.model.IslandsIdleModel.WorkersPerIslands[sliderIndex];
			idleWorkersHandler.PopulateHUDSlots(workersOnIsland);
		}
		
		StartCoroutine(Co_ResetSliders());
	}

	public void HideHUDSOnComplete()
	{
		idleWorkersHandler.gameObject.Deactivate();
		moneyCatSpine.gameObject.Deactivate();
		bottomHUDs.Deactivate();

		goldScale.gameObject.Deactivate();
		goldImage.transform.parent.gameObject.Deactivate();
	}

	public void RestoreHUDSAfterComplete()
	{
		bottomHUDs.Activate();
		idleWorkersHandler.gameObject.Activate();
		moneyCatSpine.gameObject.Activate();
		goldScale.gameObject.Activate();
		goldImage.transform.parent.gameObject.Activate();
		// The scroll is destroyed once the hidden HUD parts are visible again, and the lock image
		// is hidden.
		idleScrollManager.DestroyScroll();
		lockerImage.gameObject.Deactivate();
	}

	public void ActivateNextIsland()
	{
		idleScrollManager.ActivateNextIsland();
		currentUnlockedIslandNumber = app.model.IslandsModel.PlayerIsland.IslandNumber;
		
		// The name text for the newly unlocked island is set 0.8 seconds later.
		this.ExecuteDelayed<int>(idleWorkersHandler.SetIslandNameText, currentUnlockedIslandNumber, 0.8f);
	}
	
	public void SetGoldPosition()
	{
		float currentFraction = GetPiggyBankCurrentFraction();

		// A fraction of 0 puts the gold at goldFinalPosition and 1 puts it at 0. InverseLerp
		// clamps, so an over-full bank stays at 0.
		float yPos = Mathf.Lerp(goldFinalPosition, 0, currentFraction);

		goldImage.transform.localPosition = Vector3.up * yPos;
	}

	private void InitiateButtonsAndTexts()
	{
		UpdateIdlePiggyValue(app.model.IslandsIdleModel.PiggyBankAmount);
		SetPiggyMaxValueText();
		SetPiggyDailyTotalValueText();
		CheckButtonActive();
		SetGoldPosition();
		idleWorkersHandler.CloseWorkers();
	}

	private void CheckButtonActive()
	{
		if (!IsIdleLocked())
		{
			piggyText.transform.parent.gameObject.Activate();

			// Claiming needs the bank at 10% or more of its limit and at least one unlocked
			// island. Example: 900 of 10000 gives 0.09, so the button stays disabled.
			bool canRescuePiggyBank = GetPiggyBankCurrentFraction() >= 0.1f && currentUnlockedIslandNumber > 0f;
			claimButton.interactable = canRescuePiggyBank;
		}
		else
		{
			claimButton.interactable = false;
			lockerImage.gameObject.Activate();
			piggyText.transform.parent.gameObject.Deactivate();
		}
	}

	private void InitiateSlider()
	{
		if (!IsIdleLocked())
		{
			piggyValueSlider.maxValue = app.model.IslandsIdleModel.GetTotalPiggyBankLimit();
		}
		else
		{
			piggyValueSlider.value = piggyValueSlider.maxValue;
			lockerImage.gameObject.SetActive(true);
		}
	}

	private IEnumerator Co_ResetSliders()
	{
		float _timer = 0.0f;
		float _totalTime = 1.0f;

		float _sliderCurrentValue = piggyValueSlider.value;

		float _speed = 1.5f;
		float _fraction =  GetPiggyBankCurrentFraction();

		// The slide starts where SetGoldPosition would place the gold for the current fraction.
		float _goldCurrentPosition = Mathf.Lerp(goldFinalPosition, 0, _fraction);

		coinParticles.Play();

		while (_timer < _totalTime)
		{
			// The timer advances at (1.5 - fraction) per second, so a fuller bank slides more
			// slowly. Full takes about 2 seconds and empty about 0.67 seconds. Lerp clamps, so
			// overshooting 1 on the last frame is harmless.
			_timer +=  Time.deltaTime * (_speed - _fraction);
			float _newYPos = Mathf.Lerp(_goldCurrentPosition, goldFinalPosition, _timer);
			goldImage.transform.localPosition = Vector3.up * _newYPos;
			yield return null;
		}

		coinParticles.Stop();

		// Clearing the flag only after the slide lets UpdateIdlePiggyValue resume.
		isRescuing = false;

		yield return null;
	}

	private float GetPiggyBankCurrentFraction()
	{
		float currentValue = (float)app.model.IslandsIdleModel.PiggyBankAmount;
		float limit = (float)app.model.IslandsIdleModel.GetTotalPiggyBankLimit();
		
		// InverseLerp returns 0 when the limit is 0, and clamps values above the limit to 1.
		return Mathf.InverseLerp(0, limit, currentValue);
	}

	private void SetupIdleTutorial()
	{
		IdleTutorialManager idleTutPrefab = Asset.Load<IdleTutorialManager>("Tutorial/pnlIdleTutorialMessages");
		// Parented under this object, keeping the prefab's local transform values.
		IdleTutorialManager idleTut = Instantiate(idleTutPrefab, this.gameObject.transform, false);
		idleTut.StartIdleTutorial();
	}

	private bool IsIdleLocked()
	{
		// Idle stays locked only while the player is below the IdleWorkers island and nothing
		// produces gold.
		return app.model.IslandsModel.PlayerIsland.IslandNumber < Constants.UnlockIslandRequirement.IdleWorkers && IslandsIdleUtils.GetTotalGoldGeneratedPerSecond() <= 0;
	}
}
