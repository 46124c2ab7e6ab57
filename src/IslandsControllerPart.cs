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
    /// </summary>
    void SetIslandCompletedSequence()
    {
        MethodSequencer methodSequencer = new MethodSequencer();
        methodSequencer.AddToQueue(NullIslandCompletedMSReference);
        methodSequencer.AddToQueue(UpgradeIsland);
        methodSequencer.AddToQueue(ResetIsland);
        methodSequencer.AddToQueue(SetRouletteToSpinSlice);
        methodSequencer.AddToQueue(UpdateHUD, 2.2f);
        app.model.IslandsModel.IslandCompletedMS = methodSequencer;
    }
}
