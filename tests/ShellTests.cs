// Moving between screens, settings, rate us, tutorials and "feature unlocked"
// popups, local notifications, analytics; and the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.SimpleAndroidNotifications;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShellTests : GameTest
{
    // ---- Scene --------------------------------------------------------------------------------------

    static JObject Player { get { return GameSparksServer.NewPlayerTemplate; } }

    /// <summary>
    /// What the shell jobs touch beyond MainSceneData, wired as the scene holds it: the game starts on the wheel
    /// (lower section) with the island off screen, the transition animators and panels the side menus slide, the
    /// main menu's texts, the settings popup (its toggles call SetupMusic/SetupSound), the rate-us popup.
    /// </summary>
    internal static void Shell(MainSceneData s)
    {
        ScreenNavigationHandler nav = s.Navigation;
        nav.mainOverlay.SetActive(false);
        nav.transitionAnimator = Ui<Animator>(nav.gameObject, "Transition");
        nav.WorkersAndMapCanvas = MainSceneData.Child(s.Root, "WorkersAndMapCanvas");
        nav.WorkersAndMapCanvas.SetActive(false);
        nav.constructionHUDManager.centerTransform = Ui<RectTransform>(nav.constructionHUDManager.gameObject, "Center");

        MainOptionsHUDHandler options = nav.mainOptionsHUDHandler;
        Rect(options);
        options.listToDeactivate.Add(options.panelRect.gameObject);
        options.socialPanel = Ui<SocialMenuHUDManager>(options.gameObject, "Social");
        options.socialPanel.gameObject.SetActive(false);
        options.pictureHud = Ui<UserPictureHUD>(options.gameObject, "Picture");
        options.pictureHud.userPicture = options.pictureHud.gameObject.AddComponent<Image>();
        options.userName = Ui<TextMeshProUGUI>(options.gameObject, "Name");
        options.starsTxt = Ui<TextMeshProUGUI>(options.gameObject, "Stars");
        options.spinsTxt = Ui<TextMeshProUGUI>(options.gameObject, "Spins");
        options.cashTxt = Ui<TextMeshProUGUI>(options.gameObject, "Cash");
        options.currentIslandSprite = Ui<Image>(options.gameObject, "Island");
        options.progressionMap = Ui<Slider>(options.gameObject, "Progression");

        SettingsHUDHandler settings = Ui<SettingsHUDHandler>(s.Popups.gameObject, "Settings");
        settings.m_picture = Ui<UserPictureHUD>(settings.gameObject, "Picture");
        settings.m_picture.userPicture = settings.m_picture.gameObject.AddComponent<Image>();
        settings.m_userName = Ui<TextMeshProUGUI>(settings.gameObject, "Name");
        settings.m_uid = Ui<TextMeshProUGUI>(settings.gameObject, "Id");
        settings.m_versionNumber = Ui<TextMeshProUGUI>(settings.gameObject, "Version");
        settings.m_musicToggle = Ui<Toggle>(settings.gameObject, "Music");
        settings.m_musicToggle.onValueChanged.AddListener(on => settings.SetupMusic());
        settings.m_sfxToggle = Ui<Toggle>(settings.gameObject, "Sound");
        settings.m_sfxToggle.onValueChanged.AddListener(on => settings.SetupSound());
        UISelectableText language = settings.m_selectableText = Ui<UISelectableText>(settings.gameObject, "Language");
        language.m_nextButton = Ui<Button>(language.gameObject, "Next");
        language.m_prevButton = Ui<Button>(language.gameObject, "Previous");
        language.m_text = Ui<TextMeshProUGUI>(language.gameObject, "Text");
        settings.gameObject.SetActive(false);
        Settings = settings;

        RateUsHUDHandler rateUs = s.Popups.rateUsPopup = Ui<RateUsHUDHandler>(s.Popups.gameObject, "RateUs");
        rateUs.m_stars = MainSceneData.Child(rateUs.gameObject, "Stars");
        rateUs.gameObject.SetActive(false);
    }

    internal static SettingsHUDHandler Settings;

    /// <summary>A child UI object (with its RectTransform) holding a T.</summary>
    static T Ui<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = MainSceneData.Child(parent, name);
        if (!go.GetComponent<RectTransform>()) go.AddComponent<RectTransform>();
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void Rect(Component c)
    {
        if (!c.GetComponent<RectTransform>()) c.gameObject.AddComponent<RectTransform>();
    }

    static MainSceneData Start(Action<MainSceneData> extend = null)
    {
        return StartMainScene(s => { Shell(s); if (extend != null) extend(s); });
    }

    static ScreenNavigationHandler Nav { get { return App.hudManager.screenNavigationHandler; } }
    static InteractionManager Touches { get { return App.hudManager.interactionManager; } }
    static bool Blocked { get { return Touches.touchBlocker.activeSelf; } }
    static int Status { get { return (int)Record["PlayerStatus"]["GameStatus"]; } }

    /// <summary>
    /// A swipe as InteractionManager.Update reads it from a drag (the Input stand-in has no touches): its Swipe with
    /// the drag's direction.
    /// </summary>
    internal static void Swipe(Direction direction)
    {
        typeof(InteractionManager).GetMethod("Swipe", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Touches, new object[] { direction });
    }

    /// <summary>The back key as InteractionManager.Update reads it (Escape, unless blocked).</summary>
    static void BackKey()
    {
        if (!Touches.BlockBackButton) Touches.BackButton();
    }

    /// <summary>The wheel turning (Roulette.Spin's state), with no result asked for.</summary>
    static void Spin()
    {
        Roulette wheel = App.model.RouletteModel.rouletteReference;
        FieldInfo state = MainSceneData.Field(typeof(Roulette), "m_rouletteState");
        state.SetValue(wheel, Enum.Parse(state.FieldType, "Spinnig"));
        Assert.True(wheel.isSpinning);
    }

    // ---- Move between screens --------------------------------------------------------------------------------

    [Fact]
    public void ALeftSwipeGoesToTheBuildingScreenAndTheBackKeyBackToTheWheel()
    {
        Start(RouletteTests.Wheel);

        Swipe(Direction.Left);
        Assert.Equal(BottomGameScreens.Construction, Nav.currentBottomGameScreen);
        Assert.True(Nav.constructionHUDManager.isEnabled);
        Assert.False(Nav.rouletteHUDHandler.isEnabled);
        Assert.Equal("Building", FlowManager.CurrentScreen);
        Assert.True(Blocked);
        Seconds(1);
        Assert.False(Blocked);

        BackKey();
        Assert.Equal(BottomGameScreens.Roulette, Nav.currentBottomGameScreen);
        Assert.True(Nav.rouletteHUDHandler.isEnabled);
        Assert.False(Nav.constructionHUDManager.isEnabled);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
        Seconds(1);
        SpinPressTurnsTheWheel();
    }

    // The main menu opens with a right swipe on the wheel and its screen goes on the history; closing it by a left
    // swipe or by the back key takes it off again (the back key closed the menu without that: a slip, mended).
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ARightSwipeOpensTheMainMenuAndClosingItGivesTheWheelBack(bool byBackKey)
    {
        Player["UserResources"]["Cash"] = 25000;
        Start();

        Swipe(Direction.Right);
        Assert.True(Nav.mainOverlay.activeSelf);
        Assert.True(Nav.mainOptionsHUDHandler.panelRect.gameObject.activeSelf);
        Until(() => Nav.mainOptionsHUDHandler.cashTxt.text == "25K");
        Assert.Equal("Menu", FlowManager.CurrentScreen);

        if (byBackKey) BackKey(); else Swipe(Direction.Left);
        Assert.False(Nav.mainOverlay.activeSelf);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
        Seconds(1);
        Assert.False(Nav.mainOptionsHUDHandler.panelRect.gameObject.activeSelf);
        // Back in default play, the swipes work again.
        Swipe(Direction.Left);
        Assert.Equal(BottomGameScreens.Construction, Nav.currentBottomGameScreen);
    }

    // "Swipes act only for GAMEPLAY_DEFAULT <= status <= GAMEPLAY_QUEST", "upper screens need >= GAMEPLAY_QUEST",
    // "GoToConstructHUD is refused while the wheel spins".
    [Theory]
    [InlineData(GameStatus.PERMANENT_UPGRADES_01, false)]
    [InlineData(GameStatus.GAMEPLAY_DEFAULT, true)]
    public void NoSwipeMovesTheScreenOutsideDefaultPlayOrWhileTheWheelSpins(GameStatus status, bool spinning)
    {
        Start();
        App.gameStatus = status;
        if (spinning) Spin();

        foreach (Direction d in new[] { Direction.Left, Direction.Down, Direction.Right })
            if (!spinning || d == Direction.Left) Swipe(d);

        Assert.Equal(BottomGameScreens.Roulette, Nav.currentBottomGameScreen);
        Assert.Equal(GameplayScreenSection.Lower, Nav.currentGameplayScreenSection);
        Assert.False(Nav.mainOverlay.activeSelf);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
    }

    // "DisableAllTouches / EnableAllTouches also change the missions panel button"; gestures go with them.
    [Fact]
    public void TouchesOffLockTheMissionsButtonAndTheSwipesUntilTheyComeBack()
    {
        Player["ActiveIsland"]["Id"] = 1;
        Start();
        Button missions = App.hudManager.popUpsHandler.petQuestsPopup.m_panelButton.GetComponent<Button>();
        Assert.True(missions.interactable && missions.gameObject.activeSelf);

        Touches.DisableAllTouches();
        Assert.True(Blocked);
        Assert.False(missions.interactable);
        Swipe(Direction.Left);
        Assert.Equal(BottomGameScreens.Roulette, Nav.currentBottomGameScreen);

        Touches.EnableAllTouches();
        Assert.False(Blocked);
        Assert.True(missions.interactable);
        Swipe(Direction.Left);
        Assert.Equal(BottomGameScreens.Construction, Nav.currentBottomGameScreen);
    }

    // "TooltipContainer ... never removes the back priority" - a slip, mended: a tooltip closed by a tap on the
    // overlay no longer swallows the next back key; while open, the back key closes it.
    [Fact]
    public void ATooltipClosesByTapOrBackKeyAndLeavesTheBackKeyToTheScreens()
    {
        TooltipContainer tooltip = null;
        Start(s =>
        {
            tooltip = Ui<TooltipContainer>(s.Hud.gameObject, "Tooltip");
            MainSceneData.Set(tooltip, "m_tooltipMask", MainSceneData.Child(tooltip.gameObject, "Mask"));
            s.Hud.bgOverlayTooltip = Ui<Button>(s.Hud.gameObject, "TooltipOverlay").gameObject;
        });
        GameObject mask = Get<GameObject>(tooltip, "m_tooltipMask");
        Swipe(Direction.Left);
        Seconds(1);

        tooltip.OpenTooltip();
        App.hudManager.bgOverlayTooltip.GetComponent<Button>().onClick.Invoke();
        Assert.False(mask.activeSelf);
        tooltip.OpenTooltip();
        BackKey();
        Assert.False(mask.activeSelf);
        Assert.Equal(BottomGameScreens.Construction, Nav.currentBottomGameScreen);

        BackKey();
        Assert.Equal(BottomGameScreens.Roulette, Nav.currentBottomGameScreen);
    }

    // ---- Settings ----------------------------------------------------------------------------------------------

    [Fact]
    public void SettingsShowTheIdAndVersionAndTheTogglesMuteMusicAndSoundForGood()
    {
        Start();
        SettingsHUDHandler settings = Settings;

        settings.Open();
        Assert.True(settings.gameObject.activeSelf);
        Assert.Equal("Settings", FlowManager.CurrentScreen);
        Assert.Equal(PlayerId, settings.m_uid.text);
        Assert.Equal("1.0.0v", settings.m_versionNumber.text);
        Assert.True(settings.m_musicToggle.isOn && settings.m_sfxToggle.isOn);
        Assert.Equal("English", settings.m_selectableText.m_text.text);

        settings.m_musicToggle.isOn = false;
        settings.m_sfxToggle.isOn = false;
        Assert.True(SoundManager.instance.isMusicMute && SoundManager.instance.isSFXMute);
        Assert.Equal(0, PlayerPrefs.GetInt("Settings_Music", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("Settings_Sound", 1));

        // The back key closes the popup (its priority action) and gives the touches back.
        BackKey();
        Assert.False(settings.gameObject.activeSelf);
        Assert.False(Blocked);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
        settings.Open();
        Assert.False(settings.m_musicToggle.isOn || settings.m_sfxToggle.isOn);
    }

    // "the stored mute prefs are read only in Open; nothing in src applies them at startup" - a slip, mended.
    [Fact]
    public void TheSavedMuteSettingsApplyAtTheNextStart()
    {
        PlayerPrefs.SetInt("Settings_Music", 0);
        PlayerPrefs.SetInt("Settings_Sound", 0);
        Start();

        Assert.True(SoundManager.instance.isMusicMute);
        Assert.True(SoundManager.instance.isSFXMute);
    }

    // The language stored at the last switch is the one loaded at the start, and the picker's arrows start from it
    // (UISelectableText.Setup showed it but left the arrows on the first language: a slip, mended).
    [Fact]
    public void TheLanguagePickerStartsOnTheStoredLanguageAndSwitchesTheTexts()
    {
        PlayerPrefs.SetInt("Localization_Language", 34);
        Start();
        Assert.Equal("Llaves listas", Localization.Instance.GetText("KeysTitleNotification"));
        SettingsHUDHandler settings = Settings;
        UISelectableText picker = settings.m_selectableText;

        settings.Open();
        Assert.Equal("Español", picker.m_text.text);
        picker.m_nextButton.onClick.Invoke();
        settings.SetupLanguage();

        Assert.Equal("English", picker.m_text.text);
        Until(() => Localization.Instance.GetText("KeysTitleNotification") == "Keys ready");
        Assert.Equal("English", Localization.Instance.GetCurrentLanguage.Name);
        Assert.Equal(10, PlayerPrefs.GetInt("Localization_Language", 0));
    }

    // Logout closes the connection: its popup's button loads the Loading scene, whose start signs the device in
    // again under the GUID it keeps (ExtendedDeviceAuthentication), so as the same player.
    [Fact]
    public void LogoutGoesBackToTheLoadingSceneAndTheDeviceSignsInAsTheSamePlayer()
    {
        Start();
        string player = PlayerId;
        PlayerPrefs.SetInt("AccountLogin_LastLogin", 1);
        LoadingOverlay overlay = App.scenesManager.loadingOverlay;

        Settings.Open();
        Settings.Logout();
        Until(() => Get<GameObject>(overlay, "m_connectionFail").activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("AccountLogin_LastLogin", 1));
        Get<Button>(overlay, "m_button").onClick.Invoke();
        Until(() => App.scenesManager.currentScene == Scenes.Loading);

        LoadingSceneData.Load();
        Until(() => App.scenesManager.currentScene == Scenes.MainScene);
        Assert.Equal(player, PlayerId);
        Assert.Equal((string)Record["DeviceId"], PlayerPrefs.GetString("GameSpakrs_GUID"));
    }

    // ---- Rate us -------------------------------------------------------------------------------------------------

    /// <summary>
    /// Island 0 completed and its chest popup closed, so island 1 is reached: the island-complete chain (upgrade
    /// check, rate us, the "feature unlocked" popups) runs. The pets are past level 0, so none unlocks; reaching
    /// island 1 unlocks the missions (a generic popup) and its cards.
    /// </summary>
    static MainSceneData CompleteIslandOne()
    {
        Player["ActiveIsland"]["Id"] = 0;
        foreach (JProperty pet in ((JObject)Player["Pets"]).Properties()) pet.Value["Level"] = 1;
        MainSceneData scene = Start(s =>
        {
            TreasureTests.Wire(s);
            FeatureUnlockedHUDHandler unlock = s.Popups.featureUnlockPopup;
            unlock.m_contentParent = MainSceneData.Child(unlock.gameObject, "Content").transform;
            unlock.m_unlockAnimator = unlock.gameObject.AddComponent<Animator>();
            unlock.m_lockSpine = Ui<SkeletonGraphic>(unlock.gameObject, "Lock");
            GenericImageUnlockedContent generic = unlock.m_genericImageUnlockedPrefab = Resources.Load<GenericImageUnlockedContent>("Prefabs/GenericImageUnlocked");
            generic.m_title = Ui<TextMeshProUGUI>(generic.gameObject, "Title");
            generic.m_text = Ui<TextMeshProUGUI>(generic.gameObject, "Text");
            generic.m_image = Ui<Image>(generic.gameObject, "Image");
            CardsUnlockedContent cards = unlock.m_cardsUnlockedPrefab = Resources.Load<CardsUnlockedContent>("Prefabs/CardsUnlocked");
            cards.m_title = Ui<TextMeshProUGUI>(cards.gameObject, "Title");
            cards.m_text = Ui<TextMeshProUGUI>(cards.gameObject, "Text");
            cards.m_cardsParent = cards.transform;
            cards.m_cardPrefab = s.Popups.chestPopUp.cardView;
            cards.m_cardPrefab.gameObject.AddComponent<LayoutElement>();
        });
        // The island chest opened and its popup closed: the next-island sequence runs.
        App.InGamePlayNotify("go.next.island", null);
        App.InGamePlayNotify("check.island.complete", null);
        return scene;
    }

    static FeatureUnlockedHUDHandler Unlocked { get { return App.hudManager.popUpsHandler.featureUnlockPopup; } }
    static RateUsHUDHandler RateUs { get { return App.hudManager.popUpsHandler.rateUsPopup; } }

    /// <summary>The title of the "feature unlocked" content shown, or null.</summary>
    static string UnlockedShown()
    {
        if (!Unlocked.gameObject.activeSelf) return null;
        FeatureUnlockedPopupContent c = Unlocked.m_contentParent.GetComponentsInChildren<FeatureUnlockedPopupContent>().FirstOrDefault(x => x.gameObject.activeSelf);
        return c == null ? null : c.m_title.text;
    }

    [Fact]
    public void AfterTheIslandRateUsOpensOnceAndRatingGoesOnToTheUnlockedFeatures()
    {
        CompleteIslandOne();
        Until(() => RateUs.gameObject.activeSelf);
        Assert.True(RateUs.m_stars.activeSelf); // "RateStars": true in the game config
        Assert.True(Blocked);
        Assert.Null(UnlockedShown());

        RateUs.RateUs();
        Assert.False(RateUs.gameObject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("RateUs_Asked", 0));
        Until(() => UnlockedShown() == Localization.Instance.GetText("unlocked_title_missions"));
    }

    // "If already asked, Open returns without calling closeCB, so the island-complete chain never continues" - a
    // slip, mended; a cancel leaves the popup free to open again.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AskedOrCancelledTheIslandChainStillGoesOn(bool askedBefore)
    {
        if (askedBefore) PlayerPrefs.SetInt("RateUs_Asked", 1);
        CompleteIslandOne();
        if (!askedBefore)
        {
            Until(() => RateUs.gameObject.activeSelf);
            RateUs.Cancel();
            Assert.Equal(0, PlayerPrefs.GetInt("RateUs_Asked", 0));
        }

        Until(() => UnlockedShown() == Localization.Instance.GetText("unlocked_title_missions"));
        Assert.False(RateUs.gameObject.activeSelf);
    }

    // ---- Tutorials and "feature unlocked" popups ------------------------------------------------------------------

    // "ShowPopup shows the head of the queue, and Close removes it and shows the next"; when it is empty the chain goes on.
    [Fact]
    public void TheUnlockedFeaturesShowOneAfterTheOtherAndThenTheGameGoesOn()
    {
        PlayerPrefs.SetInt("RateUs_Asked", 1);
        CompleteIslandOne();
        Until(() => UnlockedShown() == Localization.Instance.GetText("unlocked_title_missions"));
        Assert.True(Blocked);

        Unlocked.Close();
        Until(() => UnlockedShown() == Localization.Instance.GetText("unlocked_title_newCards_1"));
        Unlocked.Close();
        Seconds(1);
        Assert.False(Unlocked.gameObject.activeSelf);
        Assert.Equal(0, Unlocked.m_contentParent.childCount);
        Assert.False(Blocked);
    }

    /// <summary>
    /// The first-run tutorial's objects under the scene's TutorialManager: its hand (the hand's button is the tap),
    /// message box, mask overlay, the tutorial's islands and interaction managers, and the buy sequence (the first
    /// building of bases 0 and 1 in the build popup, 5 categories of 5 items).
    /// </summary>
    static void FirstRun(MainSceneData s)
    {
        BuildPopUpHandler popup = s.Popups.buildPopUp;
        popup.popUpBody = MainSceneData.Child(popup.gameObject, "Body");
        popup.wrenchObject = MainSceneData.Child(s.Root, "Wrench");
        string[] categories = { "categoryOneItems", "categoryTwoItems", "categoryThreeItems", "categoryFourItems", "categoryFiveItems" };
        TutorialManager t = s.Scene.tutorialManager.GetComponent<TutorialManager>();
        foreach (string list in categories)
        {
            List<BuildPopUpItem> items = new List<BuildPopUpItem>();
            for (int i = 0; i < MainSceneData.BuildingsPerBase; i++)
            {
                GameObject go = Ui<Image>(popup.gameObject, list + i).gameObject;
                go.AddComponent<Button>();
                Ui<TextMeshProUGUI>(go, "Cost");
                Ui<Image>(go, "imgCheck");
                items.Add(go.AddComponent<BuildPopUpItem>());
            }
            MainSceneData.Set(popup, list, items);
            if (t.buildingBuySequence.Count < 2) t.buildingBuySequence.Add(items[0]);
        }
        MainSceneData.AddFx(s.Navigation.constructionHUDManager.playerIslandFXManager, "BuildOverlay", true);
        s.References.builders = MainSceneData.Child(s.Root, "Builder");
        s.References.expStar = Resources.Load<GameObject>("Prefabs/ExpStar");
        t.tutorialHandManager = Hand(t.gameObject);
        t.tutorialMessageHUD = Message(t.gameObject);
        t.overlayWithMask = MainSceneData.Child(t.gameObject, "Overlay");
        t.overlayMask = Ui<RectTransform>(t.overlayWithMask, "Mask");
        t.overlayWithMask.SetActive(false);
        MainSceneData.Add<TutorialIslandsController>(t.gameObject, "TutorialIslands");
        TutorialInteractionManager touches = MainSceneData.Add<TutorialInteractionManager>(t.gameObject, "TutorialInteraction");
        touches.touchBlocker = MainSceneData.Child(t.gameObject, "TouchBlocker");
        touches.touchBlockerButButtons = MainSceneData.Child(t.gameObject, "TouchBlockerButButtons");
    }

    static TutorialHandManager Hand(GameObject parent)
    {
        TutorialHandManager hand = Ui<TutorialHandManager>(parent, "Hand");
        hand.handSpine = Ui<SkeletonGraphic>(hand.gameObject, "HandSpine");
        hand.handSpineFingerTip = Ui<RectTransform>(hand.gameObject, "FingerTip");
        hand._button = Ui<Button>(hand.gameObject, "HandButton");
        hand.handSpine.gameObject.SetActive(false);
        return hand;
    }

    /// <summary>A tutorial message box, a button whose tap is CheckForTextOver (the next message).</summary>
    static TutorialMessageHUD Message(GameObject parent)
    {
        TutorialMessageHUD message = Ui<TutorialMessageHUD>(parent, "Message");
        message.gameObject.AddComponent<Button>();
        message.messageTextCompoment = Ui<TextMeshProUGUI>(message.gameObject, "Text");
        message.gameObject.SetActive(false);
        return message;
    }

    /// <summary>The tutorial hand's tap, once the hand is shown.</summary>
    static void TapHand(TutorialHandManager hand)
    {
        Until(() => hand.handSpine.gameObject.activeSelf);
        hand._button.onClick.Invoke();
    }

    /// <summary>Boots a player who has not finished the first-run tutorial, with its objects in the scene.</summary>
    static TutorialManager StartFirstRun(GameStatus status)
    {
        Player["PlayerStatus"]["GameStatus"] = (int)status;
        PlayerPrefs.SetString("NewsLastInteraction", DateTime.UtcNow.ToString());
        Boot();
        MainSceneData s = MainSceneData.Build();
        Shell(s);
        FirstRun(s);
        s.Activate();
        Until(() => App.StartCompleted);
        return s.Scene.tutorialManager.GetComponent<TutorialManager>();
    }

    [Fact]
    public void ANewPlayersHandBuysTheFirstBuildingsThenTheMainHudComesBackWithTheHandOnTheWheel()
    {
        TutorialManager tutorial = StartFirstRun(GameStatus.NOT_STARTED);
        TutorialHandManager hand = tutorial.tutorialHandManager;
        Until(() => Status == (int)GameStatus.TUTORIAL_START);
        Assert.False(App.hudManager.upperHUDHandler.gameObject.activeSelf);
        Assert.IsType<TutorialIslandsController>(App.controller.IslandController);

        TapHand(hand);   // buys base 0's building
        Until(() => (int)Record["ActiveIsland"]["Buildings"][0] == 0);
        TapHand(hand);   // opens the build popup again
        TapHand(hand);   // buys base 1's building: the sequence ends
        Until(() => Status == (int)GameStatus.FIRST_WORKER);
        Assert.Equal(new[] { 0, 0, -1, -1, -1 }, Record["ActiveIsland"]["Buildings"].Values<int>());

        // The roulette step: the HUD after 1 s, the hand on the spin button 1 s later, the wheel set on the attack.
        Seconds(1.2f);
        Assert.True(App.hudManager.upperHUDHandler.gameObject.activeSelf);
        Assert.False(hand.handSpine.gameObject.activeSelf);
        Seconds(1);
        Assert.True(hand.handSpine.gameObject.activeSelf);
        Assert.True(tutorial.overlayWithMask.activeSelf);
        Assert.Equal(App.model.RouletteModel.spinRouletteButton.transform.position, hand.handSpineFingerTip.position);
        Assert.Equal(new[] { "Attack" }, App.model.RouletteModel.rouletteReference.rouletteSlicesList.Where(x => x.sliceData.sliceChance > 0).Select(x => x.sliceData.sliceName));
    }

    // A session saved mid-tutorial picks up on the wheel, set for the raid that follows the saved step: after the
    // first attack (TUTORIAL_STEP3) the steal, after the steal (TUTORIAL_STEP7) the revenge attack, whose target
    // choice is the tutorial islands controller's second attack.
    [Theory]
    [InlineData(GameStatus.TUTORIAL_STEP3, "Steal")]
    [InlineData(GameStatus.TUTORIAL_STEP7, "Attack")]
    public void APlayerSavedMidTutorialPicksUpOnTheWheelSetForTheNextRaid(GameStatus status, string slice)
    {
        TutorialManager tutorial = StartFirstRun(status);
        TutorialIslandsController raids = (TutorialIslandsController)App.controller.IslandController;

        Until(() => tutorial.tutorialHandManager.handSpine.gameObject.activeSelf);
        Assert.Equal(new[] { slice }, App.model.RouletteModel.rouletteReference.rouletteSlicesList.Where(x => x.sliceData.sliceChance > 0).Select(x => x.sliceData.sliceName));
        Assert.Equal(App.model.RouletteModel.spinRouletteButton.transform.position, tutorial.tutorialHandManager.handSpineFingerTip.position);
        Assert.False(raids.isFirstAttack);
        Assert.Equal(1, raids.attackNumber);
        Assert.Equal((int)status, Status);
    }

    // Saved at TUTORIAL_STEP8 (the revenge target chosen), the tutorial ends at the start: GAMEPLAY_DEFAULT, the
    // scene's own controllers back, the tutorial gone, the wheel back to the player's chances.
    [Fact]
    public void APlayerSavedAtTheLastStepEndsTheTutorialWithTheScenesOwnControllersBack()
    {
        TutorialManager tutorial = StartFirstRun(GameStatus.TUTORIAL_STEP8);

        Until(() => Status == (int)GameStatus.GAMEPLAY_DEFAULT);
        Frames(1);
        Assert.False(tutorial);
        Assert.IsNotType<TutorialIslandsController>(App.controller.IslandController);
        Assert.IsNotType<TutorialInteractionManager>(App.hudManager.interactionManager);
        Assert.False(Blocked);
        Assert.True(App.model.RouletteModel.rouletteReference.rouletteSlicesList.Count(x => x.sliceData.sliceChance > 0) > 1);
        Swipe(Direction.Left);
        Assert.Equal(BottomGameScreens.Construction, Nav.currentBottomGameScreen);
    }

    // "In-game tutorials, once each, recorded with SendUserJsonArrayData PlayerStatus.InGamePlayTutorials": the
    // treasure screen's, its messages then the hand on the key claim.
    [Fact]
    public void TheTreasureScreenTeachesTheKeyClaimOnceAndRecordsIt()
    {
        Player["PlayerStatus"]["InGamePlayTutorials"] = new JArray(0, 2, 3);
        Start(s =>
        {
            TreasureTests.Wire(s);
            TreasureTutorialManager prefab = Resources.Load<TreasureTutorialManager>("Tutorial/pnlTreasureTutorial");
            prefab.treasureTutorialHandManager = Hand(prefab.gameObject);
            prefab.treasureTutorialMessageHUD = Message(prefab.gameObject);
        });
        TreasuresHUDHandler screen = App.hudManager.treasureHUDHandler;

        screen.OpenTreasureScreen();
        TreasureTutorialManager tutorial = screen.GetComponentInChildren<TreasureTutorialManager>();
        TutorialMessageHUD message = tutorial.treasureTutorialMessageHUD;
        for (int i = 0; i < 3; i++)
        {
            Until(() => message.GetComponent<Button>().interactable);
            message.CheckForTextOver();
        }
        Assert.Equal(screen.keyClaimButton.position, tutorial.treasureTutorialHandManager.handSpineFingerTip.position);
        TapHand(tutorial.treasureTutorialHandManager);

        Until(() => Record["PlayerStatus"]["InGamePlayTutorials"].Values<int>().Contains(1));
        Until(() => (double)Record["UserResources"]["Keys"] > 0);
        Assert.False(tutorial);
        screen.OpenTreasureScreen();
        Seconds(1);
        Assert.Null(screen.GetComponentInChildren<TreasureTutorialManager>());
        Assert.Single(Record["PlayerStatus"]["InGamePlayTutorials"].Values<int>(), 1);
    }

    // ---- Local notifications --------------------------------------------------------------------------------------

    static NotificationParams Scheduled(int id) { return NotificationManager.Scheduled.SingleOrDefault(n => n.Id == id); }

    static double Ms(DateTime date) { return (date - new DateTime(1970, 1, 1)).TotalMilliseconds; }

    // "38 of 50 spins at 6 per wave needs 2 waves, so with the running wave ending in 600 s and waves of 3600 s it
    // fires in 600 + 3600 = 4200 s"; full spins cancel it.
    [Theory]
    [InlineData(38, 600, 4200)]
    [InlineData(50, null, null)]
    public void TheSpinsNotificationIsSetForWhenTheSpinsAreFull(int spins, int? waveEndsIn, int? firesIn)
    {
        Player["UserResources"]["Spins"] = spins;
        Player["NextSpinEarned"] = waveEndsIn.HasValue ? Math.Floor(Ms(DateTime.UtcNow.AddSeconds(waveEndsIn.Value))) : 0;
        NotificationManager.SendCustom(new NotificationParams { Id = 3 }); // one left from the last session
        Start(s => s.Model.RouletteModel.secondsToFillSpin = 3600);

        NotificationParams spinsFull = Scheduled(3);
        if (firesIn == null) Assert.Null(spinsFull);
        else
        {
            Assert.InRange(spinsFull.Delay.TotalSeconds, firesIn.Value - 30, firesIn.Value);
            Assert.Equal(Localization.Instance.GetText("SpinsTitleNotification"), spinsFull.Title);
        }
    }

    // "id 2 = immunity ends while cash >= StealImmunityNotifyMinCoins (1000)"; "scheduled only if the remaining
    // immunity > StealImmunityNotifyMinTime (600 s)", then in StealImmunityNotifyTime (300 s).
    [Theory]
    [InlineData(5000, 3600, true)]
    [InlineData(500, 3600, false)]
    [InlineData(5000, 300, false)]
    public void TheImmunityNotificationWarnsAPlayerWithCoinsBeforeTheProtectionEnds(int cash, int immunityLeft, bool scheduled)
    {
        Player["UserResources"]["Cash"] = cash;
        Player["PlayerStatus"]["Immunity"] = Math.Floor(Ms(DateTime.UtcNow.AddSeconds(immunityLeft)));
        Start();

        InventoryManager.instance.UpdateLocalResource(DBData.UserResources.Gems, 1);
        NotificationParams immunity = Scheduled(2);
        Assert.Equal(scheduled, immunity != null);
        if (scheduled)
        {
            Assert.Equal(300, immunity.Delay.TotalSeconds);
            Assert.Equal("Protect your coins", immunity.Title);
        }
    }

    // ---- Analytics ----------------------------------------------------------------------------------------------

    // A steal push: the client reads the coins stolen that the server holds to log, counts them on the island's
    // analytics and clears them (SetAnalytics {SetFields, IncFields}).
    [Fact]
    public void CoinsStolenFromThePlayerAreCountedOnTheServerAnalyticsOnce()
    {
        Start();
        Record["Analytics"]["StolenGoldToLog"] = 500;
        Record["UserResources"]["Cash"] = 500;

        GameSparksServer.Push(PlayerId, new JObject { ["data"] = new JObject { ["kind"] = "steal", ["name"] = "Bob", ["amount"] = 500 } });
        Until(() => (double?)Record["Analytics"]["CoinsStolenOnIsland"] == 500);
        Assert.Equal(0, (double)Record["Analytics"]["StolenGoldToLog"]);
        Until(() => App.hudManager.upperHUDHandler.money.text == "500");
    }
}
