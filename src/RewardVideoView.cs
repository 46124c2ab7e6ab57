/*
 * Slides a Spine bunny, which offers a rewarded video, down into view and back up, while iTween
 * moves the anchor. MoveBunnyDown tweens it to y = -110, and on completion SetIdle starts a
 * 15-second countdown that ends by sending hide.rewarded.video. MoveBunnyUp stops the countdown
 * and tweens the bunny to the anchor's rect height. endedMovePigUp then sends video.hidden and
 * hides the bunny. HideBunny does the same at once, without a tween.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RewardVideoView : MVCElement
{
    public RectTransform anchor;
    public Button rewardButton;
    public SkeletonGraphic bunnySpine;
    public Animator popUp;
    public Button btnClaim;
    private float timer;
    private Coroutine co_timer;
    public TextMeshProUGUI errorText;

    public TextMeshProUGUI rewardKeysText;
    public TextMeshProUGUI rewardSpinsText;

    void Start()
    {
        SetResourceToWinImage (DBData.AdsResource.Keys);
        bunnySpine.gameObject.Deactivate();
    }

    public void OnDisable() {
        HideBunny();
    }

    public void HideBunny(){
        StopAllCoroutines();
        // Jumps the anchor straight to the hidden height, then runs the same end step as
        // MoveBunnyUp's completion.
        OnUpdateBunny(new Vector2(anchor.anchoredPosition.x, anchor.rect.size.y));
        endedMovePigUp();
    }

    public void MoveBunnyDown(){
        bunnySpine.gameObject.Activate();
        bunnySpine.Initialize(false);
        bunnySpine.AnimationState.ClearTracks();
        bunnySpine.AnimationState.SetAnimation(0, "arrive", false);
        bunnySpine.AnimationState.AddAnimation(0, "idle", true, 0);

        // iTween calls OnUpdateBunny and SetIdle by method name, so renaming either method breaks
        // this tween. The bunny slides to y = -110 over one second.
        iTween.ValueTo(gameObject,
            iTween.Hash("from", new Vector2(anchor.anchoredPosition.x, anchor.anchoredPosition.y),
            "to", new Vector2(anchor.anchoredPosition.x, -110), "time", 1f, "easeType", iTween.EaseType.easeOutSine,
            "onupdate", "OnUpdateBunny", "oncompletetarget", this.gameObject, "oncomplete", "SetIdle"));
    }

    public void OnUpdateBunny(Vector2 newPosition){
        anchor.anchoredPosition = newPosition;
    }

    public void MoveBunnyUp(){
        // Stopping the countdown first keeps it from sending hide.rewarded.video while the bunny
        // is already leaving.
        StopTimerCoroutine();
        iTween.ValueTo(gameObject,
            iTween.Hash("from", new Vector2(anchor.anchoredPosition.x, anchor.anchoredPosition.y),
            "to", new Vector2(anchor.anchoredPosition.x, anchor.rect.size.y), "time", 1f, "easeType", iTween.EaseType.easeOutSine,
            "onupdate", "OnUpdateBunny", "oncompletetarget", this.gameObject, "oncomplete", "endedMovePigUp"));
    }

    public void StopTimerCoroutine() {
        if(co_timer!=null){
            StopCoroutine(co_timer);
            co_timer = null;
        }
    }

    public void endedMovePigUp(){
        NotifyVideoHidden ();
        bunnySpine.gameObject.Deactivate ();
    }

    public void NotifyVideoHidden(){
        app.InGamePlayNotify ("video.hidden");
    }

    public void SetIdle(){
        co_timer = StartCoroutine (Co_MoveUpTimer ());
    }

    public void WatchVideoAction(){
        popUp.gameObject.Activate ();
        app.InGamePlayNotify ("try.to.watch.rewarded.video");
    }

    IEnumerator Co_MoveUpTimer(){
        // Fifteen one-second waits, so hide.rewarded.video goes out about 15 seconds after the
        // bunny settles.
        timer = 15;
        while (timer > 0) {
            yield return new WaitForSeconds (1f);
            timer-=1f;
        }
        app.InGamePlayNotify ("hide.rewarded.video");
    }

    public void UpdateIconPosition()
    {
        Bone _placementAnchor = bunnySpine.Skeleton.FindBone("b_icon");
        Vector2 local = _placementAnchor.GetLocalPosition();
        float iconWorldX, iconWorldY;
        _placementAnchor.LocalToWorld (local.x, local.y, out iconWorldX, out iconWorldY);
    }

    delegate void iconPositioner();

    iconPositioner De_iconPositioner;

    public void SetResourceToWinImage(DBData.AdsResource iconType){
        // The enum value's name serves as both the initial skin and the current skin, so each
        // AdsResource value used needs a skin of that same name.
        bunnySpine.initialSkinName = iconType.ToString ();
        bunnySpine.Skeleton.SetSkin (iconType.ToString ());
    }

    public bool _paused = false;
    public void SetPause (bool pause){
        _paused = pause;

        // Only true has an effect, sliding the bunny up; false just stores the flag.
        if (_paused) {
            MoveBunnyUp ();
        }
    }

    public void ShowError(int code){
        popUp.gameObject.Activate ();
        popUp.SetTrigger ("ShowError");
        // Codes other than these two ad errors fall back to the unknown-error text.
        if (code == ErrorCode.FYBER_AD_NOT_FINISHED) {
            errorText.text = Localization.Instance.GetText ("ads_adNotFinish");
        } else if (code == ErrorCode.FYBER_AD_NOT_AVAILABLE) {
            errorText.text = Localization.Instance.GetText ("ads_noAdsAvailable");
        } else {
            errorText.text = Localization.Instance.GetText ("ads_unknownError");
        }
    }
}
