public partial class IslandsController
{
    /// <summary>
    /// A loaded power shot: after LoadPowerShot succeeds, or when an attack resumes in a POWER
    /// status (AttackStartProcess). The cannon loads the power ball, and the flag that doubles the
    /// next hit and its coins (DamageBuilding, TryToDamageTarget) is set here, the only place that
    /// sets it. Both callers leave touches off, so they come back, gestures still off, when the
    /// ready effect shows (DeckView.LoadPowerShot plays it at 1.8 s) and a target can be chosen.
    /// </summary>
    public void PowerShotVisuals()
    {
        app.model.IslandsModel.isPowerShotEnabled = true;
        app.view.deckView.LoadPowerShot();
        this.ExecuteDelayed(app.hudManager.interactionManager.EnableTouchesOnly, 1.8f);
    }

    /// <summary>
    /// Built when the island chest is opened ("go.next.island") and started when the chest popup
    /// closes ("check.island.complete"): the player island becomes the next island. UpgradeIsland
    /// runs before ResetIsland, which copies the prefab of the island number it is given. The
    /// reference is dropped first, so a popup closing meanwhile does not start the rest again.
    /// The 2.2 s before the HUD shows the +20 spins is the spin-fill wait of RouletteView.FillSpins.
    /// The unlock popups come after the move, as they are keyed to the island reached, and the pet
    /// panel locked at "island.is.complete" is unlocked at the end.
    /// </summary>
    void SetIslandCompletedSequence()
    {
        MethodSequencer methodSequencer = new MethodSequencer();
        methodSequencer.AddToQueue(NullIslandCompletedMSReference);
        methodSequencer.AddToQueue(UpgradeIsland);
        methodSequencer.AddToQueue(ResetIsland);
        methodSequencer.AddToQueue(IslandCompleteSequence);
        methodSequencer.AddToQueue(SetRouletteToSpinSlice);
        methodSequencer.AddToQueue(UpdateHUD, 2.2f);
        methodSequencer.AddToQueue(app.hudManager.popUpsHandler.petQuestsPopup.UnlockPanel);
        app.model.IslandsModel.IslandCompletedMS = methodSequencer;
    }

    /// <summary>
    /// "island.is.complete": the last building's spend goes to the chest accounting with the
    /// island-complete presentation, which starts there at once, or when the popup of a chest that
    /// spend won closes ("check.island.complete"). The ribbon waits the 0.5 s of the island's move,
    /// at which the fireworks start. The back button is blocked after the wait, once that popup
    /// has released it, until the feature-unlock chain of the next island releases it again.
    /// CheckIslandProgression took the touches away; they come back, gestures still off, so the
    /// advance button can be pressed.
    /// </summary>
    void IslandCompleteSequence(double amountSpent)
    {
        MethodSequencer methodSequencer = new MethodSequencer();
        methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.MoveIslandOnComplete);
        methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.constructionHUDManager.PlayIslandCompleteAnimation, 0.5f);
        methodSequencer.AddToQueue(BlockBackButton);
        methodSequencer.AddToQueue(app.hudManager.interactionManager.EnableTouchesOnly);
        app.model.IslandsModel.IslandCompletedMS = methodSequencer;
        app.InGamePlayNotify("remove.funds", null, amountSpent, methodSequencer);
    }
}
