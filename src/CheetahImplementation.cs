using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The online transport under MultiplayerHelper, on the object beside it. It runs the net library
/// (NetHandler), answers MultiplayerHelper's requests (leave, join, room list, send metadata) and
/// turns the race server's link and messages into MultiplayerHelper's callbacks. It keeps one
/// MyPlayer per player ID, so a player stays the same object through room updates.
/// Messages on the room's link are a 2-byte code then the payload: 1 the server's answer to the
/// join (a byte, 1 admitted), 2 a player's metadata as JSON
/// text {"id", "metadata"} (both ways), 4 the room's metadata as JSON text (both ways), 5 the
/// race's start time then the server's clock (8 bytes each, ms since 1970), 8 and 9 a player
/// (8-byte ID) arriving and leaving.
/// </summary>
public class CheetahImplementation : MonoBehaviour
{
    const string RoomLink = "WS_Skidstorm_OutSide";
    const short Admitted = 1;
    const short PlayerData = 2;
    const short RoomData = 4;
    const short StartTime = 5;
    const short PlayerJoined = 8;
    const short PlayerLeft = 9;

    public static CheetahImplementation Instance { get; private set; }

    readonly Dictionary<int, MyPlayer> players = new Dictionary<int, MyPlayer>();

    void Awake()
    {
        Instance = this;
        NetHandler.Instance.onStart();
        MultiplayerHelper.DisconnectFunc += Disconnect;
        MultiplayerHelper.JoinRoomFunc += JoinRoom;
        MultiplayerHelper.GetRoomListFunc += GetRoomList;
        MultiplayerHelper.UpdatePlayerMetadataFunc += SendPlayerMetadata;
        MultiplayerHelper.UpdateRoomMetadataFunc += SendRoomMetadata;
        NetHandler.OnDisconnected += OnDisconnected;
        NetHandler.OnConnectionDropped += OnConnectionDropped;
        NetHandler.OnConnectionFailed += OnConnectionFailed;
        ReceiveSocketData.OnReceivedData += OnReceivedData;
    }

    void OnDestroy()
    {
        MultiplayerHelper.DisconnectFunc -= Disconnect;
        MultiplayerHelper.JoinRoomFunc -= JoinRoom;
        MultiplayerHelper.GetRoomListFunc -= GetRoomList;
        MultiplayerHelper.UpdatePlayerMetadataFunc -= SendPlayerMetadata;
        MultiplayerHelper.UpdateRoomMetadataFunc -= SendRoomMetadata;
        NetHandler.OnDisconnected -= OnDisconnected;
        NetHandler.OnConnectionDropped -= OnConnectionDropped;
        NetHandler.OnConnectionFailed -= OnConnectionFailed;
        ReceiveSocketData.OnReceivedData -= OnReceivedData;
    }

    void Update()
    {
        NetHandler.Instance.onUpdate();
    }

    void OnApplicationPause(bool pause)
    {
        NetHandler.Instance.onAppPause(pause);
    }

    void OnApplicationQuit()
    {
        NetHandler.Instance.onAppQuit();
    }

    /// <summary>
    /// The player with this ID, updated from the server's room data (name, master and ready
    /// flags, car) and put in the current room when missing. This device's player is MyPlayer.Me.
    /// </summary>
    public MyPlayer UpdatePlayer(int id, JsonObject info)
    {
        MyPlayer player = GetPlayer(id);
        player.Username = info.GetString("username", player.UsernameNormal);
        player.PlayerIsMaster = info.GetBool("isMaster", false);
        player.IsReadyForCustomRace = info.GetBool("isReady", false);
        foreach (string key in new[] { "car", "skin", "upgrades", "rank" })
        {
            if (info.ContainsKey(key))
            {
                player.SetMetadataItem(key, info[key]);
            }
        }
        if (!GameRoom.CurrentRoom.Players.Contains(player))
        {
            GameRoom.CurrentRoom.Players.Add(player);
        }
        return player;
    }

    MyPlayer GetPlayer(int id)
    {
        if (id == PlayerHelper.GetID)
        {
            MyPlayer.Me.ID = id;
            return MyPlayer.Me;
        }
        MyPlayer player;
        if (!players.TryGetValue(id, out player))
        {
            player = new MyPlayer(MyPlayer.Type.ONLINE) { ID = id };
            players[id] = player;
        }
        return player;
    }

    /// <summary>
    /// The local player crossed the line (or, with dnf, is out of the race): the time goes to the
    /// room, and a ranked race is ended on the server with the bots' times (those the master
    /// holds when none are given), which brings the rank result.
    /// </summary>
    public void handlePlayerFinish(bool dnf, float time, JsonObject botTimes)
    {
        MyPlayer.Me.UpdateMetadata();
        if (RankSystem.Instance.IsRankedGame)
        {
            Backend.Instance.EndRankedGame(MatchmakingHelper.Instance.GameId, dnf ? -1f : time, RankSystem.Instance.OnGameEnded, botTimes != null ? botTimes : MultiplayerHelper.GetMultiplayerBotScores());
        }
    }

    /// <summary>
    /// Leaves the room's link and the race's UDP link, so that the next race connects anew.
    /// </summary>
    void Disconnect()
    {
        NetHandler.Instance.DisconnectWs(RoomLink);
        NetHandler.Instance.disconnectUdp("Skidstorm_Udp");
    }

    void JoinRoom(string room, int keyType)
    {
        MultiplayerHelper.JoinRoom1(room);
    }

    /// <summary>
    /// Fetches the rooms of the current region into MultiplayerHelper.Rooms.
    /// </summary>
    void GetRoomList()
    {
        string region = MultiplayerHelper.CurrentRegion;
        MultiplayerHelper.GetRoomList(Backend.Instance.MultiplayerVersion, region, response =>
        {
            MultiplayerHelper.Rooms.Clear();
            JsonArray rooms = response.json.GetArray("rooms");
            foreach (object item in rooms != null ? rooms : new JsonArray())
            {
                var data = (JsonObject)item;
                var room = new GameRoom(data.GetString("id", string.Empty));
                room.SetMetadata(data);
                MultiplayerHelper.Rooms.Add(room);
            }
            MultiplayerHelper._OnRoomsUpdated(region);
        });
    }

    /// <summary>
    /// Sends this device's player and the players its data carries (the bots, when master).
    /// </summary>
    void SendPlayerMetadata()
    {
        Send(PlayerData, PlayerMessage(MyPlayer.Me));
        foreach (MyPlayer player in MyPlayer.Me.IncludePlayersInData)
        {
            Send(PlayerData, PlayerMessage(player));
        }
    }

    static JsonObject PlayerMessage(MyPlayer player)
    {
        var message = new JsonObject();
        message["id"] = player.ID;
        message["metadata"] = player.Metadata;
        return message;
    }

    void SendRoomMetadata()
    {
        Send(RoomData, GameRoom.CurrentRoom.Metadata);
    }

    static void Send(short code, JsonObject json)
    {
        byte[] text = Encoding.ASCII.GetBytes(json.ToString());
        byte[] message = new byte[2 + text.Length];
        BitConverter.GetBytes(code).CopyTo(message, 0);
        text.CopyTo(message, 2);
        NetHandler.Instance.postWsTask(RoomLink, message, message.Length, true);
    }

    void OnDisconnected(string link)
    {
        if (link == RoomLink)
        {
            MultiplayerHelper._OnDisconnected();
        }
    }

    void OnConnectionDropped(string link, string reason)
    {
        if (link == RoomLink)
        {
            MultiplayerHelper._OnConnectionDropped();
        }
    }

    void OnConnectionFailed(string link, float seconds)
    {
        if (link == RoomLink)
        {
            MultiplayerHelper._OnJoinRoomFailed();
        }
    }

    /// <summary>
    /// Applies a message from the room's link. Values sent for players this device drives are
    /// not taken back.
    /// </summary>
    void OnReceivedData(string link, byte[] content, long time)
    {
        if (link != RoomLink || content.Length < 2 || GameRoom.CurrentRoom == null)
        {
            return;
        }
        short code = BitConverter.ToInt16(content, 0);
        switch (code)
        {
            case Admitted:
                if (content[2] == 1)
                {
                    MultiplayerHelper._OnJoinedRoom();
                }
                else
                {
                    MultiplayerHelper._OnJoinRoomFailed();
                }
                break;
            case PlayerData:
                JsonObject message = Encoding.ASCII.GetString(content, 2, content.Length - 2).ToJson();
                MyPlayer player = GetPlayer(message.GetInt("id", 0));
                if (!player.IsLocal)
                {
                    foreach (var pair in message.GetJson("metadata"))
                    {
                        player.SetMetadataItem(pair.Key, pair.Value);
                    }
                }
                break;
            case RoomData:
                GameRoom.CurrentRoom.SetMetadata(Encoding.ASCII.GetString(content, 2, content.Length - 2).ToJson());
                break;
            case StartTime:
                // The race waits for the room's start time, counted on the server's clock.
                MultiplayerHelper.ServerTime = BitConverter.ToInt64(content, 10) / 1000m;
                GameRoom.CurrentRoom.SetMetadataItem("startAt", BitConverter.ToInt64(content, 2) / 1000d);
                break;
            case PlayerJoined:
                MyPlayer joined = GetPlayer((int)BitConverter.ToInt64(content, 2));
                if (!GameRoom.CurrentRoom.Players.Contains(joined))
                {
                    joined.IsConnected = true;
                    MultiplayerHelper._OnPlayerConnected(joined);
                }
                break;
            case PlayerLeft:
                MyPlayer left = GetPlayer((int)BitConverter.ToInt64(content, 2));
                if (GameRoom.CurrentRoom.Players.Contains(left))
                {
                    bool wasMaster = left.IsMaster;
                    MultiplayerHelper._OnPlayerDisconnected(left);
                    // Every client hands the master's part (the bots) to the same player: the
                    // one left with the lowest ID.
                    if (wasMaster)
                    {
                        MultiplayerHelper._OnMasterSwitched(GameRoom.CurrentRoom.Players.Where(player => !player.IsMultiplayerBot).OrderBy(player => player.ID).First());
                    }
                }
                break;
        }
    }
}
