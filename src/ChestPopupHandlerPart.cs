using System;
using System.Collections.Generic;

public partial class ChestPopupHandler
{
    /// <summary>
    /// Opens a chest taken from the treasure screen's slots. It costs keys like a found chest, the
    /// slots stay shown, and the back button returns to the treasure screen (BackButton). closedCB
    /// runs when the popup closes.
    /// </summary>
    public void ActivatePopupOnTreasureScreen(List<IChest> chestsToReceive, Action closedCB)
    {
        currentScreen = screen.TREASURE;
        freeChest = false;

        InitPopup(chestsToReceive);
        chestSlotsPanel.gameObject.Activate();
        chestFound.gameObject.Deactivate();
        backButton.gameObject.Activate();
        chestQueuePanel.Deactivate();

        if (closedCB != null)
            OnClose = closedCB;
    }

    /// <summary>
    /// Runs when the chest reaches its first position and starts for the centre: the chest idles
    /// and the choices come up, in the state BackFromDiscard returns to (open now, open later on
    /// the general screen, swap only when the slots are over the maximum). The pet screen has none
    /// of these buttons (OpenNowButton), so a pet chest opens by itself once it is in the centre
    /// (the move to the centre takes one second).
    /// </summary>
    private void InitiatePopUp()
    {
        SetChestIdleAnimation();
        chestFound.text = Localization.Instance.GetText(GetChestKey(GetCurrentChest()));
        titleChest.Activate();
        cardsAmount.transform.parent.gameObject.Activate();

        OpenNowButton(true);
        OpenLaterButton(true);
        SwapButton(true);
        ActivateChestsOnQueue();

        if (currentScreen == screen.PET)
            this.ExecuteDelayed(OpenChestAction, 1f);
    }

    /// <summary>
    /// Called by name from iTween when the chest taken out of a slot by a swap reaches the first
    /// position (InitPopupSwap); it goes on as a chest that has just arrived.
    /// </summary>
    private void OnArriveAfterSwap()
    {
        GetChestUtils.MoveChestToCenter(chestSpine, centerOfScreen);
        InitiatePopUp();
    }

    /// <summary>
    /// Runs after each chest is opened, stored or broken. That chest leaves the list; the next one
    /// is shown in the open popup as InitPopup shows the first, and the popup closes when none is
    /// left.
    /// </summary>
    private void CheckIfChestsOver()
    {
        m_chestsToReceive.RemoveAt(0);

        if (m_chestsToReceive.Count == 0) {
            DeactivatePopUp();
            return;
        }

        DeactivateObjectsOnStart();
        GetChestUtils.SetChestSkin(GetCurrentChest(), chestSpine, () => {
            panelAnimator.SetTrigger("show");
            UpdateStarsAndMoneyHeaders();
            SetHUDTextsAndInfos();
            ActivateRemaingPopUpItems();
            SoundManager.instance.PlaySoundEffect("Treasure_MoveChest");
            StartCurrentChestMovement("OnChestArriveToFirstPosition");
        });
    }
}
