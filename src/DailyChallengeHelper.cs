/*
 * Holds the client's copy of the current daily challenge and enforces its time limit during the
 * race. Fetch asks the backend after login, when the countdown expires while no GameManager
 * exists, or when a rank change crosses a configured limit. A successful fetch stores the car,
 * upgrades, track, laps, target time and end time, then raises OnFetchCompleted. After that first
 * success, Update either refetches at expiry or ends a started daily-challenge race once the
 * player's time reaches the target. A finish within the target, while the challenge is not yet
 * completed, reports the time to the economy.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJson;
using UnityEngine;


public class DailyChallengeHelper : MonoBehaviour
{
    public static DailyChallengeHelper Instance;
    private bool isFetching;

    public static event Action OnFetchCompleted;

    public bool FetchCompleted { get; private set; }

    public bool IsDailyChallenge
    {
        get { return GameManager.Instance.Settings.raceType == GameManager.RaceType.DAILYCHALLENGE; }
    }

    public int ID { get; private set; }

    public string CarName { get; private set; }
   
    public CarProperties.Values CarUpgrades { get; private set; }
     
    public string LevelName { get; private set; }

    public int Laps { get; private set; }

    public float TargetTime { get; private set; }

    public DateTime EndsOn { get; private set; }

    public bool HasCompleted { get; private set; }

    public int SecondsLeft
    {
        // Goes negative after EndsOn; for example, an end 90 seconds ahead gives 90, and two
        // minutes later it gives -30.
        get { return (int)(EndsOn - DateTime.Now).TotalSeconds; }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            Race.OnPlayerFinished += OnPlayerFinished;
            Backend.OnLogin += OnLogin;
            RankSystem.OnRankUpdate += OnRankUpdate;
        }
    }

    private void OnDestroy()
    {
        Race.OnPlayerFinished -= OnPlayerFinished;
        Backend.OnLogin -= OnLogin;
        RankSystem.OnRankUpdate -= OnRankUpdate;
    }

    private void OnLogin(bool success)
    {
        if (success)
        {
            Fetch();
        }
    }

    public void Fetch()
    {
        Debug.Log("Fetch daily challenge");
        // isFetching blocks overlapping requests; the callback clears it first on both success and
        // failure, so a retry can proceed.
        if (isFetching) return;

        isFetching = true;
        Debug.Log("Fetching daily challenge");
        Backend.Instance.GetDailyChallenge(json =>
        {
            isFetching = false;
            if (json.success)
            {
                FetchCompleted = true;
                JsonObject challenge = MyExtensions.GetJson(json.json, "challenge");
                JsonObject car = MyExtensions.GetJson(challenge, "car");
                ID = MyExtensions.GetInt(challenge, "id", 0);
                CarName = MyExtensions.GetString(car, "car", string.Empty);
                // Upgrades arrive as Base64 text, which is decoded to bytes before deserializing;
                // a missing field gives an empty string.
                CarUpgrades = CarProperties.Values.DeSerialize(Convert.FromBase64String(MyExtensions.GetString(car, "upgrades", string.Empty)));
                LevelName = MyExtensions.GetString(challenge, "track", string.Empty);
                TargetTime = MyExtensions.GetFloat(challenge, "timetarget", 0f);
                Laps = MyExtensions.GetInt(challenge, "laps", 0);
                HasCompleted = MyExtensions.GetBool(challenge, "isCompleted", false);
                // A null timeleft means a full day from now; otherwise it is read as seconds, so
                // 3600 puts EndsOn one hour ahead.
                if (MyExtensions.IsNull(challenge, "timeleft"))
                {
                    EndsOn = DateTime.Now.AddDays(1d);
                }
                else
                {
                    int timeLeft = MyExtensions.GetInt(challenge, "timeleft", 0);
                    EndsOn = DateTime.Now.AddSeconds(timeLeft);
                }
                if (OnFetchCompleted != null)
                {
                    OnFetchCompleted();
                }
            }
            else if (Backend.AccountStates != AccountState.InUse)
            {
                // A failed fetch retries one second later through Fetch itself, unless the account
                // state is InUse.
                Invoke("Fetch", 1f);
            }
        });
    }

    private void OnPlayerFinished(ArcadeCarController car, float totalTime)
    {
        // A finish counts only in a daily challenge that is not yet completed, with a total time
        // at or under the target. An economy failure sets the player's failed-daily-reward flag.
        if (IsDailyChallenge && !HasCompleted && totalTime <= TargetTime)
        {
            EconomyHelper.DailyChallenge(totalTime, result =>
            {
                if (!result.success)
                {
                    Debug.LogError("Daily challenge economy failed");
                    MyPlayer.Me.SetFailRewardDaily(true);
                }
            });
        }
    }

    public void OpenGame()
    {
        if (FetchCompleted)
        {
            GameManager.DailyChallenge();
        }
    }

    private void Update()
    {
        if (!FetchCompleted) return;

        if (GameManager.Instance == null)
        {
            // The isFetching guard keeps this from sending a new request every frame while one is
            // pending.
            if (SecondsLeft <= 0)
            {
                Fetch();
            }
        }
        else if (IsDailyChallenge && Race.Instance.RaceState == Race.State.STARTED && IsTimelimitExceeded(GameManager.Instance.PlayerCar))
        {
            Race.Instance.FinishRace();
        }
    }

    public bool IsTimelimitExceeded(ArcadeCarController car)
    {
        // Reaching the target time exactly counts as exceeded here.
        return IsDailyChallenge && car.lapCheck.TotalTime >= TargetTime;
    }

    public void SetCompleted(bool completed)
    {
        HasCompleted = completed;
    }

    public void OnRankUpdate(int delta)
    {
        // The old rank is rebuilt as the current rank minus delta. A refetch happens when the old
        // and new ranks fall on different sides of any limit from index 1 on; with limits [0,
        // 1000, 2500], going from 950 to 1020 crosses 1000.
        int oldRank = MyPlayer.Me.Rank - delta;
        int newRank = MyPlayer.Me.Rank;
        List<ObscuredInt> limits = CloudPlayerPrefs.SharedInstance.GetIntList("dailyChallengeLimits");
        for (int i = 1; i < limits.Count; i++)
        {
            int limit = limits[i];
            if ((oldRank < limit && newRank >= limit) || (oldRank >= limit && newRank < limit))
            {
                Debug.Log("Fetching new daily challenge because rank changed.");
                Fetch();
                break;
            }
        }
    }
}
