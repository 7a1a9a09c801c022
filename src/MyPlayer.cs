using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// A player in a race or room: this device's player, a remote player, a local AI driver or a bot
/// that the room's master drives for everyone. What the other clients see of a player (car, time,
/// ready state ...) is its Metadata; each change raises OnMetadataChanged and marks the player
/// for the next sync.
/// </summary>
public class MyPlayer
{
    public enum Type
    {
        LOCAL,
        ONLINE,
        BOT,
        ONLINE_BOT
    }

    /// <summary>
    /// Raised with the player and the key whenever a metadata value changes.
    /// </summary>
    public static event Action<MyPlayer, string> OnMetadataChanged;

    /// <summary>
    /// This device's player. The login sets its ID; joining a room replaces it with the room's
    /// entry for this ID.
    /// </summary>
    public static MyPlayer Me { get; set; }

    static MyPlayer()
    {
        Me = new MyPlayer(Type.LOCAL);
    }

    public MyPlayer(Type type)
    {
        PlayerType = type;
        IsConnected = true;
        Metadata = new JsonObject();
        IncludePlayersInData = new List<MyPlayer>();
    }

    public Type PlayerType { get; private set; }

    public int ID { get; set; }

    /// <summary>
    /// The name as shown in race lists: a bot's name is shown as it is given, a player's as
    /// "[CLAN] Name".
    /// </summary>
    public string Username
    {
        get { return ProfileData.GetShowName(UsernameNormal, Metadata.GetString("clanTag", string.Empty)); }
        set { UsernameNormal = value; }
    }

    /// <summary>
    /// The bare name, without a clan tag; this device's player is named as it logged in until a
    /// room names it.
    /// </summary>
    public string UsernameNormal
    {
        get { return usernameNormal != null ? usernameNormal : (IsMe && PlayerHelper.LatestResponse != null ? PlayerHelper.Name : null); }
        private set { usernameNormal = value; }
    }

    string usernameNormal;

    public string DeviceID
    {
        get { return Backend.Instance.myDevice; }
    }

    /// <summary>
    /// The car the player races in, as its metadata names it.
    /// </summary>
    public string CarName
    {
        get { return Metadata.GetString("car", string.Empty); }
    }

    public int Rank
    {
        get { return Metadata.GetInt("rank", 0); }
        set { SetMetadataItem("rank", value); }
    }

    /// <summary>
    /// Whether the room data from the server names this player as the room's master.
    /// </summary>
    public bool PlayerIsMaster { get; set; }

    public bool IsConnected { get; set; }

    /// <summary>
    /// The car this player drives in the race; null outside a race.
    /// </summary>
    public ArcadeCarController Car { get; set; }

    /// <summary>
    /// Set when metadata changed since it was last sent.
    /// </summary>
    public bool HasChanged { get; set; }

    public JsonObject Metadata { get; private set; }

    /// <summary>
    /// Players whose data this player's sync carries: the bots, while this player is the master.
    /// </summary>
    public List<MyPlayer> IncludePlayersInData { get; set; }

    public bool IsMe
    {
        get { return this == Me; }
    }

    public bool IsMultiplayerBot
    {
        get { return PlayerType == Type.ONLINE_BOT; }
    }

    /// <summary>
    /// Whether this device drives the player: its own player and AI drivers, and the room's bots
    /// while this device is the master.
    /// </summary>
    public bool IsLocal
    {
        get { return PlayerType == Type.LOCAL || PlayerType == Type.BOT || (IsMultiplayerBot && Me.IsMaster); }
    }

    public bool IsMaster
    {
        get { return GameRoom.CurrentRoom != null && GameRoom.CurrentRoom.MasterClient == this; }
    }

    /// <summary>
    /// The race time: above 0 once finished, below 0 when the player dropped out, 0 otherwise.
    /// </summary>
    public float TotalTime
    {
        get { return Metadata.GetFloat("time", 0f); }
        set { SetMetadataItem("time", value); }
    }

    public bool IsFinished
    {
        get { return TotalTime > 0; }
    }

    public bool IsReadyToRace
    {
        get { return Metadata.GetBool("ready", false); }
        set { SetMetadataItem("ready", value); }
    }

    public bool IsReadyForCustomRace
    {
        get { return Metadata.GetBool("customReady", false); }
        set { SetMetadataItem("customReady", value); }
    }

    /// <summary>
    /// The place in the current room counting from 0: finished players by time, ahead of the rest,
    /// who go by how far their car has come.
    /// </summary>
    public int Placement
    {
        get
        {
            int placement = 0;
            if (GameRoom.CurrentRoom == null)
            {
                return placement;
            }
            foreach (MyPlayer other in GameRoom.CurrentRoom.Players)
            {
                if (other != this && other.IsAhead(this))
                {
                    placement++;
                }
            }
            return placement;
        }
    }

    bool IsAhead(MyPlayer other)
    {
        if (IsFinished || other.IsFinished)
        {
            return IsFinished && (!other.IsFinished || TotalTime < other.TotalTime);
        }
        return Car != null && other.Car != null && Car.GetRaceTotalProgress() > other.Car.GetRaceTotalProgress();
    }

    /// <summary>
    /// Writes what others need to show this player: name, rank and car. This device's player
    /// takes the selected car with its skin and upgrades.
    /// </summary>
    public void SetBasicMetadata()
    {
        SetMetadataItem("username", UsernameNormal);
        if (IsMe)
        {
            StoredCar car = CarManager.Instance.GetSelectedCar();
            SetMetadataItem("rank", PlayerHelper.GetRank);
            SetMetadataItem("clanTag", PlayerHelper.ClanTag);
            SetMetadataItem("car", car.prefabName);
            SetMetadataItem("skin", car.GetSelectedSkin().uniqueID);
            SetMetadataItem("upgrades", Convert.ToBase64String(CarManager.Instance.GetUpgrades(car.prefabName).Serialize()));
        }
    }

    /// <summary>
    /// Clears the race state (time and ready flag) before a new race; name and car stay.
    /// </summary>
    public void ClearMetadata()
    {
        TotalTime = 0f;
        IsReadyToRace = false;
    }

    /// <summary>
    /// Sends the changed metadata to the room.
    /// </summary>
    public void UpdateMetadata()
    {
        HasChanged = false;
        MultiplayerHelper.UpdatePlayerMetadata();
    }

    /// <summary>
    /// Set when the daily challenge reward this player won could not be claimed.
    /// </summary>
    public bool FailRewardDaily { get; private set; }

    public void SetFailRewardDaily(bool failed)
    {
        FailRewardDaily = failed;
    }

    /// <summary>
    /// Sets one metadata value; a new value raises OnMetadataChanged and marks the player for the
    /// next sync.
    /// </summary>
    public void SetMetadataItem(string key, object value)
    {
        object old;
        if (Metadata.TryGetValue(key, out old) && Equals(old, value))
        {
            return;
        }
        Metadata[key] = value;
        HasChanged = true;
        if (OnMetadataChanged != null)
        {
            OnMetadataChanged(this, key);
        }
    }

    public override string ToString()
    {
        return UsernameNormal + " (" + ID + ", " + PlayerType + ")";
    }

    /// <summary>
    /// A bot for a room's empty seat, driven by the master; it drives the starting car.
    /// </summary>
    public static MyPlayer CreateMultiplayerBot(int id, string name)
    {
        return CreateMultiplayerBot(id, name, 0, CarManager.Instance.FindCar(CarManager.startingCar), 1f, null);
    }

    /// <summary>
    /// A bot with a rank, a car, a difficulty (the AI's skill) and, when given, the track data it
    /// drives by.
    /// </summary>
    public static MyPlayer CreateMultiplayerBot(int id, string name, int rank, StoredCar car, float difficulty, JsonObject track)
    {
        var bot = new MyPlayer(Type.ONLINE_BOT) { ID = id, Username = name };
        bot.SetBasicMetadata();
        bot.Rank = rank;
        bot.SetMetadataItem("car", car.prefabName);
        bot.SetMetadataItem("difficulty", difficulty);
        if (track != null)
        {
            bot.SetMetadataItem("track", track);
        }
        return bot;
    }

    /// <summary>
    /// Marks the room's bots as changed, so the master's next sync carries them.
    /// </summary>
    public static void UpdateBotMetadata()
    {
        if (GameRoom.CurrentRoom == null)
        {
            return;
        }
        foreach (MyPlayer bot in GameRoom.CurrentRoom.GetMultiplayerBots())
        {
            bot.HasChanged = true;
        }
        if (Me.IsMaster)
        {
            Me.HasChanged = true;
        }
    }

    /// <summary>
    /// After bots were added or removed: the master's sync carries the room's bots as they are
    /// now.
    /// </summary>
    public static void UpdateMasterBotMetadata()
    {
        if (Me.IsMaster)
        {
            Me.IncludePlayersInData = GameRoom.CurrentRoom.GetMultiplayerBots();
            UpdateBotMetadata();
        }
    }
}
