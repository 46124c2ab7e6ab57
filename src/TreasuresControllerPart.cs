public partial class TreasuresController
{
    /// <summary>
    /// The burst on the claim button when keys are collected; the keys themselves fly in from
    /// InstantiateKey. It is played once, like the other one-off HUD effects, from the scene FX
    /// manager under the name "KeyCollect" (taken from this method's name; the FX list is scene
    /// data).
    /// </summary>
    private void InstantiateKeyCollectFX()
    {
        app.hudManager.sceneFXManager.PlayFXOnce("KeyCollect", app.hudManager.treasureHUDHandler.keyClaimButton.position, 3f);
    }
}
