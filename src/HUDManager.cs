/*
 * Holds references to the gameplay HUD's handlers and widgets and exposes small entry points that
 * forward to the application's views, models and handlers. While enabled it listens to
 * app.mvcStart and resets the upper HUD's two main values to 0 when that event fires. Other
 * methods hide or show the main HUD pieces, pick the canvas scaler's match axis from the camera
 * aspect, and run the startup tutorial checks as a chain of callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using EnumHelper;
using PathologicalGames;
using Spine.Unity;

public class HUDManager : MVCElement
{
    public List<NotifiableHUD> notifiableHUDList;
    public Canvas canvas;
    public InteractionManager interactionManager;
    public ScreenNavigationHandler screenNavigationHandler;
    public UnityEngine.UI.Button rouletteButton;
    public SkeletonGraphic spinButtonAnimator;
    public SkeletonGraphic cannonBallSpine;
    public PopUpsHandler popUpsHandler;
    public UpperHUDHandler upperHUDHandler;
    public MysteryGuessHUD mysteryGuessHUD;
    public TreasuresHUDHandler treasureHUDHandler;
    public PowerUpHud powerUpHud;
    public MultipleActionsIndicator multipleActionsIndicator;
    public GameObject bgOverlayGameplay;
    public GameObject bgOverlayTooltip;
    public GameObject rouletteIslandBottonHUD;
    public GameObject tutorialContainer;
    public FXManager sceneFXManager;

    void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so re-enabling does not add a second handler.
        app.mvcStart += MVCStart;
    }

    void OnDisable()
    {
        app.mvcStart -= MVCStart;
    }

    void MVCStart()
    {
        InitiateHUDS();
    }

    public void InitiateHUDS()
    {
        upperHUDHandler.UpdateMainTexts(0, 0);
    }

    public void NotifyHUDChange(string HUDNotification, int value)
    {
        switch (HUDNotification)
        {
        }
    }

    public void SetCanvasCamera()
    {
        // Camera.main is read at call time, so this must be called again if the main camera
        // changes.
        app.view.canvas.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    public void SpinRoulette()
    {
        app.view.rouletteView.SpinRoulette();
    }

    public void ToggleMultiplier()
    {
        app.view.rouletteView.ToggleMultiplier();
    }

    public void OpenBuildPopUp()
    {
        // Sets the non-looping push clip on track 0, then adds the looping idle clip on the same
        // track with no delay.
        app.view.deckView.SetDeckAnimation(0, "buildButton_push", false);
        app.view.deckView.AddDeckAnimation(0, "buildButton_idle", true, 0f);
        SoundManager.instance.PlaySoundEffect("Play_BuildButton");
        // Gestures stay disabled until another call re-enables them.
        app.hudManager.interactionManager.DisableGestures();
        popUpsHandler.buildPopUp.SetUnlockedAndCurrentBuy();
    }

    public void BackFromAttack()
    {
        app.InGamePlayNotify("back.attack", null);
    }

    public void DeactivateMainHUDElements()
    {
        app.model.RouletteModel.rouletteReference.gameObject.Deactivate();
        app.view.deckView.ShowDeck(false);
        app.view.petView.DeactivatePet();
        upperHUDHandler.gameObject.Deactivate();
        screenNavigationHandler.constructionHUDManager.gameObjectReference.Deactivate();
        screenNavigationHandler.mainOptionsHUDHandler.panelRect.gameObject.Deactivate();
    }

    /// <summary>
    /// Restores only the roulette, deck and upper HUD; the pet, construction HUD and options panel
    /// hidden above are not reactivated here.
    /// </summary>
    public void ActivateMainHUDElements()
    {
        app.model.RouletteModel.rouletteReference.gameObject.Activate();
        app.view.deckView.ShowDeck(true);
        upperHUDHandler.gameObject.Activate();
    }

    public void SetCanvasScalerMatchWidthOrHeight()
    {
        // Aspect is width over height: 1440x1920 gives 0.75 and matches height (1), while
        // 1080x1920 gives about 0.56 and matches width (0).
        if (Camera.main.aspect >= 0.7f)
        {
            canvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 1;
        }
        else
        {
            canvas.GetComponent<CanvasScaler>().matchWidthOrHeight = 0;
        }

    }

    public void CheckStartupTutorials(bool isStartup = false, System.Action checkCB = null)
    {
        // In any other game status neither NextStartupStep nor checkCB runs, so a caller waiting
        // on checkCB is never called back.
        if (app.gameStatus == GameStatus.GAMEPLAY_DEFAULT)
        {
            // The pet level-up check runs first, and everything else waits for its callback.
            app.hudManager.popUpsHandler.petPopup.CheckAndSetupLevelUpTutorial(() => {

                    // When the Pets flag is set, the missions tutorial is skipped. Both paths then
                    // advance startup if isStartup is set, and call checkCB.
                    if (!app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.Pets]) {
                        app.hudManager.popUpsHandler.petQuestsPopup.CheckAndSetupMissionsTutorial(() =>
                        {
                            if (isStartup)
                            {
                                app.NextStartupStep();
                            }

                            if (checkCB != null)
                                checkCB();
                        });
                    }
                    else
                    {
                        if (isStartup)
                        {
                            app.NextStartupStep();
                        }

                        if (checkCB != null)
                            checkCB();
                    }
                }
            );
        }
    }
}
