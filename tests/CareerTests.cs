using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The career and single-player races as the host's scenes run them against the backend
/// stand-in: the race from countdown to results, the stars it sends, the career menus.
/// </summary>
public class CareerTests : EngineTest
{
    public CareerTests()
    {
        Scenes.Register(new ServerUrls { Backend = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks, Scenes.SharedSettings()) });
        // A returning player: the guided first race is done.
        TutorialSceneController.IsTutorialCompleted = true;
        SceneManager.LoadScene(Scenes.Splash);
        FramesUntil(() => SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeSelf && !AccountHelper.IsLoggingIn);
    }

    public override void Dispose()
    {
        Servers.BackendServer.Stop();
        base.Dispose();
    }

    static TrackDef Track(int index) => LevelManager.Instance.careerCup.tracks[index];

    /// <summary>
    /// Presses Play (on the splash) and opens the menu, as the main menu's button does.
    /// </summary>
    static void OpenMenu(MenuState state)
    {
        if (SplashMenuController.Instance != null)
        {
            SplashMenuController.Instance.playButton.onClick.Invoke();
        }
        FramesUntil(() => MenuStateController.Instance != null && MenuStateController.Instance.CurrentMenuState == MenuState.MAINMENU && MenuStateController.Instance.CanOpen(state));
        MenuStateController.Instance.OpenMenu(state);
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.MAINMENU));
    }

    /// <summary>
    /// Presses the time trial's track button, then the choice's button of the track (or the random
    /// button, for null), and runs frames until the time trial is back.
    /// </summary>
    static void ChooseTrack(string name)
    {
        UnityEngine.Object.FindObjectOfType<TimeTrialMenuController>().transform.Find("TrackButton").GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.MAINMENU));
        TrackSelectMenuController choice = UnityEngine.Object.FindObjectOfType<TrackSelectMenuController>();
        Button[] tracks = choice.levelRoot.GetComponentsInChildren<Button>();
        Assert.Equal(Scenes.Tracks, tracks.Select(track => track.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
        Button button = name == null ? choice.transform.Find("RandomButton").GetComponent<Button>() : tracks.Single(track => track.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == name);
        button.onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.TIME_TRIAL && MenuStateController.Instance.CanOpen(MenuState.MAINMENU));
    }

    static CareerButton[] OpenCareer()
    {
        OpenMenu(MenuState.CAREER);
        return UnityEngine.Object.FindObjectOfType<CareerMenuController>().content.GetComponentsInChildren<CareerButton>();
    }

    /// <summary>
    /// Loads the track's career race and runs frames until its countdown is on.
    /// </summary>
    static void LoadRace(TrackDef track)
    {
        track.lapCount = 1;
        GameManager.GrandPrix(track);
        FramesUntil(() => Race.Instance != null && Race.Instance.RaceState == Race.State.STARTING);
    }

    [Fact]
    public void ACareerRaceWonRunsToItsResultsAndTheServerKeepsItsStarsAndCrown()
    {
        TrackDef track = Track(1);
        // In place of the host's crown ghosts, one slower than this one-lap race: beating it is a
        // crown on top of the three stars.
        track.crownGhosts.Clear();
        track.crownGhosts.Add(new TextAsset(Encoding.UTF8.GetBytes("{\"player\":\"Crown\",\"score\":500}")));
        LoadRace(track);
        ArcadeCarController player = GameManager.Instance.PlayerCar;
        // The AI drivers are driving; the player's car, driven as fast as it goes, outruns them.
        player.ActivateBot(1);
        Assert.Equal(4, GameManager.Instance.Cars.Count);
        EndCountdown();
        Assert.Equal(Race.State.STARTED, Race.Instance.RaceState);

        FramesUntil(() => UI.Instance.resultsScreen.Root.childCount > 0, 0.1f);
        // The race waited for the AI drivers; the crown ghost's row has its time and no place.
        ResultsItem[] rows = UI.Instance.resultsScreen.Root.GetComponentsInChildren<ResultsItem>();
        Assert.Equal(new[] { "1", "2", "3", "4", "" }, rows.Select(row => row.Placement.text.Split('<')[0]));
        Assert.Equal(MyPlayer.Me.ID, rows[0].UserID);
        Assert.Equal(MyPlayer.Me.TotalTime.HumanTime(true, false), rows[0].Time.text);
        Assert.Equal("08:20.00", rows[4].Time.text);
        // A clear win in the beginner league makes the AI drivers faster next time.
        Assert.True(AdaptiveDifficulty.Instance.Difficulty > 0);
        StarHeaderController header = UI.Instance.resultsScreen.starHeader.GetComponent<StarHeaderController>();
        Assert.Equal("RACE_COMPLETED", header.title.text);
        Assert.Equal("CROWN_1", header.stars[0].animator.currentState);
        Assert.False(header.stars[1].image.enabled);

        // /career/finishNew took 4 (three stars and a crown); the refreshed login carries it.
        FramesUntil(() => LevelManager.Instance.GetCareerLevelInfo(track.GetTrackID()) == 4);
        Assert.Equal(3, LevelManager.Instance.GetTrackStars(track.GetTrackID()));
        Assert.Equal(1, LevelManager.Instance.GetTrackCrowns(track.GetTrackID()));
        Assert.False(Singleton<LevelSaveMgr>.Instance.IsNewRecord(track.GetTrackID()));

        UI.Instance.resultsScreen.ContinueButton.onClick.Invoke();
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
    }

    [Fact]
    public void TheCareerListLocksATrackUntilTheOneBeforeHasAStarAndItsPageStartsTheRace()
    {
        // The first track's three stars, kept on the device.
        Singleton<LevelSaveMgr>.Instance.SaveLevel(0, 3, 0);
        CareerButton[] buttons = OpenCareer();

        // One season of six: the three tracks, then three to come.
        Assert.Equal(6, buttons.Length);
        Assert.False(buttons[0].lockedRoot.gameObject.activeSelf);
        Assert.Equal(new[] { Color.white, Color.white, Color.white }, buttons[0].starRoot.GetComponentsInChildren<Image>().Select(i => i.color));
        Assert.False(buttons[1].lockedRoot.gameObject.activeSelf);
        Assert.Equal(Color.black, buttons[1].starRoot.GetComponentsInChildren<Image>()[0].color);
        // A locked track shows what it unlocks: the third, a car.
        Assert.True(buttons[2].lockedRoot.gameObject.activeSelf);
        Assert.Equal("CAREER_REWARDS_CAR", buttons[2].dropName.text);
        Assert.False(buttons[2].lockSprite.gameObject.activeSelf);
        CareerStats stats = UnityEngine.Object.FindObjectOfType<CareerStats>();
        Assert.StartsWith("<color=yellow>3</color><size=24>/18", stats.text.text);

        // A cup's tile shows a track with a star as claimed.
        var tile = new GameObject("tile");
        CupLevelItem cupItem = tile.AddComponent<CupLevelItem>();
        cupItem.LevelName = new GameObject("name").AddComponent<TMPro.TextMeshProUGUI>();
        cupItem.LevelDifficulty = new GameObject("country").AddComponent<TMPro.TextMeshProUGUI>();
        cupItem.PriceClaimedText = new GameObject("claimed").AddComponent<TMPro.TextMeshProUGUI>();
        cupItem.PriceClaimedText.transform.SetParent(new GameObject("claimed root").transform);
        cupItem.PrizeClaimedIcon = new GameObject("icon").AddComponent<Image>();
        cupItem.prizeText = new GameObject("prize").AddComponent<TMPro.TextMeshProUGUI>();
        cupItem.openRoot = new GameObject("open");
        cupItem.lockRoot = new GameObject("lock");
        cupItem.SetLevel(Track(0));
        Assert.Equal("newGuider", cupItem.LevelName.text);
        Assert.True(cupItem.PriceClaimedText.transform.parent.gameObject.activeSelf);
        Assert.False(cupItem.prizeText.gameObject.activeSelf);
        Assert.False(cupItem.lockRoot.activeSelf);

        buttons[2].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(MenuState.CAREER, MenuStateController.Instance.CurrentMenuState);
        buttons[1].GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.CAREER));
        CareerPageMenuController page = UnityEngine.Object.FindObjectOfType<CareerPageMenuController>();
        Assert.Equal(MenuState.CAREER_PAGE, MenuStateController.Instance.CurrentMenuState);
        Assert.Equal("Canyon", page.careerButton.levelName.text);
        // The track's three crown ghosts, slowest first.
        Assert.Equal(new[] { "01:08.00", "01:03.00", "00:58.00" }, page.ghostTimes.Select(t => t.text));
        // A new player with stars on the first track is shown the garage.
        Frames(30);
        Assert.True(MenuTutorialController.Instance.isOpen);
        Assert.True(MenuTutorialController.Instance.transform.Find("TUTORIAL_GARAGE").gameObject.activeSelf);

        page.transform.Find("RaceButton").GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => SceneManager.GetActiveScene().name == "Canyon" && GameManager.Instance != null);
        Assert.Same(Track(1), GameManager.currentCupTrack);
        Assert.Equal(GameManager.RaceType.CUP_TRACK, GameManager.Instance.Settings.raceType);
    }

    [Fact]
    public void ADisabledTrackLeavesTheCareerAndTheTotalsCountTheTracksShown()
    {
        // The level manager wakes with Canyon's level disabled, as its inspector list may have it.
        LevelManager old = LevelManager.Instance;
        GameObject go = new GameObject("LevelManager");
        go.SetActive(false);
        go.transform.SetParent(old.transform.parent, false);
        LevelManager levels = go.AddComponent<LevelManager>();
        levels.levels = new List<Level>(old.levels);
        levels.levels[1].Disable = true;
        levels.careerCup = old.OriCareerCup;
        go.SetActive(true);
        UnityEngine.Object.Destroy(old.gameObject);
        Assert.Equal(new[] { 0, 2 }, levels.careerCup.tracks.Select(track => track.GetTrackID()));

        // Kept on the device: three stars and a crown on Canyon from before, none on the others.
        Singleton<LevelSaveMgr>.Instance.SaveLevel(1, 4, 1);
        CareerButton[] buttons = OpenCareer();
        Assert.Equal("Harbour", buttons[1].levelName.text);
        Assert.True(buttons[1].lockedRoot.gameObject.activeSelf);
        CareerStats stats = UnityEngine.Object.FindObjectOfType<CareerStats>();
        Assert.StartsWith("<color=yellow>0</color>", stats.text.text);
        Assert.StartsWith("<color=yellow>0</color>", stats.crownText.text);
        Assert.Equal((0, 0), (levels.GetCollectedStars(), levels.GetCollectedCrowns()));
    }

    [Fact]
    public void AResultTheServerDidNotTakeIsKeptAndCountsAndItsChestSendsItAgain()
    {
        string url = Backend.Instance.ServerUrl;
        Backend.Instance.ServerUrl = "http://127.0.0.1:1";
        // Fourth place earns no star and sends nothing.
        LevelManager.Instance.CompleteTrack(Track(1), 4, 0);
        Assert.Equal(0, (int)CloudPlayerPrefs.Instance.GetInt("latest_track_stars", -1));
        Frames(5);
        Assert.False(Singleton<LevelSaveMgr>.Instance.IsNewRecord(1));
        // Second place: two stars.
        LevelManager.Instance.CompleteTrack(Track(1), 2, 0);
        FramesUntil(() => Singleton<LevelSaveMgr>.Instance.IsNewRecord(1));
        Assert.Equal(2, LevelManager.Instance.GetTrackStars(1));
        Backend.Instance.ServerUrl = url;

        CareerButton button = OpenCareer()[1];
        Assert.True(button.chest.activeSelf);
        button.chest.GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.REWARDS);
        Assert.False(button.chest.activeSelf);
        Assert.False(Singleton<LevelSaveMgr>.Instance.IsNewRecord(1));
        bool refreshed = false;
        Backend.Instance.Refresh(response => refreshed = true);
        FramesUntil(() => refreshed);
        Assert.Equal(2, LevelManager.Instance.GetTrackStars(1));

        // The track's page shows its rewards' amounts, the first two earned by its two stars.
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.CAREER_PAGE));
        button.GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CAREER_PAGE && MenuStateController.Instance.CanOpen(MenuState.CAREER));
        CareerPageMenuController page = UnityEngine.Object.FindObjectOfType<CareerPageMenuController>();
        Assert.Equal(new[] { "100", "200", "300" }, page.rewardTexts.Select(t => t.text));
        Assert.Equal(new[] { true, true, false }, page.rewardItems.Select(r => r.completed.activeSelf));
    }

    [Fact]
    public void PauseHoldsARaceRestartPutsItBackOnTheGridAndExitLeavesForTheMenu()
    {
        LoadRace(Track(1));
        ArcadeCarController player = GameManager.Instance.PlayerCar;
        Vector3 grid = player.transform.position;
        player.ActivateBot(0);
        EndCountdown();
        Frames(20, 0.1f);
        Vector3 driven = player.transform.position;
        Assert.True(Vector3.Distance(grid, driven) > 10);
        // An early career track's race line is drawn ahead of the player's car only.
        LineRenderer line = UnityEngine.Object.FindObjectOfType<Guideline>().raceLine;
        Assert.Equal(64 - player.lastSplineIndex - 2, line.numPositions);

        GameObject pause = UI.Instance.transform.Find("PauseMenu").gameObject;
        pause.SetActive(true);
        Frames(10, 0.1f);
        Assert.Equal(driven, player.transform.position);

        pause.GetComponent<PauseMenu>().Restart();
        Assert.False(pause.activeSelf);
        Assert.Equal(Race.State.STARTING, Race.Instance.RaceState);
        Assert.Equal(grid, player.transform.position);
        Assert.Equal(0f, player.lapCheck.TotalTime);
        EndCountdown();
        Frames(5, 0.1f);
        Assert.Equal(Race.State.STARTED, Race.Instance.RaceState);
        Assert.NotEqual(grid, player.transform.position);

        pause.SetActive(true);
        pause.GetComponent<PauseMenu>().Exit();
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameRoom.CurrentRoom);
    }

    [Fact]
    public void TheGuidedFirstRaceShowsItsTutorialAndEarnsThreeStarsEvenInLastPlace()
    {
        LoadRace(Track(0));
        Assert.True(TutorialController.Instance.tutorials[3].activeSelf);
        TutorialController.Instance.tutorials[3].GetComponent<Button>().onClick.Invoke();
        Assert.False(TutorialController.Instance.tutorials[3].activeSelf);
        Assert.Equal(1, (int)CloudPlayerPrefs.Instance.GetInt("TUTORIAL_1", 0));
        GameManager.Instance.PlayerCar.ActivateBot(-1);
        EndCountdown();

        FramesUntil(() => UI.Instance.resultsScreen.Root.childCount > 0, 0.1f);
        Assert.Equal(3, MyPlayer.Me.Placement);
        StarHeaderController header = UI.Instance.resultsScreen.starHeader.GetComponent<StarHeaderController>();
        Assert.Equal("STAR_3", header.stars[2].animator.currentState);
        Assert.Equal(6, (int)CloudPlayerPrefs.Instance.GetInt("career_play_num_0", 0));
        FramesUntil(() => LevelManager.Instance.GetCareerLevelInfo(0) == 3);
        // A loss in the beginner league makes the AI drivers slower next time.
        Assert.True(AdaptiveDifficulty.Instance.Difficulty < 0);

        // A row's report button opens the dialog on its player; a report needs a reason.
        Frames(1);
        ResultsItem bot = UI.Instance.resultsScreen.Root.GetComponentsInChildren<ResultsItem>()[0];
        bot.OnReport();
        Report report = UI.Instance.report;
        Assert.EndsWith(bot.Username.text + "</color>", report.title.text);
        report.OnReport();
        Assert.Equal("REPORT_EMPTY", PopupController.Instance.plainMessage.text);
        report.togList[1].toggle.isOn = true;
        report.OnReport();
        Assert.False(report.gameObject.activeSelf);
        Assert.False(bot.report.interactable);
    }

    [Fact]
    public void ATimeTrialIsRacedAloneItsTimeGoesToTheLeaderboardAndBecomesTheGhostToRace()
    {
        // The track button opens the track choice; the random button or a track's button selects
        // and goes back.
        OpenMenu(MenuState.TIME_TRIAL);
        ChooseTrack(null);
        Assert.True(LevelManager.Instance.IsSelectedLevelRandom);
        ChooseTrack("Harbour");
        Assert.False(LevelManager.Instance.IsSelectedLevelRandom);
        UnityEngine.Object.FindObjectOfType<TimeTrialMenuController>().transform.Find("StartRaceButton").GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => Race.Instance != null && Race.Instance.RaceState == Race.State.STARTING);
        Assert.Equal("Harbour", SceneManager.GetActiveScene().name);
        Assert.Null(GameManager.currentCupTrack);
        Assert.Equal(new[] { GameManager.Instance.PlayerCar }, GameManager.Instance.Cars);
        Frames(1);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Guideline>());
        GameManager.Instance.PlayerCar.ActivateBot(0);
        EndCountdown();

        FramesUntil(() => UI.Instance.resultsScreen.Root.childCount > 0, 0.25f);
        Assert.True(UI.Instance.resultsScreen.normalHeader.activeSelf);
        FramesUntil(() => HighscoreHelper.GetBestTime("Harbour") == MyPlayer.Me.TotalTime);
        List<Highscore> scores = null;
        HighscoreHelper.FetchHighscores("Harbour", "", 0, 10, CarManager.startingCar, list => scores = list, true);
        FramesUntil(() => scores != null);
        Assert.Equal(MyPlayer.Me.TotalTime, scores.Single().time, 2);

        // Watching the score from its popup, which its row on the time trial's leaderboard opens:
        // the list holds no metadata, so the run's ghost and upgrades are fetched first; only the
        // ghost is shown, and the race ends with its run.
        UI.Instance.resultsScreen.ContinueButton.onClick.Invoke();
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene);
        Assert.Null(scores[0].metadata);
        OpenMenu(MenuState.TIME_TRIAL);
        UnityEngine.Object.FindObjectOfType<TimeTrialMenuController>().transform.Find("LeaderboardButton").GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => UnityEngine.Object.FindObjectOfType<TopPlayerItem>() != null);
        UnityEngine.Object.FindObjectOfType<TopPlayerItem>().GetComponent<Button>().onClick.Invoke();
        Assert.Equal(scores[0].time.HumanTime(true, false), PopupController.Instance.timeTrialRoot.GetComponent<TimeTrialPopupHelper>().time.text);
        PopupController.Instance.timeTrialRoot.transform.Find("WatchButton").GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => Race.Instance != null && Race.Instance.RaceState == Race.State.STARTING);
        Assert.True(GameManager.Instance.Settings.GhostViewMode);
        Assert.False(GameManager.Instance.PlayerCar.gameObject.activeSelf);
        ArcadeCarController ghost = UnityEngine.Object.FindObjectsOfType<ArcadeCarController>().Single();
        Assert.True(ghost.IsGhost());
        Assert.Equal(CarManager.Instance.FindCar(CarManager.startingCar).defaultValues.Serialize(), ghost.upgradeLevels.Serialize());
        EndCountdown();
        FramesUntil(() => Race.Instance.RaceState == Race.State.FINISHED, 0.25f);
        Assert.InRange(Race.Instance.ProcessTimer, scores[0].time - 0.5f, scores[0].time + 0.5f);

        // The menu's ghost race: the server's best time for the level and car is the ghost.
        UI.Instance.resultsScreen.ContinueButton.onClick.Invoke();
        OpenMenu(MenuState.TIME_TRIAL);
        UnityEngine.Object.FindObjectOfType<TimeTrialMenuController>().FakeTimeTrial();
        FramesUntil(() => Race.Instance != null && Race.Instance.RaceState == Race.State.STARTING);
        Assert.Equal(scores[0].time, GameManager.Instance.Settings.Ghost.time);
        Assert.False(GameManager.Instance.Settings.GhostViewMode);
        Assert.Single(GameManager.Instance.Cars);
        // The ghost waits at its run's first pose, the grid place; the player's car, driven as in
        // that run, keeps with it.
        ArcadeCarController player = GameManager.Instance.PlayerCar;
        ghost = UnityEngine.Object.FindObjectsOfType<ArcadeCarController>().Single(car => car.IsGhost());
        Vector3 grid = player.transform.position;
        Assert.Equal(grid, ghost.transform.position);
        player.ActivateBot(0);
        EndCountdown();
        Frames(50, 0.1f);
        Assert.True(Vector3.Distance(grid, ghost.transform.position) > 50);
        Assert.True(Vector3.Distance(player.transform.position, ghost.transform.position) < 1);
    }

    [Fact]
    public void TheDailyChallengeIsRacedAloneOnItsTrackInItsCarPaysWithinItsTargetAndContinuesByItself()
    {
        DailyChallengeHelper challenge = DailyChallengeHelper.Instance;
        OpenMenu(MenuState.MAINMENU);
        FramesUntil(() => challenge.FetchCompleted);
        MenuStateController.Instance.transform.Find("MainMenuWindow/DailyChallengeButton").GetComponent<Button>().onClick.Invoke();
        FramesUntil(() => Race.Instance != null && Race.Instance.RaceState == Race.State.STARTING);
        Assert.Equal(challenge.LevelName, SceneManager.GetActiveScene().name);
        Assert.Equal(challenge.Laps, GameManager.Instance.Settings.LapCount);
        ArcadeCarController player = Assert.Single(GameManager.Instance.Cars);
        Assert.Equal(challenge.CarName, player.storedCar.prefabName);
        player.ActivateBot(0);
        EndCountdown();

        // The results continue to the menus by themselves; the server paid the challenge.
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene, 0.2f);
        challenge.Fetch();
        FramesUntil(() => challenge.HasCompleted);
    }

    [Fact]
    public void ADailyChallengeStillRacingAtItsTargetTimeEndsThereUnpaid()
    {
        DailyChallengeHelper challenge = DailyChallengeHelper.Instance;
        FramesUntil(() => challenge.FetchCompleted);
        GameManager.DailyChallenge();
        FramesUntil(() => Race.Instance != null && Race.Instance.RaceState == Race.State.STARTING);
        EndCountdown();
        // The player has raced the target's time and not finished: the race ends.
        GameManager.Instance.PlayerCar.lapCheck.TotalTime = challenge.TargetTime;
        Frames(1);
        Assert.Equal(Race.State.FINISHED, Race.Instance.RaceState);
        FramesUntil(() => SceneManager.GetActiveScene().name == Singleton.mainmenuScene, 0.2f);
        bool fetched = false;
        Action done = () => fetched = true;
        DailyChallengeHelper.OnFetchCompleted += done;
        try
        {
            challenge.Fetch();
            FramesUntil(() => fetched);
        }
        finally
        {
            DailyChallengeHelper.OnFetchCompleted -= done;
        }
        Assert.False(challenge.HasCompleted);
    }
}
