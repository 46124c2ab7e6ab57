// The intro scene's contents, which the engine would load from scene data when the intro scene is loaded: the object
// with the intro's script, its skeleton (one animation a page) and its Next and Exit buttons.
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public static class IntroSceneData
{
    public static IntroNavigation Load()
    {
        GameObject go = new GameObject("Intro");
        go.SetActive(false);
        IntroNavigation intro = go.AddComponent<IntroNavigation>();
        SkeletonGraphic spine = LoadingSceneData.Child(go, "IntroSpine").AddComponent<SkeletonGraphic>();
        spine.skeletonDataAsset = new SkeletonDataAsset();
        foreach (string page in new[] { "Page1", "Page2", "Page3" })
            spine.skeletonDataAsset.GetSkeletonData(false).Animations.Add(new SpineAnimation(page, 5f));
        LoadingSceneData.Set(intro, "introSpine", spine);
        intro.nextButton = LoadingSceneData.Child(go, "Next").AddComponent<Button>();
        LoadingSceneData.Child(go, "Exit").AddComponent<Button>().onClick.AddListener(intro.ExitIntro);
        go.SetActive(true);
        return intro;
    }
}
