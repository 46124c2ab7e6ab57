using System.Collections.Generic;

public partial class InGamePlayController
{
    /// <summary>
    /// The server's answer to a claimed rewarded video: its wallet replaces the local one and the
    /// HUD shows it, its ad counters replace the cached ones, and the reward popup and the bunny
    /// go away. The bunny's slide up sends "video.hidden", which starts waiting for the next video.
    /// Touches, off since WatchAd, come back.
    /// </summary>
    void OnRewardedVideoResourceClaimed(ResourcesAdsInfo resourceAdsInfo, List<DBData.AdsInfo> adsInfo, Dictionary<DBData.UserResources, double> resources)
    {
        InventoryManager.instance.UpdateAllLocalResources(resources);
        app.view.rouletteView.UpdateSpinsValueHUD();

        AdsUtils.PopulateCachedAdsInfo(adsInfo, AdsUtils.curDay);
        AdsUtils.PopulateResourceList(adsInfo);

        app.view.rewardVideoView.popUp.gameObject.Deactivate();
        app.view.rewardVideoView.MoveBunnyUp();
        app.hudManager.interactionManager.EnableAllTouches();
    }
}
