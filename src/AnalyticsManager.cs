/*
 * Listens to static events raised by menus, races, the backend, shops and in-app purchases, and
 * turns each into analytics calls made of an event ID string and, for most, a JsonObject payload.
 * Awake subscribes the handlers for the first instance, and OnDestroy removes them. While the
 * player is in a multiplayer room, Update samples the ping every 5 seconds into a list.
 * OnRaceStart clears that list and OnRaceEnd averages it into its multiplayer report. Some
 * handlers also store the current scene, menu, async-loaded scene and login state as crash-report
 * extra data.
 */
using GameAnalyticsSDK;
using SimpleJson;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton that turns game events into design and business events, sent both to GameAnalytics and
/// VallaNex.Analytics. One-time onboarding steps are flagged in CloudPlayerPrefs, so each is sent at
/// most once per stored profile.
/// </summary>
public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. A later instance leaves it unchanged and subscribes to nothing.
    /// </summary>
    public static AnalyticsManager Instance;

    /// <summary>
    /// Ping samples for the current race, one for every 5 seconds spent in a room. OnRaceStart
    /// empties it.
    /// </summary>
    List<int> pings = new List<int>();
    /// <summary>
    /// Seconds since the last ping sample. It returns to 0 each time a sample is taken.
    /// </summary>
    float pingTimer = 0f;

    /// <summary>
    /// A step counts as done when its stored int is above 0. A key that was never written reads as
    /// 0, so the step counts as not done.
    /// </summary>
    bool IsStepDone(string stepName)
    {
        return CloudPlayerPrefs.Instance.GetInt(stepName, 0) > 0;
    }

    void SetStepDone(string stepName)
    {
        CloudPlayerPrefs.Instance.SetInt(stepName, 1);
    }

    /// <summary>
    /// First-upgrade milestone flag under its own fixed key, separate from the event-ID keys used
    /// by SendConditionalEvent.
    /// </summary>
    bool CarUpgraded
    {
        get
        {
            return CloudPlayerPrefs.Instance.GetInt("firstCarUpgraded", 0) > 0;
        }
        set
        {
            CloudPlayerPrefs.Instance.SetInt("firstCarUpgraded", value ? 1 : 0);
        }
    }

    bool CarPainted
    {
        get
        {
            return CloudPlayerPrefs.Instance.GetInt("firstCarPainted", 0) > 0;
        }
        set
        {
            CloudPlayerPrefs.Instance.SetInt("firstCarPainted", value ? 1 : 0);
        }
    }

    /// <summary>
    /// The flag is written before either send, so a later call with the same ID sends nothing even
    /// if a send here throws.
    /// </summary>
    public void SendConditionalEvent(string eventID)
    {
        if (!IsStepDone(eventID))
        {
            SetStepDone(eventID);
            GameAnalytics.NewDesignEvent(eventID);
            VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, eventID);
        }
    }

    /// <summary>
    /// Unconditional counterpart of SendConditionalEvent: it sends to both services on every call.
    /// </summary>
    public void SendEvent(string eventID)
    {
        GameAnalytics.NewDesignEvent(eventID);
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, eventID);
    }

    void Awake()
    {
        // Only the first instance subscribes. The direct OnLevelWasLoaded call records the name of
        // the scene that is active at startup.
        if (Instance == null)
        {
            Instance = this;
            SplashMenuController.OnPlayButtonPressed += OnPlayButton;
            Race.OnRaceEnd += OnRaceEnd;
            Race.OnRaceStart += OnRaceStart;
            ProfileHelper.OnProfileChanged += OnProfileUpdate;
            RankSystem.OnRankUpdate += OnRankReceived;
            CarUpgradeManager.OnCarUpgraded += OnCarUpgrade;
            CarUnlockMenuController.OnPartPurchased += OnPartPurchased;
            CarManager.OnCarUnlocked += OnCarUnlock;
            InappHelper.OnPurchase += OnPurchase;
            Backend.OnLogin += OnBackendLogin;
            Backend.OnMatchmakingRequest += OnMatchmakingRequest;
            MenuStateController.OnOpenMenu += OnOpenMenu;
            AsyncSceneManager.OnSceneLoadFinished += OnAsyncLoadFinished;
            CarPaintController.OnSkinPurchased += OnPaintPurchased;
            InappItemHelper.OnCoinConversion += OnCoinConversion;
            OnLevelWasLoaded(SceneManager.GetActiveScene().buildIndex);
        }
    }

    /// <summary>
    /// Removes the same handlers that Awake added, so the static events stop calling into a
    /// destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        SplashMenuController.OnPlayButtonPressed -= OnPlayButton;
        Race.OnRaceEnd -= OnRaceEnd;
        Race.OnRaceStart -= OnRaceStart;
        ProfileHelper.OnProfileChanged -= OnProfileUpdate;
        RankSystem.OnRankUpdate -= OnRankReceived;
        CarUpgradeManager.OnCarUpgraded -= OnCarUpgrade;
        CarManager.OnCarUnlocked -= OnCarUnlock;
        InappHelper.OnPurchase -= OnPurchase;
        Backend.OnLogin -= OnBackendLogin;
        Backend.OnMatchmakingRequest -= OnMatchmakingRequest;
        MenuStateController.OnOpenMenu -= OnOpenMenu;
        AsyncSceneManager.OnSceneLoadFinished -= OnAsyncLoadFinished;
        CarPaintController.OnSkinPurchased -= OnPaintPurchased;
        CarUnlockMenuController.OnPartPurchased -= OnPartPurchased;
        InappItemHelper.OnCoinConversion -= OnCoinConversion;
    }

    void OnPlayButton()
    {
        // A rank of 0, or no stored rank, marks a new player. Only then is the first onboarding
        // step recorded.
        if (Profile.GetProfile().root.GetInt("rank", 0) == 0)
        {
            SendConditionalEvent("OnboardingNew:Step01_PlayButton:Complete");
        }
    }

    void OnRaceStart()
    {
        // Clearing here starts a fresh ping average for this race.
        pings.Clear();
        string sceneName = SceneManager.GetActiveScene().name;
        // Tutorial starts are matched by the active scene's name. Any other scene sends no
        // tutorial step.
        if (sceneName == "Tutorial_1")
        {
            SendConditionalEvent("OnboardingNew:Step02_Tutorial1:Start");
        }
        else if (sceneName == "Tutorial_2")
        {
            SendConditionalEvent("OnboardingNew:Step03_Tutorial2:Start");
        }
        else if (sceneName == "Tutorial_3")
        {
            SendConditionalEvent("OnboardingNew:Step04_Tutorial3:Start");
        }

        // trackNumber is the 1-based position of the current cup track in the career cup list. It
        // is -1 when there is no cup track or the track is not in the list. For example, the third
        // track gives 3 and sends "OnboardingNew:Step05_Race3:Start".
        int trackNumber = -1;
        if (GameManager.currentCupTrack != null)
        {
            for (int i = 0; i < LevelManager.Instance.careerCup.tracks.Count; i++)
            {
                if (GameManager.currentCupTrack == LevelManager.Instance.careerCup.tracks[i])
                {
                    trackNumber = i + 1;
                    break;
                }
            }

            if (trackNumber > 0)
            {
                SendConditionalEvent("OnboardingNew:Step05_Race" + trackNumber + ":Start");
            }
        }

        // Career races append trackNumber to the event name, so a track missing from the list
        // yields "Progress:CareerRace:Start-1". League races send only the one-time onboarding
        // step. Race types not listed send nothing.
        switch (GameManager.Instance.Settings.raceType)
        {
            case GameManager.RaceType.CUP_TRACK:
                GameAnalytics.NewDesignEvent("Progress:CareerRace:Start" + trackNumber);
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:CareerRace:Start" + trackNumber);
                break;
            case GameManager.RaceType.DAILYCHALLENGE:
                GameAnalytics.NewDesignEvent("Progress:DailyChallenge:Start");
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:DailyChallenge:Start");
                break;
            case GameManager.RaceType.TIMETRIAL:
                GameAnalytics.NewDesignEvent("Progress:TimeTrial:Start");
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:TimeTrial:Start");
                break;
            case GameManager.RaceType.SINGLERACE:
                GameAnalytics.NewDesignEvent("Progress:SinglePlayer:Start");
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:SinglePlayer:Start");
                break;
            case GameManager.RaceType.CUSTOMRACE:
                GameAnalytics.NewDesignEvent("Progress:CustomRace:Start");
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:CustomRace:Start");
                break;
            case GameManager.RaceType.RACINGLEAGUE:
                SendConditionalEvent("OnboardingNew:Step07_OnlineMatch:Start");
                break;
        }
    }

    void OnRaceEnd()
    {
        string sceneName = SceneManager.GetActiveScene().name;
        // Placement is 0-based, so the winner gets place 1.
        int place = MyPlayer.Me.Placement + 1;

        if (sceneName == "Tutorial_1")
        {
            SendConditionalEvent("OnboardingNew:Step02_Tutorial1:Complete");
        }
        else if (sceneName == "Tutorial_2")
        {
            SendConditionalEvent("OnboardingNew:Step03_Tutorial2:Complete");
        }
        else if (sceneName == "Tutorial_3")
        {
            SendConditionalEvent("OnboardingNew:Step04_Tutorial3:Complete");
        }

        // One payload object is shared by the onboarding result, the mode completion and the
        // multiplayer report. Keys added earlier, such as car, stars or ghost data, therefore also
        // appear in the later events.
        JsonObject data = new JsonObject();
        data["placement"] = place;

        // Time, track, car and skin are added only when a player car exists. Otherwise the payload
        // carries only the placement.
        if (GameManager.Instance.PlayerCar != null)
        {
            data["time"] = GameManager.Instance.PlayerCar.lapCheck.TotalTime;
            data["track"] = SceneManager.GetActiveScene().name;
            data["car"] = CarManager.Instance.GetSelectedCar().prefabName;
            data["skin"] = CarManager.Instance.GetSelectedCar().GetSelectedSkin().uniqueID;
        }

        if (GameManager.currentCupTrack != null)
        {
            // Same 1-based lookup as in OnRaceStart. Here it controls whether the onboarding
            // result is sent at all.
            int trackNumber = -1;
            for (int i = 0; i < LevelManager.Instance.careerCup.tracks.Count; i++)
            {
                if (GameManager.currentCupTrack == LevelManager.Instance.careerCup.tracks[i])
                {
                    trackNumber = i + 1;
                    break;
                }
            }

            if (trackNumber > 0)
            {
                // Star and crown lookups take the track's ID, not its place in the list.
                data["stars"] = LevelManager.Instance.GetTrackStars(GameManager.currentCupTrack.GetTrackID());
                data["crowns"] = LevelManager.Instance.GetTrackCrowns(GameManager.currentCupTrack.GetTrackID());

                SendConditionalEvent("OnboardingNew:Step05_Race" + trackNumber + ":Complete");
                // GameAnalytics receives the finishing place as the event value. The second
                // service receives the whole payload instead.
                GameAnalytics.NewDesignEvent("OnboardingNew:RaceResult" + trackNumber, place);

                // Ghost metadata is attached unless the shared setting is stored as 0. The default
                // is 1.
                bool collectOnboardingGhosts = CloudPlayerPrefs.SharedInstance.GetInt("collectOnboardingGhosts", 1) > 0;

                if (GameManager.Instance.PlayerCar != null && collectOnboardingGhosts)
                {
                    data["ghostData"] = GameManager.Instance.PlayerCar.GetMetadata();
                }

                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "OnboardingNew:RaceResult" + trackNumber, data);
            }
        }

        // Career and league races send no completion event here. Single and custom races also add
        // the room's player count before sending.
        switch (GameManager.Instance.Settings.raceType)
        {
            case GameManager.RaceType.DAILYCHALLENGE:
                GameAnalytics.NewDesignEvent("Progress:DailyChallenge:Complete");
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:DailyChallenge:Complete", data);
                break;
            case GameManager.RaceType.TIMETRIAL:
                GameAnalytics.NewDesignEvent("Progress:TimeTrial:Complete");
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:TimeTrial:Complete", data);
                break;
            case GameManager.RaceType.SINGLERACE:
                GameAnalytics.NewDesignEvent("Progress:SinglePlayer:Complete");
                data["PlayerCount"] = GameRoom.CurrentRoom.TotalPlayerCount;
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:SinglePlayer:Complete", data);
                break;
            case GameManager.RaceType.CUSTOMRACE:
                GameAnalytics.NewDesignEvent("Progress:CustomRace:Complete");
                data["PlayerCount"] = GameRoom.CurrentRoom.TotalPlayerCount;
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:CustomRace:Complete", data);
                break;
        }

        if (MultiplayerHelper.IsInRoom)
        {
            // An empty list (a room race under 5 seconds of sampling, or GameManager.Instance
            // null) averages to 0.
            GameAnalytics.NewDesignEvent("Multiplayer:AveragePing", (float)pings.DefaultIfEmpty().Average());
            // The average is computed twice from the same list, once as the GameAnalytics value
            // and once for the payload below.
            GameAnalytics.NewDesignEvent("Multiplayer:PlayerCount", GameRoom.CurrentRoom.TotalPlayerCount);

            data["AveragePing"] = (float)pings.DefaultIfEmpty().Average();
            data["PlayerCount"] = GameRoom.CurrentRoom.TotalPlayerCount;
            // Only room races carry the matchmaking search time.
            data["waitTime"] = MatchmakingHelper.Instance.SearchTime;

            VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Multiplayer:Metadata", data);
        }
    }

    private void OnRankReceived(int deltaRank)
    {
        int place = MyPlayer.Me.Placement + 1;
        // Any rank update counts as completing an online match. A first place also marks the
        // online-match-won step.
        SendConditionalEvent("OnboardingNew:Step07_OnlineMatch:Complete");

        if (place == 1)
        {
            SendConditionalEvent("OnboardingNew:Step08_OnlineMatchWon:Complete");
        }
    }

    void OnProfileUpdate()
    {
        // League thresholds come from entries 1 to 3 of the shared list, falling back to 200, 500
        // and 1000. The checks are independent, so one update can mark several steps. With the
        // defaults, a rank of 600 marks both the beginner and bronze steps.
        int beginnerRank = CloudPlayerPrefs.SharedInstance.GetIntFromList("leagueLimits", 1, 200);
        int bronzeRank = CloudPlayerPrefs.SharedInstance.GetIntFromList("leagueLimits", 2, 500);
        int silverRank = CloudPlayerPrefs.SharedInstance.GetIntFromList("leagueLimits", 3, 1000);

        int rank = Profile.GetProfile().root.GetInt("rank", 0);

        if (rank >= beginnerRank)
        {
            SendConditionalEvent("OnboardingNew:Step06_BeginnerLeague:Complete");
        }
        if (rank >= bronzeRank)
        {
            SendConditionalEvent("OnboardingNew:Step09_BronzeLeague:Complete");
        }
        if (rank >= silverRank)
        {
            SendConditionalEvent("OnboardingNew:Step10_SilverLeague:Complete");
        }

        // On every profile change, a non-empty stored Facebook ID is passed to GameAnalytics.
        string fbStr = Profile.GetProfile().root.GetString("facebook", string.Empty);

        if (!string.IsNullOrEmpty(fbStr))
        {
            GameAnalytics.SetFacebookId(fbStr);
        }
    }

    /// <summary>
    /// Sent only to the second service, as a business event carrying both amounts.
    /// </summary>
    public void OnCoinConversion(int price, int reward)
    {
        JsonObject data = new JsonObject();
        data["price"] = price;
        data["reward"] = reward;
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.BUSINESS, "Economy:CoinConversion", data);
    }

    void OnCarUnlock(string carName)
    {
        //track first car
        int carNumber = CarManager.Instance.GetUnlockedCarCount();
        // The count includes the car just unlocked. A count of 2 is reported as the first car, 3
        // as the second and 4 as the third. Other counts send nothing, and nothing here stops a
        // repeat at the same count.
        if (carNumber == 2)
        {
            GameAnalytics.NewDesignEvent("Progress:FirstCar:Complete");
            VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:FirstCar:Complete");
        }
        else if (carNumber == 3)
        {
            GameAnalytics.NewDesignEvent("Progress:SecondCar:Complete");
            VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:SecondCar:Complete");
        }
        else if (carNumber == 4)
        {
            GameAnalytics.NewDesignEvent("Progress:ThirdCar:Complete");
            VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:ThirdCar:Complete");
        }
    }

    void OnPaintPurchased(string skinName, int price)
    {
        //track the first paint
        if (!CarPainted)
        {
            // Setting the flag before sending makes the first-skin milestone fire once per stored
            // profile.
            CarPainted = true;
            GameAnalytics.NewDesignEvent("Progress:FirstSkin:Complete");
            VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:FirstSkin:Complete");
        }

        // Every paint purchase, first or not, is also reported with the selected car, the skin and
        // the price.
        JsonObject data = new JsonObject();
        data["car"] = CarManager.Instance.GetSelectedCar().prefabName;
        data["skin"] = skinName;
        data["price"] = price;
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:SkinPurchase", data);
    }

    void OnCarUpgrade(CarUpgradeManager.UpgradeType upgradeType, int price)
    {
        //track the first upgrade
        if (!CarUpgraded)
        {
            CarUpgraded = true;
            GameAnalytics.NewDesignEvent("Progress:FirstUpgrade:Complete");
            VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:FirstUpgrade:Complete");
        }

        JsonObject data = new JsonObject();
        data["car"] = CarManager.Instance.GetSelectedCar().prefabName;
        data["upgrade"] = upgradeType.ToString();
        data["price"] = price;
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:CarUpgrade", data);
    }

    void OnPartPurchased(string car, int price)
    {
        JsonObject data = new JsonObject();
        data["car"] = car;
        data["price"] = price;
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "Progress:PartPurchase", data);
    }

    private void OnPurchase(UnityEngine.Purchasing.Product product, bool success)
    {
        if (success)
        {
            try
            {
                // The receipt is a JSON envelope whose Payload field is itself a JSON string. That
                // inner object supplies the json and signature strings passed to GameAnalytics'
                // Google Play business event.
                var dict = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(product.receipt);
                var payload = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(dict.GetString("Payload", string.Empty));
                string jsonInfo = payload.GetString("json", string.Empty);
                string signature = payload.GetString("signature", string.Empty);

                // The price becomes hundredths of the currency by multiplying by 100 and
                // truncating, so 0.99 becomes 99.
                GameAnalytics.NewBusinessEventGooglePlay(product.metadata.isoCurrencyCode, (int)(product.metadata.localizedPrice * 100), "currency", product.definition.id, "shop", jsonInfo, signature);
                // The second service gets the decoded payload object under an event name built
                // from the product ID.
                VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.BUSINESS, "Purchase:" + product.definition.id, payload);
            }
            catch (System.Exception e)
            {
                // A parse or send failure is only logged. Unsuccessful purchases send nothing at
                // all.
                Debug.LogError("Android receipt parse failed");
                Debug.LogError(e.Message);
            }
        }
    }

    private void Update()
    {
        // Sampling runs only while a game manager exists and the player is in a room. The timer is
        // not reset on leaving, so its leftover time carries into the next room.
        if (GameManager.Instance != null && MultiplayerHelper.IsInRoom)
        {
            pingTimer += Time.deltaTime;
            if (pingTimer >= 5f)
            {
                pingTimer = 0f;
                pings.Add(MultiplayerHelper.Ping);
            }
        }
    }

    void OnBackendLogin(bool success)
    {
        Crasheye.AddExtraData("backendLogin", "ok");

        // The result only selects Success or Failed in the event name. The response time is read
        // from the backend's last login.
        string eventString = success ? "Success" : "Failed";
        JsonObject data = new JsonObject();
        data["responseTime"] = Backend.LastLoginResponseTime;
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "BackendLogin:" + eventString, data);
    }

    void OnMatchmakingRequest(bool success, int responseTime, string server)
    {
        // Same pattern as the login report, with the response time and server taken from the event
        // arguments.
        string eventString = success ? "Success" : "Failed";
        JsonObject data = new JsonObject();
        data["responseTime"] = responseTime;
        data["server"] = server;
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "MatchmakingRequest:" + eventString, data);
    }

    void MyOnFailedToConnectPhoton(string cause, string region)
    {
        JsonObject data = new JsonObject();
        data["cause"] = cause;
        data["region"] = region.ToString();
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "PhotonConnection:Failed", data);
    }

    void MyOnPhotonConnectionFail(string cause, string region)
    {
        JsonObject data = new JsonObject();
        data["cause"] = cause;
        data["region"] = region.ToString();
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "PhotonDisconnected", data);
    }

    void MyOnConnectedToPhoton(string region)
    {
        JsonObject data = new JsonObject();
        data["region"] = region.ToString();
        VallaNex.Analytics.Instance.Event(VallaNex.Analytics.EventType.DESIGN, "PhotonConnection:Success", data);
    }

    void OnLevelWasLoaded(int level)
    {
        // Ignores the index passed in and records the active scene's name.
        Crasheye.AddExtraData("scene", SceneManager.GetActiveScene().name);
    }

    void OnOpenMenu(MenuState menu)
    {
        Crasheye.AddExtraData("menustate", menu.ToString());
    }

    void OnAsyncLoadFinished(string scene)
    {
        Crasheye.AddExtraData("asyncFinished", scene);
    }
}
