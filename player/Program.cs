// The start: does the engine's part and no more. It loads the Loading scene's contents, runs frames until the next
// scene is loaded (the intro on a device's first start, whose contents it loads, or MainScene) and a few more, and
// exits 0, or 1 if the boot failed.
using System;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        EngineLoop.PrefsFile = "PlayerPrefs.json";
        LoadingSceneData.Load();
        bool loaded = EngineLoop.RunUntil(() => MVCApplication.instance && MVCApplication.instance.scenesManager.currentScene != Scenes.Loading, 3000);
        Scenes scene = MVCApplication.instance ? MVCApplication.instance.scenesManager.currentScene : Scenes.Loading;
        if (loaded && scene == Scenes.IntroScene) IntroSceneData.Load();
        EngineLoop.RunFrames(30);
        PlayerPrefs.Save();
        Console.WriteLine(loaded ? scene + " loaded after " + EngineLoop.FrameCount + " frames" : "No scene was loaded after the Loading scene");
        return loaded && EngineLoop.Exceptions.Count == 0 ? 0 : 1;
    }
}
