/*
 * Tracks guesses in the mystery-chest mini game. A row of slot images is advanced by currentSlot.
 * On start, the HUD marks the wrong tries already stored in the island model and shows the
 * island's reward chest. A right guess runs a sequenced evolve animation that swaps the chest to
 * the next chest type.
 */
using Spine.Unity;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MysteryGuessHUD : MVCElement {
	public List<Image> slots;
	public Sprite emptyGuess;
	public Sprite rightGuess;
	public Sprite wrongGuess;
	public TextMeshProUGUI findMystery;
	public TextMeshProUGUI mysteryFound;
	public TextMeshProUGUI mysteryNotFound;
	public SkeletonAnimation chestSpine;
	/// <summary>
	/// Index of the next slot to mark. It is advanced by each guess and by PopulateMysteryHUD, and
	/// reset to 0 only by DeactivateHUD.
	/// </summary>
	private int currentSlot;


	public void StartMysteryHUD() {
		mysteryFound.gameObject.Deactivate();
		mysteryNotFound.gameObject.Deactivate();
		findMystery.gameObject.Activate();
		SetInitialChestSpineSkin();
		chestSpine.gameObject.Activate();
		gameObject.Activate();
		// PopulateMysteryHUD adds to currentSlot, so DeactivateHUD must have reset it first.
		// Otherwise the marks land past the stored tries.
		PopulateMysteryHUD();
	}

	protected void OnEnable() {
	}

	protected void OnDisable() {
		mysteryFound.gameObject.Deactivate();
		mysteryNotFound.gameObject.Deactivate();
		findMystery.gameObject.Deactivate();
		chestSpine.gameObject.Deactivate();
	}

	public void WrongGuess() {
		slots[currentSlot].sprite = wrongGuess;
		SoundManager.instance.PlaySoundEffect("Play_ChoiceError");
		currentSlot++;
	}

	public void RightGuess() {
		SoundManager.instance.PlaySoundEffect("Play_ChoiceCorrect");
		// Queues the evolve animation, the effect, the skin change (given 1.56f) and the upgrade
		// sound. The queue is run on the application object.
		MethodSequencer ms = new MethodSequencer();
		ms.AddToQueue(this.SetAnimationEvolve);
		ms.AddToQueue(PlayEvolveFX);
		ms.AddToQueue(EvolveChestSkin, 1.56f);
		ms.AddToQueue(()=> SoundManager.instance.PlaySoundEffect("Play_ChestUpgrade"));
		ms.StartSequence(MVCApplication.instance);

		findMystery.gameObject.Deactivate();
		mysteryFound.gameObject.Activate();

		slots[currentSlot].sprite = rightGuess;
		currentSlot+=1;
	}

	private void SetAnimationEvolve() {
		chestSpine.AnimationState.SetAnimation(0, "evolve_full", false);
	}

	public void DeactivateHUD() {
		for (int i = 0; i < slots.Count; i++) {
			slots[i].sprite = emptyGuess;
		}
		currentSlot = 0;
	}

	public void SetInitialChestSpineSkin() {
		SetChestSkin((Chest) app.model.IslandsModel.IslandChestReward[app.model.IslandsModel.PlayerIsland.IslandNumber]);
	}

	public void EvolveChestSkin() {
		// The cast applies before the +1, so the result is the chest type one step above the
		// island's reward. For example, a reward value of 2 gives Chest value 3.
		Chest chestType = (Chest) app.model.IslandsModel.IslandChestReward[app.model.IslandsModel.PlayerIsland.IslandNumber]+1;
		GetChestUtils.SetChestSkin(new RegularChest(chestType), chestSpine);
		chestSpine.AnimationState.SetAnimation(0, "evolve_full", false);
		// Advances the new skin 1.56 seconds into "evolve_full", so it picks up where the
		// animation with the old skin left off.
		chestSpine.Update(1.56f);
	}

	public void SetChestSkin(Chest chestType) {
		chestSpine.Initialize(false);
		GetChestUtils.SetChestSkin(new RegularChest(chestType), chestSpine);
		chestSpine.AnimationState.SetAnimation(0, "openable", true);
		// Update(0) applies the new pose at once, so the chest does not show its default pose for
		// a frame.
		chestSpine.Update(0);
	}

	void PlayEvolveFX() {
		ExtensionMethods.Activate(MonoBehaviour.Instantiate(Asset.Load<GameObject>("FX/Cards/Resources/Fx_ChestEvolve"), chestSpine.transform));
	}

	private void PopulateMysteryHUD() {
		int guessTries = app.model.IslandsModel.IslandCompleteGuessTries;
		// For example, with 2 stored tries, slots 0 and 1 show as wrong and currentSlot becomes 2,
		// counting from 0.
		for (int i = 0; i < guessTries; i++) {
			slots[i].sprite = wrongGuess;
			currentSlot+=1;
		}
	}
}
