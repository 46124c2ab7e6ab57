using GameSparks.Core;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The start: the Loading scene's script signs in, loads the game config, the
// bundle versions and the languages, then loads MainScene.
public class BootTests : GameTest
{
    [Fact]
    public void TheStartSignsInLoadsTheConfigAndTheLanguageAndLoadsMainScene()
    {
        Boot();

        Assert.Equal(3, App.serverJsonManager.GetIntField("TotalIslands"));
        Assert.Equal("English", Localization.Instance.GetCurrentLanguage.Name);
        Assert.Equal(Scenes.MainScene, App.scenesManager.currentScene);
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.Equal("MainScene", SceneManager.GetSceneAt(0).name);
        Assert.Equal(GamesparksPlugin.Instance.UserID, PlayerId);
        Assert.Equal(PlayerPrefs.GetString("GameSpakrs_GUID"), (string)Record["DeviceId"]);
        Assert.Equal(50, (int)Record["UserResources"]["Spins"]);
        // Firebase Messaging's token, handed out after the sign-in, is registered on the player's record.
        Assert.Equal("FCM", (string)Record["PushRegistration"]["deviceOS"]);
        Assert.NotEmpty((string)Record["PushRegistration"]["pushId"]);
    }

    // A refused device sign-in or a config error: the connection (up since before the sign-in) closes with the popup.
    [Theory]
    [InlineData("DeviceAuthenticationRequest")]
    [InlineData("GetMetaJson")]
    public void ARefusedSignInOrAConfigErrorClosesTheConnectionWithTheServerErrorPopup(string failing)
    {
        LoadingSceneData.Load();
        GameSparksServer.FailNext(failing, "UNAVAILABLE");

        Frames(60);

        LoadingOverlay overlay = App.scenesManager.loadingOverlay;
        Assert.True(Get<GameObject>(overlay, "m_connectionFail").activeInHierarchy);
        Assert.Equal(Localization.Instance.GetText("network_serverError"), Get<TextMeshProUGUI>(overlay, "m_connectionFailText").text);
        Assert.Null(App.serverJsonManager);
        Assert.Equal(0, SceneManager.sceneCount);
        Assert.False(GamesparksPlugin.Instance.Available);

        // The popup's button reloads the Loading scene.
        Get<Button>(overlay, "m_button").onClick.Invoke();
        Until(() => App.scenesManager.currentScene == Scenes.Loading && SceneManager.sceneCount == 1);
        Assert.False(Get<GameObject>(overlay, "m_connectionFail").activeSelf);
    }
}
