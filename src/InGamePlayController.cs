/*
 * Reacts to in-game notifications by action string: it starts music, loads rewarded-video settings
 * from server JSON, runs attack and steal island transitions through coroutines, and drives the
 * rewarded-video loop. The loop starts in MVCStart with Co_WaitForCachedVideos, which polls until
 * an ad is available, touches are unblocked, the roulette screen is showing and the reward view is
 * not paused, then notifies "reward.video.available". That handler shows the offer or restarts the
 * wait. WatchAd plays the video, stores the offer in watchedRewardResource and notifies
 * "claim.reward.video.resource", whose claim button later reads that field in
 * ClaimRewardedVideoResource.
 */
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;

public partial class InGamePlayController : InGamePlayNotifiable
{
    public int controllerPriorityOrder = 0;

    /// <summary>
    /// Handle of the wait coroutine started on "video.hidden", kept so a later hide stops the
    /// earlier wait before starting a new one. The waits started from MVCStart and from the
    /// "reward.video.available" fallback are not stored here.
    /// </summary>
    Coroutine adsRoutine;

    /// <summary>
    /// Offer captured when a video completes in WatchAd; ClaimRewardedVideoResource reads it, so
    /// the claim uses this offer even if AdsUtils has moved its index since. Unset until the first
    /// completed video.
    /// </summary>
    ResourcesAdsInfo watchedRewardResource;

    public override void MVCStart()
    {
        Firebase.Analytics.FirebaseAnalytics.LogEvent("starting_game", new Parameter("teste_login", "logged in"));
        // The app-open event carries the local clock time as text.
        Firebase.Analytics.FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventAppOpen, new Parameter(FirebaseAnalytics.ParameterStartDate, System.DateTime.Now.ToString()));

        // This first wait is not stored in adsRoutine, so "video.hidden" cannot stop it.
        StartCoroutine(Co_WaitForCachedVideos());
    }

	public override void OnInGamePlayNotification(string action, Object target, params object[] data)
	{
        // Actions not listed are ignored; "start.one" and "end.one" also do nothing.
        switch (action)
        {
            case "start.one":
                break;
            case "start.two":
                SoundManager.instance.PlayBGMusic(AudioNames.Music_Idle.ToString());
                // The rewarded-video list in AdsUtils is rebuilt from server JSON each time
                // "start.two" arrives.
                SetServerJSONData();
                break;
            case "end.one":
                break;
            case "end.two":
                // Destroys only this component, not the GameObject it sits on.
                GameObject.Destroy(this);
                break;

            case "Attack.Result":
                // Leaving the Roulette screen also keeps Co_WaitForCachedVideos in its screen-wait
                // loop until the player returns.
                app.hudManager.screenNavigationHandler.currentBottomGameScreen = BottomGameScreens.Attack;

                SoundManager.instance.TransitionAudioSnapshots(AudioNames.Battle.ToString(), SoundManager.instance.longSnapshotTransitionTime);
                SoundManager.instance.CrossFadeMusics(AudioNames.Music_Battle.ToString());

                // The animation name embeds the current roulette multiplier, e.g. a multiplier of
                // 3 gives "idle_x3".
                app.view.deckView.AddMultiplierAnimation(0, string.Format("idle_x{0}", app.model.RouletteModel.currentMultiplier), false, 0f);

                app.InGamePlayNotify("start.attack.process");
                break;
            case "Steal.Result":
                SoundManager.instance.TransitionAudioSnapshots(AudioNames.Steal.ToString(), SoundManager.instance.longSnapshotTransitionTime);

                // The snapshot transition starts now, while the steal music cross-fade is deferred
                // by 3.
                this.ExecuteDelayed(() => SoundManager.instance.CrossFadeMusics(AudioNames.Music_Steal.ToString()), 3);

                app.InGamePlayNotify("start.steal.process");
                break;
            case "change.attack.island":
                // data[0] must be the target island id as a string, since Co_ChangeAttackIsland
                // casts it.
                StartCoroutine(Co_ChangeAttackIsland(data[0]));
                SoundManager.instance.PlaySoundEffect(AudioNames.Attack_IslandTransition.ToString());
                break;
            case "next.attack.process":
                StartCoroutine(Co_NextAttackIsland());
                break;
            case "next.steal.process":
                StartCoroutine(Co_NextStealIsland());
                break;
            case "back.first.attack.island":
                StartCoroutine(Co_BackToFirstIslandAttack());
                break;
            case "try.to.watch.rewarded.video":
                WatchAd();
                break;
            case "choose.target":
                app.hudManager.upperHUDHandler.MoveAttackHUD();
                break;
            case "earned.Star":
                EarnStarAction();
                break;
            case "go.to.roulette.hud": {
                AssetsManager.instance.BundleUnloader();
                break;
            }
            case "reward.video.available": {
                // The ad index is refreshed before availability is checked and the current
                // resource is read.
                AdsUtils.UpdateIndex();

                bool isOnRouletteScreen = app.hudManager.screenNavigationHandler.currentGameplayScreenSection == GameplayScreenSection.Lower && app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Roulette;

                // The player may have left the roulette screen, or the ad may have gone, since the
                // wait finished; in that case the wait restarts instead of showing the offer.
                if (isOnRouletteScreen && AdsUtils.IsAdAvailable()) {
                    app.view.rewardVideoView.SetResourceToWinImage(AdsUtils.GetCurrentResource().type);
                    app.view.rewardVideoView.MoveBunnyDown();
                }
                else {
                    StartCoroutine(Co_WaitForCachedVideos());
                }
                break;
            }
            case "claim.reward.video.resource": {
                // WatchAd sends true here on a completed video and false on an error.
                bool result = (bool)data[0];

                // On false nothing is changed, so the claim button keeps whatever state and
                // listener it had.
                if (result) {
                    app.view.rewardVideoView.btnClaim.interactable = true;
                    // Clearing old listeners leaves one handler per completion; that handler
                    // disables the button and removes itself before claiming, so a second tap
                    // cannot claim twice.
                    app.view.rewardVideoView.btnClaim.onClick.RemoveAllListeners();
                    app.view.rewardVideoView.btnClaim.onClick.AddListener(() => {
                        app.view.rewardVideoView.btnClaim.interactable = false;
                        app.view.rewardVideoView.btnClaim.onClick.RemoveAllListeners();
                        ClaimRewardedVideoResource();
                    });
                }
                break;
            }
            case "hide.rewarded.video": {
                app.view.rewardVideoView.MoveBunnyUp();
                break;
            }
            case "video.hidden": {
                // Stopping the earlier stored wait leaves at most one stored wait running after
                // the video closes.
                if (adsRoutine != null) {
                    StopCoroutine(adsRoutine);
                }

                adsRoutine = StartCoroutine(Co_WaitForCachedVideos());
                break;
            }
        }
	}

    /// <summary>
    /// Claims the resource that was offered for the last completed video, even if the index moved
    /// since then.
    /// </summary>
    void ClaimRewardedVideoResource() {
        // A local copy keeps the callback on this offer even if watchedRewardResource is replaced
        // before the callback runs.
        ResourcesAdsInfo _rai = watchedRewardResource;

        // Passes the offer's type, its watched count (already incremented in WatchAd) and its
        // per-video value.
        UserDB.SetWatchAds(_rai.type, true, _rai.videosPerRefreshWatched, _rai.valuePerVideo, (adsList, resources) => {
            OnRewardedVideoResourceClaimed(_rai, adsList, resources);
        });
    }

    void WatchAd() {
        // The offer timer stops and all touches are disabled before the video starts.
        app.view.rewardVideoView.StopTimerCoroutine();
        app.hudManager.interactionManager.DisableAllTouches();

        // The offer is read once; every callback below closes over this same _rai.
        ResourcesAdsInfo _rai = AdsUtils.GetCurrentResource();

        // The resource name and value arrive in a callback, and the video is requested only inside
        // it, so both analytics logs and the wallet lookup use them.
        AdsUtils.GetResourceByAdsResource(_rai.type, (rscName, rscValue) => {
            Firebase.Analytics.FirebaseAnalytics.LogEvent("Ads_VideoClicked", new Parameter("ResourceOffered", _rai.ToString()), new Parameter("Placement", "RouletteBunny"), new Parameter("OfferedNumber", _rai.videosPerRefreshWatched.ToString()), new Parameter("ResourceValue_" + rscName, rscValue));
            LogAdsAnalytics(_rai, rscName, rscValue, "Clicked");

            AdsPlugin.Instance.VideoReward(true, () => {
                // Each ad type triggers its own popup trigger; EasySteal and PowerShot write into
                // the spins text field, and a None type shows no popup.
                if (_rai.type == DBData.AdsResource.Keys) {
                    app.view.rewardVideoView.popUp.SetTrigger("ShowKeysReward");
                    // The count is wrapped in rich-text sizing, e.g. valuePerVideo 5 gives
                    // "x<size=60>5</size>".
                    app.view.rewardVideoView.rewardKeysText.text = "x<size=60>" + _rai.valuePerVideo + "</size>";
                }
                else if (_rai.type == DBData.AdsResource.Spins) {
                    Firebase.Analytics.FirebaseAnalytics.LogEvent("Ads_WatchedSpins");
                    app.view.rewardVideoView.popUp.SetTrigger("ShowSpinsReward");
                    app.view.rewardVideoView.rewardSpinsText.text = "x<size=60>" + _rai.valuePerVideo + "</size>";
                }
                else if (_rai.type == DBData.AdsResource.EasySteal) {
                    app.view.rewardVideoView.popUp.SetTrigger("ShowEasyStealReward");
                    app.view.rewardVideoView.rewardSpinsText.text = "x<size=60>" + _rai.valuePerVideo + "</size>";
                }
                else if (_rai.type == DBData.AdsResource.PowerShot) {
                    app.view.rewardVideoView.popUp.SetTrigger("ShowPowerShotReward");
                    app.view.rewardVideoView.rewardSpinsText.text = "x<size=60>" + _rai.valuePerVideo + "</size>";
                }

                Firebase.Analytics.FirebaseAnalytics.LogEvent("Ads_VideoWatched", new Parameter("ResourceOffered", _rai.ToString()), new Parameter("Placement", "RouletteBunny"), new Parameter("OfferedNumber", _rai.videosPerRefreshWatched.ToString()), new Parameter("ResourceValue_" + rscName, rscValue));
                LogAdsAnalytics(_rai, rscName, rscValue, "Completed");

                // The shared timer resets, and the watched count on the offer object rises by one
                // (2 becomes 3) before it is stored for claiming.
                AdsUtils.rewardedVideoTimer = 0;
                _rai.videosPerRefreshWatched++;

                // Stored before the notification because the claim button handler reads this
                // field, not _rai.
                watchedRewardResource = _rai;
                app.InGamePlayNotify("claim.reward.video.resource", null, true);
            }, (code) => {
                string eventName = string.Empty;
                string status = string.Empty;
                // Only the not-finished and not-available codes get named events; every other code
                // is logged as an unknown error.
                switch (code) {
                    case ErrorCode.FYBER_AD_NOT_FINISHED:
                        eventName = "Ads_VideoWatchedNotFinished";
                        status = "NotCompleted";
                        break;
                    case ErrorCode.FYBER_AD_NOT_AVAILABLE:
                        eventName = "Ads_VideoNotAvailable";
                        status = "NotAvailable";
                        break;
                    default:
                        eventName = "Ads_VideoErrorUnknown";
                        status = "Error";
                        break;
                }

                // The status string goes into the "Ads" event built by LogAdsAnalytics, alongside
                // the Firebase event named above.
                LogAdsAnalytics(_rai, rscName, rscValue, status);

                Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, new Parameter("ResourceOffered", _rai.ToString()), new Parameter("Placement", "RouletteBunny"));

                // The player sees the error, and the false notification leaves the claim button as
                // it was.
                app.view.rewardVideoView.ShowError(code);
                app.InGamePlayNotify("claim.reward.video.resource", null, false);
            }, null);
        });
    }

    void LogAdsAnalytics(ResourcesAdsInfo _rai, DBData.UserResources rscName, double rscValue, string status) {
        // The row is built only when the wallet arrives, so this event may be sent after the
        // caller has moved on.
        InventoryManager.instance.GetResources((usrResources) => {
            Dictionary<string, string> eventData = new Dictionary<string, string>();
            // Island progress is sent as a truncated whole percent, e.g. 0.457 completed gives
            // "45".
            eventData.Add("Island_Progress", ((int)(IslandUtils.PlayerIslandCompletedPercentage() * 100f)).ToString());
            eventData.Add("Screen", FlowManager.CurrentScreen);
            eventData.Add("Wallet_Shields", usrResources[DBData.UserResources.Shields].ToString());
            eventData.Add("Resource", _rai.ToString());
            eventData.Add("Resource_Value", rscValue.ToString());
            // The wallet lookup uses the resource name from GetResourceByAdsResource, so it
            // reports the balance of the offered resource.
            eventData.Add("Resource_Value_Wallet", usrResources[rscName].ToString());
            eventData.Add("Status", status);
            AnalyticsPlugin.LogEvent("Ads", eventData);
        }, true, true);
    }

    void SetServerJSONData()
    {
        // Each dictionary in the "RewardedVideos" list becomes one ResourcesAdsInfo at the same
        // index.
        List<Dictionary<string, string>> jsonDict = app.serverJsonManager.GetListWithDictionaryOfStrings("RewardedVideos");

        // The list is replaced, not appended to, so repeated loads do not duplicate entries.
        AdsUtils.resourcesList = new List<ResourcesAdsInfo>();
        for (int i = 0; i < jsonDict.Count; i++) {
            AdsUtils.resourcesList.Add(new ResourcesAdsInfo());

            foreach (var item in jsonDict[i])
            {
                if (item.Key == "Type") {
                    // Unknown type names fall back to None instead of making Enum.Parse throw; the
                    // check is case-sensitive, so the text must match a member name exactly.
                    if(System.Enum.IsDefined(typeof(DBData.AdsResource), item.Value)) {
                        AdsUtils.resourcesList[i].type = (DBData.AdsResource)System.Enum.Parse(typeof(DBData.AdsResource), item.Value);
                    }
                    else {
                        AdsUtils.resourcesList[i].type = DBData.AdsResource.None;
                    }
                } else if (item.Key == "VideosPerRefresh") {
                    // int.Parse throws on non-numeric text, which ends the load before
                    // PopulateResourceList runs; a missing key leaves its field at the default.
                    AdsUtils.resourcesList[i].videosPerRefresh = int.Parse(item.Value);
                } else if (item.Key == "ValuePerVideo") {
                    AdsUtils.resourcesList[i].valuePerVideo = int.Parse(item.Value);
                }
            }
        }

        // Runs only after every entry is filled, so it sees the complete list.
        AdsUtils.PopulateResourceList();
    }

    void EarnStarAction()
    {
    }

    IEnumerator Co_NextAttackIsland()
    {
        // Buttons are disabled and the island leaves toward the camera before the one-second
        // pause.
        app.hudManager.upperHUDHandler.MoveAttackHUD();
        app.hudManager.screenNavigationHandler.attackHUDHandler.MoveIslandToCamera();
        app.hudManager.screenNavigationHandler.questHUDManager.CheckMissionsAvailability();
        app.controller.IslandController.DisableAttackButtons(app.model.IslandsModel.AttackIsland);
        app.hudManager.screenNavigationHandler.attackHUDHandler.ActivateIslandEmptyText(false);
        app.view.rouletteView.PlaySkyMovementAnimation();

        SoundManager.instance.PlaySoundEffect(AudioNames.Attack_IslandTransition.ToString());

        yield return new WaitForSeconds(1);

        // The action counter drops only after the transition pause, just before a new island is
        // generated.
        app.hudManager.multipleActionsIndicator.ReduceValue();

        app.controller.IslandController.GenerateIslandToAttack(app.gameStatus, () => {
            ChangeIslandSuccessful();
        });
    }

    IEnumerator Co_ChangeAttackIsland(object target)
    {
        // Throws InvalidCastException if the notification data is not a string.
        string targetId = (string)target;

        app.controller.IslandController.DisableAttackButtons(app.model.IslandsModel.AttackIsland);
        app.hudManager.screenNavigationHandler.attackHUDHandler.ActivateIslandEmptyText(false);
        app.hudManager.screenNavigationHandler.attackHUDHandler.MoveIslandToCamera();
        app.view.rouletteView.PlaySkyMovementAnimation();

        yield return new WaitForSeconds(0.5f);

        // The island request goes out after the half-second animation; the loading popup opened
        // below is closed by ChangeIslandSuccessful.
        SocialManager.instance.GetActiveIsland(targetId, ChangeIslandSuccessful);

        app.hudManager.screenNavigationHandler.questHUDManager.CheckMissionsAvailability();

        app.hudManager.popUpsHandler.OpenLoadingOnRequest();
    }

    IEnumerator Co_NextStealIsland()
    {
        // Waits three seconds before the island moves out, then one more before the loading popup
        // opens.
        yield return new WaitForSeconds(3);

        app.hudManager.screenNavigationHandler.cashKingHUDHandler.MoveIslandToCamera(true);
        SoundManager.instance.PlaySoundEffect(AudioNames.Steal_IslandTransition.ToString());

        yield return new WaitForSeconds(1);

        app.hudManager.popUpsHandler.OpenLoadingOnRequest();

        app.hudManager.screenNavigationHandler.cashKingHUDHandler.ResetCashKing();

        // The cash king reply is awaited first and steal islands are generated next; the sequence
        // runs only after both, and the reply value itself is not used here.
        SocialManager.instance.GetCashKing(cashKing =>
        {
            app.controller.IslandController.GenerateIslandsToSteal(app.gameStatus, () => {
                // Steps run in queue order on this component, so loading closes and actions drop
                // before the cash king screen opens and touches are unblocked.
                MethodSequencer methodSequencer = new MethodSequencer();

                methodSequencer.AddToQueue(app.hudManager.popUpsHandler.CloseLoadingOnRequest);
                methodSequencer.AddToQueue(app.hudManager.multipleActionsIndicator.ReduceValue);
                methodSequencer.AddToQueue(app.hudManager.upperHUDHandler.mainGameplayStats.StartUIMovement);
                methodSequencer.AddToQueue(app.view.rouletteView.StopSkyLoopAnimation);
                methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.GoToCashKingHUD);
                methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.cashKingHUDHandler.CheckForEasyStealUse);
                methodSequencer.AddToQueue(app.hudManager.interactionManager.DisableTouchBlocker);
                methodSequencer.AddToQueue(app.hudManager.screenNavigationHandler.questHUDManager.CheckMissionsAvailability);

                methodSequencer.StartSequence(this);
            });
        });
    }

    /// <summary>
    /// Completion step shared by Co_NextAttackIsland and Co_ChangeAttackIsland.
    /// </summary>
    void ChangeIslandSuccessful()
    {
        MethodSequencer theSequencer = new MethodSequencer();

        theSequencer.AddToQueue(app.hudManager.interactionManager.DisableTouchBlocker);
        theSequencer.AddToQueue(app.hudManager.popUpsHandler.CloseLoadingOnRequest);
        theSequencer.AddToQueue(app.hudManager.screenNavigationHandler.attackHUDHandler.MoveIslandFromBGToCenter, 0.1f);
        // Exactly one of the empty-island text or the attack buttons is queued, depending on
        // whether the new island is empty.
        if (app.model.IslandsModel.AttackIsland.IsIslandEmpty()) {
            theSequencer.AddToQueue(app.hudManager.screenNavigationHandler.attackHUDHandler.ActivateIslandEmptyText, true, 0.75f);
        } else {
            theSequencer.AddToQueue(app.controller.IslandController.EnableAttackButtons, app.model.IslandsModel.AttackIsland, 0.75f);
        }

        // The power-shot check is queued last, after the buttons or empty text.
        theSequencer.AddToQueue(app.controller.IslandController.CheckPowerShotButton);

        theSequencer.StartSequence(this);
    }

    IEnumerator Co_BackToFirstIslandAttack()
    {
        app.controller.IslandController.DisableAttackButtons(app.model.IslandsModel.AttackIsland);
        app.hudManager.screenNavigationHandler.attackHUDHandler.MoveIslandToCamera();
        yield return new WaitForSeconds(0.75f);
        app.hudManager.screenNavigationHandler.attackHUDHandler.ActivateIslandEmptyText(false);

        // The stored first attack island is copied onto the current attack island object; its
        // social panel and stars are restored once the copy completes.
        IslandUtils.CopyIsland(app.model.IslandsModel.AttackIsland.gameObject, app.model.IslandsModel.FirstAttackIsland.island,
            app.model.IslandsModel.FirstAttackIsland.island.IslandNumber, null, () => {
                app.hudManager.popUpsHandler.attackTargetSocialHUD.StartSocialPanel(app.model.IslandsModel.FirstAttackIsland.social, false);
                // Stars are truncated for display, e.g. 4.9 shows 4.
                app.hudManager.popUpsHandler.attackTargetSocialHUD.userStars.text = ((int)app.model.IslandsModel.FirstAttackIsland.stars).ToString();

                // These timed calls follow the ChangeIslandSuccessful steps but have no
                // empty-island check, so attack buttons are always enabled on this path.
                this.ExecuteDelayed(app.hudManager.screenNavigationHandler.attackHUDHandler.MoveIslandFromBGToCenter, 0.1f);
                this.ExecuteDelayed(app.controller.IslandController.EnableAttackButtons, app.model.IslandsModel.AttackIsland, 0.75f);
                this.ExecuteDelayed(app.controller.IslandController.CheckPowerShotButton, 1f);
            });
    }

    public void UnregisterInGameplayController(InGamePlayNotifiable inGamePlayController)
    {
    }

    IEnumerator Co_WaitForCachedVideos() {
        // Polls every three seconds and advances the ad index each round, so an offer list with no
        // available ad keeps this loop running.
        while (!AdsUtils.IsAdAvailable()) {
            yield return new WaitForSeconds(3);
            AdsUtils.UpdateIndex();
        }

        // The plugin's own initialization finishes before the first video request.
        yield return StartCoroutine(AdsPlugin.Instance.DelayInitialization());

        // Called with false and no-op callbacks, unlike WatchAd, which passes true and handles
        // success and error.
        AdsPlugin.Instance.VideoReward(false, () => { }, (errorCode) => { }, null);

        // The three waits pass in order and earlier conditions are not rechecked, so the handler
        // for the notification checks the screen and availability again.
        while (app.hudManager.interactionManager.touchBlocker.activeInHierarchy) {
            yield return new WaitForSeconds(3);
        }
        while (app.hudManager.screenNavigationHandler.currentGameplayScreenSection != GameplayScreenSection.Lower ||
            app.hudManager.screenNavigationHandler.currentBottomGameScreen != BottomGameScreens.Roulette) {
            yield return new WaitForSeconds(3);
        }
        while (app.view.rewardVideoView._paused) {
            yield return new WaitForSeconds(1);
        }

        app.InGamePlayNotify("reward.video.available");
    }
}
