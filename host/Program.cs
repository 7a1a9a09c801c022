using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start of the game, in the engine's place: starts the server stand-ins on 127.0.0.1,
/// builds the scenes, loads the splash and runs frames of 1/60 s game time, with a short real
/// sleep each so that network answers arrive, until the game quits or the time is up. It logs to
/// the console; with --play it presses Play once the splash offers it.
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
        var servers = new ServerUrls { Backend = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks) };
        Servers.RaceServer.Start();
        int socialPort = Servers.SocialServer.Start();
        Debug.Log("Host: backend " + servers.Backend + ", race " + Servers.RaceServer.Url + ", social port " + socialPort + ", data " + data);
        try
        {
            Scenes.Register(servers);
            SceneManager.LoadScene(Scenes.Splash);
            string scene = null;
            bool pressed = false;
            int frames = (int)(seconds / FrameTime);
            for (int frame = 0; frame < frames && !EngineHost.QuitRequested; frame++)
            {
                EngineHost.Frame(FrameTime);
                Thread.Sleep(2);
                if (SceneManager.GetActiveScene().name != scene)
                {
                    scene = SceneManager.GetActiveScene().name;
                    Debug.Log("Host: active scene " + scene + " at frame " + frame);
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
            Debug.Log("Host: stopped in scene " + SceneManager.GetActiveScene().name + ", logged in " + Backend.HasLoggedIn + " as player " + MyPlayer.Me.ID);
        }
        finally
        {
            Servers.SocialServer.Stop();
            Servers.RaceServer.Stop();
            Servers.BackendServer.Stop();
        }
        return 0;
    }
}
