// The rules of the game's static services and small components that the jobs rest on and that the
// job tests do not already pin, each through the game's own callers where there are some. Pinned elsewhere: the
// wheel's pick and RouletteUtils (RouletteTests), chests, GetChestUtils, IslandsIdleUtils, the key timer and
// GetWorkerPrice (TreasureTests, IdleTests), VersionManager.StringVersionCheck (ShopTests' promotions),
// GameSparksSerializer (the PetQuest, CompletedIsland and SocialInfo records of PetTests, IdleTests, SessionTests),
// ExtendedDeviceAuthentication keeping its GUID (ShellTests' logout).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServiceTests : GameTest
{
    // FlowManager: SetScreen pushes, RemoveScreen takes a screen out wherever it is, BackPreviousScreen pops, and an
    // empty history is the home screen, Roulette. Settings opened from the main menu take the menu from under them.
    [Fact]
    public void TheScreenHistoryLosesTheMenuUnderSettingsAndIsTheWheelWhenEmpty()
    {
        StartMainScene(ShellTests.Shell);
        Assert.Equal("Roulette", FlowManager.CurrentScreen);

        ShellTests.Swipe(Direction.Right);
        Assert.Equal("Menu", FlowManager.CurrentScreen);
        ShellTests.Settings.Open();
        Assert.Equal("Settings", FlowManager.CurrentScreen);
        ShellTests.Settings.Close();
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
        FlowManager.BackPreviousScreen();
        Assert.Equal("Roulette", FlowManager.CurrentScreen);
    }

    // Localization: "a key with no text shows as the key itself"; a switch raises OnLanguageSwitchEvent once the new
    // texts are in, so the listeners read them.
    [Fact]
    public void AKeyWithNoTextShowsAsItselfAndASwitchTellsTheListenersAfterTheNewTexts()
    {
        StartMainScene();
        Assert.Equal("stats_NoSuchStat", Localization.Instance.GetText("stats_NoSuchStat"));
        List<string> heard = new List<string>();
        Localization.Instance.OnLanguageSwitchEvent += () => heard.Add(Localization.Instance.GetText("KeysTitleNotification"));

        Localization.Instance.SwitchLanguage(34);

        Until(() => heard.Count > 0);
        Assert.Equal(new[] { "Llaves listas" }, heard);
        Assert.Equal("Español", Localization.Instance.GetCurrentLanguage.Name);
    }

    // NumberFormatter, the rule of ExtensionMethods.ToString(long): 1000000 = 1M (rounded), 10000 = 10K, else 5,000;
    // FromFormattedString reads a shown text back, so the upper HUD adds a gain to the coins it shows.
    [Theory]
    [InlineData(5000, "5,000", 250, "5,250")]
    [InlineData(25000, "25K", 1000, "26K")]
    [InlineData(2500000, "3M", 1000000, "4M")]
    public void TheCoinsShownReadBackAsTheirValueWhenAGainIsAdded(int cash, string shown, int gain, string after)
    {
        GameSparks.Core.GameSparksServer.NewPlayerTemplate["UserResources"]["Cash"] = cash;
        StartMainScene();
        UpperHUDHandler hud = App.hudManager.upperHUDHandler;
        Until(() => hud.money.text == shown);

        hud.UpdateMainTexts(gain);

        Until(() => hud.money.text == after);
    }

    // MethodSequencer: "each call waits its own delay after the previous call, so delays add up"; a queued
    // PauseSequence holds it until the tutorial message closes (TutorialMessageHUD resumes the tutorial's sequencer).
    [Fact]
    public void TheStepsRunInOrderAfterTheirDelaysAndWaitWhilePaused()
    {
        StartMainScene();
        TutorialManager tutorial = new GameObject("Tutorial").AddComponent<TutorialManager>();
        MethodSequencer sequencer = tutorial._currentSequencer = new MethodSequencer();
        List<string> ran = new List<string>();
        float start = Time.time;
        Action<string> step = name => ran.Add(name + "@" + Math.Round(Time.time - start, 1));
        sequencer.AddToQueue(step, "a", 0f);
        sequencer.AddToQueue(step, "b", 1f);
        sequencer.AddToQueue(sequencer.PauseSequence);
        sequencer.AddToQueue(step, "c", 0.5f);

        sequencer.StartSequence(tutorial);
        Seconds(3);
        Assert.Equal(new[] { "a@0", "b@1" }, ran);

        TutorialMessageHUD message = MainSceneData.Add<TutorialMessageHUD>(tutorial.gameObject, "Message");
        message.gameObject.AddComponent<UnityEngine.UI.Button>();
        message.messageTextCompoment = MainSceneData.Add<TMPro.TextMeshProUGUI>(message.gameObject, "Text");
        message.OpenTutorialMessage(new List<string> { "hello" });
        message.CloseTutorialMessage();
        start = Time.time;
        Seconds(1);
        Assert.Equal(new[] { "a@0", "b@1", "c@0.5" }, ran);
    }
}
