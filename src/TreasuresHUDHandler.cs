using System;
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Treasure screen: the key timer, the keys ready to claim with their claim button, the keys in
/// the wallet and the chest slots, which open with keys. The key timer itself runs in
/// TreasuresController (SetupKeyTimer), which calls this HUD while it is shown.
/// </summary>
public class TreasuresHUDHandler : MVCElement
{
	public TextMeshProUGUI keyTimerText;
	public TextMeshProUGUI keyToClaimCountText;
	public TextMeshProUGUI keyCountText;
	// The claim button; claimed keys are made under it and fly from keysReadyFX (KeyMovementBehaviour).
	public Transform keyClaimButton;
	public GameObject keysReadyFX;
	public SkeletonGraphic turtleSpine;
	public List<ChestSlotView> chestSlots;

	[HideInInspector] public bool isFirstTime;

	/// <summary>
	/// The treasure button of the menu. The first time, the treasure tutorial starts; it fills the
	/// key timer, so it runs before the texts are set and the key timer restarts
	/// ("start.key.counter"; SetupKeyTimer shows the timer while keys are crafting).
	/// </summary>
	public void OpenTreasureScreen()
	{
		gameObject.Activate();

		if (isFirstTime)
		{
			isFirstTime = false;
			SetupTreasureTutorial();
		}

		UpdateAllTexts();
		app.InGamePlayNotify("start.key.counter");
	}

	public void UpdateAllTexts()
	{
		UpdateKeyTimerText();
		UpdateKeyToClaimCountText();
		UpdateClaimKeyButton();
		InventoryManager.instance.GetResource(DBData.UserResources.Keys, (double keys) => {
			UpdateKeys(keys);
		}, true);
	}

	public void ShowTimer()
	{
		keyTimerText.gameObject.Activate();
		UpdateKeyTimerText();
	}

	/// <summary>
	/// Shows the time left for the next key as mm:ss, e.g. 600 s to craft with 1500 stored gives
	/// "05:00". With every key crafted (the stored time at its limit) the timer is hidden.
	/// </summary>
	public void UpdateKeyTimerText()
	{
		if (app.model.TreasuresModel.SecondsToKey >= app.model.TreasuresModel.TotalSecondsLimit)
		{
			keyTimerText.gameObject.Deactivate();
			return;
		}

		TimeSpan time = TimeSpan.FromSeconds(app.model.TreasuresModel.SecondsToNextKey);
		keyTimerText.text = string.Format("{0:D2}:{1:D2}", (int)time.TotalMinutes, time.Seconds);
	}

	public void UpdateKeyToClaimCountText()
	{
		keyToClaimCountText.text = app.model.TreasuresModel.KeysAvailable.ToString();
	}

	/// <summary>
	/// Called as each claimed key lands (KeyMovementBehaviour passes 1). The count shown is the
	/// wallet's, which already holds the claimed keys (TreasuresUtils.TransferKeysFromCollectionToWallet),
	/// so it is right whatever the number claimed, while CollectKey flies at most two keys.
	/// </summary>
	public void UpdateKeyCountText(int keysLanded)
	{
		InventoryManager.instance.GetResource(DBData.UserResources.Keys, (double keys) => {
			UpdateKeys(keys);
		}, true);
	}

	public void ActivateClaimKeyButton()
	{
		keyClaimButton.GetComponent<Button>().interactable = true;
		keysReadyFX.Activate();
	}

	public void DeactivateClaimKeyButton()
	{
		keyClaimButton.GetComponent<Button>().interactable = false;
		keysReadyFX.Deactivate();
	}

	// The turtle's animation names are this HUD's own; its skeleton is scene art, not in the sources.
	public void PlayTurtleKeyDone()
	{
		turtleSpine.AnimationState.SetAnimation(0, "key_done", false);
		turtleSpine.AnimationState.AddAnimation(0, "idle", true, 0f);
	}

	public void PlayTurtleLastKeyDone()
	{
		turtleSpine.AnimationState.SetAnimation(0, "last_key_done", false);
		turtleSpine.AnimationState.AddAnimation(0, "idle", true, 0f);
	}

	/// <summary>
	/// Called when the extra-card video ends over the treasure screen: the turtle's looping sound
	/// stops and the turtle starts its idle animation again.
	/// </summary>
	public void ResetAnimationSound()
	{
		SoundManager.instance.StopLoopingFX("Play_Turtle_Sleeping");
		turtleSpine.AnimationState.SetAnimation(0, "idle", true);
	}

	/// <summary>
	/// The claim button. TreasuresController.CollectKey moves the keys to the wallet and restarts
	/// the timer; the count and the button follow at once.
	/// </summary>
	public void ClaimKeys()
	{
		app.InGamePlayNotify("collect.key");
		UpdateKeyToClaimCountText();
		UpdateClaimKeyButton();
	}

	/// <summary>
	/// A chest slot's button. The screen hides while the chest popup opens the chest (with keys, or
	/// gems for the missing keys); TreasuresController shows it again when the popup closes.
	/// </summary>
	public void BuyChest(int slotIndex)
	{
		List<IChest> chests = new List<IChest>() { new RegularChest(app.model.TreasuresModel.ChestSlots[slotIndex]) };
		gameObject.Deactivate();
		app.InGamePlayNotify("win.chest.from.treasure.screen", null, chests);
	}

	// The same rule as the key timer's tick: claimable once one key's time is stored.
	private void UpdateClaimKeyButton()
	{
		if (app.model.TreasuresModel.SecondsToKey >= app.model.TreasuresModel.SecondsToCraftKey)
			ActivateClaimKeyButton();
		else
			DeactivateClaimKeyButton();
	}

	private void UpdateKeys(double keys)
	{
		keyCountText.text = ((int)keys).ToString();
		for (int i = 0; i < chestSlots.Count; i++)
		{
			if (i < app.model.TreasuresModel.ChestSlots.Count)
				chestSlots[i].SetupChest(new RegularChest(app.model.TreasuresModel.ChestSlots[i]), keys);
			else
				chestSlots[i].EmptyChest();
		}
	}

	// The prefab path follows the other screens' tutorials ("Tutorial/pnl..."); the prefab is not in the sources.
	private void SetupTreasureTutorial()
	{
		TreasureTutorialManager treasureTutPrefab = Asset.Load<TreasureTutorialManager>("Tutorial/pnlTreasureTutorial");
		TreasureTutorialManager treasureTut = Instantiate(treasureTutPrefab, this.gameObject.transform, false);
		treasureTut.StartTreasureTutorial();
	}
}
