using System.Collections.Generic;
using System.Linq;
using SimpleJson;

/// <summary>
/// A race room: its players, its master and its Metadata (the room's settings as the server and
/// the master set them). A single-player race runs in a local room too, so the race reads its
/// players the same way in both.
/// </summary>
public class GameRoom
{
    /// <summary>
    /// The room being joined or raced in; null when there is none.
    /// </summary>
    public static GameRoom CurrentRoom { get; set; }

    public GameRoom(string id)
    {
        ID = id;
        Players = new List<MyPlayer>();
        DisconnectedPlayers = new List<MyPlayer>();
        Metadata = new JsonObject();
    }

    public string ID { get; private set; }

    public List<MyPlayer> Players { get; set; }

    /// <summary>
    /// Players who left during the race; they still count in the results.
    /// </summary>
    public List<MyPlayer> DisconnectedPlayers { get; private set; }

    public MyPlayer MasterClient { get; set; }

    /// <summary>
    /// The results the master sends out; null until the race has them.
    /// </summary>
    public JsonObject Results { get; set; }

    public JsonObject Metadata { get; private set; }

    /// <summary>
    /// Set when metadata changed since the master last sent it.
    /// </summary>
    public bool HasChanged { get; private set; }

    public string FriendlyName
    {
        get { return Metadata.GetString("roomName", string.Empty); }
        set { SetMetadataItem("roomName", value); }
    }

    public int MaxPlayers
    {
        get { return Metadata.GetInt("maxPlayer", 0); }
        set { SetMetadataItem("maxPlayer", value); }
    }

    public bool IsOpen
    {
        get { return Metadata.GetBool("isOpen", false); }
        set { SetMetadataItem("isOpen", value); }
    }

    public bool IsVisible
    {
        get { return Metadata.GetBool("isVisible", false); }
        set { SetMetadataItem("isVisible", value); }
    }

    /// <summary>
    /// Everyone who raced: the players still here and those who left.
    /// </summary>
    public int TotalPlayerCount
    {
        get { return Players.Count + DisconnectedPlayers.Count; }
    }

    public bool IsAllReady
    {
        get { return Players.All(player => player.IsReadyToRace); }
    }

    public bool IsAllReadyForCustomRace
    {
        get { return Players.All(player => player.IsReadyForCustomRace); }
    }

    public bool AnyPlayerFinished
    {
        get { return Players.Any(player => player.IsFinished); }
    }

    /// <summary>
    /// True once every player has a time (a finish, or below 0 for one who dropped out): a
    /// single-player race waits for its AI drivers, whose times the results and the adaptive
    /// difficulty read; an online room's bots are not waited for.
    /// </summary>
    public bool IsAllFinished()
    {
        return Players.Where(player => player.PlayerType != MyPlayer.Type.ONLINE_BOT)
            .All(player => player.TotalTime != 0);
    }

    /// <summary>
    /// Takes the room data the server sent; its values replace those held.
    /// </summary>
    public void SetMetadata(JsonObject data)
    {
        foreach (var pair in data)
        {
            Metadata[pair.Key] = pair.Value;
        }
    }

    public void SetMetadataItem(string key, object value)
    {
        Metadata[key] = value;
        HasChanged = true;
    }

    public bool IsInited()
    {
        return Metadata.GetBool("inited", false);
    }

    /// <summary>
    /// The master's first setting of the room: it is marked set up, with no kicks. The start time
    /// comes from the race server.
    /// </summary>
    public void InitRoom()
    {
        SetMetadataItem("kicked", new JsonArray());
        SetMetadataItem("inited", true);
    }

    /// <summary>
    /// Sends the changed metadata to the room.
    /// </summary>
    public void UpdateMetadata()
    {
        HasChanged = false;
        MultiplayerHelper.UpdateRoomMetadata();
    }

    public bool IsPlayerKicked(MyPlayer player)
    {
        JsonArray kicked = Metadata.GetArray("kicked");
        return kicked != null && kicked.Any(id => System.Convert.ToInt32(id) == player.ID);
    }

    /// <summary>
    /// The master puts the player on the room's kick list; that player's client leaves when it sees
    /// it.
    /// </summary>
    public void KickPlayer(MyPlayer player)
    {
        JsonArray kicked = Metadata.GetArray("kicked");
        if (kicked == null)
        {
            kicked = new JsonArray();
        }
        kicked.Add(player.ID);
        SetMetadataItem("kicked", kicked);
        UpdateMetadata();
    }

    public void RemovePlayer(int id)
    {
        Players.RemoveAll(player => player.ID == id);
    }

    public void RemovePlayerInDisConnected(int id)
    {
        DisconnectedPlayers.RemoveAll(player => player.ID == id);
    }

    public List<MyPlayer> GetMultiplayerBots()
    {
        return Players.Where(player => player.IsMultiplayerBot).ToList();
    }
}
