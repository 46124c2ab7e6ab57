/*
 * A bottom message box with a confirm button. Each Set method sets the message and attaches one
 * confirm action: start a cash-king check, start an attack check, or simply close. When the box is
 * hidden, it first slides in, and the action is attached only after the entry animation calls
 * back. The first press disables the button, clears its listeners, runs the action and slides the
 * box out. Disabling the box restores the button for the next use.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LowerMessageBoxPopUp : MVCElement {
	public Button confirmButton;
	public UIMovementAnimator uiMovementAnimator;
	public TextMeshProUGUI messageTxt;

	/// <summary>
	/// Without this, a listener left over from an unanswered message would fire on the next use.
	/// </summary>
	protected void OnDisable() {
		confirmButton.onClick.RemoveAllListeners();
		ReactivateButton();
	}

	public void SetToCashKing( string txt ){
		messageTxt.text = txt;

		// If the box is already visible, the button is rewired right away and no new entry
		// animation plays.
		if ( !gameObject.activeInHierarchy ) {
			uiMovementAnimator.StartUIMovement(UIAnimationType.EnterScreen, () => SetToCashKingMesssage());
			return;
		}

		SetToCashKingMesssage();

	}
	public void SetToAttack( string txt ){
		messageTxt.text = txt;
		if ( !gameObject.activeInHierarchy ) {
			uiMovementAnimator.StartUIMovement(UIAnimationType.EnterScreen, () => SetToAttackMesssage() );
			return;
		}

		SetToAttackMesssage();
	}

	public void SetToShow( string txt ) {
		// While the box is visible, further show requests are ignored, text included.
		if (gameObject.activeInHierarchy) { return; }

		messageTxt.text = txt;
		uiMovementAnimator.StartUIMovement(UIAnimationType.EnterScreen, () => SetToShowMessage() );
	}

	void SetToCashKingMesssage() {
		confirmButton.onClick.RemoveAllListeners();
		// Removing the listeners inside the handler limits each message to a single send, even if
		// more clicks arrive.
		confirmButton.onClick.AddListener(delegate{
			DeactivateButton();
			confirmButton.onClick.RemoveAllListeners();
			SendCashKingMessage();
			SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
		});
	}

	void SetToAttackMesssage() {
		confirmButton.onClick.RemoveAllListeners();

		confirmButton.onClick.AddListener(delegate{
			DeactivateButton();
			confirmButton.onClick.RemoveAllListeners();
			SendAttackMessage();
			SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
		});
	}

	void SetToShowMessage() {
		confirmButton.onClick.RemoveAllListeners();

		confirmButton.onClick.AddListener(delegate{
			DeactivateButton();
			confirmButton.onClick.RemoveAllListeners();
			uiMovementAnimator.StartUIMovement(UIAnimationType.ExitScreen);
			SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
		});
	}

	void SendCashKingMessage() {
		// Touches are disabled before the notification, so no other input is taken while the steal
		// check runs.
		app.hudManager.interactionManager.DisableAllTouches();
		app.InGamePlayNotify("check.steal.process");
		uiMovementAnimator.StartUIMovement(UIAnimationType.ExitScreen);
	}
	void SendAttackMessage() {
		app.hudManager.interactionManager.DisableAllTouches();
		app.InGamePlayNotify("check.attack.process");
		uiMovementAnimator.StartUIMovement(UIAnimationType.ExitScreen);
	}

	void ReactivateButton() {
		confirmButton.interactable = true;
	}

	void DeactivateButton() {
		confirmButton.interactable = false;
	}
}
