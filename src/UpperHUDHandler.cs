/*
 * Keeps the top HUD's counters, shield icons and slice-upgrade state in step with the inventory.
 * Gold and gems animate from the number currently shown, parsed back from the text, to the new
 * value. They use one coroutine each, and a new update stops the running one first. The
 * wheel-upgrade flow depends on order. UpdateSliceUpgradeButtonValue sets hasUpgrade, and
 * CheckIfUpgradable then reads it. CheckIfUpgradable either runs and clears its stored callback or
 * leaves it pending while the upgrade button is shown.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpperHUDHandler : MVCElement {
	public GameObject attackSelectionPanel;
	public UIMovementAnimator mainGameplayStats;
	public List<Image> shieldsImage;
	public Sprite shieldFilledImage, shieldEmptyImage;
	public TextMeshProUGUI money,stars,spins,gems;
	public Button[] shopButtons;
	public Button sliceUpgradeButton;
	public GameObject upgradeButtonFrame;
	public GameObject starEndPosition;
	Coroutine m_goldRoutine;
	Coroutine m_gemRoutine;
	/// <summary>
	/// Callback stored across CheckIfUpgradable calls. It is cleared after it runs, so it fires at
	/// most once.
	/// </summary>
	Action wheelUpgradeCB = null;
	private int showingShields;
	/// <summary>
	/// Set only by UpdateSliceUpgradeButtonValue, and read by CheckIfUpgradable.
	/// </summary>
	private bool hasUpgrade;

	public void UpdateGems ( double gemsAmount = 0 ) {
		InventoryManager.instance.GetResource( DBData.UserResources.Gems , DActionExtension.addAction<double>(this, new Action<double> (( gemsValue ) => {
			if ( isActiveAndEnabled ) {
				double previousGemAmount = NumberFormatter.FromFormattedString(gems.text);
				if ( m_gemRoutine != null ) { StopCoroutine(m_gemRoutine); }
				// A positive gemsAmount sets the target to the shown value plus that amount,
				// instead of the inventory value. For example, 100 shown plus 20 gives 120.
				if (gemsAmount >0)
				{
					gemsValue = previousGemAmount + gemsAmount;
				}
				// The target is cast to int, which drops any fraction.
				m_gemRoutine = StartCoroutine( InventoryManager.instance.ValueIncreaser( new TextMeshProUGUI[] { gems },previousGemAmount,(int)gemsValue));
			}
			else {
				// A coroutine cannot be started on an inactive object, so the text is set
				// directly.
				gems.text = NumberFormatter.ToFormattedString(gemsValue,false);
			}
		})), true);
	}

	public void UpdateGold(float delay = 0f){
		InventoryManager.instance.GetResource(DBData.UserResources.Cash, DActionExtension.addAction<double>(this, new Action<double>( (cashValue) => {
			this.ExecuteDelayed(UpdateCoins, cashValue, delay);
		 })), true);
	}

	/// <summary>
	/// Skips the inventory lookup and animates to cashValue after delay seconds.
	/// </summary>
	public void UpdateGold(double cashValue, int delay = 0) {
		this.ExecuteDelayed(UpdateCoins, cashValue, delay);
	}

	public void UpdateSpins() {
		app.view.rouletteView.UpdateSpinsValueHUD();
	}

	public void UpdateShield(bool isLosing = false) {
		InventoryManager.instance.GetResource(DBData.UserResources.Shields, DActionExtension.addAction<double>(this, new Action<double>( (shieldsValue) => {
			UpdateShields((int) shieldsValue, 0f, isLosing);
		 })), true);
	}
	public void UpdateStars() {
		InventoryManager.instance.GetResource(DBData.UserResources.Exp, DActionExtension.addAction<double>(this, new Action<double>( (starsValue) => {
			stars.text = ((int)starsValue).ToString();
		 })), true);
	 }

	public void UpdateMainTexts(double goldValue = 0, double gemsValue = 0) {
		// The 0f literal selects the overload that fetches cash from the inventory. Otherwise the
		// gold is the shown amount plus goldValue, for example 500 + 50 = 550.
		if (goldValue == 0) {
			UpdateGold(0f);
		}
		else {
			double actMoney = NumberFormatter.FromFormattedString(money.text);
			UpdateGold(actMoney+goldValue);
		}

		UpdateSpins();
		UpdateStars();
		UpdateShield();
		UpdateGems(gemsValue);
	}

	void UpdateCoins (double value) {
		// While inactive, the gold text is left unchanged.
		if (isActiveAndEnabled) {
			double previousGoldAmount = NumberFormatter.FromFormattedString(money.text);
			if ( m_goldRoutine != null ) { StopCoroutine(m_goldRoutine); }
			app.controller.IslandController.CheckIfHaveEnoughFunds();
			m_goldRoutine = StartCoroutine(InventoryManager.instance.ValueIncreaser(new TextMeshProUGUI[] { money },previousGoldAmount,(int)value));
		}
	}

	public void ToggleAllHUDActive() {
		gameObject.SetActive(!gameObject.activeInHierarchy);
	}

	public void CheckIfUpgradable( bool isStartup = false, System.Action upgradeCB = null ) {
		if ( upgradeCB != null ) {
			wheelUpgradeCB = upgradeCB;
		}
		
		// Outside default roulette gameplay, no upgrade prompt is shown, and any pending callback
		// runs at once.
		if ( app.gameStatus != GameStatus.GAMEPLAY_DEFAULT || FlowManager.CurrentScreen != FlowManager.screen.Roulette.ToString() ) {
			if ( wheelUpgradeCB != null ) {
				wheelUpgradeCB();
				wheelUpgradeCB = null;
			}
			return;
		}

		if ( app.NeedStartup() && !isStartup ) {
			if ( wheelUpgradeCB != null ) {
				wheelUpgradeCB();
				wheelUpgradeCB = null;
			}
		}else{
			// Touches stay disabled and the callback stays pending. The upgrade button is toggled
			// after 1.5 seconds.
			if ( hasUpgrade ) {
				app.hudManager.interactionManager.DisableAllTouches();
				sliceUpgradeButton.interactable = true;
				this.ExecuteDelayed(() => { app.hudManager.screenNavigationHandler.rouletteHUDHandler.ToggleUpgradeButton(hasUpgrade); }, 1.5f);
			}else {
				if ( wheelUpgradeCB != null ) {
					wheelUpgradeCB();
					wheelUpgradeCB = null;
				}
				app.hudManager.screenNavigationHandler.rouletteHUDHandler.ToggleUpgradeButton(hasUpgrade);
			}
		}
	}

	public void UpdateSliceUpgradeButtonValue( Action updateCB = null ) {
		InventoryManager.instance.GetResource( DBData.UserResources.CRouletteUpgrade, ( double value ) => {
			sliceUpgradeButton.SetButtonText( value.ToString() );

			if (app.hudManager.screenNavigationHandler.currentGameplayScreenSection == GameplayScreenSection.Lower &&
				app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Roulette) {
				// An upgrade requires a next level. For example, level 2 with four upgrades gives
				// 3 < 4, which is true. Level 3 gives 4 < 4, which is false.
				if (value > 0 && app.model.RouletteModel.rouletteUpgradeLevel+1 < app.model.RouletteModel.wheelUpgradeOrder.Count ) {
					hasUpgrade = true;
				}else {
					hasUpgrade = false;
				}
			}else {
				hasUpgrade = false;
			}

			if (updateCB != null) {
				updateCB();
			}
		});
	}
    public void DeactivateMain() {
        mainGameplayStats.StartUIMovement();
    }

	public void MoveAttackHUD() {
		mainGameplayStats.StartUIMovement();
		attackSelectionPanel.GetComponent<UIMovementAnimator>().StartUIMovement();
	}
	#region SHIELD CODE
	/// <summary>
	/// Caps the display at three shields, so a count of 5 shows three filled icons.
	/// </summary>
	private void UpdateShields(int amount, float delay = 0f, bool isLosing = false){
		showingShields = Mathf.Min(amount,3);

		for(int i = 0; i < shieldsImage.Count; i++){
			if(i < showingShields){
				var shieldImage = shieldsImage[i];
				// Filled sprites are applied after the delay. Empty ones are set at once.
				this.ExecuteDelayed(SetShieldFilledSprite, shieldImage, delay);
			}else
				shieldsImage[i].sprite = shieldEmptyImage;
		}

		if(isLosing){
			// Plays the effect for the slot just lost. For example, one shield left plays
			// "LoseShield2".
			app.hudManager.sceneFXManager.PlayFXOnScene("LoseShield"+(showingShields+1).ToString());
		}
	}

	/// <summary>
	/// Fills the next icon and returns true. At three shields it plays the full effect and returns
	/// false.
	/// </summary>
	public bool ShowNextShield(){
		if(showingShields < 3)
		{
			showingShields++;
			shieldsImage[showingShields-1].sprite = shieldFilledImage;
			app.hudManager.upperHUDHandler.PlayShieldFXDueAmount(showingShields);
			return true;
		}else{
			app.hudManager.sceneFXManager.PlayFX("ShieldFull");
			return false;
		}
	}

	/// <summary>
	/// Expects at least three shield images.
	/// </summary>
	public void DisableShieldImages() {
		for (int i = 0; i < 3; i++) {
			shieldsImage[i].gameObject.Deactivate();
		}
	}

	public void EnableShieldImages() {
		for (int i = 0; i < 3; i++) {
			shieldsImage[i].gameObject.Activate();
		}
	}

	private void SetShieldFilledSprite (Image shieldImage) {
		shieldImage.sprite = shieldFilledImage;
	}

	public void PlayShieldFXDueAmount(int shield){
		app.hudManager.sceneFXManager.PlayFXOnScene("GainShield"+shield.ToString());
	}
	#endregion

	/// <summary>
	/// Stops the gold and gem counter coroutines along with any others on this object.
	/// </summary>
	void OnDestroy() {
		StopAllCoroutines();
	}
}
