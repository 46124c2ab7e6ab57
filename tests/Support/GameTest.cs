// Shared test support: the base class of every game test.
//
//   public class MyTests : GameTest { ... }
//
// The constructor resets the stand-in engine (EngineLoop.Reset: every object, scenes, timers, PlayerPrefs, Random, and
// through OnReset the server, billing and notification stand-ins) and the game's own static state that survives it
// (see ResetStatics). Tests never run in parallel: the engine is static.
//
//   Boot()             the real start of a returning device: player's LoadingSceneData.Load(), frames until MainScene
//                      is the current scene (the real LoadingScene signs in, loads the game config, bundle versions and
//                      languages). Boot(firstStart: true): a device's first start, frames until the intro is loaded.
//   StartMainScene()   Boot(), then builds MainScene's objects (MainSceneData), activates them, runs frames until the
//                      boot chain is done (StartCompleted, startup queue ended, touch blocker down). Returns the scene.
//   StartMainScene(s => ...) runs the action on the built scene before it is activated (to add or change objects).
//   Frames(n) / Seconds(s) / Until(cond)   drive the loop (Until fails the test if cond never holds).
//   App, Record, PlayerId  the application object, the player's live server record, the player's id.
//   Get<T>(obj, field) / MainSceneData.Set(obj, field, value)  read / write any field by name (private ones too).
//   Text(tmp)          the text a TextMeshProUGUI shows.
//   LogOf(act)         what act (and the frames it runs) wrote to the log, e.g. the analytics stand-ins' events.
//   SpinPressTurnsTheWheel()  asserts the touch blocker is down and a press of the spin button turns the wheel.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using GameSparks.Api.Messages;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        EngineLoop.Reset();
        ResetStatics();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        ResetStatics();
    }

    /// <summary>
    /// The game's static state that EngineLoop.Reset does not reach: the screen history, the static
    /// GameSparks/Roulette events (handlers of destroyed objects), the ads and card caches, the shared
    /// pet type, and the static app references of the utils classes.
    /// </summary>
    static void ResetStatics()
    {
        Clear(typeof(FlowManager), "m_screens");
        GS.GameSparksAvailable = null;
        GS.GameSparksAuthenticated = null;
        ScriptMessage.Listener = null;
        foreach (string e in new[] { "OnRouletteStop", "OnRouletteStartDeceleration", "OnRouletteMiddleDeceleration", "OnRouletteEndDeceleration", "OnRouletteWaitForServer" })
            Clear(typeof(Roulette), e);
        foreach (string f in new[] { "resourcesList", "cachedAdsInfo", "currentAdIndex", "rewardedVideoTimer", "adsAvailable", "curDay", "afs" })
            Clear(typeof(AdsUtils), f);
        Clear(typeof(CardUtils), "m_cards");
        Clear(typeof(CardUtils), "m_cardChances");
        Clear(typeof(PetCard), "m_petType");
        Clear(typeof(TreasuresUtils), "GetNowTime");
        Clear(typeof(TreasuresUtils), "OnError");
        Clear(typeof(IslandUtils), "app");
        Clear(typeof(RouletteUtils), "app");
        Clear(typeof(IslandsIdleUtils), "app");
    }

    // A collection is emptied, anything else set to its default.
    static void Clear(Type type, string field)
    {
        FieldInfo f = type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (f == null) throw new MissingFieldException(type.Name, field);
        object value = f.GetValue(null);
        if (value is IList && !f.IsInitOnly && !(value is Array)) ((IList)value).Clear();
        else if (value is IDictionary) ((IDictionary)value).Clear();
        else f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
    }

    protected static MVCApplication App { get { return MVCApplication.instance; } }

    protected static string PlayerId { get { return GameSparksServer.LocalPlayerId; } }

    /// <summary>The signed-in player's live record on the server stand-in.</summary>
    protected static JObject Record { get { return GameSparksServer.Record(PlayerId); } }

    protected static void Frames(int n) { EngineLoop.RunFrames(n); }

    /// <summary>Runs frames for that much game time (Time.deltaTime is 1/30 s).</summary>
    protected static void Seconds(float seconds) { EngineLoop.RunFrames(Mathf.CeilToInt(seconds * 30f) + 1); }

    protected static void Until(Func<bool> done, int maxFrames = 3000)
    {
        Assert.True(EngineLoop.RunUntil(done, maxFrames), "the condition did not hold after " + maxFrames + " frames" + Thrown());
    }

    /// <summary>The game exceptions the engine swallowed so far, for failure messages.</summary>
    protected static string Thrown()
    {
        string s = string.Empty;
        foreach (Exception e in EngineLoop.Exceptions) s += "\n" + e;
        return s;
    }

    protected static void Boot(bool firstStart = false)
    {
        if (!firstStart) PlayerPrefs.SetString(ExtendedDeviceAuthentication.GUID_KEY, Guid.NewGuid().ToString());
        LoadingSceneData.Load();
        Until(() => App && App.scenesManager.currentScene == (firstStart ? Scenes.IntroScene : Scenes.MainScene));
    }

    /// <summary>
    /// Boots, builds MainScene (extend may add to it before it is activated), activates it and runs
    /// frames until the boot chain is over: start completed, no startup step running, touches enabled.
    /// </summary>
    protected static MainSceneData StartMainScene(Action<MainSceneData> extend = null)
    {
        // A returning player who has seen the news feed, so the news popup does not wait at the start.
        PlayerPrefs.SetString("NewsLastInteraction", DateTime.UtcNow.ToString());
        Boot();
        MainSceneData scene = MainSceneData.Build();
        if (extend != null) extend(scene);
        scene.Activate();
        Until(() => App.StartCompleted && !App.StartupRunning && !scene.TouchBlocker.activeSelf);
        return scene;
    }

    protected static T Get<T>(object target, string field)
    {
        return (T)MainSceneData.Field(target.GetType(), field).GetValue(target);
    }

    protected static string Text(TMPro.TMP_Text text) { return text.text; }

    /// <summary>Runs act and returns what it wrote to the log (standard output) meanwhile.</summary>
    protected static string LogOf(Action act)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { act(); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>The player can play on: the touch blocker is down and a press of the spin button turns the wheel.</summary>
    protected static void SpinPressTurnsTheWheel()
    {
        Assert.False(App.hudManager.interactionManager.touchBlocker.activeSelf);
        App.hudManager.SpinRoulette();
        Until(() => App.model.RouletteModel.rouletteReference.isSpinning, 30);
    }
}
