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
/// (8-byte ID) arriving and leaving. While the race runs, this device's car and, as master, its
/// bots post their states on the race's UDP link, each a JSON text {"id", "position",
/// "rotation", "velocity", "angularVelocity" (arrays of numbers), "steerInput", "boosting",
/// "drifting", "timeStamp" (the server's clock in seconds)}; a received state moves its player's
/// car (MultiplayerCar) when another device drives it.
/// </summary>
public class CheetahImplementation : MonoBehaviour
{
    const string RoomLink = "WS_Skidstorm_OutSide";
    const string UdpLink = "Skidstorm_Udp";
    const short Admitted = 1;
    const short PlayerData = 2;
    const short RoomData = 4;
    const short StartTime = 5;
    const short PlayerJoined = 8;
    const short PlayerLeft = 9;

    /// <summary>
    /// Seconds between two posts of the cars' states: ten a second.
    /// </summary>
    const float StateSendInterval = 0.1f;

    public static CheetahImplementation Instance { get; private set; }

    readonly Dictionary<int, MyPlayer> players = new Dictionary<int, MyPlayer>();
    float stateTimer;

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
        if (!MultiplayerHelper.IsInRoom || Race.Instance == null || Race.Instance.RaceState != Race.State.STARTED || MyPlayer.Me.Car == null)
        {
            return;
        }
        stateTimer += Time.deltaTime;
        if (stateTimer >= StateSendInterval)
        {
            stateTimer = 0;
            SendState(MyPlayer.Me);
            foreach (MyPlayer player in MyPlayer.Me.IncludePlayersInData)
            {
                if (player.Car != null)
                {
                    SendState(player);
                }
            }
        }
    }

    /// <summary>
    /// Posts the player's car's state on the race's UDP link.
    /// </summary>
    static void SendState(MyPlayer player)
    {
        ArcadeCarController car = player.Car;
        var state = new JsonObject();
        state["id"] = player.ID;
        state["position"] = Numbers(car.transform.position.x, car.transform.position.y, car.transform.position.z);
        state["rotation"] = Numbers(car.transform.rotation.x, car.transform.rotation.y, car.transform.rotation.z, car.transform.rotation.w);
        state["velocity"] = Numbers(car.velocity.x, car.velocity.y, car.velocity.z);
        state["angularVelocity"] = Numbers(car.carRigidBody.angularVelocity.x, car.carRigidBody.angularVelocity.y, car.carRigidBody.angularVelocity.z);
        state["steerInput"] = car.steeringInput;
        state["boosting"] = car.IsBoosting();
        state["drifting"] = car.IsDrifting();
        state["timeStamp"] = (double)MultiplayerHelper.ServerTime;
        byte[] text = Encoding.ASCII.GetBytes(state.ToString());
        NetHandler.Instance.postUdpTask(UdpLink, text, text.Length);
    }

    static JsonArray Numbers(params float[] values)
    {
        var array = new JsonArray();
        foreach (float value in values)
        {
            array.Add(value);
        }
        return array;
    }

    /// <summary>
    /// The numbers of the state's array under the key.
    /// </summary>
    static float[] Numbers(JsonObject state, string key)
    {
        return state.GetArray(key).Select(value => Convert.ToSingle(value)).ToArray();
    }

    /// <summary>
    /// Hands a state from the race's UDP link to its player's car, when another device drives
    /// it; the delay is counted on the server's clock.
    /// </summary>
    static void ReceiveState(byte[] content)
    {
        JsonObject state = Encoding.ASCII.GetString(content).ToJson();
        MyPlayer player = state == null ? null : GameRoom.CurrentRoom.Players.Find(p => p.ID == state.GetInt("id", 0));
        if (player == null || player.IsLocal || player.Car == null || player.Car.GetComponent<MultiplayerCar>() == null)
        {
            return;
        }
        float[] position = Numbers(state, "position");
        float[] rotation = Numbers(state, "rotation");
        float[] velocity = Numbers(state, "velocity");
        float[] angularVelocity = Numbers(state, "angularVelocity");
        SyncData data = new SyncData();
        data.position = new Vector3(position[0], position[1], position[2]);
        data.rotation = new Quaternion(rotation[0], rotation[1], rotation[2], rotation[3]);
        data.velocity = new Vector3(velocity[0], velocity[1], velocity[2]);
        data.angularVelocity = new Vector3(angularVelocity[0], angularVelocity[1], angularVelocity[2]);
        data.velocityMagnitude = data.velocity.magnitude;
        data.steerInput = state.GetFloat("steerInput", 0f);
        data.boosting = state.GetBool("boosting", false);
        data.drifting = state.GetBool("drifting", false);
        data.timeStamp = state.GetDouble("timeStamp", 0d);
        player.Car.GetComponent<MultiplayerCar>().Receive(data, Mathf.Max(0f, (float)((double)MultiplayerHelper.ServerTime - data.timeStamp)));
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
        NetHandler.Instance.disconnectUdp(UdpLink);
    }

    void JoinRoom(string room, int keyType)
    {
        MultiplayerHelper.JoinCustomRoom(room);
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
        if (link == UdpLink && GameRoom.CurrentRoom != null)
        {
            ReceiveState(content);
            return;
        }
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
