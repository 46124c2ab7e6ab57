using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DBData;

/// <summary>
/// Drives the first-run tutorial (GameStatus below PERMANENT_UPGRADES_01, MVCMainScene). The saved
/// status is where a new session picks it up:
/// below FIRST_WORKER, the buy sequence, with the main HUD hidden;
/// FIRST_WORKER, the HUD comes back and the hand spins the wheel into the scripted first attack
/// (TutorialIslandsController), whose target choice saves TUTORIAL_STEP3;
/// TUTORIAL_STEP3, a spin into the dummy steal, whose guess saves TUTORIAL_STEP7;
/// TUTORIAL_STEP7, a spin into the revenge attack, whose target choice saves TUTORIAL_STEP8;
/// TUTORIAL_STEP8, once back on the wheel, the end: GAMEPLAY_DEFAULT.
/// Nothing in src sets or reads TUTORIAL_STEP1, 2, 4, 5 or 6, so no step of this tutorial saves
/// them; a session saved at one of them picks up at the step below it.
/// </summary>
public class TutorialManager : MVCElement
{
    public TutorialMessageHUD tutorialMessageHUD;
    public TutorialHandManager tutorialHandManager;
    /// <summary>
    /// The build pop-up items the buy sequence buys, in that order (TutorialHandManager.StartBuySequence).
    /// </summary>
    public List<BuildPopUpItem> buildingBuySequence = new List<BuildPopUpItem>();
    /// <summary>
    /// The hole of overlayWithMask, moved onto whatever the hand points at.
    /// </summary>
    public Transform overlayMask;
    public GameObject overlayWithMask;
    /// <summary>
    /// Hand taps so far, counted by TutorialHandManager.PostClickActions while the tutorial runs.
    /// </summary>
    public int tutorialSteps;
    /// <summary>
    /// Resumed by TutorialMessageHUD when a tutorial message closes.
    /// </summary>
    public MethodSequencer _currentSequencer;

    // Run by the next GetNextHandAction, i.e. after the hand tap that is in progress.
    private Action m_nextHandAction;
    // The scene's own islands controller and interaction manager, set aside while the tutorial's
    // stand in for them.
    private IslandsController m_sceneIslandsController;
    private InteractionManager m_sceneInteractionManager;

    /// <summary>
    /// Called by MVCMainScene while the profile loads. TutorialIslandsController (scripted raids)
    /// and TutorialInteractionManager (no gestures before GAMEPLAY_DEFAULT, no back key) are found
    /// under this object, which MVCMainScene destroys for players past the tutorial, so they stand in
    /// for the scene's own until the tutorial ends. The steps start once the game has started
    /// (mvcStart), after the wheel has been filled.
    /// </summary>
    public void StartTutorial()
    {
        TutorialIslandsController tutorialIslandsController = GetComponentInChildren<TutorialIslandsController>(true);
        if (tutorialIslandsController != null && tutorialIslandsController != app.controller.IslandController)
        {
            m_sceneIslandsController = app.controller.IslandController;
            // Disabled, it leaves the notification bus (InGamePlayNotifiable.OnDisable).
            m_sceneIslandsController.enabled = false;
            app.controller.IslandController = tutorialIslandsController;
        }

        TutorialInteractionManager tutorialInteractionManager = GetComponentInChildren<TutorialInteractionManager>(true);
        if (tutorialInteractionManager != null && tutorialInteractionManager != app.hudManager.interactionManager)
        {
            m_sceneInteractionManager = app.hudManager.interactionManager;
            m_sceneInteractionManager.enabled = false;
            app.hudManager.interactionManager = tutorialInteractionManager;
            tutorialInteractionManager.DisableAllTouches();
        }

        app.mvcStart += BeginTutorial;
    }

    void BeginTutorial()
    {
        app.mvcStart -= BeginTutorial;

        if (app.gameStatus < GameStatus.FIRST_WORKER)
        {
            if (app.gameStatus < GameStatus.TUTORIAL_START)
            {
                SetGameStatus(GameStatus.TUTORIAL_START);
            }
            // After the loading overlay has gone (ScenesManager.RemoveLoading, 0.5 s).
            this.ExecuteDelayed(StartBuildSequence, 1f);
        }
        else if (app.gameStatus < GameStatus.TUTORIAL_STEP8)
        {
            // Past the first attack, the tutorial islands controller takes the next attack for the
            // revenge one (its isFirstAttack and attackNumber).
            TutorialIslandsController tutorialIslandsController = app.controller.IslandController as TutorialIslandsController;
            if (app.gameStatus >= GameStatus.TUTORIAL_STEP3 && tutorialIslandsController != null)
            {
                tutorialIslandsController.isFirstAttack = false;
                tutorialIslandsController.attackNumber = 1;
            }
            StartRouletteStep();
        }
        else
        {
            EndTutorial();
        }
    }

    /// <summary>
    /// Called by TutorialHandManager after each hand tap (and by InitiateActions): sets up the hand
    /// for what follows the tap, if the tap left anything to follow.
    /// </summary>
    public void GetNextHandAction()
    {
        if (m_nextHandAction != null)
        {
            Action nextHandAction = m_nextHandAction;
            m_nextHandAction = null;
            nextHandAction();
        }
    }

    /// <summary>
    /// Saves the tutorial step, locally and on the server. The raid steps come from
    /// TutorialIslandsController; each readies the wheel for the raid that follows it.
    /// </summary>
    public void SetGameStatus(GameStatus status)
    {
        UserDB.UpdateGameplayStatus(status);

        switch (status)
        {
            case GameStatus.TUTORIAL_STEP3:
                // First attack's target chosen: the steal comes next.
                SetRouletteResult("Steal");
                break;

            case GameStatus.TUTORIAL_STEP7:
                // Steal guess made: the revenge attack comes next, once back on the wheel.
                SetRouletteResult("Attack");
                StartCoroutine(Co_WhenBackOnRoulette(AfterSteal));
                break;

            case GameStatus.TUTORIAL_STEP8:
                // Revenge target chosen: the tutorial ends once back on the wheel.
                StartCoroutine(Co_WhenBackOnRoulette(EndTutorial));
                break;
        }
    }

    #region Buy sequence

    /// <summary>
    /// The main HUD, build button included, is hidden up to FIRST_WORKER (MVCMainScene), so the
    /// tutorial opens the build pop-up itself, as the hand does between purchases
    /// (TutorialHandManager.BuyFromListHandAction). Opening it marks the items already bought
    /// (BuildPopUpHandler.CheckUnlockedAndCurrentBuy), which leave the sequence, for a session that
    /// stopped halfway through it.
    /// </summary>
    void StartBuildSequence()
    {
        app.hudManager.OpenBuildPopUp();
        buildingBuySequence.RemoveAll(item => item.wasPurchased);

        if (buildingBuySequence.Count > 0)
        {
            tutorialHandManager.SetHandSpineAnimation("tap");
        }
        tutorialHandManager.StartBuySequence();
    }

    /// <summary>
    /// Called by TutorialHandManager when no building is left to buy. The builders have done their
    /// first work: FIRST_WORKER, the last status with the main HUD hidden.
    /// </summary>
    public void BuildSequenceEnded()
    {
        tutorialHandManager.DisableHand();
        overlayWithMask.Deactivate();
        // A purchase closes the pop-up itself (IslandsController.BuildingUpgradeAnimation); one that
        // could not be paid leaves it open.
        if (app.hudManager.popUpsHandler.buildPopUp.gameObject.activeSelf)
        {
            app.hudManager.popUpsHandler.buildPopUp.CloseWindow();
        }

        SetGameStatus(GameStatus.FIRST_WORKER);
        StartRouletteStep();
    }

    #endregion

    #region Roulette

    void StartRouletteStep()
    {
        _currentSequencer = new MethodSequencer();
        _currentSequencer.AddToQueue(ShowMainHUD, 1f);
        _currentSequencer.AddToQueue(ActivateHandOnRouletteIdle, 1f);
        _currentSequencer.StartSequence(this);
    }

    /// <summary>
    /// Brings back what MVCMainScene hid up to FIRST_WORKER (roulette, deck, upper HUD) and the wheel
    /// data that DataLoaded fills only for a visible wheel; the wheel, laid out while hidden, finds
    /// its slices again first, as RouletteHUDHandler.FirstShowRoulette does. Before the end of the
    /// tutorial the cash king shown is the dummy one (RouletteView.GetDummyCashKing).
    /// </summary>
    void ShowMainHUD()
    {
        app.hudManager.ActivateMainHUDElements();
        app.hudManager.bgOverlayGameplay.Deactivate();
        app.model.RouletteModel.rouletteReference.InitiateRoulette();
        app.model.RouletteModel.FillRouletteData(app.model.UserModel.RouletteType);
        app.view.rouletteView.GetDummyCashKing();

        SetRouletteResult(app.gameStatus >= GameStatus.TUTORIAL_STEP3 && app.gameStatus < GameStatus.TUTORIAL_STEP7 ? "Steal" : "Attack");
    }

    /// <summary>
    /// The scripted raids (TutorialIslandsController) follow the wheel, so the tutorial picks the
    /// slice: every other slice gets chance 0, which Roulette never draws. EndTutorial puts the
    /// player's own chances back.
    /// </summary>
    void SetRouletteResult(string sliceName)
    {
        Roulette roulette = app.model.RouletteModel.rouletteReference;
        for (int i = 0; i < roulette.rouletteSlicesList.Count; i++)
        {
            string name = roulette.rouletteSlicesList[i].sliceData.sliceName;
            roulette.ChangeSliceChance(name, name == sliceName ? 1 : 0);
        }
    }

    /// <summary>
    /// Points the hand at the spin button; its tap spins the wheel
    /// (TutorialHandManager.PostRouletteClickActions). Also called by TutorialIslandsController 2 s
    /// after the first attack.
    /// </summary>
    public void ActivateHandOnRouletteIdle()
    {
        Vector3 spinButtonPosition = app.model.RouletteModel.spinRouletteButton.transform.position;

        tutorialHandManager.SetHandSpineAnimation("tap");
        tutorialHandManager.SetHandTapRouletteGesture();
        tutorialHandManager._currentHandRouletteAction = OnTutorialSpin;
        tutorialHandManager.SetHandPosition(spinButtonPosition);
        overlayMask.position = spinButtonPosition;
        overlayWithMask.Activate();
    }

    /// <summary>
    /// Before the first attack the hand waits for the attack message (TutorialIslandsController,
    /// 7 s after the island is ready) to close, then points at a target.
    /// </summary>
    void OnTutorialSpin()
    {
        overlayWithMask.Deactivate();

        if (app.gameStatus < GameStatus.TUTORIAL_STEP3)
        {
            MethodSequencer sequencer = new MethodSequencer();
            sequencer.AddToQueue(sequencer.PauseSequence);
            sequencer.AddToQueue(PointHandAtAttackTarget);
            _currentSequencer = sequencer;
            sequencer.StartSequence(this);
        }
    }

    /// <summary>
    /// BackFromSteal, which TutorialIslandsController does not override, sets the local status to
    /// GAMEPLAY_DEFAULT and lets gestures back; the saved status is still TUTORIAL_STEP7. The hand
    /// comes back to the wheel after 2 s, as after the first attack.
    /// </summary>
    void AfterSteal()
    {
        app.gameStatus = GameStatus.TUTORIAL_STEP7;
        app.hudManager.interactionManager.DisableGestures();
        this.ExecuteDelayed(ActivateHandOnRouletteIdle, 2f);
    }

    /// <summary>
    /// A raid is over when its screen gives way to the wheel (ScreenNavigationHandler.BackFromAttackHUD,
    /// BackFromCashKingHUD).
    /// </summary>
    IEnumerator Co_WhenBackOnRoulette(Action backOnRoulette)
    {
        while (app.hudManager.screenNavigationHandler.currentBottomGameScreen != BottomGameScreens.Roulette)
        {
            yield return null;
        }
        backOnRoulette();
    }

    #endregion

    #region Attack

    /// <summary>
    /// Points the hand at the first target whose attack button is on; its tap presses that button.
    /// TutorialIslandsController.DisableAttackButtons hides it once a target is chosen.
    /// </summary>
    void PointHandAtAttackTarget()
    {
        BuildingBase target = app.model.IslandsModel.AttackIsland.BuildingBases.Find(buildingBase => buildingBase.ButtonPosition.activeSelf);
        if (target == null)
        {
            return;
        }

        Button targetButton = target.ButtonPosition.GetComponent<Button>();
        tutorialHandManager.SetHandSpineAnimation("tap");
        tutorialHandManager.SetHandTapGesture();
        tutorialHandManager._currentHandAction = () => targetButton.onClick.Invoke();
        tutorialHandManager.SetHandPosition(target.ButtonPosition.transform.position);
    }

    /// <summary>
    /// The hand's action on the revenge button during the revenge attack (TutorialIslandsController).
    /// A new player has no revenges on the server, so the list holds one, simulated: the player
    /// on the target island (TutorialIslandsController gave it a bot and one shield).
    /// </summary>
    public void OverrideRevengeButtonAction()
    {
        Island attackIsland = app.model.IslandsModel.AttackIsland;

        Revenge revenge = new Revenge();
        revenge.SocialInfo = app.hudManager.popUpsHandler.attackTargetSocialHUD.socialInfo;
        revenge.Exp = IslandUtils.GetStarsFromIslands(attackIsland);
        revenge.HasBuildings = !attackIsland.IsIslandEmpty();

        app.hudManager.popUpsHandler.attackSocialList.OverrideForTutorial(new List<Revenge>() { revenge });
    }

    /// <summary>
    /// Sets what the next hand tap does (AttackSocialList, one revenge row).
    /// </summary>
    public void SetHandAction(Action handAction)
    {
        tutorialHandManager._currentHandAction = handAction;
    }

    /// <summary>
    /// Points the hand at a revenge row's choose button (AttackSocialList.OverrideForTutorial).
    /// </summary>
    public void SendHandToRevengeButton(Transform revengeButton)
    {
        tutorialHandManager.SetHandSpineAnimation("tap");
        tutorialHandManager.SetHandTapGesture();
        tutorialHandManager.SetHandPosition(revengeButton.position);
        overlayMask.position = revengeButton.position;
        overlayWithMask.Activate();
    }

    /// <summary>
    /// The revenge row's choice. The simulated revenge is the island already on screen, so nothing
    /// is fetched: the target shows the row's player and the hit counts as a revenge, as for a real
    /// revenge row (AttackSocialList.SetButtonAction). Once the list has closed, the hand points at
    /// a target.
    /// </summary>
    public void SimulateRevenge(SocialInfo socialInfo)
    {
        app.hudManager.popUpsHandler.attackTargetSocialHUD.StartSocialPanel(socialInfo, false);
        SocialManager.instance.isRevengeActive = true;
        m_nextHandAction = PointHandAtAttackTarget;
    }

    #endregion

    /// <summary>
    /// PERMANENT_UPGRADES_01 ends the tutorial for MVCMainScene, but the game plays in
    /// GAMEPLAY_DEFAULT (gestures, startup queue, spin refills, the real cash king) and nothing in
    /// src moves a player on from PERMANENT_UPGRADES_01, so the tutorial saves GAMEPLAY_DEFAULT.
    /// What the tutorial changed goes back: the wheel's chances, the HUD parts MVCMainScene hid, the
    /// scene's own controllers. This object goes, so AttackSocialList finds no tutorial any more.
    /// </summary>
    void EndTutorial()
    {
        tutorialHandManager.DisableHand();
        overlayWithMask.Deactivate();

        SetGameStatus(GameStatus.GAMEPLAY_DEFAULT);
        app.model.RouletteModel.FillRouletteData(app.model.UserModel.RouletteType);
        app.view.rouletteView.GetCashKing();
        // Spins refill from the server only past GAMEPLAY_APPSTART (RouletteController.CheckSpinsStatus).
        app.controller.rouletteController.CheckSpinsStatus();
        app.hudManager.screenNavigationHandler.constructionHUDManager.gameObjectReference.Activate();
        app.hudManager.screenNavigationHandler.mainOptionsHUDHandler.panelRect.gameObject.Activate();

        if (m_sceneIslandsController != null)
        {
            app.controller.IslandController.enabled = false;
            m_sceneIslandsController.enabled = true;
            app.controller.IslandController = m_sceneIslandsController;
        }
        if (m_sceneInteractionManager != null)
        {
            app.hudManager.interactionManager.enabled = false;
            m_sceneInteractionManager.enabled = true;
            app.hudManager.interactionManager = m_sceneInteractionManager;
        }
        app.hudManager.interactionManager.EnableAllTouches();

        Destroy(gameObject);
    }
}
