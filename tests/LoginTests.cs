/*
 * Drives the game's login, account linking, cloud saves, scores, notices and daily challenge end
 * to end against the backend server started in the constructor. Each test loads the splash, steps
 * engine frames until a condition holds, and then asserts on the game's static state. Splash and
 * Relogin both wait on AccountHelper.IsLoggingIn. Other posts to the same server as a second
 * device, so saves, reports, logins elsewhere and rival scores change under the running game.
 * New-install tests call EngineHost.Reset, delete dataPath and register the URL again before the
 * next Splash.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using SimpleJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Login, account, cloud saves and the backend's web calls, run through the host's splash
/// against the backend stand-in over loopback.
/// </summary>
public class LoginTests : EngineTest
{
    /// <summary>
    /// Base address of the backend server for this test; Other appends request paths to it, and the
    /// new-install tests register it again after a reset.
    /// </summary>
    readonly string url;

    /// <summary>
    /// xUnit builds a new instance per test, so every test gets a freshly started server seeded
    /// with the cars, tracks and shared settings, and the game pointed at it.
    /// </summary>
    public LoginTests()
    {
        url = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks, Scenes.SharedSettings());
        Scenes.Register(new ServerUrls { Backend = url });
        // Marked done so Play leads to the main menu; the guided-race test sets it back to false
        // before its Splash.
        TutorialSceneController.IsTutorialCompleted = true;
        // A new run: the splash has not handed over to the menus yet.
        MenuStateController.initMainMenu = false;
    }

    /// <summary>
    /// Stops the server started in the constructor before the base teardown runs.
    /// </summary>
    public override void Dispose()
    {
        Servers.BackendServer.Stop();
        base.Dispose();
    }

    /// <summary>
    /// All three conditions are needed. A splash without an active Play button, or with IsLoggingIn
    /// still true, has not finished its login or cloud loads.
    /// </summary>
    static bool LoggedIn() => SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeSelf && !AccountHelper.IsLoggingIn;

    /// <summary>
    /// Loads the splash and runs frames until its login and cloud loads are over.
    /// </summary>
    static void Splash()
    {
        SceneManager.LoadScene(Scenes.Splash);
        FramesUntil(LoggedIn);
    }

    /// <summary>
    /// Starts a new login in the current scene without reloading the splash. It waits only for
    /// IsLoggingIn to clear, so it also returns after a refused login, which the maintenance check
    /// relies on.
    /// </summary>
    static void Relogin()
    {
        AccountHelper.InitLogin();
        FramesUntil(() => !AccountHelper.IsLoggingIn);
    }

    /// <summary>
    /// A call of another device (or this one's account from elsewhere) to the backend, signed as
    /// the game signs its calls.
    /// </summary>
    JsonObject Other(string device, string path, string body = null, string token = null, string scene = null, string version = null)
    {
        // Defaults to the game's own version; the hash below is computed from whichever version is
        // used.
        version = version ?? Application.version;
        // The header carries the device, the fixed platform 0 and timestamp 1, an MD5 over device,
        // "01" and version, and the optional token and scene. Scene carries the session key, as in
        // the calls that send "S2" to log the account in elsewhere.
        var login = new JsonObject { ["device"] = device, ["platform"] = 0, ["timestamp"] = 1, ["version"] = version, ["hash"] = Utils.MD5(device + "01" + version), ["token"] = token, ["scene"] = scene };
        if (body != null)
        {
            // A body is also signed by its own MD5. Calls without a body send empty content and no
            // request_hash.
            login["request_hash"] = Utils.MD5(body);
        }
        // Every call is a POST, even /load.
        var request = new HttpRequestMessage(HttpMethod.Post, url + path) { Content = new StringContent(body ?? string.Empty) };
        request.Headers.TryAddWithoutValidation("login", login.ToString());
        using (var client = new HttpClient())
        {
            // Send is HttpClient's synchronous call, so the reply is parsed before returning and
            // can be used directly inside a FramesUntil predicate.
            return new StreamReader(client.Send(request).Content.ReadAsStream()).ReadToEnd().ToJson();
        }
    }

    [Fact]
    public void ProgressGoesUpOnComingBackFromARaceAndDownOnANewInstall()
    {
        Splash();
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
        // The value is set in the main menu; loading a race and coming back is what must upload
        // it.
        CloudPlayerPrefs.Instance.SetInt("won", 7);
        SceneManager.LoadScene("Canyon");
        // Two frames let the race scene start before leaving it.
        Frames(2);
        SceneManager.LoadScene(Singleton.mainmenuScene);
        // Read now, because the reset below replaces this state and Other needs this account's
        // device and token to query its save.
        string device = Backend.Instance.myDevice, token = Backend.Instance.Token;
        // Polls the server until a save exists for the account.
        FramesUntil(() => Other(device, "/load", token: token).GetJson("save") != null);
        // The server's shared settings, as the editor uploads them.
        CloudPlayerPrefs.SharedInstance.SetInt("data_version", 2);
        CloudPlayerPrefs.SharedInstance.SetInt("boost", 3);
        bool? shared = null;
        // A refused save reports false, which never satisfies the wait below.
        Backend.Instance.SaveShared(CloudPlayerPrefs.SharedInstance.CreateBytes(), r => shared = r.success);
        FramesUntil(() => shared == true);

        // A new install of the same device: no local files, the same account.
        EngineHost.Reset();
        // With the local files gone, the values asserted below can only come from the server.
        Directory.Delete(dataPath, true);
        Scenes.Register(new ServerUrls { Backend = url });
        Splash();
        // The 7 comes from the account's save and the boost 3 from the uploaded shared settings;
        // the version 2 matches their data_version.
        Assert.Equal(7, (int)CloudPlayerPrefs.Instance.GetInt("won"));
        Assert.Equal(2, CloudPlayerPrefs.Instance.GetVersion());
        Assert.Equal(3, (int)CloudPlayerPrefs.SharedInstance.GetInt("boost"));
    }

    [Fact]
    public void TheLoginLoadsTheSharedSettingsTheGameReads()
    {
        SceneManager.LoadScene(Scenes.Splash);
        // An inspector value that the shared settings replace.
        CarUpgradeManager.Instance.settings.speedPriceMultiplier = 1f;
        // The inspector value was set after the scene load but before the login, so the 2.5
        // asserted below must come from the shared settings the login loads.
        FramesUntil(LoggedIn);
        Assert.True(CloudPlayerPrefs.SharedInstance.IsLoaded);
        StoredCar car = CarManager.Instance.FindCar(CarManager.startingCar);
        Assert.Equal(2.5f, CarUpgradeManager.Instance.GetUpgradeData(car, CarUpgradeManager.UpgradeType.SPEED).multiplier);
    }

    [Fact]
    public void ALinkedAccountSavesItsProgressAndLogsOutToAGuest()
    {
        // A stored Facebook login type and id make the splash log in as a linked account with no
        // sign-in step.
        PlayerPrefs.SetInt("account_login_type", (int)AccountHelper.LoginType.FACEBOOK);
        PlayerPrefs.SetString("account_login_id", "fb-1");
        Splash();
        SplashMenuController menu = SplashMenuController.Instance;
        Assert.Equal(AccountHelper.LoginType.FACEBOOK, AccountHelper.CurrentLoginType);
        // A linked account shows the logout and middle panels and hides the login panel.
        Assert.True(menu.logoutRoot.activeSelf && menu.midRoot.activeSelf && !menu.loginRoot.activeSelf);
        int linked = MyPlayer.Me.ID;
        CloudPlayerPrefs.Instance.SetInt("won", 7);

        menu.logoutRoot.transform.Find("LogoutButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // The popup shows at once and stays up while the save and the guest login run.
        Assert.True(PopupController.Instance.enabled);
        FramesUntil(() => AccountHelper.CurrentLoginType == AccountHelper.LoginType.GUEST && !AccountHelper.IsLoggingIn);
        // One frame after the login ends, before checking that the popup has closed.
        Frames(1);

        // Saved first, then a new guest account with a fresh start.
        Assert.NotEqual(linked, MyPlayer.Me.ID);
        // The new guest has no won key, so the 7 set above stays with the linked account.
        Assert.False(CloudPlayerPrefs.Instance.HasKey("won"));
        Assert.False(PopupController.Instance.enabled);
        Assert.True(!menu.logoutRoot.activeSelf && menu.loginRoot.activeSelf);
    }

    [Fact]
    public void SigningInOnANewDeviceSwitchesToTheLinkedAccountAndLoadsItsSave()
    {
        // The finally clears the static Facebook token so it does not carry into later tests.
        try
        {
            // Device 1 links its guest account to Facebook and saves.
            Splash();
            int linked = MyPlayer.Me.ID;
            // The Facebook button signs in with this token's user id, fb-1.
            Facebook.Unity.AccessToken.CurrentAccessToken = new Facebook.Unity.AccessToken { UserId = "fb-1" };
            SplashMenuController.Instance.facebookButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            FramesUntil(() => AccountHelper.CurrentLoginType == AccountHelper.LoginType.FACEBOOK && !AccountHelper.IsLoggingIn);
            // Linking keeps the guest's player id.
            Assert.Equal(linked, MyPlayer.Me.ID);
            CloudPlayerPrefs.Instance.SetInt("won", 7);
            bool? saved = null;
            CloudPlayerPrefs.Instance.SaveToBackend(ok => saved = ok);
            FramesUntil(() => saved == true);

            // Device 2, a new guest, signs in with the same Facebook account.
            EngineHost.Reset();
            Directory.Delete(dataPath, true);
            // A different backend_device makes the server see a second device, which gets its own
            // guest id, as the next assert checks.
            PlayerPrefs.SetString("backend_device", "device-2");
            Scenes.Register(new ServerUrls { Backend = url });
            Splash();
            Assert.NotEqual(linked, MyPlayer.Me.ID);
            Assert.Equal(AccountHelper.LoginType.GUEST, AccountHelper.CurrentLoginType);
            SplashMenuController.Instance.facebookButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            FramesUntil(() => AccountHelper.CurrentLoginType == AccountHelper.LoginType.FACEBOOK && !AccountHelper.IsLoggingIn);
            // The switch to the existing linked account does not send the player to the account
            // menu.
            Assert.False(AccountHelper.GotoAccountMenu);
            Assert.Equal(linked, MyPlayer.Me.ID);
            // The save made on the first device is loaded into this one.
            Assert.Equal(7, (int)CloudPlayerPrefs.Instance.GetInt("won"));
        }
        finally
        {
            Facebook.Unity.AccessToken.CurrentAccessToken = null;
        }
    }

    [Fact]
    public void ASignInTheProviderDoesNotReportShowsTheOfflinePopupAndAPauseOrBackSaves()
    {
        Splash();
        int guest = MyPlayer.Me.ID;
        // The social button is pressed before the Facebook button.
        SplashMenuController.Instance.socialButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        SplashMenuController.Instance.facebookButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // No Facebook token is set in this test, so the sign-in is not reported and the guest
        // session stays as it was.
        Assert.Equal("OFFLINE_LOGIN_CONTENT", PopupController.Instance.plainMessage.text);
        Assert.Equal(AccountHelper.LoginType.GUEST, AccountHelper.CurrentLoginType);
        Assert.Equal(guest, MyPlayer.Me.ID);
        Assert.False(AccountHelper.OnRealLogin || AccountHelper.IsLoggingIn);

        string save = Path.Combine(dataPath, "CloudPlayerPrefs.save");
        // The save file is deleted before each trigger, so its existence afterwards proves that
        // trigger wrote it.
        File.Delete(save);
        // Pausing, sent to every object, writes the save.
        EngineHost.SendToAll("OnApplicationPause", true);
        EngineHost.SendToAll("OnApplicationPause", false);
        Assert.True(File.Exists(save));
        File.Delete(save);
        try
        {
            SplashMenuController.Instance.OnBackButton();
            // Confirming the back-button popup requests a quit and saves first.
            PopupController.Instance.OnYesButton();
            Assert.True(EngineHost.QuitRequested);
            Assert.True(File.Exists(save));
        }
        finally
        {
            // The native net library lives as long as the process, which a quit would end: it
            // is started again for the tests that follow.
            new NetSDKBridge().Start("com.example.game", "game");
        }
    }

    [Fact]
    public void RepliesMarkACheatABanAndTheAccountInUseElsewhere()
    {
        // This device's session key, which the server puts at the head of the token.
        SystemSafety.SetValue("Key_sessionToken", "S1");
        Splash();
        string device = Backend.Instance.myDevice;
        int me = MyPlayer.Me.ID;

        // A cheat's time is refused: the game goes back to the main menu.
        Backend.Instance.CheatingDetected(null);
        HighscoreHelper.PostScore(new HighscoreHelper.PostScoreCacheItem("Canyon", 50, new JsonObject(), "2.Datsun"), false, r => { });
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
        Assert.True(Backend.YouAreCheat);

        // Three players report this one: its next call finds it banned.
        for (int i = 0; i < 3; i++)
        {
            // Each reporter logs in as its own device, then reports with its token; the body lists
            // this player's id.
            string token = Other("other" + i, "/login").GetString("token");
            Other("other" + i, "/complaints", "{\"content\":{\"players\":[{\"id\":" + me + "}]}}", token);
        }
        // The banned state arrives with the reply of the game's next call, whichever call that is.
        Backend.Instance.GetFriends(false, null);
        FramesUntil(() => Backend.AccountStates == AccountState.Banned);

        // The account logs in elsewhere with another session key: this session is out.
        Other(device, "/login", scene: "S2");
        DailyChallengeHelper.Instance.Fetch();
        FramesUntil(() => Backend.AccountStates == AccountState.InUse);
    }

    [Fact]
    public void ScoresPostAndListAndAPostTheServerRefusesWaitsForTheNextLogin()
    {
        SystemSafety.SetValue("Key_sessionToken", "S1");
        Splash();
        int posted = 0;
        // The event is static, so the handler is removed in finally.
        Action<HighscoreHelper.PostScoreCacheItem> onPosted = s => posted++;
        HighscoreHelper.OnPostScoreSuccess += onPosted;
        try
        {
            HighscoreHelper.PostScore(new HighscoreHelper.PostScoreCacheItem("Canyon", 50, new JsonObject { ["upgrades"] = "AAAA" }, "2.Datsun"), true, r => { });
            FramesUntil(() => posted == 1);
            // The first post makes 50 the best local time.
            Assert.Equal(50f, HighscoreHelper.GetBestTime("Canyon"));

            System.Collections.Generic.List<Highscore> scores = null;
            HighscoreHelper.FetchHighscores("Canyon", "ALL", 1, 10, "", r => scores = r);
            FramesUntil(() => scores != null);
            Assert.Equal((1, PlayerHelper.Name, 50f), (scores[0].rank, scores[0].player, scores[0].time));
            Highscore.Metadata metadata = null;
            scores[0].FetchMetadata(m => metadata = m);
            FramesUntil(() => metadata != null);
            // The upgrades string posted with the score comes back as the entry's metadata.
            Assert.Equal("AAAA", metadata.upgrades);
            JsonArray ranks = null;
            HighscoreHelper.FetchRanks("1-10", "ALL", false, r => ranks = r);
            FramesUntil(() => ranks != null);
            // Ranks 1 to 10 list this player first.
            Assert.Equal(MyPlayer.Me.ID, ((JsonObject)ranks[0]).GetInt("id"));

            // A minute's cache: another player's better time shows on a forced fetch only.
            string token = Other("other", "/login").GetString("token");
            // Posted straight to the server, so the game's cached list is now out of date.
            Other("other", "/highscores/post/Canyon", "{\"score\":40,\"filter\":\"2.Datsun\"}", token);
            HighscoreHelper.FetchHighscores("Canyon", "ALL", 1, 10, "", r => scores = r);
            // Checked right away, with no frames run: the list still has one entry.
            Assert.Single(scores);
            scores = null;
            // The trailing true forces a server fetch, which returns both times.
            HighscoreHelper.FetchHighscores("Canyon", "ALL", 1, 10, "", r => scores = r, true);
            FramesUntil(() => scores != null);
            Assert.Equal(2, scores.Count);

            // Logged in elsewhere: the post is queued, and sent as the menus start after the
            // next login.
            Other(Backend.Instance.myDevice, "/login", scene: "S2");
            // Posted while the session is out, the score waits in the post cache.
            HighscoreHelper.PostScore(new HighscoreHelper.PostScoreCacheItem("Harbour", 60, new JsonObject(), "2.Datsun"), true, r => { });
            FramesUntil(() => HighscoreHelper.GetPostScoreCacheCount() == 1);
            // After logging in again, the queued post is sent once Play starts the menus.
            Relogin();
            SplashMenuController.Instance.playButton.onClick.Invoke();
            FramesUntil(() => HighscoreHelper.GetPostScoreCacheCount() == 0);
            scores = null;
            HighscoreHelper.FetchHighscores("Harbour", "ALL", 1, 10, "", r => scores = r);
            FramesUntil(() => scores != null);
            Assert.Equal(60f, scores[0].time);
        }
        finally
        {
            HighscoreHelper.OnPostScoreSuccess -= onPosted;
        }
    }

    [Fact]
    public void ANewNoticeOpensOnceInTheMainMenu()
    {
        // The notice is put on the server before the login.
        Servers.BackendServer.Announce("Double coins today");
        Splash();
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => UnityEngine.Object.FindObjectOfType<NoticeMenuController>() != null);
        NoticeMenuController notice = UnityEngine.Object.FindObjectOfType<NoticeMenuController>();
        // The dialog opens some frames after the controller appears.
        FramesUntil(() => notice.noticeDlg.activeSelf);
        Assert.Equal("Double coins today", notice.contentText.text);

        // This button closes the dialog; three frames let the close finish.
        notice.sureBtnText.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Frames(3);
        Assert.False(notice.noticeDlg.activeSelf);
        // The notice button reopens it at once, with no frames run.
        notice.noticeBtnText.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(notice.noticeDlg.activeSelf);
    }

    /// <summary>
    /// A menu window, hidden, with its content that animates in and out.
    /// </summary>
    static T Window<T>(string name) where T : BaseMenuController
    {
        GameObject window = new GameObject(name);
        window.SetActive(false);
        T menu = window.AddComponent<T>();
        menu.contentWindow = new GameObject("Content", typeof(CanvasGroup), typeof(VallaNex.BaseTransition));
        return menu;
    }

    [Fact]
    public void AVersionNoticeOpensOncePerSessionUntilConfirmed()
    {
        Splash();
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => SubMenuStateController.Instance != null);
        // The version-change window is found through its entry in the sub-menu list.
        GameObject window = SubMenuStateController.Instance.subMenus.Find(m => m.state == SubMenuState.VERSION_CHANGE).subMenu;
        // Waits until it is shown and CanOpen refuses it, so it is open.
        FramesUntil(() => window.activeSelf && !SubMenuStateController.Instance.CanOpen(SubMenuState.VERSION_CHANGE));
        // Once shown this session, the check no longer asks to open it.
        Assert.False(VersionChangeManger.Instance.OnCheckVersionChange());

        window.transform.Find("ConfirmButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        FramesUntil(() => !window.activeSelf);
        // Confirming clears the pending notice info.
        Assert.Null(VersionChangeManger.Instance.versionChangeInfos.GetNoticeVersionChangeInfo());
    }

    [Fact]
    public void TheDailyChallengeComesWithTheLoginAndANewOneOnCrossingARankLimit()
    {
        int fetched = 0;
        // The event is static, so the handler is removed in finally.
        Action onFetched = () => fetched++;
        DailyChallengeHelper.OnFetchCompleted += onFetched;
        try
        {
            Splash();
            DailyChallengeHelper challenge = DailyChallengeHelper.Instance;
            FramesUntil(() => fetched == 1);
            Assert.Contains(challenge.LevelName, Scenes.Tracks);
            Assert.Contains(challenge.CarName, Scenes.Cars);
            // The server's challenge has 3 laps and ends within a day (86400 seconds).
            Assert.Equal(3, challenge.Laps);
            Assert.InRange(challenge.SecondsLeft, 1, 86400);

            // Crossing a rank limit of the shared settings brings a new challenge.
            CloudPlayerPrefs.SharedInstance.AddIntToList("dailyChallengeLimits", 0);
            CloudPlayerPrefs.SharedInstance.AddIntToList("dailyChallengeLimits", 100);
            MyPlayer.Me.Rank = 120;
            challenge.OnRankUpdate(30);
            FramesUntil(() => fetched == 2);
        }
        finally
        {
            DailyChallengeHelper.OnFetchCompleted -= onFetched;
        }
    }

    [Fact]
    public void PlayTakesANewPlayerToTheGuidedRaceAndOneWithCareerStarsToTheMenu()
    {
        // Cleared after the constructor set it, so Play takes this new player to the guided race
        // scene.
        TutorialSceneController.IsTutorialCompleted = false;
        Splash();
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => SceneManager.GetActiveScene().name == "newGuider");
        bool? paid = null;
        Backend.Instance.FinishCareerRace(0, 3, 0, r => paid = r.success);
        // The wait is for any answer, not for success.
        FramesUntil(() => paid != null);

        // The same player on a new install, where the device has no record of the guided race.
        EngineHost.Reset();
        Directory.Delete(dataPath, true);
        // The new install has no local record of the guided race.
        Scenes.Register(new ServerUrls { Backend = url });
        Splash();
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
        // The main menu was reached and the flag set from the account's server record alone.
        Assert.True(TutorialSceneController.IsTutorialCompleted);
    }

    [Fact]
    public void TheServerTellsOfANewerVersionAndOfMaintenance()
    {
        Splash();
        // Another device logs in reporting version 9.0, and the game's next login learns of the
        // newer version.
        Other("newer", "/login", version: "9.0");
        Relogin();
        Assert.True(Backend.IsOldVersion);

        // Maintenance makes the server refuse logins; Relogin still returns once the attempt ends.
        Servers.BackendServer.Maintenance = true;
        Relogin();
        Assert.True(Backend.LoginFailed && !Backend.HasLoggedIn);
        Assert.Equal("MAINTENANCE_CONTENT", PopupController.Instance.plainMessage.text);
    }

    [Fact]
    public void AWaitPopupClosesOnTheAnswerAndACancelledCallIgnoresItsLateAnswer()
    {
        Splash();
        JsonObject friends = null;
        // The LOADING setting shows a wait popup until the reply arrives.
        Backend.Instance.GetFriends(false, BackendHelper.Create(BackendHelper.PopupSettings.LOADING, j => friends = j));
        Assert.True(PopupController.Instance.enabled);
        FramesUntil(() => friends != null);
        Assert.False(PopupController.Instance.enabled);

        friends = null;
        bool answered = false;
        Action<Backend.JsonResponse> handler = BackendHelper.Create(BackendHelper.PopupSettings.LOADING_WITH_CANCEL, j => friends = j);
        // The wrapper records the reply's arrival so the test can wait for it, even though the
        // cancelled handler does nothing with it.
        Backend.Instance.GetFriends(false, r => { answered = true; handler(r); });
        // Cancelled right away, before any frame runs, so the reply arrives after the cancel.
        PopupController.Instance.OnNoButton();
        FramesUntil(() => answered);
        Assert.Null(friends);
    }

    [Fact]
    public void TheLoginPopupCancelsAndASignInThatFailsLeadsBackToTheMainMenu()
    {
        Splash();
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
        // The race rewards screen, where the login popup is asked for.
        MenuStateController menus = MenuStateController.Instance;
        // Waits until REWARDS can open, opens it, then waits until the main menu can open.
        FramesUntil(() => menus.CanOpen(MenuState.REWARDS));
        menus.OpenMenu(MenuState.REWARDS);
        FramesUntil(() => menus.CanOpen(MenuState.MAINMENU));

        bool? answer = null;
        PopupController.Instance.ShowLogin("LOGIN", "LOGIN_CONTENT", b => answer = b);
        Transform login = PopupController.Instance.loginRoot.transform;
        // The failed Google sign-in brings the menus back to the main menu at once, with no frames
        // run.
        login.Find("GoogleButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(MenuState.MAINMENU, menus.CurrentMenuState);
        // Cancel answers the popup's callback with false.
        login.Find("CancelButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(answer);
    }
}
