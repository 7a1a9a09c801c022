using System.Collections.Generic;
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
}
