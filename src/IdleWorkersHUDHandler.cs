/*
 * Drives the idle-worker overlay for one island. Opening shows the panel and the island name. When
 * a worker count of zero or more is given, it also places the panel at the anchor for the current
 * scroll page, fills the slot icons and activates the workers. It then shows the daily gold text.
 * A second pair of methods hides and restores this HUD around the buy-worker panel. Several
 * methods read the current scroll page from the workers HUD's scroll manager.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IdleWorkersHUDHandler : MVCElement {
	public List<Image> slotsImages;
	public TextMeshProUGUI islandNameText;
	public TextMeshProUGUI dailyValueText;
	public Button openButton;
	public Sprite populatedSlotImage;
	public Sprite emptySlotImage;
	public GameObject amountHUD;
	public GameObject workersPanel;
	public List<IdleWorker> workers;
	public BuyWorkerHUDHandler buyWorkersHUDHandler;
	public List<Vector2> workersAnchor;

	/// <summary>
	/// A workersOnIsland of -1 means that only the panel and the name are shown, and the slot HUD
	/// is left untouched.
	/// </summary>
	public void OpenIdleWorkerPanel(int islandNumber, int workersOnIsland = -1) {

		// Before the idle-worker unlock island, the slots stay hidden unless some gold is already
		// being generated per second.
		if ( app.model.IslandsModel.PlayerIsland.IslandNumber < Constants.UnlockIslandRequirement.IdleWorkers && IslandsIdleUtils.GetTotalGoldGeneratedPerSecond() <= 0 ) {
			workersOnIsland = -1;
		}

		gameObject.Activate();
		amountHUD.Deactivate();
		workersPanel.Activate();

		if (workersOnIsland >= 0) {
			ActivateHUD(workersOnIsland);
		}

		SetIslandNameText(islandNumber);
	}

	/// <summary>
	/// Closes the buy-worker panel when it is open, so it does not stay behind while this HUD is
	/// hidden.
	/// </summary>
	void OnDisable() {
		if (buyWorkersHUDHandler.gameObject.activeSelf)
			buyWorkersHUDHandler.CloseBuyWorkersPanel();
	}

	public void CloseWorkers() {
		foreach (IdleWorker worker in workers) {
			worker.gameObject.Deactivate();
		}
	}

	public void ActivateHUD(int workersOnIsland) {
		int currentIslandPage = app.hudManager.screenNavigationHandler.workersHUDHandler.idleScrollManager.GetCurrentSliderPage();
		// Pages with no entry in workersAnchor keep the panel's current position.
		if ( currentIslandPage < workersAnchor.Count ) {
			AdjustWorkerPanelPosition(workersAnchor[currentIslandPage]);
		}
		PopulateHUDSlots(workersOnIsland);
		SetDailyText();
		amountHUD.Activate();
	}

	public void DeactivateHUD() {
		amountHUD.Deactivate();
		gameObject.Deactivate();
	}

	/// <summary>
	/// Pairs with BackFromBuyWorkerHUD, which turns the coin effects and the amount HUD back on.
	/// </summary>
	public void GoToBuyWorkerHUD() {
		foreach (IdleWorker worker in workers) {
			worker.EnableCoinFX(false);
		}
		amountHUD.Deactivate();
		buyWorkersHUDHandler.InitiateBuyWorkerHUD();
		SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
	}

	private void SetDailyText() {
		int currentIslandPage = app.hudManager.screenNavigationHandler.workersHUDHandler.idleScrollManager.GetCurrentSliderPage();
		string dailygold = NumberFormatter.ToFormattedString(IslandsIdleUtils.GetTotalGoldGeneratedPerDayWithIsland(currentIslandPage),false);
		dailyValueText.text = dailygold+"/"+Localization.Instance.GetText("dia");
	}

	public void BackFromBuyWorkerHUD() {
		amountHUD.Activate();
		foreach (IdleWorker worker in workers) {
			worker.EnableCoinFX(true);
		}
		buyWorkersHUDHandler.CloseBuyWorkersPanel();
	}

	/// <summary>
	/// Slots and workers share the same index, so the workers list needs at least as many entries
	/// as there are slots. For example, with five slots and two workers, slots 0 and 1 are filled
	/// and workers 2 to 4 are hidden.
	/// </summary>
	public void PopulateHUDSlots(int workersOnIsland) {
		for (int i = 0; i < slotsImages.Count; i++) {
			if ( i < workersOnIsland ) {
				slotsImages[i].sprite = populatedSlotImage;
				workers[i].index = i;
				workers[i].ActivateWorker();
			} else {
				slotsImages[i].sprite = emptySlotImage;
				workers[i].gameObject.Deactivate();
			}
		}
	}

	public void SetIslandNameText(int islandNumber) {
		SetIslandNameText("islandNames_" + islandNumber);
	}

	public void SetIslandNameText(string _islandNameKey) {
		islandNameText.text = Localization.Instance.GetText(_islandNameKey);
	}

	/// <summary>
	/// workerNumber counts from 1. For example, 1 plays the spawn effect on workers[0].
	/// </summary>
	public void SpawnWorkerFX(int workerNumber) {
		ParticleSystem workerSpawnParticles = workers[workerNumber-1].transform.Find("Fx_WorkerSpawn").GetComponent<ParticleSystem>();
		workerSpawnParticles.Play();
	}

	/// <summary>
	/// Moves the island's own worker anchor to the given local offset. It then copies that anchor's
	/// world position onto the panel, so the panel follows the island on the current page.
	/// </summary>
	public void AdjustWorkerPanelPosition(Vector3 localPosition) {
		int currentIslandPage = app.hudManager.screenNavigationHandler.workersHUDHandler.idleScrollManager.GetCurrentSliderPage();
		IdleIsland currentIsland = app.hudManager.screenNavigationHandler.workersHUDHandler.idleScrollManager.scrollItems[currentIslandPage].GetComponent<IdleIsland>();
		currentIsland.workersAnchor.localPosition = localPosition;
		workersPanel.transform.position = currentIsland.workersAnchor.position;
	}
}
