/*
 * Drives the main scene's start, the server connection, live server pushes and the first-start
 * intro, asserting on what the player sees and on the stored record. Each test first edits the
 * new-player template, or queues a failing answer with FailNext, then boots and activates the
 * scene. It then steps frames, seconds or an Until condition, because the HUD, the popups and the
 * startup queue change only as the game loop runs. The helpers reach private fields by name to set
 * texts and to read the connection popup.
 */
using System.Collections.Generic;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main-scene session start, the server connection, live server pushes, the intro.
public class SessionTests : GameTest
{
    /// <summary>
    /// Returns the live template section, not a copy, so the tests change it before booting and the
    /// record then starts with those values.
    /// </summary>
    static JObject NewPlayer(string part) { return (JObject)GameSparksServer.NewPlayerTemplate[part]; }

    /// <summary>
    /// Takes key, text pairs and writes them straight into Localization's private table, replacing
    /// any text a key had. For example, Texts("a", "x", "b", "y") sets a to x and b to y. An odd
    /// count makes the last key read past the end of the array.
    /// </summary>
    static void Texts(params string[] keysAndTexts)
    {
        Dictionary<string, string> texts = Get<Dictionary<string, string>>(Localization.Instance, "m_texts");
        for (int i = 0; i < keysAndTexts.Length; i += 2) texts[keysAndTexts[i]] = keysAndTexts[i + 1];
    }

    static LoadingOverlay Overlay { get { return App.scenesManager.loadingOverlay; } }

    /// <summary>
    /// Reads the message of the connection-failure popup, which the server error cases fill with a
    /// localized text.
    /// </summary>
    static string PopupText { get { return Get<TextMeshProUGUI>(Overlay, "m_connectionFailText").text; } }

    // ---- 1. The session start --------------------------------------------------------------------------------------

    [Fact]
    public void TheStartShowsTheRecordOnTheUpperHudAndEndsTheStartupQueueWithTouchesEnabled()
    {
        JObject resources = NewPlayer("UserResources");
        resources["Cash"] = 2500;
        resources["Spins"] = 40;
        resources["Gems"] = 7;
        resources["Exp"] = 33;

        // With these resources, the HUD should show money 2,500, spins 40 of 50, gems 7 and stars
        // 33.
        MainSceneData scene = StartMainScene();

        UpperHUDHandler hud = App.hudManager.upperHUDHandler;
        // The HUD texts are filled after the start finishes, so the test waits on them rather than
        // reading them at once.
        Until(() => hud.money.text == "2,500" && hud.gems.text == "7");
        Assert.Equal("40/50", hud.spins.text);
        Assert.Equal("33", hud.stars.text);
        // The queued step CheckPets levelled up the pets of island 0, then the queue ended and touches came back.
        Assert.Equal(1, (int)Record["Pets"]["Pig"]["Level"]);
        Assert.Equal(1, (int)Record["Pets"]["Wolf"]["Level"]);
        Assert.Equal(0, (int)Record["Pets"]["Duck"]["Level"]);
        // An empty queue, no blocker, no tutorial object and default status together show that the
        // whole start ran through.
        Assert.Empty(App.startupQueue);
        Assert.False(scene.TouchBlocker.activeSelf);
        Assert.False(scene.Scene.tutorialManager);
        Assert.Equal(GameStatus.GAMEPLAY_DEFAULT, App.gameStatus);
    }

    [Fact]
    public void BelowDefaultPlayTheStartupQueueIsFilledButNotStarted()
    {
        // Sets a status below GAMEPLAY_DEFAULT, so the queue is built but never run: the pets keep
        // level 0 and touches stay blocked.
        NewPlayer("PlayerStatus")["GameStatus"] = (int)GameStatus.PERMANENT_UPGRADES_01;
        Boot();
        MainSceneData scene = MainSceneData.Build();
        scene.Activate();

        Until(() => App.StartCompleted);
        // The extra 60 frames show that the queue does not start late, rather than just not yet.
        Frames(60);

        Assert.NotEmpty(App.startupQueue);
        Assert.False(App.StartupRunning);
        Assert.Equal(0, (int)Record["Pets"]["Pig"]["Level"]);
        Assert.True(scene.TouchBlocker.activeSelf);
    }

    [Fact]
    public void CompletedIslandsOutOfOrderStopTheStart()
    {
        // Workers are inserted at the island's index: island 1 with no island 0 before it throws.
        GameSparksServer.NewPlayerTemplate["CompletedIsland"] = JObject.Parse("{\"1\": {\"Id\": 1, \"Workers\": 3, \"FriendsWorkers\": []}}");
        // Uses Boot and Activate instead of StartMainScene, since this start is expected to throw
        // and never complete.
        Boot();
        MainSceneData scene = MainSceneData.Build();
        scene.Activate();

        Frames(120);

        // The exception is collected by EngineLoop rather than thrown into the test, so the test
        // looks for it in that list.
        Assert.Contains(EngineLoop.Exceptions, e => e is System.ArgumentOutOfRangeException && e.StackTrace.Contains("MVCMainScene"));
        Assert.False(App.StartCompleted);
        Assert.True(scene.TouchBlocker.activeSelf);
    }

    // ---- 2. The server connection ----------------------------------------------------------------------------------

    [Fact]
    public void AWrongVersionAnswerOpensTheUpdatePopupThatStaysOpen()
    {
        Boot();
        MainSceneData scene = MainSceneData.Build();
        // FailNext is queued before Activate, so the start's first UpdateUser answer is the
        // version error.
        GameSparksServer.FailNext("UpdateUser", "WRONGVERSION");
        scene.Activate();
        Frames(10);

        Assert.Equal(Localization.Instance.GetText("network_updateVersion"), PopupText);
        Assert.True(Get<GameObject>(Overlay, "m_connectionFail").activeInHierarchy);
        Assert.False(GamesparksPlugin.Instance.Available);

        // Its button opens the store and leaves the popup up; no scene is reloaded.
        Get<Button>(Overlay, "m_button").onClick.Invoke();
        // Waiting 10 frames would give a scene reload time to begin, so the checks below show that
        // none happened.
        Frames(10);
        Assert.True(Get<GameObject>(Overlay, "m_connectionFail").activeInHierarchy);
        Assert.Equal(Scenes.MainScene, App.scenesManager.currentScene);
    }

    [Fact]
    public void AnyOtherErrorWithoutCallbackOpensTheServerErrorPopupAndStopsTouches()
    {
        Boot();
        MainSceneData scene = MainSceneData.Build();
        // Queues a GetNews failure, a request the start makes with no error callback, so the
        // generic server-error path handles it.
        GameSparksServer.FailNext("GetNews", "UNAVAILABLE");
        scene.Activate();
        Frames(30);

        Assert.Equal(Localization.Instance.GetText("network_serverError"), PopupText);
        Assert.True(scene.TouchBlocker.activeSelf);
        Assert.False(App.hudManager.interactionManager.enabled);
        Assert.False(App.StartCompleted);
    }

    [Fact]
    public void ADeviceLinkedToFacebookStartsOverAsANewDevicePlayer()
    {
        Boot();
        string linked = PlayerId;
        // Keeps the old player id and device GUID, so the checks below can show that both changed.
        string linkedDevice = PlayerPrefs.GetString("GameSpakrs_GUID");
        ((JObject)Record["SocialInfo"])["FacebookId"] = "fb-1";

        // The next start signs in with that device: the server names its Facebook account.
        LoadingSceneData.Load();
        // It drops the linked account (reloading Loading) and signs in under a new device id, then starts as usual.
        Until(() => PlayerId != null && PlayerId != linked && App.scenesManager.prevScene == Scenes.Loading && App.scenesManager.currentScene == Scenes.MainScene);

        Assert.NotEqual(linked, PlayerId);
        Assert.NotEqual(linkedDevice, PlayerPrefs.GetString("GameSpakrs_GUID"));
        // The new device GUID is also the one the server stored as the player's DeviceId.
        Assert.Equal(PlayerPrefs.GetString("GameSpakrs_GUID"), (string)Record["DeviceId"]);
    }

    // ---- 3. Server pushes ------------------------------------------------------------------------------------------

    static JObject Push(string kind, string name, int buildingId = 0, double amount = 0)
    {
        // Builds the push payload under "data". buildingId and amount default to 0 for the kinds
        // that do not use them.
        return new JObject { ["data"] = new JObject { ["kind"] = kind, ["name"] = name, ["buildingId"] = buildingId, ["amount"] = amount } };
    }

    static bool Played(FXManager manager, string name)
    {
        // Array.Find gives null for an unknown effect name, which fails on the next line. An
        // effect with no particle systems counts as not played.
        FX fx = System.Array.Find(manager.fxList, f => f.fxName == name);
        return fx.fxParticleSystems.Count > 0 && fx.fxParticleSystems.TrueForAll(p => p.isPlaying);
    }

    [Fact]
    public void AnAttackPushShowsTheMessageShakesTheIslandAndPanicsThePet()
    {
        MainSceneData scene = StartMainScene();
        // The placeholders take the attacker's name and the localized building name, giving "Bob
        // hit your mascot!".
        Texts("message_attack_takeDamage", "{0} hit your {1}!", "buildings_mascot", "mascot");
        FXManager islandFx = App.hudManager.screenNavigationHandler.constructionHUDManager.playerIslandFXManager;

        GameSparksServer.Push(PlayerId, Push("attack", "Bob", (int)BuildingType.Mascot));
        Until(() => scene.Popups.BottomMessageBox.gameObject.activeSelf);

        Assert.Equal("Bob hit your mascot!", scene.Popups.BottomMessageBox.messageTxt.text);
        Assert.Equal("Panic", App.view.petView.petSpine.AnimationState.GetCurrent(0).animation.Name);
        Assert.True(Played(islandFx, "Attacked"));
    }

    [Fact]
    public void ADefencePushShowsTheMessageAndTheShieldLeft()
    {
        NewPlayer("UserResources")["Shields"] = 2;
        MainSceneData scene = StartMainScene();
        Texts("message_attack_takeDefense", "{0} broke a shield");
        UpperHUDHandler hud = App.hudManager.upperHUDHandler;
        // The attacker's hit took one of the two shields on the server.
        Record["UserResources"]["Shields"] = 1;

        GameSparksServer.Push(PlayerId, Push("defence", "Ann"));
        Until(() => scene.Popups.BottomMessageBox.gameObject.activeSelf);
        Seconds(0.5f);

        Assert.Equal("Ann broke a shield", scene.Popups.BottomMessageBox.messageTxt.text);
        Assert.Equal(hud.shieldFilledImage, hud.shieldsImage[0].sprite);
        Assert.Equal(hud.shieldEmptyImage, hud.shieldsImage[1].sprite);
        // With one of two shields left, the second shield's loss effect plays and the first's does
        // not.
        Assert.True(Played(App.hudManager.sceneFXManager, "LoseShield2"));
        Assert.False(Played(App.hudManager.sceneFXManager, "LoseShield1"));
        Assert.Equal("Panic", App.view.petView.petSpine.AnimationState.GetCurrent(0).animation.Name);
    }

    [Fact]
    public void AStealPushShowsTheCoinsTakenAndAMessageAlreadyShownIsKept()
    {
        MainSceneData scene = StartMainScene();
        Texts("message_steal_gotStolen", "{0} stole {1} coins", "message_attack_takeDamage", "{0} hit your {1}!");
        // Sets the cash left after the theft; the HUD should show this fetched value, not the
        // start's balance minus the amount.
        Record["UserResources"]["Cash"] = 400;

        // An amount of 600.7 appears as 600 in the message, so the fraction is dropped.
        GameSparksServer.Push(PlayerId, Push("steal", "Cat", amount: 600.7));
        Until(() => scene.Popups.BottomMessageBox.gameObject.activeSelf);
        Assert.Equal("Cat stole 600 coins", scene.Popups.BottomMessageBox.messageTxt.text);
        Until(() => App.hudManager.upperHUDHandler.money.text == "400");

        // While the box is up, a second message does not replace it.
        GameSparksServer.Push(PlayerId, Push("attack", "Bob"));
        Frames(10);
        Assert.Equal("Cat stole 600 coins", scene.Popups.BottomMessageBox.messageTxt.text);
    }

    [Fact]
    public void AFailedFetchAfterAPushIsOnlyLoggedThroughItsErrorCallback()
    {
        MainSceneData scene = StartMainScene();
        // Fails the fetch that the push starts, not the push itself.
        GameSparksServer.FailNext("GetUserDataArray", "UNAVAILABLE");

        GameSparksServer.Push(PlayerId, Push("attack", "Bob"));
        Frames(30);

        Assert.False(scene.Popups.BottomMessageBox.gameObject.activeSelf);
        Assert.True(GamesparksPlugin.Instance.Available);
        Assert.True(App.hudManager.interactionManager.enabled);
        Assert.True(App.StartCompleted);
        // The answered request ended its timer: no "connecting" overlay once its 5 s (real time) have passed.
        System.Threading.Thread.Sleep(5200);
        Frames(2);
        Assert.False(Get<GameObject>(Overlay, "m_loadingOverlay").activeSelf);
    }

    // ---- 4. The intro ----------------------------------------------------------------------------------------------

    // A device's first start: the Loading scene loads the intro, whose contents (the player's scene data) take the
    // loading screen down and count one page an animation; its Exit button loads MainScene in its place.
    [Fact]
    public void AFirstStartShowsTheIntroAndLeavingItLoadsMainSceneInItsPlace()
    {
        // A first start raises the full-screen loading, and the intro's contents take it down
        // again.
        Boot(firstStart: true);
        Assert.True(Get<GameObject>(Overlay, "m_fullscreenLoading").activeSelf);
        IntroNavigation navigation = IntroSceneData.Load();

        Seconds(1);
        Assert.False(Get<GameObject>(Overlay, "m_fullscreenLoading").activeSelf);
        Assert.Equal(3, navigation.maxIntroPages);

        navigation.transform.Find("Exit").GetComponent<Button>().onClick.Invoke();
        // Waiting for one loaded scene makes sure the intro has been unloaded, not just that
        // MainScene has been added.
        Until(() => App.scenesManager.currentScene == Scenes.MainScene && SceneManager.sceneCount == 1);
        Assert.Equal(Scenes.IntroScene, App.scenesManager.prevScene);
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.Equal("MainScene", SceneManager.GetSceneAt(0).name);
    }
}
