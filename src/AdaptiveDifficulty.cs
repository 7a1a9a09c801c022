/*
 * Keeps a bot difficulty value, persisted in CloudPlayerPrefs and held between -1 and 1, and
 * shifts it after races in a cup's beginner league according to how the player did. Race start
 * clears a handled flag, and the first of race end, pause-menu restart or pause-menu exit to reach
 * HandleResult makes the one adjustment for that race. A win by more than a second raises the
 * value, while a loss or an unfinished race lowers it.
 */
using UnityEngine;


public class AdaptiveDifficulty : MonoBehaviour
{

    public static AdaptiveDifficulty Instance;

    public float Difficulty
    {
        get
        {
            return CloudPlayerPrefs.Instance.GetFloat("adaptiveBotDifficulty");
        }
        private set
        {
            // Clamping means a value of 0.9 raised by 0.3 is stored as 1, not 1.2.
            var newValue = Mathf.Clamp(value, -1, 1);
            CloudPlayerPrefs.Instance.SetFloat("adaptiveBotDifficulty", newValue);
            Debug.Log("Setting AdaptiveDifficulty to "+newValue);
        }
    }

    /// <summary>
    /// Each scalar turns a margin into a difficulty change: a win by 4 seconds adds 4 * 0.15 = 0.6,
    /// and a loss by 2 seconds subtracts 2 * 0.25 = 0.5.
    /// </summary>
    public float WinTimeScalar = 0.15f;
    public float LoseTimeScalar = 0.25f;
    public float LoseDistanceScalar = 1f;
    /// <summary>
    /// Cleared in OnRaceStart and set at the end of HandleResult, so end, restart and exit in one
    /// race give one adjustment.
    /// </summary>
    private bool resultHandled;

    void Awake()
    {
        // Only the first instance subscribes to the race, pause-menu and prefs events.
        if (Instance == null)
        {
            Instance = this;

            Race.OnRaceStart += OnRaceStart;
            Race.OnRaceEnd += OnRaceEnd;

            PauseMenu.OnRestart += OnRestart;
            PauseMenu.OnExit += OnExit;

            CloudPlayerPrefs.OnLoaded += OnPrefsLoaded;

        }
    }

    void OnDestroy()
    {
        Race.OnRaceStart -= OnRaceStart;
        Race.OnRaceEnd -= OnRaceEnd;

        PauseMenu.OnRestart -= OnRestart;
        PauseMenu.OnExit -= OnExit;

        CloudPlayerPrefs.OnLoaded -= OnPrefsLoaded;
    }


    void OnPrefsLoaded(CloudPlayerPrefs obj)
    {
        if (obj.IsShared)
        {
            this.ParseSharedJson(string.Empty);
        }
    }

    void OnRaceStart()
    {
        resultHandled = false;

    }

    void OnExit()
    {
        HandleResult();
    }

    void OnRestart()
    {
        HandleResult();
    }

    void OnRaceEnd()
    {
        HandleResult();
    }

    void HandleResult()
    {
        // These early returns happen before the flag is set, so races outside the beginner league
        // never mark a result as handled.
        if (GameManager.currentCupTrack == null // Normal race
            || !LeagueManager.Instance.IsBeginnerLeague()) // Don't adjust outside cup beginner league
        {
            return;
        }
        if (resultHandled) // Only handle once
        {
            return;
        }

        // Someone finished
        if (GameRoom.CurrentRoom.AnyPlayerFinished)
        {
            
            // I finished
            if (MyPlayer.Me.IsFinished)
            {
                var list = ResultsHelper.Instance.GetSortedList();

                var position = MyPlayer.Me.Placement;
                var myTime = MyPlayer.Me.TotalTime;
                // Placement 0 is first, so a winner is compared with list index 1 (second place),
                // and anyone else is compared with index 0, the winner.
                var opponentTime = list[position == 0 ? 1 : 0].TotalTime;

                var delta = Mathf.Abs(opponentTime - myTime);
                if (position == 0) // I won
                {
                    // A win by 1 second or less leaves the difficulty unchanged.
                    if (delta > 1)
                    {
                        Difficulty += delta * WinTimeScalar;
                    }
                    else
                    {
                        Debug.Log("Not adjusting bot difficulty after win because timeDiff = " + delta);
                    }
                }
                else // I lost
                {
                    Difficulty -= delta * LoseTimeScalar;
                }

            }
            // I did not finish
            else
            {
                // Progress is treated as a fraction of the race, so at 0.7 the difficulty drops by
                // (1 - 0.7) * 1 = 0.3.
                var missingDistance = 1 - GameManager.Instance.PlayerCar.GetRaceTotalProgress();
                Difficulty -= missingDistance * LoseDistanceScalar;
            }
        }
        // Nobody finished
        else
        {
            var myProgress = GameManager.Instance.PlayerCar.GetRaceTotalProgress();
            // Only adjust if close to finishing
            if (myProgress > 0.40)
            {
                // Lost
                if (GameManager.Instance.GetPosition(GameManager.Instance.PlayerCar) > 1)
                {
                    var firstCarProgress = GameManager.Instance.Cars[0].GetRaceTotalProgress();
                    var distanceDiff = firstCarProgress - myProgress;  
                    // With the leader at 0.9 and the player at 0.5, the gap of 0.4 exceeds 0.3 and
                    // the difficulty drops by 0.4.
                    if (distanceDiff > 0.3)
                    {
                        Difficulty -= distanceDiff * LoseDistanceScalar;
                    }
                    else
                    {
                        Debug.Log("Not adjusting bot difficulty because first car not too far");
                    }

                }
                else
                {
                    Debug.Log("Not adjusting bot difficulty because nobody finished");
                }
            }

        }

        resultHandled = true;

    }
}
