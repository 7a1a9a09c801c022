/*
 * Runs a race through WAITING, STARTING, STARTED and FINISHED and announces each change through
 * static events. The start time lives in the current room's metadata under startAt, and TimeLeft
 * compares it with MultiplayerHelper.ServerTime for the countdown. Finishing depends on the room's
 * finish flags and on a limit counted from the first finisher. LapCheck lap events flow through
 * OnFinishedLap into LapTime, which reports finished cars, and FinishRace then scores career
 * tracks. OnDestroy settles rank penalties, exit popups and disconnection when the scene goes
 * away.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using VallaNex;

public class Race : MonoBehaviour
{
    public static Race Instance { get; private set; }
    public State RaceState { get; private set; }
    public float Timer { get; private set; }
    /// <summary>
    /// Advances only while STARTED; in multiplayer it also absorbs the time spent with the app
    /// paused.
    /// </summary>
    public float ProcessTimer { get; private set; } // time to control game process

    // For multiplayermatchmaking
    /// <summary>
    /// Server start time
    /// Tick
    /// </summary>
    public decimal startAt
    {
        // With no room this reads as 0, which Update treats as no start scheduled. The value is
        // stored as a double in metadata, so the decimal passes through double precision.
        get
        {
            if (GameRoom.CurrentRoom == null) return new decimal(0);
            return (decimal)GameRoom.CurrentRoom.Metadata.GetDouble("startAt", 0);
        }
        // Writes to the current room's metadata, so a room must exist when this is set.
        set
        {
            GameRoom.CurrentRoom.SetMetadataItem("startAt", (double)value);
        }
    }

    /// <summary>
    /// Current frame number from race start (or countdown start, depends on usage)
    /// </summary>
    public ushort FrameNumber { get; private set; }

    /// <summary>
    /// Server time when race started
    /// </summary>
    public decimal RaceStartedAt { get; private set; }
    // End multiplayermatchmaking

    // Logging stuff
    public int NitroUsage { get; set; }
    public int TrackID { get; set; }
    public float FloatNitroCollection { get; set; }

    /// <summary>
    /// Added to server time when the countdown is scheduled.
    /// </summary>
    public int StartDelay = 5; // Number of seconds before race start
    /// <summary>
    /// Measured by Timer, which Update resets when the first player finishes.
    /// </summary>
    public float FinishTimeLimit = 16; // Number of seconds before multiplayer race is automatically finished
    /// <summary>
    /// Set through PauseMenu.OnExit and read in OnDestroy to pick the exit popup, then cleared
    /// there.
    /// </summary>
    bool m_bActiveExit = false;


    public enum State
    {
        WAITING,
        STARTING,
        STARTED,
        FINISHED
    }

    /// <summary>
    /// While paused, holds realtimeSinceStartup at the moment of pausing. After resume, it holds
    /// the paused duration until Update adds it to ProcessTimer.
    /// </summary>
    float DevTimer;

    void Awake()
    {
        Instance = this;
        Timer = 0;
        RaceState = State.WAITING;
        ProcessTimer = 0;
        DevTimer = 0;
        bIsCallBack = false;

        // Static event subscriptions; OnDestroy removes each one so that handlers don't reach a
        // destroyed race.
        LapCheck.OnFinishedLap += OnFinishedLap;
        MultiplayerHelper.OnDisconnected += OnDisconnected;
		TutorialController.OnTutorialClose += OnTutorialClose;

        PauseMenu.OnExit += this.onActiveExit;
    }

    void OnDestroy()
    {
        LapCheck.OnFinishedLap -= OnFinishedLap;
        MultiplayerHelper.OnDisconnected -= OnDisconnected;
		TutorialController.OnTutorialClose -= OnTutorialClose;

        PauseMenu.OnExit -= this.onActiveExit;

        // local cause server menu reset

        if (GameManager.Instance.Settings.IsMultiplayer)
        {
            if (RankSystem.Instance.IsRankedGame)
            {
                // A ranked game left before the rank result arrived is handled as a disconnect.
                if (RankSystem.Instance.RankReceived ==false)
                {
                    if (LeagueManager.Instance.GetCurrentLeague().leagueNumber > 1 && EconomyHelper.GetFreeDisconnects().getValue()<=0)
                    {
                        // The penalty defaults to -30 and rank floors at 0, so rank 20 becomes 0
                        // and rank 50 becomes 20. It applies only above league 1 and with no free
                        // disconnects left.
                        int val = (int)CloudPlayerPrefs.SharedInstance.GetInt("matchmakingPenalty", -30);
                        var profile = Profile.GetProfile();
                        int rank = Math.Max(0, profile.root.GetInt("rank", 0) + val);
                        profile.root["rank"] = rank;
                        MyPlayer.Me.Rank = rank;
                        DailyChallengeHelper.Instance.OnRankUpdate(val);
                    }
                    MenuStateController.popupType = MenuStateController.MenuPopup.RANK_PENALTY;

                    // Picks the popup that the menu shows, based on whether the backend flagged
                    // cheating.
                    if(Backend.YouAreCheat)
                    {
                        MenuStateController.popupType = MenuStateController.MenuPopup.CHECKCHEAT;
                    }
                    else
                    {
                        MenuStateController.popupType = MenuStateController.MenuPopup.DISCONNECT;
                    }
					Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Connection,new object[]{3,3});
                    
                }
            }
            else
            {
                // An unranked multiplayer race left unfinished shows ACTIVEEXIT when the player
                // quit from the pause menu, and DISCONNECT otherwise.
                if (!RankSystem.Instance.IsRankedGame && RaceState != State.FINISHED)
                {
                    if (m_bActiveExit)
                    {
                        MenuStateController.popupType = MenuStateController.MenuPopup.ACTIVEEXIT;
                    }
                    else
                    {
                        MenuStateController.popupType = MenuStateController.MenuPopup.DISCONNECT;
                    }
                }   
            }
        }
        m_bActiveExit = false;

        MultiplayerHelper.RemoveBots();
        MultiplayerHelper.ClearMetadata(); // local cause server menu reset

        // The connection is kept only for a finished multiplayer custom race. Every other case
        // leaves the chat room and disconnects, and custom races return to the multiplayer menu.
        if (!GameManager.GlobalSettings.IsMultiplayer || GameManager.Instance.Settings.raceType != GameManager.RaceType.CUSTOMRACE || RaceState != State.FINISHED)
        {
            if(GameRoom.CurrentRoom!=null)
                VallaNex.ChatClient.Instance.LeaveRoom(GameRoom.CurrentRoom.ID);
            MultiplayerHelper.Disconnect(); // local cause game is in progress, when disconnected no GameRoom.CurrentRoom
            if (GameManager.Instance.Settings.raceType == GameManager.RaceType.CUSTOMRACE)
            {
                MenuStateController.MenuRoot = MenuStateController.multiPlayer;
            }
        }
    }
	void OnTutorialClose()
	{
		// In single player, moves RaceStartedAt to StartDelay seconds after the current server
		// time; startAt is left untouched.
		if (!GameManager.GlobalSettings.IsMultiplayer) 
		{
			RaceStartedAt = MultiplayerHelper.ServerTime + StartDelay;
		}
	}

    void OnDisconnected()
    {
        Debug.Log("race disconnect");
        // Returns to the main menu unless this is a ranked game whose rank already arrived.
        if (GameManager.Instance.Settings.IsMultiplayer)
        {
            //player might have initiated disconnect only show disconnect message to the
            if(!RankSystem.Instance.IsRankedGame || !RankSystem.Instance.RankReceived)
                SceneManager.LoadScene(Singleton.mainmenuScene);
        }
    }


    void FixedUpdate()
    {
        if (RaceState == State.STARTED)
        {
            // Counts physics steps while STARTED. As a ushort it wraps after 65535, which at a
            // 0.02 s fixed step is about 21.8 minutes.
            FrameNumber++;
        }
    }

	private void StartAt(decimal time)
    {
        // Runs only from WAITING, so repeated calls do nothing until the state returns there.
        if (RaceState == State.WAITING)
        {
            startAt = time;
            RaceState = State.STARTING;
            Timer = 0;
            RaceStartedAt = startAt;

            // Listeners receive the seconds left until startAt, measured against server time.
            if (OnCountdownStart != null)
                OnCountdownStart(TimeLeft());

            Debug.Log("Start race @ " + startAt);
            if (MultiplayerHelper.JoinRoomType == 1)
            {
                Backend.Instance.reportMatchCurrentStage(MatchmakingHelper.Instance.GameId, (int)MatchmakingHelper.MatchStage.RaceStart);
            }

            string name = SceneManager.GetActiveScene().name;
            // In the newGuider scene on a career track, marks the beginner flow as finished and
            // shows tutorial 3.
            if (name == "newGuider" && GameManager.currentCupTrack !=null)
            {
                // 是新手流程的话开始的时候要清掉
                SignInController.finishNewGuider = true;
                CloudPlayerPrefs.Instance.SetInt("TUTORIAL_1", 1);
				TutorialController.Instance.ShowTutorial(3);
            }     
        }
    }

    void Update()
    {
        // Without a room, neither the countdown nor the finish checks advance.
        if (GameRoom.CurrentRoom == null) return;

        //Dont update time since it is set to pause
        if (!GameManager.Instance.Settings.IsMultiplayer && Time.timeScale == 0)
        {
            // In single player while timeScale is 0, pushes startAt forward by each frame's
            // unscaled time, which adds the paused time back to the countdown.
            startAt += (decimal)Time.unscaledDeltaTime;
        }

        Timer += Time.deltaTime;

        if (RaceState == State.WAITING)
        {
            // Single player starts once all room players are ready, StartDelay seconds out.
            // Multiplayer waits until the room metadata carries a positive start time.
            if (!GameManager.Instance.Settings.IsMultiplayer)
            {
                if (GameRoom.CurrentRoom.IsAllReady)
                {
                    StartAt(MultiplayerHelper.ServerTime + StartDelay);
                }
            }
            else if (startAt > 0)
                StartAt(startAt);
        }
        else if (RaceState == State.STARTING && TimeLeft() <= 0)
        {
            StartRace();
        }
        else if (RaceState == State.STARTED)
        {
            ProcessTimer += Time.deltaTime;
            // Pause time recorded by OnApplicationPause is added once and then cleared.
            if (GameManager.GlobalSettings.IsMultiplayer && bIsCallBack)
            {
                ProcessTimer += DevTimer; 
                DevTimer = 0;
                bIsCallBack = false;
            }
            if (!GameManager.Instance.Settings.GhostViewMode)
            {
                // Latches at the first finisher and restarts Timer, so FinishTimeLimit counts from
                // that moment. With a limit of 16, a multiplayer race ends 16 s after the first
                // finish even if others are still racing.
                if (!anyoneFinished && GameRoom.CurrentRoom.AnyPlayerFinished)
                {
                    anyoneFinished = true;
                    Timer = 0;
                }

                if (GameRoom.CurrentRoom.IsAllFinished() || (GameRoom.CurrentRoom.AnyPlayerFinished && Timer >= FinishTimeLimit && GameManager.GlobalSettings.IsMultiplayer))
                {
                    Debug.Log("Finish race: All finished: " + GameRoom.CurrentRoom.IsAllFinished() + ", Timer: " + Timer.ToString("0.00"));
                    FinishRace();
                    if (GameManager.Instance.Settings.raceType == GameManager.RaceType.CUSTOMRACE && OnCustomRaceEnd != null)
                    {
                        OnCustomRaceEnd();
                    }
                }
                else if (RankSystem.Instance.IsRankedGame && !MultiplayerHelper.IsInRoom && MyPlayer.Me.IsFinished) //currently only used when player is disconnected and has finished
                {
                    // Ranked case where the local player finished while no longer in the room.
                    Debug.Log("Finish race: Player finished: " + MyPlayer.Me.IsFinished + ", connected: " + MultiplayerHelper.IsInRoom);
                    FinishRace();
                }
            }
        }
    }

    void OnFinishedLap(LapCheck lapcheck)
    {
        Debug.Log("Lap " + lapcheck.CurrentLap + " for " + lapcheck.car.name + " = " + lapcheck.TotalTime);
        // Ignores laps after the race has finished, repeat reports for a local player who already
        // finished, and laps beyond the lap count.
        if (RaceState == State.FINISHED || (lapcheck.car.IsPlayer() && MyPlayer.Me.IsFinished) || lapcheck.CurrentLap > GameManager.Instance.Settings.LapCount)
            return;

        LapTime(lapcheck.car, lapcheck.TotalTime, lapcheck.CurrentLap);
    }

    public void LapTime(ArcadeCarController car, float totalTime, int lap)
    {
        if (car == null)
        {
            Debug.LogError("Trying to add laptime to null car");
            return;
        }
        Debug.Log("Total time (lap: " + lap + ") for " + car.GetUsername() + " (" + car.name + "): " + totalTime.ToString("0.00"));

        // With 3 laps, the report for lap 3 raises OnPlayerFinished; earlier laps only log.
        if (lap >= GameManager.Instance.Settings.LapCount && OnPlayerFinished != null)
        {
            OnPlayerFinished(car, totalTime);
        }
    }

    public void ResetGame()
    {
        if (GameManager.Instance.Settings.IsMultiplayer) return;

        if (OnResetGame != null)
        {
            OnResetGame();
        }

        NitroUsage = 0;
        FloatNitroCollection = 0;
        FrameNumber = 0;

        // The state returns to WAITING first because StartAt ignores any other state. The
        // countdown then restarts StartDelay seconds out.
        RaceState = State.WAITING;
        Timer = 0;
        ProcessTimer = 0;
        DevTimer = 0;
        bIsCallBack = false;
        StartAt(MultiplayerHelper.ServerTime + StartDelay);
    }

    public void StartRace()
    {
        Timer = 0;
        NitroUsage = 0;
        FloatNitroCollection = 0;

        RaceState = State.STARTED;

        if (OnRaceStart != null)
        {
            OnRaceStart();
        }
    }

    public void FinishRace()
    {
        // Guarded by STARTED, so repeat calls finish the race only once.
        if (RaceState == State.STARTED)
        {
            RaceState = State.FINISHED;
            Timer = 0;

            if (MyPlayer.Me.IsMaster)
            {
                // The master clears startAt in the room metadata, which Update reads as no
                // scheduled start.
                startAt = 0;
            }

            // Career results are cleared before FinishCareerRace recomputes them, so non-career
            // races leave them at false and 0.
            GameManager.Instance._bIsFirstPassCareer = false;
            GameManager.Instance._nPassCareerStar = 0;
            FinishCareerRace(); // local career only

            if (OnRaceEnd != null)
            {
                OnRaceEnd();
            }
        }
    }

    public void FinishCareerRace()
    {
        if (GameManager.currentCupTrack != null)
        {
            int placement = MyPlayer.Me.Placement + 1;
            int nScore = 0;
            if (GameManager.GlobalSettings.Ghosts != null)
            {
                // nScore counts the ghosts whose time the player beat.
                for (int i = 0; i < GameManager.GlobalSettings.Ghosts.Length; i++)
                {
                    if (MyPlayer.Me.TotalTime < GameManager.GlobalSettings.Ghosts[i].time)
                    {
                        nScore++;
                    }
                }
            }

            if (placement <= 3 && OnCareerRaceCompleted != null)    // pass game
                OnCareerRaceCompleted(GameManager.currentCupTrack.GetTrackID());

            int nStar = LevelManager.Instance.GetTrackStars(GameManager.currentCupTrack.GetTrackID());
            TrackID = GameManager.currentCupTrack.GetTrackID();
            int nGetStar = 0;
            if (placement >= 1)
            {
                // Awards 3, 2 or 1 stars for the top three places, plus the ghosts beaten. Second
                // place beating one ghost gives 2 + 1 = 3, while fifth place gives only nScore.
                nGetStar = Mathf.Clamp(4 - placement, 0, 3) + nScore;
            }

            GameManager.Instance._nPassCareerStar = nGetStar;
            // A first pass means the track had no stars before and this race earned some.
            if (nStar == 0 && nGetStar > 0)
            {
                GameManager.Instance._bIsFirstPassCareer = true;
            }

            int num = (int)CloudPlayerPrefs.Instance.GetInt("career_play_num_" + GameManager.currentCupTrack.GetTrackID(), 0) + 1;
            CloudPlayerPrefs.Instance.SetInt("career_play_num_" + GameManager.currentCupTrack.GetTrackID(), num);

            // When ShowPos is 0, the play count is overwritten with 6 and the track is completed
            // with a score of 3 regardless of ghosts.
            if (GameManager.currentCupTrack.ShowPos == 0) // first game
            {
                CloudPlayerPrefs.Instance.SetInt("career_play_num_" + GameManager.currentCupTrack.GetTrackID(), 6);
                LevelManager.Instance.CompleteTrack(GameManager.currentCupTrack, placement, 3);
            }
            else
            {
                LevelManager.Instance.CompleteTrack(GameManager.currentCupTrack, placement, nScore);
            }
        }
    }

    public float TimeLeft()
    {
        // Positive during the countdown, and zero or negative once server time passes startAt.
        return (float)(startAt - MultiplayerHelper.ServerTime);
    }

    public void onActiveExit()
    {
        m_bActiveExit = true;
    }

    public static event Action<int> OnCareerRaceCompleted;
    public static event Action<ArcadeCarController, float> OnPlayerFinished; // (Car, Total time)
    public static event Action OnResetGame;
    public static event Action OnRaceStart;
    public static event Action OnRaceEnd;
    public static event Action OnCustomRaceEnd;
    public static event Action<float> OnCountdownStart; // (Time left)

    bool anyoneFinished = false;

    /// <summary>
    /// Records real time at pause and the paused span on resume; bIsCallBack tells Update to add
    /// that span.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            DevTimer = Time.realtimeSinceStartup;
        }
        else
        {
            bIsCallBack = true;
            if(DevTimer >0)
            {
                DevTimer = Time.realtimeSinceStartup - DevTimer;
            }
            
        }
    }

    bool bIsCallBack;
}
