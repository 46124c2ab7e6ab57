using UnityEngine;
using UnityEngine.UI;
using DBData;

/// <summary>
/// The pick on one steal island. IslandUtils fills isCashKing, money and the owner's info when the
/// islands are generated; the button sends the guess, which IslandsController and
/// CashKingHUDHandler.SelectCashKingGuess resolve.
/// </summary>
public class CashKingIsland : MVCElement
{
    public bool isCashKing;
    public int money;
    /// <summary>
    /// The island's slot, 0 to 2, given to the steal animators as "userPick" and "cashKing".
    /// </summary>
    public int number;
    public Animator socialInfoAnimator;
    public SocialHUDHandler socialInfoHUD;
    public Button islandButton;

    public bool wasNotSelected;
    public bool wasCaughtOnEasySteal;

    /// <summary>
    /// Shows the owner and the money to steal on the island's info panel, which stays hidden
    /// until SelectCashKingGuess reveals it.
    /// </summary>
    public void UpdateHUD(SocialInfo socialInfo)
    {
        socialInfoHUD.StartSocialPanel(socialInfo, true);
        socialInfoHUD.userCash.text = NumberFormatter.ToFormattedString(money);
    }

    public void SetActiveButton(bool active)
    {
        islandButton.gameObject.SetActive(active);
    }

    public void SetInteractiveButton(bool interactive)
    {
        islandButton.interactable = interactive;
    }

    /// <summary>
    /// A real steal: the guess goes to the server with the island's owner.
    /// </summary>
    public void SetButtonAction()
    {
        islandButton.onClick.RemoveAllListeners();
        islandButton.onClick.AddListener(() => app.InGamePlayNotify(MVCNotifications.StealIsland.CashKingGuessSelected, null, this));
    }

    /// <summary>
    /// A tutorial or bot steal: the money is credited locally.
    /// </summary>
    public void SetButtonActionToDummy()
    {
        islandButton.onClick.RemoveAllListeners();
        islandButton.onClick.AddListener(() => app.InGamePlayNotify(MVCNotifications.StealIsland.CashKingDummyGuessSelected, null, this));
    }

    /// <summary>
    /// After a guess no island takes another one until the next round sets the actions again
    /// (CashKingHUDHandler.CheckForEasyStealUse or ActivateDummyChooseButtons).
    /// </summary>
    public void DisableButtonAction()
    {
        islandButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// An island ruled out by Easy Steal loses its button. The island object itself stays active,
    /// because IslandsModel and IslandUtils find this component with GetComponentInChildren, which
    /// skips inactive objects.
    /// </summary>
    public void DeactivateOnEasySteal()
    {
        SetActiveButton(false);
    }

    /// <summary>
    /// Clears the round's flags and hides the info panel again for the next round.
    /// </summary>
    public void ResetCashKingIsland()
    {
        wasNotSelected = false;
        wasCaughtOnEasySteal = false;
        socialInfoAnimator.gameObject.SetActive(false);
    }
}
