// The start: does the engine's part and no more. It loads the Loading scene's contents, runs
// frames until the main scene is loaded and a few more, and exits 0, or 1 if the boot failed.
using System;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        EngineLoop.PrefsFile = "PlayerPrefs.json";
        LoadingSceneData.Load();
        bool loaded = EngineLoop.RunUntil(() => MVCApplication.instance && MVCApplication.instance.scenesManager.currentScene == Scenes.MainScene, 3000);
        EngineLoop.RunFrames(30);
        PlayerPrefs.Save();
        Console.WriteLine(loaded ? "MainScene loaded after " + EngineLoop.FrameCount + " frames" : "MainScene was not loaded");
        return loaded && EngineLoop.Exceptions.Count == 0 ? 0 : 1;
    }
}
