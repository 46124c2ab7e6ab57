public partial class TutorialHandManager
{
    /// <summary>
    /// The hand's action on a building of the buy sequence (StartBuySequence, BuyFromListHandAction):
    /// buys it as its build pop-up item does (BuildPopUpItem.TryToUpgrade) and takes it off the
    /// sequence. The purchase closes the pop-up (IslandsController.BuildingUpgradeAnimation), so
    /// while buildings remain the hand comes back, once the builders have started, for a tap that
    /// reopens the pop-up on the next one; after the last one the sequence ends.
    /// </summary>
    void BuyBuildingFromSequence()
    {
        BuildPopUpItem buildPopUpItem = tutorialManager.buildingBuySequence[0];
        tutorialManager.buildingBuySequence.RemoveAt(0);
        tutorialManager.overlayWithMask.Deactivate();
        buildPopUpItem.TryToUpgrade();

        if (tutorialManager.buildingBuySequence.Count > 0)
        {
            _currentHandAction = BuyFromListHandAction;
            SetHandSpineAnimation("tap", 1f);
        }
        else
        {
            tutorialManager.BuildSequenceEnded();
        }
    }
}
