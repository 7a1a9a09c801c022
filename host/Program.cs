using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start of the game, in the engine's place: starts the server stand-ins on 127.0.0.1,
/// builds the scenes, loads the splash and runs frames of 1/60 s game time, each at its real
/// time, until the game quits or the time is up, logging to the console. Once the splash's play
/// button shows and no login is going on, it clicks it (unless --no-play).
/// </summary>
public static class Program
{
    const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        string data = Path.Combine(Directory.GetCurrentDirectory(), "host-data");
        float seconds = 10f;
        bool play = true;
        bool race = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data":
                    data = args[++i];
                    break;
                case "--seconds":
                    seconds = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "--no-play":
                    play = false;
                    break;
                case "--race":
                    race = true;
                    break;
                case "-testclient":
                    // Read by the game itself: a new random device.
                    break;
                default:
                    Console.Error.WriteLine("usage: Host [--data DIR] [--seconds N] [--no-play] [--race] [-testclient]");
                    return 2;
            }
        }

        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        // The device's record of the guided first race: left undone with --race, so that Play
        // drives a player below rank 1 into it, else done, so that Play opens the main menu.
        TutorialSceneController.IsTutorialCompleted = !race;
        var servers = new ServerUrls { Backend = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks, Scenes.SharedSettings()) };
        Servers.RaceServer.Start();
        servers.Social = Servers.SocialServer.Start();
        servers.Chat = Servers.ChatServer.Start();
        Debug.Log("Host: backend " + servers.Backend + ", race " + Servers.RaceServer.Url + ", social port " + servers.Social + ", chat port " + servers.Chat + ", data " + data);
        try
        {
            Scenes.Register(servers);
            SceneManager.LoadScene(Scenes.Splash);
            string scene = null;
            bool pressed = false;
            bool driving = false;
            bool results = false;
            Race.State raceState = Race.State.WAITING;
            int frames = (int)(seconds / FrameTime);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int frame = 0; frame < frames && !EngineHost.QuitRequested; frame++)
            {
                EngineHost.Frame(FrameTime);
                // Each frame waits for its real time, so game time keeps step with the real-time
                // clocks the game reads (the race countdown runs on the server's clock) and the
                // network answers arrive as they would.
                Thread.Sleep(Math.Max(1, (int)((frame + 1) * FrameTime * 1000 - clock.ElapsedMilliseconds)));
                if (SceneManager.GetActiveScene().name != scene)
                {
                    scene = SceneManager.GetActiveScene().name;
                    Debug.Log("Host: active scene " + scene + " at frame " + frame);
                }
                if (Race.Instance != null && Race.Instance.RaceState != raceState)
                {
                    raceState = Race.Instance.RaceState;
                    Debug.Log("Host: race " + raceState + " at frame " + frame);
                }
                // With no touch controls, the player's hands are the game's own race-line driver.
                if (!driving && GameManager.Instance != null && GameManager.Instance.PlayerCar != null)
                {
                    driving = true;
                    GameManager.Instance.PlayerCar.ActivateBot(0);
                    Debug.Log("Host: the player's car follows the race line");
                }
                // The results screen fills its rows on the frame after it shows.
                if (!results && UI.Instance != null && UI.Instance.resultsScreen.Root.childCount > 0)
                {
                    results = true;
                    Debug.Log("Host: results shown at frame " + frame);
                    foreach (ResultsItem row in UI.Instance.resultsScreen.Root.GetComponentsInChildren<ResultsItem>())
                    {
                        Debug.Log("Host: results row " + row.Placement.text + " " + row.Username.text + " " + row.Time.text);
                    }
                }
                if (play && !pressed && SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeInHierarchy && !AccountHelper.IsLoggingIn)
                {
                    pressed = true;
                    Debug.Log("Host: Play pressed at frame " + frame);
                    SplashMenuController.Instance.playButton.onClick.Invoke();
                }
            }
            if (MenuStateController.Instance != null)
            {
                Debug.Log("Host: menu " + MenuStateController.Instance.CurrentMenuState);
            }
            if (GameManager.Instance != null)
            {
                Debug.Log("Host: player's car at " + GameManager.Instance.PlayerCar.transform.position + ", laps " + GameManager.Instance.PlayerCar.lapCheck.CurrentLap + ", race time " + GameManager.Instance.PlayerCar.lapCheck.TotalTime);
            }
            Debug.Log("Host: stopped in scene " + SceneManager.GetActiveScene().name + ", logged in " + Backend.HasLoggedIn + " as player " + MyPlayer.Me.ID);
        }
        finally
        {
            Servers.ChatServer.Stop();
            Servers.SocialServer.Stop();
            Servers.RaceServer.Stop();
            Servers.BackendServer.Stop();
        }
        return 0;
    }
}
