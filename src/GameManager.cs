using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sets up races and holds the one being run. The static calls choose the next race (career,
/// time trial, daily challenge, online) into GlobalSettings and load its scene. In the race scene
/// the GameManager seats the room's players in the scene's cars, in spawn order; a single-player
/// race gets a local room with AI drivers in the cars left over. Instance compares equal to null
/// once the race scene is gone.
/// </summary>
public class GameManager : MonoBehaviour
{
    public enum RaceType
    {
        SINGLERACE,
        CUP_TRACK,
        TIMETRIAL,
        DAILYCHALLENGE,
        CUSTOMRACE,
        RACINGLEAGUE
    }

    /// <summary>
    /// How a race is run.
    /// </summary>
    public class RaceSettings
    {
        public RaceType raceType;
        public bool IsMultiplayer;
        public int LapCount = 3;
        public string CarName;
        /// <summary>
        /// Only watching the ghost drive, with no race of the player's own.
        /// </summary>
        public bool GhostViewMode;
        public Highscore Ghost;
        /// <summary>
        /// The career track's crown ghosts; each one beaten is a bonus star.
        /// </summary>
        public Highscore[] Ghosts;
    }

    public static GameManager Instance { get; private set; }

    /// <summary>
    /// The settings of the race set up last; they outlive its scene.
    /// </summary>
    public static RaceSettings GlobalSettings = new RaceSettings();

    /// <summary>
    /// The career track being raced; null in other races.
    /// </summary>
    public static TrackDef currentCupTrack;

    public static string sceneName;

    /// <summary>
    /// The player IDs of an online race in grid order, as the server sent them.
    /// </summary>
    static int[] spawnOrder;

    public RaceSettings Settings { get; private set; }

    /// <summary>
    /// The race's cars, kept sorted by how far they have come, leader first.
    /// </summary>
    public List<ArcadeCarController> Cars { get; private set; }

    public ArcadeCarController PlayerCar { get; private set; }

    /// <summary>
    /// The player's place on the starting grid.
    /// </summary>
    public int nMyMulPlayIndex;

    /// <summary>
    /// Set by the race: whether this career race earned the track's first stars, and how many.
    /// </summary>
    public bool _bIsFirstPassCareer;
    public int _nPassCareerStar;

    public static void GrandPrix(TrackDef track)
    {
        currentCupTrack = track;
        Load(new RaceSettings
        {
            raceType = RaceType.CUP_TRACK,
            LapCount = track.lapCount,
            Ghosts = track.crownGhosts.Select(GhostViewer.GetGhostFromText).ToArray()
        }, track.trackName);
    }

    /// <summary>
    /// An online race on the room's map, with the room's lap count.
    /// </summary>
    public static void Multiplayer(RaceType type, string map)
    {
        currentCupTrack = null;
        Load(new RaceSettings
        {
            raceType = type,
            IsMultiplayer = true,
            LapCount = GameRoom.CurrentRoom.Metadata.GetInt("laps", 3)
        }, map);
    }

    /// <summary>
    /// Today's challenge: its track, laps and car.
    /// </summary>
    public static void DailyChallenge()
    {
        DailyChallengeHelper challenge = DailyChallengeHelper.Instance;
        currentCupTrack = null;
        Load(new RaceSettings
        {
            raceType = RaceType.DAILYCHALLENGE,
            LapCount = challenge.Laps,
            CarName = challenge.CarName
        }, challenge.LevelName);
    }

    /// <summary>
    /// A time trial alone on the selected level.
    /// </summary>
    public static void TimeTrial()
    {
        currentCupTrack = null;
        Load(new RaceSettings { raceType = RaceType.TIMETRIAL }, LevelManager.Instance.GetSelectedLevel().SceneName);
    }

    /// <summary>
    /// A time trial against a ghost the server picks for the selected level and car; without one
    /// it is a time trial alone.
    /// </summary>
    public static void FakeTimeTrial()
    {
        string level = LevelManager.Instance.GetSelectedLevel().SceneName;
        Backend.Instance.GetGhostScore(level, CarManager.Instance.GetSelectedCar().prefabName, response =>
        {
            var score = response.json.GetJson("score");
            if (response.success && score != null)
            {
                Ghost(new Highscore(score, 0), false);
            }
            else
            {
                TimeTrial();
            }
        });
    }

    /// <summary>
    /// A time trial on the selected level against a leaderboard score's ghost, in the score's car;
    /// with watch set the ghost is only watched.
    /// </summary>
    public static void Ghost(Highscore score, bool watch)
    {
        currentCupTrack = null;
        Load(new RaceSettings
        {
            raceType = RaceType.TIMETRIAL,
            Ghost = score,
            GhostViewMode = watch,
            CarName = score.filterData
        }, LevelManager.Instance.GetSelectedLevel().SceneName);
    }

    public static void setSpawnOrder(int[] order)
    {
        spawnOrder = order;
    }

    static void Load(RaceSettings settings, string scene)
    {
        if (string.IsNullOrEmpty(settings.CarName))
        {
            settings.CarName = CarManager.Instance.GetSelectedCar().prefabName;
        }
        GlobalSettings = settings;
        sceneName = scene;
        SceneManager.LoadScene(scene);
    }

    void Awake()
    {
        Instance = this;
        Settings = GlobalSettings;
        Cars = new List<ArcadeCarController>();
        RankSystem.Instance.RankReceived = false;
    }

    /// <summary>
    /// Seats the players: online, the room's players in grid order (cars left over are put away);
    /// alone, this device's player first and an AI driver in each other car, driven by the bot at
    /// the adaptive difficulty (none in a time trial or the daily challenge, raced against the
    /// clock). Local players are then ready to race.
    /// </summary>
    void Start()
    {
        List<ArcadeCarController> cars = FindObjectsOfType<ArcadeCarController>().ToList();
        List<MyPlayer> players;
        if (Settings.IsMultiplayer)
        {
            players = GameRoom.CurrentRoom.Players
                .OrderBy(player => spawnOrder == null ? 0 : Array.IndexOf(spawnOrder, player.ID))
                .ToList();
        }
        else
        {
            GameRoom.CurrentRoom = new GameRoom(sceneName) { MasterClient = MyPlayer.Me };
            GameRoom.CurrentRoom.Players.Add(MyPlayer.Me);
            // A time trial and the daily challenge are raced alone, against the clock.
            int seats = Settings.raceType == RaceType.TIMETRIAL || Settings.raceType == RaceType.DAILYCHALLENGE ? 1 : cars.Count;
            for (int i = 1; i < seats; i++)
            {
                GameRoom.CurrentRoom.Players.Add(new MyPlayer(MyPlayer.Type.BOT) { ID = -i, Username = ScriptLocalization.Get("BOT") + " #" + i });
            }
            players = GameRoom.CurrentRoom.Players.ToList();
        }
        for (int i = 0; i < cars.Count; i++)
        {
            if (i >= players.Count)
            {
                cars[i].gameObject.SetActive(false);
                continue;
            }
            cars[i].player = players[i];
            players[i].Car = cars[i];
            Cars.Add(cars[i]);
            if (players[i].IsLocal)
            {
                ReadyAfterIntro(players[i]);
            }
            else
            {
                // Another device drives a remote player, and the room's bots unless this device
                // is the master: the car is moved by the states it sends.
                cars[i].gameObject.AddComponent<MultiplayerCar>();
            }
            // The room's bots drive on the master's device.
            if (players[i].IsMultiplayerBot && players[i].IsLocal)
            {
                cars[i].ActivateBot(players[i].Metadata.GetFloat("difficulty", 0f));
            }
            else if (players[i].PlayerType == MyPlayer.Type.BOT)
            {
                // An AI driver drives at the player's adaptive difficulty.
                cars[i].ActivateBot(AdaptiveDifficulty.Instance.Difficulty);
            }
        }
        PlayerCar = MyPlayer.Me.Car;
        nMyMulPlayIndex = players.IndexOf(MyPlayer.Me);
        SeatGhost(cars, players.Count);
    }

    /// <summary>
    /// A race against a score's ghost seats it in the first car left over, outside the room and
    /// the race's cars; watching the ghost, only the ghost is shown.
    /// </summary>
    void SeatGhost(List<ArcadeCarController> cars, int seated)
    {
        if (Settings.Ghost == null || Settings.Ghost.metadata == null)
        {
            return;
        }
        cars[seated].SetGhost(Settings.Ghost);
        if (Settings.GhostViewMode)
        {
            PlayerCar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A local player is ready to race once the intro camera has flown over the track, at once
    /// on a track without one.
    /// </summary>
    void ReadyAfterIntro(MyPlayer player)
    {
        if (CameraPathController.Instance == null || !CameraPathController.Instance.enabled)
        {
            player.IsReadyToRace = true;
            return;
        }
        Action ready = null;
        ready = () =>
        {
            CameraPathController.OnIntroComplete -= ready;
            player.IsReadyToRace = true;
        };
        CameraPathController.OnIntroComplete += ready;
    }

    void Update()
    {
        Cars.Sort((a, b) => b.GetRaceTotalProgress().CompareTo(a.GetRaceTotalProgress()));
    }

    /// <summary>
    /// The car's place in the race, from 1 for the leader.
    /// </summary>
    public int GetPosition(ArcadeCarController car)
    {
        return Cars.IndexOf(car) + 1;
    }

    /// <summary>
    /// A single-player race's local room ends with its scene.
    /// </summary>
    void OnDestroy()
    {
        if (!Settings.IsMultiplayer)
        {
            GameRoom.CurrentRoom = null;
        }
    }
}
