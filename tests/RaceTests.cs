using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The race scene's pieces run through frames: respawn points, the intro camera, the race
/// listener and the network car markers.
/// </summary>
public class RaceTests : EngineTest
{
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
        refs.DefaultSpline = MakeSpline("line", new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(0, 0, 20), new Vector3(10, 0, 20));
        return refs;
    }

    [Fact]
    public void RespawnPointsSnapToTheNearestRaceLinePointFacingOn()
    {
        MakeScene();
        var checkpoint = new GameObject("cp");
        checkpoint.SetActive(false);
        checkpoint.transform.position = new Vector3(2, 0, 19);
        Checkpoint cp = checkpoint.AddComponent<Checkpoint>();
        var cheatpoint = new GameObject("cheat");
        cheatpoint.SetActive(false);
        cheatpoint.transform.position = new Vector3(1, 0, 9);
        Cheatpoint cheat = cheatpoint.AddComponent<Cheatpoint>();

        checkpoint.SetActive(true);
        cheatpoint.SetActive(true);

        Near(new Vector3(0, 0, 20), cp.SpawnPosition);
        Near(Vector3.right, cp.SpawnRotation * Vector3.forward);
        Near(new Vector3(0, 0, 10), cheat.SpawnPosition);
        Near(Vector3.forward, cheat.SpawnRotation * Vector3.forward);
    }

    [Fact]
    public void IntroCameraFliesItsRunThenRestoresTheViewAndReportsCompletion()
    {
        SceneReferences refs = MakeScene();
        refs.NetworkZone = new GameObject("zone").transform;
        var spawn = new GameObject("spawn").transform;
        refs.SpawnPoints.Add(spawn);
        refs.CameraSplines = new GameObject("runs").transform;
        var holder = new GameObject("run1").transform;
        holder.SetParent(refs.CameraSplines);
        MakeSpline("path", new Vector3(0, 10, 0), new Vector3(0, 10, 30)).transform.SetParent(holder);
        MakeSpline("lookAt", new Vector3(50, 10, 0), new Vector3(50, 10, 30)).transform.SetParent(holder);

        var cameraObject = new GameObject("camera");
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        int completed = 0;
        System.Action onComplete = () => completed++;
        CameraPathController.OnIntroComplete += onComplete;
        try
        {
            CameraPathController intro = cameraObject.AddComponent<CameraPathController>();
            // Rebuilt from the holders: an overhead view at 120 degrees until the run starts.
            Assert.Equal(120f, camera.fieldOfView);

            // The first frame waits; from the second the 3 s run goes on. At 1.5 s both splines
            // are sampled halfway.
            Frames(4, 0.5f);
            Assert.Equal(60f, camera.fieldOfView);
            Near(new Vector3(0, 10, 15), cameraObject.transform.position);
            Near(Vector3.right, cameraObject.transform.forward);
            Assert.Equal(0, completed);

            Frames(3, 0.5f);
            Assert.Equal(1, completed);
            Assert.False(intro.enabled);
        }
        finally
        {
            CameraPathController.OnIntroComplete -= onComplete;
        }
    }

    [Fact]
    public void RaceListenerRidesAboveTheCameraTargetLookingDown()
    {
        var target = new GameObject("car").transform;
        target.position = new Vector3(3, 0, 4);
        var chase = new GameObject("chase camera").AddComponent<CameraController>();
        chase.offset = new Vector3(0, 5, -10);
        chase.target = target;
        var listenerObject = new GameObject("listener");
        AudioListener listener = listenerObject.AddComponent<AudioListener>();
        listenerObject.AddComponent<AudioListenerController>();

        Frames(1);

        // The race listener hears in place of the music's own.
        Assert.False(MusicManager.Instance.GetComponent<AudioListener>().enabled);
        Near(new Vector3(3, 2, 4), listenerObject.transform.position);
        Near(Vector3.down, listenerObject.transform.forward);
    }

    [Fact]
    public void NetworkMarkersShowTheLatestStateAndWhereItIsCarriedTo()
    {
        MultiplayerCar car = new GameObject("remote car").AddComponent<MultiplayerCar>();
        var view = new GameObject("view");
        view.SetActive(false);
        MultiplayerVisualization markers = view.AddComponent<MultiplayerVisualization>();
        markers.mpCar = car;
        markers.latestMessagePos = new GameObject("latest").transform;
        markers.extrapolatedPos = new GameObject("extrapolated").transform;
        view.SetActive(true);

        // A state sent 0.1 s ago, moving 20 a second along z, is carried 2 on.
        car.SendTestData(new Vector3(0, 0, 10), Quaternion.identity, new Vector3(0, 0, 20), Vector3.zero, 1f, Time.fixedTime - 0.1);
        Frames(1);

        Near(new Vector3(0, 0, 10), markers.latestMessagePos.position);
        Near(new Vector3(0, 0, 12), markers.extrapolatedPos.position);
    }

    static T Part<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void ACarFindsTheGroundAndItsSurfaceUnderEachTireAndItsSoundsFollowTheDrive()
    {
        MakeScene();
        // Asphalt up to z = 0, gravel beyond.
        var ground = new GameObject("ground");
        TrackProperties surfaces = ground.AddComponent<TrackProperties>();
        surfaces.trackData = new List<TrackData> { new TrackData(), new TrackData { offroad = true } };
        surfaces.triangleTypes = new[] { 0, 0, 1, 1 };
        RaycastPrecalc.RaycastPrecalculate casts = ground.AddComponent<RaycastPrecalc.RaycastPrecalculate>();
        casts.vertices = new[] { new Vector3(-50, 0, -100), new Vector3(50, 0, -100), new Vector3(50, 0, 0), new Vector3(-50, 0, 0), new Vector3(50, 0, 100), new Vector3(-50, 0, 100) };
        casts.triangles = new[] { 0, 2, 1, 0, 3, 2, 3, 4, 2, 3, 5, 4 };
        // A single-player race, whatever an earlier race set.
        GameManager.GlobalSettings = new GameManager.RaceSettings();
        new GameObject("game").AddComponent<GameManager>();
        SettingsManager.Instance.Find("sound_volume").SetValue(0.5f);

        var carObject = new GameObject("car");
        carObject.SetActive(false);
        carObject.transform.position = new Vector3(0, 0, -5);
        ArcadeCarController car = carObject.AddComponent<ArcadeCarController>();
        car.storedCar = new StoredCar { prefabName = "car" };
        car.upgradeLevels = new CarProperties.Values { normalMaxSpeed = 20, boostMaxSpeed = 28, acceleration = 10, turnSpeed = 90 };
        car.carRigidBody = carObject.AddComponent<Rigidbody>();
        car.carModel = Part<Transform>("model", carObject);
        Part<LapCheck>("lap check", carObject);
        for (int i = 0; i < 4; i++)
        {
            TireController tire = Part<TireController>("tire" + i, carObject);
            tire.transform.localPosition = new Vector3(i % 2 * 2 - 1, 0, i / 2 * 3 - 1.5f);
            tire.tireModel = Part<Transform>("wheel", tire.gameObject);
            tire.rigidbody = car.carRigidBody;
            tire.car = car;
        }
        CarSoundController sound = Part<CarSoundController>("sound", carObject);
        sound.engine = Part<EngineSoundController>("engine", sound.gameObject);
        sound.engine.source = Part<AudioSource>("engine source", sound.gameObject);
        sound.driftSource = Part<AudioSource>("drift", sound.gameObject);
        sound.effectSource = Part<AudioSource>("effects", sound.gameObject);
        sound.offroadSource = Part<AudioSource>("offroad", sound.gameObject);
        sound.offroadSource.clip = new AudioClip();
        sound.sharedSounds = Part<CarSoundsShared>("shared", sound.gameObject);
        sound.sharedSounds.boost.Add(new AudioClip());
        carObject.SetActive(true);

        Frames(2);
        Assert.True(car.IsGrounded());
        Assert.Equal(new[] { TrackType.ASPHALT, TrackType.ASPHALT, TrackType.ASPHALT, TrackType.ASPHALT }, car.GetTrackTypes());
        Assert.Equal(0f, sound.offroadSource.volume);

        // Driving on, the front tires reach the gravel first; off the road the off-road loop plays
        // at the sound volume, and the engine's note rises.
        car.engineRunning = true;
        Frames(20, 0.05f);
        Assert.Equal(new[] { TrackType.ASPHALT, TrackType.ASPHALT, TrackType.GRAVEL, TrackType.GRAVEL }, car.GetTrackTypes());
        Assert.Equal(2, car.GetTrackParameters().trackTires);
        Assert.Equal(0.5f, sound.offroadSource.volume);
        Assert.True(sound.offroadSource.isPlaying);
        Assert.True(sound.engine.source.pitch > 1);

        car.boosting = true;
        sound.effectSource.volume = 0;
        Frames(1);
        Assert.Equal(0.5f, sound.effectSource.volume);
    }

    [Fact]
    public void MatchmakingMapCardsTheChosenOneScalesInTheOthersFloatUpFadeAndShrinkAway()
    {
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

        chosen.SetInfo(level, true);
        other.SetInfo(level, false);
        Assert.Equal("CANYON", chosen.levelName.text);
        Assert.False(chosen.countryImage.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 50, 0), chosen.transform.localPosition);
        Vector3 start = other.transform.localPosition;
        Assert.Equal(0f, other.bgImage.color.a);

        Frames(12, 0.05f);
        Assert.True(chosen.animatioinFinish);
        Near(Vector3.one, chosen.transform.localScale);
        Assert.Equal(0f, chosen.lightImage.color.a, 2);
        Assert.Equal(1f, other.bgImage.color.a, 2);
        Assert.False(other.animatioinFinish);

        Frames(30, 0.05f);
        Assert.True(other.animatioinFinish);
        Near(new Vector3(0.5f, 0.5f, 0.5f), other.transform.localScale);
        Assert.Equal(0f, other.bgImage.color.a, 2);
        Assert.Equal(start.y + 30, other.transform.localPosition.y, 1);
    }

    [Fact]
    public void TheTrophyShownIsThePlaceClampedToTheTrophiesOrInATimeTrialItsOwn()
    {
        GameManager.GlobalSettings = new GameManager.RaceSettings();
        new GameObject("game").AddComponent<GameManager>();
        PlacementController trophy = new GameObject("placement").AddComponent<PlacementController>();
        trophy.timeTrialTrophy = Part<Transform>("time trial", trophy.gameObject);
        for (int i = 0; i < 4; i++)
        {
            trophy.trophies.Add(Part<Transform>("trophy" + i, trophy.gameObject));
        }

        trophy.ShowTrophy(7);
        Assert.Equal(new[] { false, false, false, true }, trophy.trophies.Select(t => t.gameObject.activeSelf));
        trophy.ShowTrophy(2);
        Assert.Equal(new[] { false, true, false, false }, trophy.trophies.Select(t => t.gameObject.activeSelf));
        Assert.False(trophy.timeTrialTrophy.gameObject.activeSelf);

        GameManager.Instance.Settings.raceType = GameManager.RaceType.TIMETRIAL;
        trophy.ShowTrophy(1);
        Assert.True(trophy.timeTrialTrophy.gameObject.activeSelf);
        Assert.DoesNotContain(trophy.trophies, t => t.gameObject.activeSelf);
    }
}
