using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The start of the game as the host runs it: the host's scenes against the backend stand-in.
/// </summary>
public class StartTests : EngineTest
{
    [Fact]
    public void TheSplashLogsInAsAGuestAndPlayOpensTheMainMenu()
    {
        string url = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks);
        try
        {
            Scenes.Register(new ServerUrls { Backend = url });
            // A returning player: Play skips the guided first race.
            TutorialSceneController.IsTutorialCompleted = true;
            SceneManager.LoadScene(Scenes.Splash);

            FramesUntil(() => SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeSelf && !AccountHelper.IsLoggingIn);
            Assert.True(Backend.HasLoggedIn);
            Assert.NotEqual(0, MyPlayer.Me.ID);
            Assert.Equal(AccountHelper.LoginType.GUEST, AccountHelper.CurrentLoginType);
            Assert.True(CloudPlayerPrefs.Instance.IsLoaded);

            SplashMenuController.Instance.playButton.onClick.Invoke();
            FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
            Assert.Equal(MenuState.MAINMENU, MenuStateController.Instance.CurrentMenuState);
            // The splash is gone; the login and the managers stay.
            Assert.True(SplashMenuController.Instance == null);
            Assert.True(Backend.Instance != null);
        }
        finally
        {
            Servers.BackendServer.Stop();
        }
    }
}
