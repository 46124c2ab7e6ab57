/*
 * Runs the HUD for a guessing round in which the player picks one of the islands in
 * cashKingIslands, one of which is the cash king. ShowHUDAndButton fills the social panel and cash
 * texts and plays the show animations. SelectCashKingGuess resolves a pick: it credits the picked
 * island's money, reports quests and analytics, and queues reveal sounds, effects and HUD updates
 * on a MethodSequencer. The Easy Steal power-up rules out wrong islands. EliminateWrongIsland
 * spends one and moves app.gameStatus to a ONEOFF or TWOOFF status, and CheckForEasyStealUse reads
 * that status back to hide the same number of islands. ResetCashKing prepares the islands and
 * panel for the next round.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CashKingHUDHandler : NavigableHUD {
	public RectTransform centerTransform;

	/// <summary>
	/// Panel position recorded in Awake and on each show, and written back by ResetCashKing.
	/// </summary>
	private Vector3 initialTransform;

	public List<CashKingIsland> cashKingIslands;

	public SocialHUDHandler cashKingSocialHUD;
	public TextMeshProUGUI cashKingExtraCashText;

	public GameObject cashKingPnl;

	public Animator centerAnimator;
	public Animator scopeAnimator;
	public Animator infoAnimator;

	private void Awake() {
		initialTransform = objectRect.GetComponent<RectTransform>().localPosition;
	}

	public override void ShowHUDAndButton(bool canShow, string easeType) {
		cashKingSocialHUD.StartSocialPanel(SocialManager.instance.currentCashKing.SocialInfo, true);

		cashKingSocialHUD.userCash.text = NumberFormatter.ToFormattedString(SocialManager.instance.currentCashKing.Cash);

		cashKingExtraCashText.text = cashKingSocialHUD.userCash.text;

		Vector3 initialPosition = new Vector3(
			objectRect.localPosition.x,
			objectRect.localPosition.y,
			objectRect.localPosition.z
		);

		Vector3 finalPosition;

		if (canShow)
		{
			initialTransform = objectRect.GetComponent<RectTransform>().localPosition;

			initialPosition = new Vector3(
				objectRect.localPosition.x,
				objectRect.localPosition.y,
				objectRect.localPosition.z
			);
			
			finalPosition = Vector3.forward * -300;			
		}
		else {
			initialPosition = new Vector3(
				objectRect.localPosition.x,
				objectRect.localPosition.y,
				objectRect.localPosition.z
			);
			finalPosition = initialTransform;
		}

		// isEnabled follows canShow, but the panel is activated and the show triggers fire in both
		// cases.
		isEnabled = canShow;

		cashKingPnl.Activate();

		SetActiveCashKingButtons(true);
		
		centerAnimator.SetTrigger("show");
		scopeAnimator.SetTrigger("show");
		infoAnimator.SetTrigger("show");
	}

	public void DismissHUD() {
		cashKingPnl.Deactivate();
	}

	/// <summary>
	/// The scope plays "exitAnother" when another island follows and "exit" otherwise. Every
	/// island's info panel also exits, and the sky loop animation starts.
	/// </summary>
	public void MoveIslandToCamera(bool hasNextIsland) {

		if (hasNextIsland) {
			scopeAnimator.SetTrigger("exitAnother");
		}
		else
		{
			scopeAnimator.SetTrigger("exit");
		}
		
		centerAnimator.SetTrigger("exit");
		infoAnimator.SetTrigger("exit");

		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			cashKingIslands[i].socialInfoAnimator.SetTrigger("exit");
			
		}
		
		app.view.rouletteView.StartSkyLoopAnimation();
	}

	void CashKingkGo(Vector3 position) {
		objectRect.localPosition = position;
	}

	public void SetActiveCashKingButtons(bool active) {
		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			cashKingIslands[i].SetActiveButton(active);
		}
	}

	public void SetInteractiveCashKingButtons(bool active) {
		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			cashKingIslands[i].SetInteractiveButton(active);
		}
	}

	public void SetCashKingActions() {
		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			cashKingIslands[i].SetButtonAction();
		}
	}

	/// <summary>
	/// Queues the dummy action for the first three islands, with delays of 0.1, 0.2 and 0.2 passed
	/// to the sequencer, so the list needs at least three islands.
	/// </summary>
	public void ActivateDummyChooseButtons() {
		MethodSequencer sequencer = new MethodSequencer();

		sequencer.AddToQueue(cashKingIslands[0].SetButtonActionToDummy, 0.1f);
		sequencer.AddToQueue(cashKingIslands[1].SetButtonActionToDummy, 0.2f);
		sequencer.AddToQueue(cashKingIslands[2].SetButtonActionToDummy, 0.2f);
		sequencer.StartSequence(this);
	}

	public void SelectCashKingGuess(CashKingIsland cashKing) {

		// Disabled for the reveal; ResetCashKing turns it back on.
		app.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.GetComponent<Button>().interactable = false;

		app.controller.questController.EventProgress(QuestType.StealAction, QuestSources.Any, "Any", 1);
		SoundManager.instance.PlaySoundEffect(AudioNames.Steal_GuessAntecipation.ToString());

		MethodSequencer sequencer = new MethodSequencer();
		sequencer.AddToQueue(app.hudManager.powerUpHud.Dismiss, 0.0f);

		// Marks every island other than the pick as not selected, tells the animators the king's
		// number, and disables all island buttons so no second pick is taken.
		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			if (!cashKing.Equals(cashKingIslands[i])) {
				cashKingIslands[i].wasNotSelected = true;
			}

			if (cashKingIslands[i].isCashKing) {
				SetCashKing(cashKingIslands[i].number);
			}

			cashKingIslands[i].DisableButtonAction();
		}

		// isWrong and userPick are set before the pickClick trigger so the triggered transitions
		// can read them.
		centerAnimator.SetBool("isWrong", !cashKing.isCashKing);
		scopeAnimator.SetBool("isWrong", !cashKing.isCashKing);
		infoAnimator.SetBool("isWrong", !cashKing.isCashKing);

		centerAnimator.SetInteger("userPick", cashKing.number);
		scopeAnimator.SetInteger("userPick", cashKing.number);
		infoAnimator.SetInteger("userPick", cashKing.number);
		
		centerAnimator.SetTrigger("pickClick");
		scopeAnimator.SetTrigger("pickClick");
		infoAnimator.SetTrigger("pickClick");

		string alertCash = string.Empty;

		// Quest events are delayed by 3 seconds. The Easy Steal spend event fires only when
		// app.gameStatus is neither base steal status, as it is after EliminateWrongIsland has
		// advanced it.
		if (cashKing.isCashKing)
		{
			alertCash = "message_steal_getCashKing";

			this.ExecuteDelayed(()=> {
				app.controller.questController.EventProgress(QuestType.StealAction, QuestSources.CashKingHit, "Any",1);
			},3);

			if (app.gameStatus != GameStatus.GAMEPLAY_STEAL && app.gameStatus != GameStatus.GAMEPLAY_STEAL2 ) {
				this.ExecuteDelayed(() => {
					app.controller.questController.EventProgress(QuestType.SpendResource, QuestSources.CashKingHit, DBData.UserResources.CEasySteal.ToString(), 1);
				},3);
			}
		}
		else {
			alertCash = "message_steal_missCashKing";

			this.ExecuteDelayed(() => {
				app.controller.questController.EventProgress(QuestType.StealAction, QuestSources.CashKingMiss, "Any", 1);
			}, 3);
		}

		// The localized message is a format string whose {0} receives the island's formatted
		// money.
		string moneyText = string.Format(Localization.Instance.GetText(alertCash), NumberFormatter.ToFormattedString(cashKing.money));

		Dictionary<string, double> spentOrEconomized = new Dictionary<string, double>();
		Dictionary<string, double> obtained = new Dictionary<string, double>();

		// The picked island's money is recorded and credited whether the guess hit or missed.
		obtained.Add("EarnedCoinsOnIsland", cashKing.money);
		
		UserDB.SetAnalytics(spentOrEconomized,obtained, (analytics) => {

			app.model.UserModel.Analytics = analytics;
		});

		InventoryManager.instance.UpdateLocalResource(
			DBData.UserResources.Cash, cashKing.money,false,false);

		this.ExecuteDelayed(()=> {
			app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Steal, DBData.UserResources.Cash.ToString(), cashKing.money);
		}, 3);

		int cashKingIndex = cashKing.number;

		// With three islands: on a hit this list holds the two unselected islands in list order;
		// on a miss it holds the one unselected wrong island and then the pick. Index 1 therefore
		// exists in both cases and gets "showSecond" on a hit or "showLast" on a miss.
		List<CashKingIsland> islandsWrong = new List<CashKingIsland>();
		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			cashKingIslands[i].socialInfoAnimator.gameObject.Activate();
			if (cashKingIslands[i].wasNotSelected && !cashKingIslands[i].isCashKing) {
				islandsWrong.Add(cashKingIslands[i]);
			}
		}

		if (!cashKing.isCashKing)
		{
			islandsWrong.Add(cashKing);
		}

		// The first value sound is queued only if that island is active in the hierarchy.
		if (islandsWrong[0].gameObject.activeInHierarchy)
		{
			islandsWrong[0].socialInfoAnimator.SetTrigger("showFirst");
			sequencer.AddToQueue(SoundManager.instance.PlaySoundEffect, "Steal_ValueShowUp", 0.5f);
		}

		if (cashKing.isCashKing)
		{
			islandsWrong[1].socialInfoAnimator.SetTrigger("showSecond");
		}
		else
		{
			islandsWrong[1].socialInfoAnimator.SetTrigger("showLast");
		}

		if (islandsWrong[1].gameObject.activeInHierarchy)
		{
			sequencer.AddToQueue(SoundManager.instance.PlaySoundEffect, "Steal_ValueShowUp", 1.0f);
		}

		// A hit plays the correct sound, stops the anticipation loop and shows the found effect
		// with the pet animation; a miss plays the miss sound and the missed-coins effect instead.
		if (cashKing.isCashKing)
		{

			sequencer.AddToQueue(SoundManager.instance.PlaySoundEffect, AudioNames.Steal_GuessCorrectly.ToString(), 0.0f);
			sequencer.AddToQueue(SoundManager.instance.StopLoopingFX, AudioNames.Steal_GuessAntecipation.ToString(), 2.75f);
			sequencer.AddToQueue(ActivateCashKingFoundText, cashKing.transform, 1.5f);
		}
		else
		{
			sequencer.AddToQueue(SoundManager.instance.PlaySoundEffect, AudioNames.Steal_GuessIncorrectly.ToString(), 0.0f);
			sequencer.AddToQueue(SoundManager.instance.StopLoopingFX, AudioNames.Steal_GuessAntecipation.ToString(), 2.75f);
			sequencer.AddToQueue(PlayStealCoinMissFX, cashKing.transform, 1.5f);
		}

		sequencer.AddToQueue(SoundManager.instance.PlaySoundEffect, AudioNames.Play_WinCoinsBig.ToString(), 0.0f);

		// The stats movement, gold update and bottom message with moneyText follow the reveal in
		// the sequence.
		sequencer.AddToQueue(app.hudManager.upperHUDHandler.mainGameplayStats.StartUIMovement, 1.0f);

		sequencer.AddToQueue(app.hudManager.upperHUDHandler.UpdateGold, 2.5f, 0.0f);
		sequencer.AddToQueue(app.hudManager.popUpsHandler.BottomMessageBox.SetToCashKing, moneyText, 0.0f);
		sequencer.StartSequence(this);
	}

	public void SetCashKing(int cashKing) {
		centerAnimator.SetInteger("cashKing", cashKing);
		scopeAnimator.SetInteger("cashKing", cashKing);
		infoAnimator.SetInteger("cashKing", cashKing);
	}

	/// <summary>
	/// Restores each island, hides the panel and puts it back at the position recorded in
	/// initialTransform.
	/// </summary>
	public void ResetCashKing() {

		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			cashKingIslands[i].ResetCashKingIsland();
		}

		objectRect.gameObject.SetActive(false);
		objectRect.localPosition = initialTransform;

		app.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.GetComponent<Button>().interactable = true;
	}

	void ActivateCashKingFoundText(Transform fxPos) {

		app.view.petView.SetPetStealAnimation(fxPos.position);
		// The coin effect plays at the picked island's position, as the pet animation does.
		PlayStealCoinFX(fxPos);

		app.InGamePlayNotify("cash.king.guess.Right");
	}

	void PlayStealCoinFX(Transform transform) {

		app.hudManager.sceneFXManager.PlayFXOnce("StealCoins", transform.position, 3.0f);
	}

	void PlayStealCoinMissFX(Transform transform) {

		app.hudManager.sceneFXManager.PlayFXOnce("StealCoinsMissed", transform.position, 3.0f);
	}

	public void EliminateWrongIsland() {

		List<CashKingIsland> _wrongCashKingIslands = GetWrongIslands();

		// The power-up button is deactivated before the spend and is set again in the callback.
		app.hudManager.powerUpHud.DeactivateButton(DBData.UserResources.CEasySteal);

		if (_wrongCashKingIslands.Count > 0) {

			// Each Easy Steal moves the status one step, from base to ONEOFF to TWOOFF, in either
			// steal mode; a status missing from the switch is kept unchanged.
			GameStatus _gameStatus = app.gameStatus;
			switch (app.gameStatus)
			{
				case GameStatus.GAMEPLAY_STEAL:
					_gameStatus = GameStatus.GAMEPLAY_STEAL_ONEOFF;
					break;
				case GameStatus.GAMEPLAY_STEAL_ONEOFF:
					_gameStatus = GameStatus.GAMEPLAY_STEAL_TWOOFF;
					break;
				case GameStatus.GAMEPLAY_STEAL2:
					_gameStatus = GameStatus.GAMEPLAY_STEAL_ONEOFF2;
					break;
				case GameStatus.GAMEPLAY_STEAL_ONEOFF2:
					_gameStatus = GameStatus.GAMEPLAY_STEAL_TWOOFF2;
					break;
			}

			InventoryManager.instance.ConsumeResourcesSetStatus(DBData.UserResources.CEasySteal, _gameStatus, (success, dict) => {
				// A spent Easy Steal rules out the first wrong island, the one CheckForEasyStealUse takes
				// on re-entry. The islands take a guess again, and the button stays on while a wrong
				// island and an Easy Steal are left.
				if (success) {
					app.gameStatus = _gameStatus;
					_wrongCashKingIslands[0].wasCaughtOnEasySteal = true;
					_wrongCashKingIslands[0].DeactivateOnEasySteal();
				}
				// Buttons are re-enabled whether or not the spend succeeded.
				SetInteractiveCashKingButtons(true);
				app.hudManager.powerUpHud.Use(DBData.UserResources.CEasySteal, GetWrongIslands().Count > 0 && dict[DBData.UserResources.CEasySteal] > 0, dict[DBData.UserResources.CEasySteal]);
			});
		}
	}

	/// <summary>
	/// Returns the non-king islands not yet ruled out, in list order, so each Easy Steal takes the
	/// next one.
	/// </summary>
	List<CashKingIsland> GetWrongIslands() {
		List<CashKingIsland> _wrongCashKingIslands = new List<CashKingIsland>();
		for (int i = 0; i < cashKingIslands.Count; i++)
		{
			if (!cashKingIslands[i].isCashKing && !cashKingIslands[i].wasCaughtOnEasySteal)
			{
				_wrongCashKingIslands.Add(cashKingIslands[i]);
			}
		}
		return _wrongCashKingIslands;
	}

	/// <summary>
	/// Re-applies earlier eliminations from the status: ONEOFF hides the first wrong island and
	/// TWOOFF the first two, matching the index-0 choice EliminateWrongIsland makes on each use.
	/// The power-up is then shown as usable when Easy Steals remain, unless the status is
	/// GAMEPLAY_STEAL_TWOOFF.
	/// </summary>
	public void CheckForEasyStealUse() {
		SetCashKingActions();

		int eliminateNumber = GetEliminatedNumber();
		if (eliminateNumber > 0)
		{
			List<CashKingIsland> _wrongCashKingIslands = GetWrongIslands();

			for (int j = 0; j < eliminateNumber; j++)
			{
				var _cashKingIsland = _wrongCashKingIslands[j];
				_cashKingIsland.wasCaughtOnEasySteal = true;
				_cashKingIsland.DeactivateOnEasySteal();
			}
		}

		InventoryManager.instance.GetResource(DBData.UserResources.CEasySteal, (easySteal) => {
			app.hudManager.powerUpHud.Show(DBData.UserResources.CEasySteal, ((app.gameStatus != GameStatus.GAMEPLAY_STEAL_TWOOFF) && (easySteal > 0)), easySteal);
		}, true);
	}

	/// <summary>
	/// Turns the status into the number of islands ruled out so far: 1 for the ONEOFF statuses, 2
	/// for the TWOOFF statuses and 0 for any other.
	/// </summary>
	int GetEliminatedNumber() {
		switch (app.gameStatus)
		{
			case GameStatus.GAMEPLAY_STEAL_ONEOFF:
			case GameStatus.GAMEPLAY_STEAL_ONEOFF2:
				return 1;

			case GameStatus.GAMEPLAY_STEAL_TWOOFF: // means that the player used this card
			case GameStatus.GAMEPLAY_STEAL_TWOOFF2:
				return 2;
		}

		return 0;
	}
}
