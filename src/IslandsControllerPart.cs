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
}
