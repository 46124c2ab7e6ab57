/*
 * Moves the player between gameplay screens: an upper section with workers and map, and a lower
 * section whose bottom screen is roulette, construction, attack or steal, plus two side menus
 * (main options and missions) that slide in over play. Swipes and the back button choose a move
 * from the current section, the bottom screen and which side menu is open. Each move first sets
 * the tracking fields, then starts animations, sounds and FlowManager screen changes, and it
 * disables touches or the back button for a timed window so input cannot start a second move
 * during the transition. Both side menus share one overlay button, and its tap listener is swapped
 * on every open and close.
 */
using Firebase.Analytics;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenNavigationHandler : MVCElement
{
    public GameObject IslandAndRouletteCanvas;
    public GameObject WorkersAndMapCanvas;
    public GameObject mainOverlay;
    public List<GameObject> gameObjToDeactivateOnGameplay;
    public RouletteHUDHandler rouletteHUDHandler;
    public ConstructionHUDHandler constructionHUDManager;
    public AttackHUDHandler attackHUDHandler;
    public CashKingHUDHandler cashKingHUDHandler;
    public WorkersHUDHandler workersHUDHandler;
    public MainOptionsHUDHandler mainOptionsHUDHandler;
    public QuestHUDManager questHUDManager;
    public Animator pnlMain;
    public Animator pnlMainWorkers;
    public Animator transitionAnimator;
    public UpperGameScreens currentUpperGameScreen = UpperGameScreens.Workers;
    public BottomGameScreens currentBottomGameScreen;
    public GameplayScreenSection currentGameplayScreenSection;

    bool isMainActive=false;
    bool isMissionActive = false;
    Button _button;

    /// <summary>
    /// Waits frame by frame until the application, its HUD manager and the interaction manager all
    /// exist, and only then subscribes to the back button event, because they may be created after
    /// this component.
    /// </summary>
    IEnumerator Start()
    {
        while (app == null)
        {
            yield return null;
        }

        while (app.hudManager == null)
        {
            yield return null;
        }

        while (app.hudManager.interactionManager == null)
        {
            yield return null;
        }

        app.hudManager.interactionManager.OnBackButtonEvent += BackButton;
    }

    public void OnDestroy() {
        app.hudManager.interactionManager.OnBackButtonEvent -= BackButton;
    }
    
    public void BackButton() {
        // An open main menu is closed first. Otherwise the upper section returns to the lower one,
        // construction goes back to roulette, and on roulette the Android activity is sent to the
        // background rather than ending. Attack and steal screens ignore the button.
        if (isMainActive) {
            MoveMainOptionsMenuByButton();
        }
        else if (currentGameplayScreenSection == GameplayScreenSection.Upper)
        {
            GoToLowerScreens(true);
        }
        else if (currentGameplayScreenSection == GameplayScreenSection.Lower) {
            if (currentBottomGameScreen == BottomGameScreens.Construction)
            {
                GoToRouletteHUD();
            }
            else if (currentBottomGameScreen == BottomGameScreens.Roulette)
            {
                AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call<bool>("moveTaskToBack", true);
            }
        }
    }

    void Awake()
    {
        // Cached here because every menu open and close rewires this overlay button and toggles
        // it.
        _button = mainOverlay.GetComponent<Button>();
    }

#region ANALYTICS
    public void ChangeScreenOne()
    {

        FirebaseAnalytics.LogEvent("screenChange11");
        FirebaseAnalytics.SetCurrentScreen("screen_test_name1", "screen_test_class1");
        FirebaseAnalytics.LogEvent("screenChange12");
        
    }

    public void ChangeScreenTwo()
    {

        FirebaseAnalytics.LogEvent("screenChange21");
        FirebaseAnalytics.SetCurrentScreen("screen_test_name2", "screen_test_class2");
        FirebaseAnalytics.LogEvent("screenChange22");

    }

#endregion
    public void LeftSwipe()
    {
        // With the main menu open, a left swipe reactivates its panel and closes it. Otherwise it
        // acts only for statuses from GAMEPLAY_DEFAULT to GAMEPLAY_QUEST with no side menu open:
        // the upper section pages workers forward, construction opens the missions menu when the
        // pet quests button is shown and clickable, and any other lower screen goes to
        // construction.
        if (isMainActive) {
            MVCApplication.instance.hudManager.screenNavigationHandler.pnlMain.gameObject.Activate();
            MoveMainOptionsMenuByButton();
        }
        else
        if (app.gameStatus >= GameStatus.GAMEPLAY_DEFAULT && app.gameStatus <= GameStatus.GAMEPLAY_QUEST && !isMainActive && !isMissionActive)
        {

            if (currentGameplayScreenSection == GameplayScreenSection.Upper 
                && workersHUDHandler.isEnabled)
                workersHUDHandler.MoveNext();

            else if (currentGameplayScreenSection == GameplayScreenSection.Lower)
            {

                if (currentBottomGameScreen == BottomGameScreens.Construction
                    && app.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.activeInHierarchy
                    && app.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.GetComponent<Button>().interactable)
                    MoveMissionsMenuByButton();
                else
                    GoToConstructHUD();
            }
        }        
    }

    public void RightSwipe()
    {
        // Mirrors LeftSwipe. An open missions menu closes only while the main options button is
        // active and clickable. In the allowed statuses, the upper section pages workers back,
        // roulette opens the main menu, and other lower screens return to roulette.
        if (isMissionActive
            && mainOptionsHUDHandler.mainButton.isActiveAndEnabled
            && mainOptionsHUDHandler.mainButton.GetComponent<Button>().interactable)
        {
            MoveMissionsMenuByButton();
        }
        else
        if (app.gameStatus >= GameStatus.GAMEPLAY_DEFAULT && app.gameStatus <= GameStatus.GAMEPLAY_QUEST && !isMainActive && !isMissionActive)
        {

            if (currentGameplayScreenSection == GameplayScreenSection.Upper
                && workersHUDHandler.isEnabled)
                workersHUDHandler.MovePrevious();

            else if (currentGameplayScreenSection == GameplayScreenSection.Lower)
            {
                if (currentBottomGameScreen == BottomGameScreens.Roulette)
                    MoveMainOptionsMenuByButton();

                else
                    GoToRouletteHUD();
            }
        }
    }
    
    /// <summary>
    /// Move screen to upper screens
    /// </summary>
    public void GoToUpperScreens() {
        // Statuses below GAMEPLAY_QUEST cannot reach the upper screens, and this check relies on
        // the enum's numeric order.
        if (app.gameStatus < GameStatus.GAMEPLAY_QUEST)
            return;

        if (currentGameplayScreenSection != GameplayScreenSection.Upper)
        {
            app.view.rewardVideoView.HideBunny();
            currentGameplayScreenSection = GameplayScreenSection.Upper;
            transitionAnimator.SetTrigger("GoToIdle");

            SoundManager.instance.PlaySoundEffect("Play_TransitionRouletteToIdle");

            app.hudManager.interactionManager.DisableAllTouches();
            BlockBackButton(true);

            // Lower objects are hidden at 0.5 s and the upper canvas is shown at 0.6 s, partway
            // into the transition; SetActivateUpperScreen then clears the back-button block again
            // 1.5 s after that.
            this.ExecuteDelayed(SetActivateLowerScreen, false, 0.5f);
            this.ExecuteDelayed(SetActivateUpperScreen, true, 0.6f);

            
        }
    }

    public void GoToLowerScreensByButton()
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        GoToLowerScreens(true);
    }
    /// <summary>
    /// Unlike the move up, both sections swap at once and the back button is unblocked after one
    /// second. Touches are turned back on here only when logScreen is true and the bottom screen is
    /// construction; in every other case this method leaves them disabled.
    /// </summary>
    public void GoToLowerScreens(bool logScreen = true) {

        if (currentGameplayScreenSection != GameplayScreenSection.Lower)
        {
            currentGameplayScreenSection = GameplayScreenSection.Lower;

            app.hudManager.interactionManager.DisableAllTouches();
            BlockBackButton(true);

            transitionAnimator.SetTrigger("BackFromIdle");
            SoundManager.instance.PlaySoundEffect("Play_TransitionIdleToRoulette");

            SetActivateLowerScreen(true);
            SetActivateUpperScreen(false);

            SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
            this.ExecuteDelayed(() => BlockBackButton(false), 1f);

            if (logScreen)
            {
                if (currentBottomGameScreen == BottomGameScreens.Roulette)
                {
                    FlowManager.SetScreen(FlowManager.screen.Roulette);
                }
                else if (currentBottomGameScreen == BottomGameScreens.Construction)
                {
                    FlowManager.SetScreen(FlowManager.screen.Building);
                    app.hudManager.interactionManager.EnableAllTouches();
                }
            }
        }
    }

    /// <summary>
    /// Sets every listed object to the given state, and on construction it triggers the sky's build
    /// pose whether the objects are being shown or hidden.
    /// </summary>
    public void SetActivateLowerScreen(bool canActivate)
    {
        for (int i = 0; i < gameObjToDeactivateOnGameplay.Count; i++)
        {
            gameObjToDeactivateOnGameplay[i].SetActive(canActivate);
        }

        if (currentBottomGameScreen == BottomGameScreens.Construction)
            app.view.rouletteView.skyAnimator.SetTrigger("toBuildIdle");
    }

    public void SetActivateUpperScreen(bool canActivate)
    {
        WorkersAndMapCanvas.gameObject.SetActive(canActivate);

        // The block is cleared at once and cleared again by the delayed call 1.5 s later, which
        // also undoes any block set in between.
        if (canActivate)
        {
            app.hudManager.interactionManager.BlockBackButton = false;
            workersHUDHandler.StartIdleScreen();
            transitionAnimator.SetTrigger("Loaded");
            this.ExecuteDelayed(BlockBackButton, false, 1.5f);
              
        }
    }

    public void BlockBackButton(bool block)
    {
        app.hudManager.interactionManager.BlockBackButton = block;
    }

    public void GoToWorkersHUD(){
        app.hudManager.upperHUDHandler.mainGameplayStats.gameObject.Activate();

        workersHUDHandler.ShowWorkersHUD();
    }

    public void GoToConstructHUD()
    {
        // Refused while the wheel is spinning. GoToRouletteHUD makes the same two MoveObject calls
        // for the way back. Touches return and roulette visibility is refreshed after one second.
        if (currentBottomGameScreen != BottomGameScreens.Construction
            && !(app.model.RouletteModel.rouletteReference.isSpinning))
        {
            app.view.rewardVideoView.HideBunny();
            FlowManager.SetScreen(FlowManager.screen.Building);
            rouletteHUDHandler.MoveObject();

            constructionHUDManager.MoveObject();

            currentBottomGameScreen = BottomGameScreens.Construction;

            app.hudManager.interactionManager.DisableAllTouches();
            this.ExecuteDelayed(app.hudManager.interactionManager.EnableAllTouches, 1f);
            this.ExecuteDelayed(app.model.RouletteModel.SetRouletteVisibility, 1f);
            
            SoundManager.instance.PlaySoundEffect(AudioNames.Play_TransitionRouletteToBuild.ToString());
        }
    }

    public void GoToRouletteHUD()
    {
        if (currentBottomGameScreen != BottomGameScreens.Roulette)
        {
            // The screen field is set first, and visibility is then refreshed at once rather than
            // after the one-second delay used when leaving roulette.
            currentBottomGameScreen = BottomGameScreens.Roulette;
            app.model.RouletteModel.SetRouletteVisibility();
            rouletteHUDHandler.MoveObject();
            constructionHUDManager.MoveObject();


            app.hudManager.interactionManager.DisableAllTouches();
            this.ExecuteDelayed(app.hudManager.interactionManager.EnableAllTouches, 1f);

            app.model.IslandsModel.PlayerIsland.DisableActionButtons();
            FlowManager.SetScreen(FlowManager.screen.Roulette);
            app.view.rouletteView.skyAnimator.SetTrigger("moveSkyToIdle");
            SoundManager.instance.PlaySoundEffect(AudioNames.Play_TransitionBuildToRoulette.ToString());

            SoundManager.instance.TransitionAudioSnapshots("Default", SoundManager.instance.longSnapshotTransitionTime);

            // Goes through InGamePlayNotify, so the controller is not told once the game is over.
            app.InGamePlayNotify("go.to.roulette.hud");
        }
    }

    public void GoToAttackHUD()
    {
        if (currentBottomGameScreen != BottomGameScreens.Construction)
        {
            attackHUDHandler.gameObjectReference.Activate();
            attackHUDHandler.MoveObject();
            SoundManager.instance.PlaySoundEffect(AudioNames.Attack_IslandTransition.ToString());
            mainOptionsHUDHandler.panelRect.gameObject.Deactivate();
            currentBottomGameScreen = BottomGameScreens.Attack;

            // Visibility is refreshed two seconds later here, whereas GoToCashKingHUD refreshes it
            // at once.
            this.ExecuteDelayed(app.model.RouletteModel.SetRouletteVisibility, 2f);            
        }
    }

    /// <summary>
    /// GoToGameStart and BackFromGameStart make identical move calls and rely on each call flipping
    /// the panel position, so they must be used in pairs or the panels end up on the wrong side.
    /// The callback runs after one second.
    /// </summary>
    public void GoToGameStart(System.Action startCB)
    {
        rouletteHUDHandler.MoveObject();
        constructionHUDManager.MoveIslandOut();
        this.ExecuteDelayed(startCB, 1f);
    }

    public void BackFromGameStart(System.Action backCB)
    {
        rouletteHUDHandler.MoveObject();
        constructionHUDManager.MoveIslandOut();
        this.ExecuteDelayed(backCB, 1f);
    }

    public void GoToCashKingHUD()
    {
        if (currentBottomGameScreen != BottomGameScreens.Construction)
        {
            cashKingHUDHandler.gameObjectReference.Activate();
            cashKingHUDHandler.MoveObject();
            SoundManager.instance.PlaySoundEffect(AudioNames.Steal_IslandTransition.ToString());
            mainOptionsHUDHandler.panelRect.gameObject.Deactivate();
            currentBottomGameScreen = BottomGameScreens.Steal;

            app.model.RouletteModel.SetRouletteVisibility();
            // Gestures stay off for the whole steal screen; BackFromCashKingHUD restores them.
            app.hudManager.interactionManager.DisableGestures();
        }
    }

    /// <summary>
    /// Undoes GoToAttackHUD and the attack start: the attack island leaves, and the wheel and the
    /// player island (MoveIslandOut toggles) come back. The deck plays its own return.
    /// </summary>
    public void BackFromAttackHUD()
    {
        BackToRouletteFrom(attackHUDHandler);
    }

    /// <summary>
    /// Undoes GoToCashKingHUD and the steal start, as BackFromAttackHUD does, and gives back the
    /// gestures that GoToCashKingHUD took.
    /// </summary>
    public void BackFromCashKingHUD()
    {
        BackToRouletteFrom(cashKingHUDHandler);
        app.hudManager.interactionManager.EnableGestures();
    }

    void BackToRouletteFrom(NavigableHUD raidHUD)
    {
        // Shared return path: slides the raid HUD away, shows the main options panel that both
        // raid entries hid, marks roulette as current, moves the island and fades the music back
        // to the idle track.
        raidHUD.MoveObject();
        mainOptionsHUDHandler.panelRect.gameObject.Activate();
        currentBottomGameScreen = BottomGameScreens.Roulette;
        rouletteHUDHandler.MoveObject();
        MoveCurrentIslandOutOfScreen();
        CrossFadeToIdleMusic();

        app.model.RouletteModel.SetRouletteVisibility();
    }

    void CrossFadeToIdleMusic()
    {
        SoundManager.instance.CrossFadeMusics("Music_Idle");
        SoundManager.instance.TransitionAudioSnapshots("Default", SoundManager.instance.longSnapshotTransitionTime);
    }

    void MoveCurrentIslandOutOfScreen()
    {        
        constructionHUDManager.MoveIslandOut();
    }

    void EnableBlockerButton() { _button.interactable = true; }

    public void MoveSocialMenuHUD()
    {
        mainOptionsHUDHandler.MoveSocialMenuHUD();
    }

    public void MenuToGameplay()
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        MoveMainMenu(0,false);
        if (!rouletteHUDHandler.isEnabled)
            GoToRouletteHUD();
        else
            FlowManager.BackPreviousScreen();
    }

    public void MenuToConstruct()
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        MoveMainMenu(0,false);
        if (!constructionHUDManager.isEnabled)
            GoToConstructHUD();
        else
            FlowManager.BackPreviousScreen();
    }

    public void MenuToMap()
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        MoveMainMenu(0,false);
        GoToUpperScreens();
        GoToWorkersHUD();
    }

    public void GoToMapScreenOnComplete()
    {
        workersHUDHandler.fromIslandComplete = true;
        workersHUDHandler.ShowWorkersHUD();
        workersHUDHandler.HideHUDSOnComplete();

        GoToUpperScreens();
    }

    public void BackToIslandOnComplete()
    {
        GoToLowerScreens(false);
        constructionHUDManager.MoveIslandBackOnComplete(2f);
    }

    void SlideMainCanvas(int signal, bool instant)
    {
        RectTransform mainPnl = pnlMain.GetComponent<RectTransform>();
        RectTransform mainPnlWorkers = pnlMainWorkers.GetComponent<RectTransform>();

        // Both main panels move together to x = 360 * signal: 360 with the main menu open, -360
        // with the missions menu open, and 0 at rest. The animated path tweens a Vector2 over 0.5
        // s and applies each step through MoveMainGuiElement, which iTween finds by the name in
        // "onupdate", so renaming that method breaks the slide.
        float factor = 360f * signal;

        if (instant)
        {
            mainPnl.anchoredPosition = new Vector2(factor, 0);
            mainPnlWorkers.anchoredPosition = new Vector2(factor, 0);
        }
        else
        {
            iTween.ValueTo(
                mainPnl.gameObject,
                iTween.Hash(
                    "from", mainPnl.anchoredPosition,
                    "to", new Vector2(factor, 0),
                    "time", 0.5f, "easeType", "EaseInSine",
                    "onupdatetarget", gameObject,
                    "onupdate", "MoveMainGuiElement"
                )
            );
        }
    }

    public void MoveMainGuiElement(Vector2 position)
    {
        RectTransform mainPnl = pnlMain.GetComponent<RectTransform>();
        RectTransform mainPnlWorkers = pnlMainWorkers.GetComponent<RectTransform>();

        mainPnl.anchoredPosition = position;
        mainPnlWorkers.anchoredPosition = position;
    }

    void SlideMainMenu(int signal, bool instant)
    {
        bool isSocial = false, isMissions = false;

        // -1 sets isMissions, 1 sets isSocial, and 0 or any other value clears both.
        switch (signal)
        {
            case -1:
                isSocial = false;
                isMissions = true;
                break;

            case 0:
                isSocial = false;
                isMissions = false;
                break;

            case 1:
                isSocial = true;
                isMissions = false;
                break;
        }

        mainOptionsHUDHandler.MovePanel(isSocial, isMissions, instant);
    }

    void SlideMissionMenu(int signal, bool instant)
    {
        bool isLeft = false, isRight = false;

        // -1 sets isRight and 0 clears both; 1 also calls questHUDManager.Open before setting
        // isLeft, so Open runs each time the missions menu opens.
        switch (signal)
        {
            case -1:
                isLeft = false;
                isRight = true;
                break;

            case 0:
                isLeft = false;
                isRight = false;
                break;

            case 1:
                questHUDManager.Open();
                isLeft = true;
                isRight = false;
                break;
        }

        questHUDManager.MovePanel(isLeft, isRight, instant);
    }

    void OnTapOverlayMenu()
    {
        MoveMainOptionsMenuByButton();
    }
    void OnTapOverlayMissions()
    {
        MoveMissionsMenuByButton();
    }
    /// <summary>
    /// The toggle runs before the flag is read, so the branch follows the new state: opening pushes
    /// the Menu screen, and closing returns to the previous FlowManager screen.
    /// </summary>
    public void MoveMainOptionsMenuByButton() {
        ToggleMainMenu();
        if (isMainActive)
        {
            FlowManager.SetScreen(FlowManager.screen.Menu);
            SoundManager.instance.TransitionAudioSnapshots("Menu", SoundManager.instance.shortSnapshotTransitionTime, true);
            SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
        }
        else
        {

            FlowManager.BackPreviousScreen();
            SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
            SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        }
    }

    /// <summary>
    /// Unlike the main menu, this pushes and pops no FlowManager screen.
    /// </summary>
    public void MoveMissionsMenuByButton() {
        ToggleMissionMenu();

        if (isMissionActive)
        {
            SoundManager.instance.TransitionAudioSnapshots("Menu", SoundManager.instance.shortSnapshotTransitionTime, true);
            SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
        }
        else
        {
            SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
            SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
        }

    }

    void ToggleMainMenu(){
        if(isMainActive)
            MoveMainMenu(0, false);
        else
            MoveMainMenu(1, false);        
    }

    void ToggleMissionMenu()
    {
        if (isMissionActive)
            MoveMissionMenu(0, false);
        else
            MoveMissionMenu(1, false);
    }

    /// <summary>
    /// Opening fills the options data, shows the overlay, limits gestures to horizontal and routes
    /// overlay taps to closing this menu. Closing gives full gestures back only in
    /// GAMEPLAY_DEFAULT. The missions menu slides by -signal, so with the main menu at 1 it sits at
    /// -1, on the far side.
    /// </summary>
    public void MoveMainMenu(int signal, bool instant) {
        if (signal > 0)
        {
            mainOptionsHUDHandler.FillDataOptionsMenu();
            mainOverlay.Activate();
            app.hudManager.interactionManager.EnableOnlyHorizontalGesture();
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(OnTapOverlayMenu);
            isMainActive = true;
        }
        else
        {
            mainOverlay.Deactivate();
            if (app.gameStatus == GameStatus.GAMEPLAY_DEFAULT)
                app.hudManager.interactionManager.EnableGestures();
            _button.onClick.RemoveAllListeners();
            isMainActive = false;
        }

        SlideMainMenu(signal, instant);
        SlideMainCanvas(signal, instant);
        SlideMissionMenu(-signal, instant);
        // The overlay ignores taps for one second, so a tap during the slide cannot close the menu
        // before the animation ends.
        _button.interactable = false;
        this.ExecuteDelayed(EnableBlockerButton, 1f);
        
    }

    /// <summary>
    /// Mirrors MoveMainMenu with the missions menu leading and the canvas and options panel taking
    /// -signal; opening does not call FillDataOptionsMenu.
    /// </summary>
    public void MoveMissionMenu(int signal, bool instant)
    {
        if (signal > 0)
        {
            mainOverlay.Activate();
            app.hudManager.interactionManager.EnableOnlyHorizontalGesture();
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(OnTapOverlayMissions);
            isMissionActive = true;
        }
        else
        {
            mainOverlay.Deactivate();
            if (app.gameStatus == GameStatus.GAMEPLAY_DEFAULT)
                app.hudManager.interactionManager.EnableGestures();
            _button.onClick.RemoveAllListeners();
            isMissionActive = false;
        }
        _button.interactable = false;
        this.ExecuteDelayed(EnableBlockerButton, 1f);

        SlideMissionMenu(signal, instant);
        SlideMainCanvas(-signal, instant);
        SlideMainMenu(-signal, instant);
    }

    public void ResetLateralMenus(bool instant = false){

        // Closes both side menus without toggling: removes whichever FlowManager screens were
        // open, clears both flags and slides all three panels to 0. The removals must run before
        // the flags are cleared because they test those flags.
        mainOverlay.Deactivate();
        if (app.gameStatus == GameStatus.GAMEPLAY_DEFAULT)
            app.hudManager.interactionManager.EnableGestures();

        _button.onClick.RemoveAllListeners();

        if (isMainActive)
            FlowManager.RemoveScreen(FlowManager.screen.Menu);

        if (isMissionActive)
            FlowManager.RemoveScreen(FlowManager.screen.PetMissions);

        isMissionActive = false;
        isMainActive = false;

        SlideMainMenu(0, instant);
        SlideMainCanvas(0, instant);
        SlideMissionMenu(0, instant);
    }
}
