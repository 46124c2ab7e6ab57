/*
 * Drives the roulette wheel's visuals and sound: the spin button and multiplier presses, wheel
 * deceleration events, upgrade effects, result icons, the spin counter and its refill timer.
 * Static Roulette events feed the handlers attached in OnEnable, which turn wheel motion into
 * InGamePlayNotify calls carrying the current slice. rouletteModel.isRouletteAcelerating is shared
 * state: RouletteIsDecelerating sets it and RouletteHasStopped clears it, so each spin sends only
 * one deceleration notice. Spin counts come from InventoryManager, are stored in
 * RouletteModel.SpinsLeft, and then drive the slider, the counter text and the timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Core;
using DBData;
using System;
using System.Linq;
using Spine.Unity;
using Spine;
using TMPro;

public class RouletteView : MVCElement
{
    public RouletteModel rouletteModel;
    public AnimationCurve sliceChangeEasing;
    public FXManager rouletteFX;
    public SkeletonGraphic IconsSpine;
    public Slider spinCounterSlider;
    public SkeletonGraphic spinCounterSpine;
    public TextMeshProUGUI rouletteSpinTimer;
    public TextMeshProUGUI rouletteSpinToEarnOnTimer;
    public GameObject rouletteSpinGroup;
    public Image earnSpinsImage;
    public CashKingSocialHUD cashKingSocialHUD;
    public Animator skyAnimator;

    public Image spinCounterFrame;
    public Image spinCounterCenter;
    public Image cashKingFrame;

    public SpriteGradientData spriteGradientData;

    public Transform parentUpgradeEffect;
    public GameObject upgradeEffectPrefab;

    public GameObject wheelLevelUpText;
    public Animator multiplierAnimator;
    public TextMeshProUGUI sliceMultipliedValue_bot, sliceMultipliedValue_top, sliceMultiplier_bot, sliceMultiplier_top;

    private void OnEnable()
    {
        // These handlers run only while this component is enabled. The middle-deceleration handler
        // is attached again each time RouletteEndDecelerating runs.
        Roulette.OnRouletteStop += RouletteHasStopped;
        Roulette.OnRouletteStartDeceleration += RouletteIsDecelerating;
        Roulette.OnRouletteMiddleDeceleration += RouletteMiddleDecelerating;
        Roulette.OnRouletteEndDeceleration += RouletteEndDecelerating;
        Roulette.OnRouletteWaitForServer += RouletteWaitingServerResponse;
    }


    /// <summary>
    /// Four of the five handlers attached in OnEnable are detached here; the
    /// middle-deceleration one removes itself in RouletteMiddleDecelerating.
    /// </summary>
    private void OnDisable()
    {
        Roulette.OnRouletteStop -= RouletteHasStopped;
        Roulette.OnRouletteStartDeceleration -= RouletteIsDecelerating;
        Roulette.OnRouletteEndDeceleration -= RouletteEndDecelerating;
        Roulette.OnRouletteWaitForServer -= RouletteWaitingServerResponse;
    }


    public void PlaySkyMovementAnimation()
    {
        skyAnimator.SetTrigger("moveSky");
    }

    public void StartSkyLoopAnimation()
    {
        skyAnimator.SetTrigger("moveSkyLoopStart");
    }

    public void StopSkyLoopAnimation()
    {
        skyAnimator.SetTrigger("moveSkyLoopEnd");
    }

    void RouletteHasStopped()
    {
        // The flag is cleared after the stop notice, so the next spin's first deceleration event
        // can notify again.
        app.InGamePlayNotify(MVCNotifications.Roulette.RouletteStopped, rouletteModel.rouletteReference.currentSliceComponent);
        rouletteModel.isRouletteAcelerating = false;
    }

    void RouletteWaitingServerResponse()
    {
        // Unlike the stop and deceleration notices, this one passes null first and the slice as
        // the third argument.
        app.InGamePlayNotify(MVCNotifications.Roulette.RouletteWaitingResponse, null, rouletteModel.rouletteReference.currentSliceComponent);
    }

    public void ToggleMultiplier()
    {
        // The toggle is allowed only when the wheel is idle and the touch blocker is inactive.
        // Otherwise only the fail animation plays.
        if (!app.model.RouletteModel.rouletteReference.isSpinning && !app.hudManager.interactionManager.touchBlocker.activeSelf)
        {
            // The multiplier is read before the Toggle notification, because handling that
            // notification changes currentMultiplier. Going from 1 to 2, for example, this plays
            // "press_x1 to x2" and then "idle_x2".
            int _previousMultiplier = app.model.RouletteModel.currentMultiplier;
            app.InGamePlayNotify(MVCNotifications.Roulette.Toggle, this);

            app.view.deckView.SetMultiplierAnimation(0, string.Format("press_x{0} to x{1}", _previousMultiplier, app.model.RouletteModel.currentMultiplier), false);
            app.view.deckView.AddMultiplierAnimation(0, string.Format("idle_x{0}", app.model.RouletteModel.currentMultiplier), false, 0f);
        }
        else
        {
            app.view.deckView.SetMultiplierAnimation(0, string.Format("press_x{0} fail", app.model.RouletteModel.currentMultiplier), false);
            app.view.deckView.AddMultiplierAnimation(0, string.Format("idle_x{0}", app.model.RouletteModel.currentMultiplier), false, 0f);
        }

        // The press sound plays on success and on failure, but only while the multiplier spine is
        // visible.
        if (app.view.deckView.multiplierSpine.gameObject.activeSelf)
        {
            SoundManager.instance.PlaySoundEffect(AudioNames.Play_ButtonPressGeneric.ToString());
        }
    }
    public void ChangeMultiplierFrom(int prevMultipler)
    {
        int _previousMultiplier = app.model.RouletteModel.currentMultiplier;
        app.view.deckView.AddMultiplierAnimation(0, string.Format("idle_x{0}", app.model.RouletteModel.currentMultiplier), false, 0f);
    }
    
    public void SpinRoulette()
    {
        SpinRoulette(true);
    }

    public void SpinRoulette(bool checkTouch)
    {
        // If checkTouch is false, the touch blocker is ignored and only isSpinning can refuse the
        // spin.
        if(!app.model.RouletteModel.rouletteReference.isSpinning && (!checkTouch || (checkTouch && !app.hudManager.interactionManager.touchBlocker.activeSelf)))
        {
            app.view.deckView.SetDeckAnimation(0, "spinButton_push", false);
            app.view.deckView.AddDeckAnimation(0, "spinButton_idle", true, 0f);

            SoundManager.instance.PlaySoundEffect(AudioNames.Play_SpinButtonPressDown.ToString());
            app.InGamePlayNotify(MVCNotifications.Roulette.Spin, this);
            app.view.deckView.deckFX.PlayFXOnScene("SpinButtonPress");

            // Spin quest progress grows by the multiplier, so a spin at x3 adds 3. Any spin at x2
            // or higher also adds 1 to the x2 quest.
            app.controller.questController.EventProgress(QuestType.SpinAction, QuestSources.PetSelf, "Any", app.model.RouletteModel.currentMultiplier);
            if (app.model.RouletteModel.currentMultiplier >= 2)
                app.controller.questController.EventProgress(QuestType.SpinAction, QuestSources.x2, "Any", 1);
        }
        else
        {
            SoundManager.instance.PlaySoundEffect(AudioNames.Play_ButtonPressGeneric.ToString());
            app.view.deckView.SetDeckAnimation(0, "spinButton_pushFail", false);
            app.view.deckView.AddDeckAnimation(0, "spinButton_idle", true, 0f);
        }
    }

    public void RouletteIsDecelerating()
    {
        // Only the first deceleration event of a spin acts here. Later ones are ignored until
        // RouletteHasStopped resets the flag.
        if (!rouletteModel.isRouletteAcelerating)
        {
            app.InGamePlayNotify(MVCNotifications.Roulette.RouletteDecelerating, rouletteModel.rouletteReference.currentSliceComponent);
            rouletteModel.isRouletteAcelerating = true;

            rouletteFX.KillParentParticles(rouletteFX.GetFXByName("SpinWheel"));
        }
    }

    public void RouletteEndDecelerating()
    {
        // The middle-deceleration handler detaches itself after one call, so the slow-down sound
        // plays once per end-deceleration event.
        Roulette.OnRouletteMiddleDeceleration += RouletteMiddleDecelerating;

    }

    public void RouletteMiddleDecelerating()
    {
        SoundManager.instance.StopLoopingFX(AudioNames.Play_WheelLoop.ToString());
        SoundManager.instance.PlaySoundEffect("Play_WheelSlowDown");
        Roulette.OnRouletteMiddleDeceleration -= RouletteMiddleDecelerating;

    }
    public void PlayRouletteDecelerationSFX()
    {
        // The stop preset is picked by its name. Presets other than these two play no finish sound
        // here.
        if (app.model.RouletteModel.rouletteReference.currentRouletteStopPreset.name == "Sudden Stop")
        {
            SoundManager.instance.PlaySoundEffect(AudioNames.Play_WheelFinish.ToString());
        }
        else if (app.model.RouletteModel.rouletteReference.currentRouletteStopPreset.name == "BackAndForth")
        {
            SoundManager.instance.PlaySoundEffect(AudioNames.Play_WheelFinish2.ToString());
        }
    }

    public void RouletteUpgrade(SliceComponent sliceToUpgrade)
    {
        // The wheel turns to the slice first. InstantiateRouletteUpgradeFX runs as the callback
        // once it gets there, so the effect lands on that slice.
        app.model.RouletteModel.rouletteReference.GoToSlice(sliceToUpgrade, InstantiateRouletteUpgradeFX);
    }

    public void ShowMultiplierAnimation(SliceComponent slice)
    {
        SoundManager.instance.PlaySoundEffect("Play_2xGold");
        multiplierAnimator.gameObject.Activate();
        // The animator receives the slice text's character count, before the text fields below are
        // changed.
        multiplierAnimator.SetInteger("characters", slice.sliceTextComponent.text.Length);
        // The shown value is the slice value times the multiplier, so 500 at x3 shows as 1500 in
        // formatted form.
        sliceMultipliedValue_bot.text = NumberFormatter.ToFormattedString(slice.GetSliceIntValue() * app.model.RouletteModel.currentMultiplier, true);
        sliceMultipliedValue_top.text = NumberFormatter.ToFormattedString(slice.GetSliceIntValue() * app.model.RouletteModel.currentMultiplier, true);
        sliceMultiplier_bot.text = string.Format("<size=26>x</size>{0}", app.model.RouletteModel.currentMultiplier);
        sliceMultiplier_top.text = string.Format("<size=26>x</size>{0}", app.model.RouletteModel.currentMultiplier);
        multiplierAnimator.SetTrigger("multiply");
        slice.sliceAnimator.SetTrigger("multiply");

        // The hide delay is twice the length of whichever animator state is current at this call.
        this.ExecuteDelayed(() =>
        {
            multiplierAnimator.gameObject.Deactivate();
        }, multiplierAnimator.GetCurrentAnimatorStateInfo(0).length * 2);
    }

    public void InstantiateRouletteUpgradeFX()
    {
        // This relies on GoToSlice having made the upgraded slice the current one.
        SliceComponent _sliceToUpgrade = app.model.RouletteModel.rouletteReference.currentSliceComponent;
        
        GameObject _upgradeEffect = Instantiate(Asset.Load<GameObject>("UpgradeSpineFX"), _sliceToUpgrade.sliceTextRect.transform, false);
        // The effect is parented to the slice text and raised slightly above it.
        _upgradeEffect.transform.position += Vector3.up * 1.05f;

        // After 2.25 seconds the slice values are refilled. The effect object itself is destroyed
        // 10 seconds after it is created.
        this.ExecuteDelayed(ChangeUpgradedSliceValue, _sliceToUpgrade, 2.25f);

        Destroy(_upgradeEffect, 10f);
    }

    void ChangeUpgradedSliceValue(SliceComponent sliceToUpgrade)
    {
        app.model.RouletteModel.FillRouletteSliceValue();
        // The upgrade is over: the bunny comes back, and the touches with a check for a further upgrade.
        app.view.rewardVideoView.SetPause(false);
        // Touches are re-enabled, and the next upgrade check runs, only once the upgrade button
        // value has finished updating.
        app.hudManager.upperHUDHandler.UpdateSliceUpgradeButtonValue(() =>
        {
            app.hudManager.interactionManager.EnableAllTouches();
            app.hudManager.upperHUDHandler.CheckIfUpgradable(true);
        });
    }

    public void SetUpSpinCounterSlider()
    {
        // The slider's maximum is set before the update, so the new value fits the new range.
        spinCounterSlider.maxValue = app.model.RouletteModel.rouletteMaxSpins;
        UpdateSpinsValueHUD();
    }

    public void UpdateSpinsValueHUD()
    {
        // The spin count arrives through a callback, so the HUD changes only once InventoryManager
        // has supplied the value.
        InventoryManager.instance.GetResource(UserResources.Spins, DActionExtension.addAction<double>(this, (spinsValue) =>
        {
            app.model.RouletteModel.SpinsLeft = (int)spinsValue;
            // The counter text is capped at the maximum, so 55 spins with a maximum of 50 shows
            // "50/50". SpinsLeft itself keeps 55.
            app.hudManager.upperHUDHandler.spins.text = Math.Min(spinsValue, app.model.RouletteModel.rouletteMaxSpins).ToString() + "/" + app.model.RouletteModel.rouletteMaxSpins.ToString();
            app.view.rouletteView.UpdateSpinCounterValue();
            app.view.rouletteView.UpdateRouletteTimer((float)app.model.RouletteModel.secondsPassed);
        }), true);
    }
    
    public void FillSpins(int amount)
    {
        // The "+amount" icon and the HUD refresh both wait this long, so they appear after the
        // fill effect.
        float time = 2.2f;
        Roulette _currentRoulette = app.model.RouletteModel.rouletteReference;
        // The wheel snaps to the MoreSpins slice so the effect and icon play over it.
        _currentRoulette.SetToSlice(_currentRoulette.GetSliceByName("MoreSpins"));
        app.controller.rouletteController.PlayIconAnimation("spins");
        rouletteFX.PlayFX("EarnSpins");
        SoundManager.instance.PlaySoundEffect(AudioNames.Play_SpinsFill.ToString());

        this.ExecuteDelayed(app.view.rouletteView.ShowEarnSpinsFromRoulette, amount, time);
        this.ExecuteDelayed(app.view.rouletteView.UpdateSpinsValueHUD, time);
    }

    public void UpdateSpinCounterValue()
    {
        StartCoroutine(SmoothSliderValueChange(app.model.RouletteModel.SpinsLeft));
        AnimateSpinCounter();
    }

    IEnumerator SmoothSliderValueChange(float newValue)
    {
        float _currentValue = spinCounterSlider.value;
        float _time = 0.0f;

        // Time goes up by 1.5 per second, so the slide takes about two thirds of a second. Each
        // step lerps from the value saved at the start.
        while(_time < 1.0f)
        {
            float _crescentValue = Mathf.Lerp(_currentValue, newValue, _time);
            _time += Time.deltaTime * 1.5f;
            spinCounterSlider.value = _crescentValue;
            yield return null;
        }

        // The target is set outright at the end, because the last lerp step stops just short of
        // it.
        spinCounterSlider.value = newValue;
    }

    /// <summary>
    /// Plays the result icon over the slice's value, where the upgrade effect also goes; complete
    /// runs when the icon animation ends.
    /// </summary>
    public void PlaySpinIconAnimation(string animationName, SliceComponent slice, Spine.AnimationState.TrackEntryDelegate complete)
    {
        IconsSpine.transform.position = slice.sliceTextRect.position;
        IconsSpine.AnimationState.SetAnimation(0, animationName, false).Complete += complete;
    }

    public void PlayShieldEndEffect(TrackEntry entry)
    {
        // The first shield is shown right away. One more is queued for each extra step of
        // multiplier, so x3 queues two more.
        int amount = app.model.RouletteModel.currentMultiplier - 1;
        int amountReturned = 0;
        SoundManager.instance.PlaySoundEffect(AudioNames.Play_ShieldHUD.ToString());
        // Each shield that ShowNextShield cannot show adds 1 to amountReturned, and that count is
        // given back as spins.
        amountReturned += app.hudManager.upperHUDHandler.ShowNextShield() ? 0 : 1;
        if (amount > 0)
        {
            // Each queued shield plays faster than the one before. With x3 the time scale goes
            // from +0.5 to +1.0, and the last completion sets it back to 1.
            IconsSpine.timeScale += 0.5f;
            // The current animation is cleared before queueing, so the extra shields start at
            // once.
            IconsSpine.AnimationState.ClearTracks();
            for (int i = 0; i < amount; i++)
            {
                // Each callback captures its own copy of the index, so only the last queued shield
                // finishes the effect.
                int tempI = i;
                IconsSpine.AnimationState.AddAnimation(0, "shield", false, 0f).Complete += delegate (TrackEntry track)
                {
                    SoundManager.instance.PlaySoundEffect(AudioNames.Play_ShieldHUD.ToString());
                    amountReturned += app.hudManager.upperHUDHandler.ShowNextShield() ? 0 : 1;

                    if (tempI < amount - 1)
                    {
                        IconsSpine.timeScale += 0.5f;
                    }
                    else
                    {
                        IconsSpine.timeScale = 1;
                        FinishShieldEffect(amountReturned);
                    }
                };
            }
        }
        else
        {
            FinishShieldEffect(amountReturned);
        }
    }

    private void FinishShieldEffect(int spinsBack)
    {
        // Touches are re-enabled only when the game status is above AttackMode. The out-of-spins
        // check runs in every case.
        if (app.gameStatus > GameStatus.AttackMode)
        {
            app.hudManager.interactionManager.EnableAllTouches();
        }

        if (spinsBack > 0)
        {
            app.controller.rouletteController.GiveSpinsBack(spinsBack);
        }

        app.controller.rouletteController.CheckOutOfSpins();
    }

    public void AnimateSpinCounter()
    {
        // The counter spine is reset before each play, so the movement animation always starts
        // from the beginning.
        spinCounterSpine.Initialize(false);
        spinCounterSpine.AnimationState.SetAnimation(0, "movement", false);
        spinCounterSpine.AnimationState.AddAnimation(0, "idle", false, 0f);

        app.hudManager.sceneFXManager.PlayFXOnScene("SpinFluidFX");
    }

    public void PlayFX(string fxName)
    {
        rouletteFX.PlayFX(fxName);
    }

    public void PlaySpinFX()
    {
        PlayFX("SpinWheel");
    }

    public void UpdateRouletteTimer(float value)
    {
        // There are four cases. Before OnIsland everything is hidden. Below the maximum, the
        // refill timer shows as minutes and seconds, with the gain per refill; 125 seconds shows
        // "02:05". At the maximum, the "spins full" text shows. Above the maximum, the excess is
        // shown instead.
        if (app.gameStatus < GameStatus.OnIsland)
        {
            rouletteSpinToEarnOnTimer.gameObject.Deactivate();
            rouletteSpinGroup.Deactivate();
            rouletteSpinTimer.gameObject.Deactivate();
        }
        else if (app.model.RouletteModel.SpinsLeft < app.model.RouletteModel.rouletteMaxSpins)
        {
            rouletteSpinToEarnOnTimer.gameObject.Activate();
            rouletteSpinGroup.Activate();
            rouletteSpinTimer.gameObject.Activate();

            TimeSpan time = TimeSpan.FromSeconds(value);
            rouletteSpinTimer.text = string.Format("{0:D2}:{1:D2}", (int)time.TotalMinutes, time.Seconds);
            rouletteSpinToEarnOnTimer.text = "+" + app.model.RouletteModel.rouletteWinsPerSlice;
        }
        else if (app.model.RouletteModel.SpinsLeft == app.model.RouletteModel.rouletteMaxSpins)
        {
            rouletteSpinTimer.text = Localization.Instance.GetText("wheel_spinsFull");
            rouletteSpinToEarnOnTimer.gameObject.Deactivate();
            rouletteSpinGroup.Deactivate();
            rouletteSpinTimer.gameObject.Activate();
        }
        else
        {
            rouletteSpinTimer.gameObject.Deactivate();
            rouletteSpinGroup.Activate();
            rouletteSpinToEarnOnTimer.gameObject.Activate();

            // This runs only when SpinsLeft is above the maximum, so the absolute value gives the
            // excess: 55 against 50 shows 5.
            rouletteSpinToEarnOnTimer.text = Mathf.Abs(app.model.RouletteModel.rouletteMaxSpins - app.model.RouletteModel.SpinsLeft).ToString();
        }
    }

    public void SetTimerBGColor()
    {
    }

    public void GetCashKing()
    {
        // The real cash king is fetched only after MapMode. GetDummyCashKing covers MapMode and
        // earlier, so exactly one of the two acts.
        if (app.gameStatus > GameStatus.MapMode)
        {
            SocialManager.instance.GetCashKing(FillCashKingSocialInfo, true);
        }
    }

    public void GetDummyCashKing()
    {
        if (app.gameStatus <= GameStatus.MapMode)
        {
            FillCashKingSocialInfo(SocialManager.instance.GetDummyCashKing());
        }
    }

    public void FillCashKingSocialInfo(DBData.CashKing cashKing)
    {
        cashKingSocialHUD.SetupNextCashKing(cashKing);
    }

    public void ShowEarnSpinsIcon(int amount, Vector3 targetPosition)
    {
        earnSpinsImage.GetComponentInChildren<TextMeshProUGUI>().text = "+" + amount.ToString();
        earnSpinsImage.gameObject.SetActive(true);
        MoveSpinEarnIcon(targetPosition);
    }

    public void ShowEarnSpinsFromRoulette(int amount)
    {
        // The icon flies to this fixed local position.
        ShowEarnSpinsIcon(amount, new Vector3(60,40,-300));
    }

    private void MoveSpinEarnIcon(Vector3 targetPosition)
    {
        // The move works in local space and takes half a second. When it ends, DisableSpinEarnIcon
        // is called on this object by name.
        iTween.MoveTo(earnSpinsImage.gameObject, 
            iTween.Hash(
                "position", targetPosition,
                "islocal", true,
                "time", 0.5f,
                "easeType", iTween.EaseType.easeInSine,
                "oncompletetarget", gameObject,
                "oncomplete", "DisableSpinEarnIcon"
                ));
    }

    private void ResetSpinEarnPosition()
    {
        // The icon is parked 1000 units along its local z axis.
        earnSpinsImage.transform.localPosition = Vector3.forward * 1000;
    }

    public void SetRouletteSpritePerWorld(Action callback = null)
    {
        // The sprites come from a bundle named after the player's island number, so each world
        // gets its own wheel look.
        StartCoroutine(AssetsManager.instance.GetAllSpritesFromBundle("world" + app.model.IslandsModel.PlayerIsland.IslandNumber, (_rouletteSprites) =>
        {
            List<Sprite> _sliceList = new List<Sprite>();
            for (int i = 0; i < _rouletteSprites.Length; i++)
            {
                // Null entries in the bundle array are skipped.
                if (_rouletteSprites[i])
                {
                    if (_rouletteSprites[i].name == "slice_a" || _rouletteSprites[i].name == "slice_b")
                    {
                        _sliceList.Add(_rouletteSprites[i]);
                    }
                    else if (_rouletteSprites[i].name == "cashkingFrame")
                    {
                        cashKingFrame.sprite = _rouletteSprites[i];
                    }
                }
            }

            // The slice list holds slice_a and slice_b in the order the bundle returns them. Index
            // 0 goes on even slices.
            SetRouletteSliceSprites(_sliceList);

            spriteGradientData.SetMaterialData(1);

            // The callback runs only after the sprites and material data have been applied.
            if (callback != null) callback();
        }));
        
    }

    private void SetRouletteSliceSprites(List<Sprite> sliceSprites)
    {
        List<SliceComponent> _rouletteSlices = app.model.RouletteModel.rouletteReference.rouletteSlicesList;

        for (int i = 0; i < _rouletteSlices.Count; i++)
        {
            // Slices alternate between the two sprites. sliceSprites must hold at least two
            // entries once the wheel has more than one slice.
            if(i % 2 == 0)
            {
                _rouletteSlices[i].ChangeSliceBodyImage(sliceSprites[0]);
            }
            else
            {
                _rouletteSlices[i].ChangeSliceBodyImage(sliceSprites[1]);
            }
        }
    }
}
