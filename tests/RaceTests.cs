/*
 * Builds race pieces from bare GameObjects, or loads the full career race from the splash scene,
 * and then checks their state after running frames. Hand-built objects are created inactive, wired
 * up and then activated, so their startup code sees every field already set. The race-scene tests
 * share LoadCareerRace, which registers a backend server with the scenes, and Dispose stops that
 * server after each test. Time is driven by Frames, FramesUntil and EndCountdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The race scene's pieces run through frames: respawn points, the network car markers and, in
/// the host's track scene, the intro camera, the cars' tires, sounds and shadows, the race
/// listener, the boost bar and the touch buttons.
/// </summary>
public class RaceTests : EngineTest
{
    /// <summary>
    /// Compares positions within 0.01 units, because floating point results rarely match exactly.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", got " + actual);

    static Spline MakeSpline(string name, params Vector3[] points)
    {
        Spline spline = new GameObject(name).AddComponent<Spline>();
        spline.RealPoints = new List<Vector3>(points);
        return spline;
    }

    static SceneReferences MakeScene()
    {
        SceneReferences refs = new GameObject("scene").AddComponent<SceneReferences>();
        // The race line runs 20 units along z and then turns 10 units along x, so its last segment
        // faces +x.
        refs.DefaultSpline = MakeSpline("line", new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(0, 0, 20), new Vector3(10, 0, 20));
        return refs;
    }

    [Fact]
    public void RespawnPointsSnapToTheNearestRaceLinePointFacingOn()
    {
        MakeScene();
        var checkpoint = new GameObject("cp");
        // Kept inactive until its position is set, so the point's startup snapping uses the final
        // position.
        checkpoint.SetActive(false);
        checkpoint.transform.position = new Vector3(2, 0, 19);
        Checkpoint cp = checkpoint.AddComponent<Checkpoint>();
        var cheatpoint = new GameObject("cheat");
        cheatpoint.SetActive(false);
        cheatpoint.transform.position = new Vector3(1, 0, 9);
        Cheatpoint cheat = cheatpoint.AddComponent<Cheatpoint>();

        checkpoint.SetActive(true);
        cheatpoint.SetActive(true);

        // The checkpoint at (2,0,19) snaps to the nearest line point (0,0,20) and faces the next
        // point (10,0,20), which is +x. The cheatpoint at (1,0,9) snaps to (0,0,10) and faces
        // (0,0,20), which is +z.
        Near(new Vector3(0, 0, 20), cp.SpawnPosition);
        Near(Vector3.right, cp.SpawnRotation * Vector3.forward);
        Near(new Vector3(0, 0, 10), cheat.SpawnPosition);
        Near(Vector3.forward, cheat.SpawnRotation * Vector3.forward);
    }

    [Fact]
    public void NetworkMarkersShowTheLatestStateAndWhereItIsCarriedTo()
    {
        MultiplayerCar car = new GameObject("remote car").AddComponent<MultiplayerCar>();
        var view = new GameObject("view");
        view.SetActive(false);
        MultiplayerVisualization markers = view.AddComponent<MultiplayerVisualization>();
        // The fields are set while the view is inactive, so it starts with its car and marker
        // transforms assigned.
        markers.mpCar = car;
        markers.latestMessagePos = new GameObject("latest").transform;
        markers.extrapolatedPos = new GameObject("extrapolated").transform;
        view.SetActive(true);

        // A state sent 0.1 s ago, moving 20 a second along z, is carried 2 on.
        car.SendTestData(new Vector3(0, 0, 10), Quaternion.identity, new Vector3(0, 0, 20), Vector3.zero, 1f, Time.fixedTime - 0.1);
        // One frame lets the view move its markers. The latest marker goes to the sent position,
        // and the extrapolated marker goes to z = 10 + 20 × 0.1 = 12.
        Frames(1);

        Near(new Vector3(0, 0, 10), markers.latestMessagePos.position);
        Near(new Vector3(0, 0, 12), markers.extrapolatedPos.position);
    }

    public override void Dispose()
    {
        // Stops the backend server that LoadCareerRace may have started, before the base clean-up
        // runs.
        Servers.BackendServer.Stop();
        base.Dispose();
    }

    /// <summary>
    /// Starts the game from the host's splash and loads the second career track's race, a lap
    /// long, up to the first frame of its scene.
    /// </summary>
    static void LoadCareerRace()
    {
        // Registers a backend server started with the scenes' cars and tracks. Dispose stops it
        // after the test.
        Scenes.Register(new ServerUrls { Backend = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks) });
        TutorialSceneController.IsTutorialCompleted = true;
        // The sound volume is set to 0.5 so that the sound tests can compare volumes against it.
        SettingsManager.Instance.Find("sound_volume").SetValue(0.5f);
        SceneManager.LoadScene(Scenes.Splash);
        // Waits for the play button to show and for any login to finish before starting the race.
        FramesUntil(() => SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeSelf && !AccountHelper.IsLoggingIn);
        TrackDef track = LevelManager.Instance.careerCup.tracks[1];
        // A single lap keeps the race short.
        track.lapCount = 1;
        GameManager.GrandPrix(track);
        FramesUntil(() => GameManager.Instance != null && GameManager.Instance.PlayerCar != null);
    }

    [Fact]
    public void ARaceInTheTrackSceneFliesTheIntroThenTurnsTiresRaisesTheEngineNoteAndFillsAndSpendsTheBoostBar()
    {
        int completed = 0;
        Action onComplete = () => completed++;
        // OnIntroComplete is static, so the counter is unsubscribed in finally.
        CameraPathController.OnIntroComplete += onComplete;
        try
        {
            LoadCareerRace();
            ArcadeCarController car = GameManager.Instance.PlayerCar;
            Camera camera = Camera.main;
            TireController tire = car.GetComponentInChildren<TireController>();
            CarSoundController sound = car.GetComponentInChildren<CarSoundController>();
            BoostHelper bar = UnityEngine.Object.FindObjectOfType<BoostHelper>();
            Transform listener = UnityEngine.Object.FindObjectOfType<AudioListenerController>().transform;

            // The countdown waits for the intro, which flies the main camera over the grid.
            Assert.Same(CameraPathController.Instance.gameObject, camera.gameObject);
            // After 60 frames the intro is still flying: the race is waiting and the intro has not
            // completed. It completes exactly once, as the race moves to STARTING.
            Frames(60);
            Assert.Equal(Race.State.WAITING, Race.Instance.RaceState);
            Assert.Equal(0, completed);
            FramesUntil(() => Race.Instance.RaceState == Race.State.STARTING);
            Assert.Equal(1, completed);
            // With the intro over, the camera's field of view is 60. The car is standing still, so
            // the tire model does not turn and the engine pitch stays at its base of 1.
            Assert.Equal(60f, camera.fieldOfView);
            Assert.True(car.IsGrounded());
            Quaternion wheel = tire.tireModel.localRotation;
            Frames(2);
            Assert.True(wheel == tire.tireModel.localRotation);
            Assert.Equal(1f, sound.engine.source.pitch);

            // Racing, the wheels turn, the engine's note rises with the speed, the shadow is cast
            // from above the car and the chase camera and the listener follow the car.
            car.ActivateBot(0);
            EndCountdown();
            Assert.Equal(Race.State.STARTED, Race.Instance.RaceState);
            Frames(30);
            wheel = tire.tireModel.localRotation;
            Frames(2);
            Assert.True(wheel != tire.tireModel.localRotation);
            Assert.True(sound.engine.source.pitch > 1);
            // The shadow projector is expected 6 units from the car, checked to 3 decimals.
            Assert.Equal(6f, Vector3.Distance(car.transform.position, car.shadow.projector.position), 3);
            Assert.Same(car.transform, CameraController.Instance.target);
            // The listener sits 1.2 units above the car and looks straight down.
            Near(car.transform.position + Vector3.up * 1.2f, listener.position);
            Near(Vector3.down, listener.forward);

            // The boost bar fills with the car's boost; with a bar full the driver boosts (the
            // nitro sound plays, the race counts it) and the bar empties.
            Assert.InRange(bar.bar1.fillAmount, 0.1f, 0.99f);
            // bar1 fills at three times the car's boost value. For example, a boost of 0.2 shows a
            // fill of 0.6.
            Assert.Equal(car.boost * 3, bar.bar1.fillAmount, 3);
            // Zeroed so that the 0.5 checked later must come from the boost playing the nitro at
            // the sound volume set in LoadCareerRace.
            sound.effectSource.volume = 0;
            FramesUntil(() => car.boosting);
            Assert.Equal(1f, bar.bar1.fillAmount);
            // The first boost marker is hidden as soon as boosting starts.
            Assert.False(bar.boostObjects[0].activeSelf);
            Frames(2);
            Assert.Equal(0.5f, sound.effectSource.volume);
            Assert.Equal(1, Race.Instance.NitroUsage);
            FramesUntil(() => !car.boosting);
            // Once boosting ends, the bar is empty.
            Assert.Equal(0f, bar.bar1.fillAmount);
        }
        finally
        {
            CameraPathController.OnIntroComplete -= onComplete;
        }
    }

    [Fact]
    public void ACarDrivenOffTheTrackFindsGravelUnderItsFrontTiresAndPlaysTheOffroadLoop()
    {
        LoadCareerRace();
        FramesUntil(() => Race.Instance.RaceState == Race.State.STARTING);
        ArcadeCarController car = GameManager.Instance.PlayerCar;
        CarSoundController sound = car.GetComponentInChildren<CarSoundController>();
        // On the grid all four tires are on asphalt and the off-road loop is silent.
        Assert.Equal(new[] { TrackType.ASPHALT, TrackType.ASPHALT, TrackType.ASPHALT, TrackType.ASPHALT }, car.GetTrackTypes());
        Assert.Equal(0f, sound.offroadSource.volume);

        // Turned from the grid to the track's edge, the front tires reach the gravel first; off
        // the road the off-road loop plays at the sound volume.
        car.transform.rotation = Quaternion.identity;
        EndCountdown();
        Assert.Equal(Race.State.STARTED, Race.Instance.RaceState);
        // trackTires counts the tires on the track, so waiting for it to drop below 4 catches the
        // first tires leaving it. The front tires are the last two entries of GetTrackTypes.
        FramesUntil(() => car.GetTrackParameters().trackTires < 4);
        Assert.Equal(new[] { TrackType.ASPHALT, TrackType.ASPHALT, TrackType.GRAVEL, TrackType.GRAVEL }, car.GetTrackTypes());
        Assert.Equal(2, car.GetTrackParameters().trackTires);
        // The off-road loop plays at 0.5, the sound volume set in LoadCareerRace.
        Assert.Equal(0.5f, sound.offroadSource.volume);
        Assert.True(sound.offroadSource.isPlaying);
    }

    [Fact]
    public void TheRaceButtonsTakeTheirHeightsAndOrderFromTheSettings()
    {
        // The player's options: the boost button outermost, 120 high.
        SettingsManager.Instance.Find("swapButtons").SetValue("On");
        SettingsManager.Instance.Find("boostButtonHeight").SetValue(120f);
        LoadCareerRace();
        ButtonSettingsController buttons = UnityEngine.Object.FindObjectOfType<ButtonSettingsController>();
        // The boost button is expected to be the last child, the outermost position, and its
        // height of 120 becomes the UI's button border.
        Assert.Equal(180f, buttons.turnElement.preferredHeight);
        Assert.Same(buttons.boostElement.transform, buttons.transform.GetChild(buttons.transform.childCount - 1));
        Assert.Equal(120f, UI.Instance.buttonBorder);
    }

    static T Part<T>(string name, GameObject parent) where T : Component
    {
        // Creates a named child with a single component. worldPositionStays false leaves its local
        // transform at the default.
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void MatchmakingMapCardsTheChosenOneScalesInTheOthersFloatUpFadeAndShrinkAway()
    {
        // Timings for the cards. The other card should rise 30 over 2 s, appear over 0.5 s, show
        // for 1 s and shrink to half size over 0.5 s. The chosen card should scale from 2 down to
        // 1 over 0.5 s while its light fades over 0.5 s.
        MatchMakingController timings = new GameObject("matchmaking").AddComponent<MatchMakingController>();
        timings.mapNormalMoveUpDistance = 30;
        timings.mapNormalMoveUpTime = 2;
        timings.mapNormalAppearTime = 0.5f;
        timings.mapNormalShowTime = 1;
        timings.mapNormalDisappearTime = 0.5f;
        timings.mapNormalDisappearScale = new Vector3(0.5f, 0.5f, 0.5f);
        timings.mapSelectedScaleStart = new Vector3(2, 2, 2);
        timings.mapSelectedScaleEnd = Vector3.one;
        timings.mapSelectedAnimationTime = 0.5f;
        timings.mapSelectedLightTime = 0.5f;
        CareerShow Card()
        {
            var card = new GameObject("card");
            // Built inactive so the card's startup sees its parts and controller already assigned.
            card.SetActive(false);
            CareerShow show = card.AddComponent<CareerShow>();
            show.matchMakingController = timings;
            show.bgImage = Part<UnityEngine.UI.Image>("bg", card);
            show.levelName = Part<TMPro.TextMeshProUGUI>("name", card);
            show.countryImage = Part<UnityEngine.UI.Image>("flag", card);
            show.lightImage = Part<UnityEngine.UI.Image>("light", card);
            card.SetActive(true);
            return show;
        }
        CareerShow chosen = Card();
        CareerShow other = Card();
        var level = new Level { levelID = "CANYON" };

        // true marks the chosen card, which moves to local (0,50,0) and starts with its flag
        // hidden. The other card starts fully transparent.
        chosen.SetInfo(level, true);
        other.SetInfo(level, false);
        Assert.Equal("CANYON", chosen.levelName.text);
        Assert.False(chosen.countryImage.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 50, 0), chosen.transform.localPosition);
        Vector3 start = other.transform.localPosition;
        Assert.Equal(0f, other.bgImage.color.a);

        // Twelve frames of 0.05 s make 0.6 s. That is past the chosen card's 0.5 s scale and light
        // times, and past the other card's 0.5 s appear, so its background is opaque.
        Frames(12, 0.05f);
        Assert.True(chosen.animatioinFinish);
        Near(Vector3.one, chosen.transform.localScale);
        Assert.Equal(0f, chosen.lightImage.color.a, 2);
        Assert.Equal(1f, other.bgImage.color.a, 2);
        Assert.False(other.animatioinFinish);

        // Thirty more frames bring the total to 2.1 s. That is past 0.5 s appear + 1 s show + 0.5
        // s disappear = 2 s and past the 2 s rise, so the other card is half size, transparent and
        // 30 units higher.
        Frames(30, 0.05f);
        Assert.True(other.animatioinFinish);
        Near(new Vector3(0.5f, 0.5f, 0.5f), other.transform.localScale);
        Assert.Equal(0f, other.bgImage.color.a, 2);
        Assert.Equal(start.y + 30, other.transform.localPosition.y, 1);

        // A card with no flag image animates as well.
        CareerShow plain = Card();
        // A null flag image must not stop the chosen card's animation from finishing.
        plain.countryImage = null;
        plain.SetInfo(level, true);
        Frames(12, 0.05f);
        Assert.True(plain.animatioinFinish);
    }

    [Fact]
    public void TheTrophyShownIsThePlaceClampedToTheTrophiesOrInATimeTrialItsOwn()
    {
        // A GameManager with default race settings is created first, because the time trial case
        // later sets its race type.
        GameManager.GlobalSettings = new GameManager.RaceSettings();
        new GameObject("game").AddComponent<GameManager>();
        PlacementController trophy = new GameObject("placement").AddComponent<PlacementController>();
        trophy.timeTrialTrophy = Part<Transform>("time trial", trophy.gameObject);
        for (int i = 0; i < 4; i++)
        {
            trophy.trophies.Add(Part<Transform>("trophy" + i, trophy.gameObject));
        }

        // Place 7 with four trophies is clamped to the last one, index 3. Place 2 shows index 1,
        // so places count from 1.
        trophy.ShowTrophy(7);
        Assert.Equal(new[] { false, false, false, true }, trophy.trophies.Select(t => t.gameObject.activeSelf));
        trophy.ShowTrophy(2);
        Assert.Equal(new[] { false, true, false, false }, trophy.trophies.Select(t => t.gameObject.activeSelf));
        Assert.False(trophy.timeTrialTrophy.gameObject.activeSelf);

        // In a time trial only the time trial trophy shows, whatever the place.
        GameManager.Instance.Settings.raceType = GameManager.RaceType.TIMETRIAL;
        trophy.ShowTrophy(1);
        Assert.True(trophy.timeTrialTrophy.gameObject.activeSelf);
        Assert.DoesNotContain(trophy.trophies, t => t.gameObject.activeSelf);
    }
}
