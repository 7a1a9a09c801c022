using System;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Online rooms and races: one game client, built from the host's scenes, against the backend and
/// race server stand-ins, with a second player played by the test over raw HTTP and WebSocket.
/// </summary>
public class MultiplayerTests : EngineTest
{
    /// <summary>
    /// Another player: logs in to the backend with its own device and calls it as the game does.
    /// </summary>
    sealed class Peer
    {
        static readonly HttpClient http = new HttpClient();
        readonly string url, device = Guid.NewGuid().ToString("N");
        string token;
        public int Id;

        public Peer(string url)
        {
            this.url = url;
            Id = (int)Post("/login", null)["player"]["id"];
        }

        public JsonObject Post(string path, JsonObject body)
        {
            string text = body?.ToJsonString() ?? string.Empty;
            string version = Application.version;
            var login = new JsonObject
            {
                ["device"] = device, ["platform"] = 1, ["timestamp"] = 1, ["version"] = version,
                ["hash"] = Md5(device + "1" + "1" + version), ["token"] = token, ["scene"] = "peer",
            };
            if (text.Length > 0)
            {
                login["request_hash"] = Md5(text);
            }
            var request = new HttpRequestMessage(HttpMethod.Post, url + path) { Content = new StringContent(text, Encoding.UTF8, "application/json") };
            request.Headers.Add("login", login.ToJsonString());
            var reply = (JsonObject)JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
            token = (string)reply["token"] ?? token;
            return reply;
        }

        static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }

    readonly string backend;
    bool udpOpen;
    readonly Action<string, float> onOpened;
    readonly Action<string> onClosed;

    public MultiplayerTests()
    {
        onOpened = (link, seconds) => udpOpen |= link == "Skidstorm_Udp";
        onClosed = link => udpOpen &= link != "Skidstorm_Udp";
        NetHandler.OnConnected += onOpened;
        NetHandler.OnDisconnected += onClosed;
        // What an earlier run left in the game's statics.
        GameRoom.CurrentRoom = null;
        MyPlayer.Me = new MyPlayer(MyPlayer.Type.LOCAL);
        MenuStateController.popupType = MenuStateController.MenuPopup.NONE;
        backend = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks);
        Servers.RaceServer.Start();
        Servers.RaceServer.StartDelayMs = 300;
    }

    public override void Dispose()
    {
        // Leaves the room's and the race's links while the transport is there to close them.
        MultiplayerHelper.isKicked = false;
        if (CheetahImplementation.Instance != null)
        {
            MultiplayerHelper.Disconnect();
            FramesUntil(() => !udpOpen);
            MultiplayerHelper.OnResetState();
        }
        NetHandler.OnConnected -= onOpened;
        NetHandler.OnDisconnected -= onClosed;
        Servers.RaceServer.StartDelayMs = 3000;
        Servers.RaceServer.Stop();
        Servers.BackendServer.Stop();
        // The room's chat channel, which a lobby opened with a chat server to reach.
        if (GameRoom.CurrentRoom != null)
        {
            VallaNex.ChatClient.Instance.LeaveRoom(GameRoom.CurrentRoom.ID);
        }
        Servers.ChatServer.Stop();
        base.Dispose();
    }

    /// <summary>
    /// Starts the game from the splash to the main menu, logged in as a guest.
    /// </summary>
    void StartGame()
    {
        Scenes.Register(new ServerUrls { Backend = backend });
        TutorialSceneController.IsTutorialCompleted = true;
        SceneManager.LoadScene(Scenes.Splash);
        FramesUntil(() => SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeSelf && !AccountHelper.IsLoggingIn);
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance != null && MenuStateController.Instance.CurrentMenuState == MenuState.MAINMENU && MenuStateController.Instance.CanOpen(MenuState.JOIN_CREATE));
    }

    /// <summary>
    /// Opens the custom race menu by the multiplayer menu's button, which starts a custom race
    /// session.
    /// </summary>
    static void OpenJoinCreate()
    {
        MenuStateController.Instance.OpenMenu(MenuState.MULTI);
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.JOIN_CREATE));
        Click("CustomRaceButton");
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.CUSTOMRACE_LOBBY));
    }

    /// <summary>
    /// Clicks the host's button of this name on the menu open.
    /// </summary>
    static void Click(string button)
    {
        MenuStateController states = MenuStateController.Instance;
        states.menus.Find(m => m.state == states.CurrentMenuState).menu.transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    /// <summary>
    /// A room the peer makes and leads.
    /// </summary>
    static string PeerRoom(Peer peer, string password = "")
    {
        var create = new JsonObject { ["version"] = Application.version, ["password"] = password, ["maxPlayer"] = 4, ["turns"] = 2, ["map"] = Scenes.Tracks[1] };
        return (string)peer.Post("/room/create", create)["data"]["id"];
    }

    /// <summary>
    /// The game joins the room by the join menu's button and waits for its lobby.
    /// </summary>
    static void Join(string room, string password = "")
    {
        JoinCreateMenuController menu = UnityEngine.Object.FindObjectOfType<JoinCreateMenuController>();
        menu.roomInput.text = room;
        menu.passwordInput.text = password;
        Click("JoinButton");
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY && MenuStateController.Instance.CanOpen(MenuState.JOIN_CREATE));
    }

    /// <summary>
    /// The peer's link to the race server, as the game makes it once its race starts.
    /// </summary>
    static ClientWebSocket Connect(JsonObject start, int player)
    {
        var socket = new ClientWebSocket();
        socket.ConnectAsync(new Uri(start["server"] + "/" + (start["roomid"] ?? start["game_id"]) + "/" + player + "/" + start["key"] + "/control"), CancellationToken.None).Wait();
        return socket;
    }

    /// <summary>
    /// Sends a message on the race link: the code, then the JSON as text.
    /// </summary>
    static void Send(ClientWebSocket socket, short code, JsonObject json)
    {
        byte[] text = Encoding.ASCII.GetBytes(json.ToJsonString());
        socket.SendAsync(BitConverter.GetBytes(code).Concat(text).ToArray(), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
    }

    /// <summary>
    /// Runs frames until the peer gets a message of the code whose JSON matches; returns it.
    /// </summary>
    static JsonObject Receive(ClientWebSocket socket, short code, Func<JsonObject, bool> match)
    {
        JsonObject found = null;
        var buffer = new byte[64 * 1024];
        var reading = socket.ReceiveAsync(buffer, CancellationToken.None);
        FramesUntil(() =>
        {
            while (found == null && reading.IsCompleted)
            {
                if (BitConverter.ToInt16(buffer, 0) == code)
                {
                    var json = (JsonObject)JsonNode.Parse(Encoding.ASCII.GetString(buffer, 2, reading.Result.Count - 2));
                    found = match(json) ? json : null;
                }
                reading = socket.ReceiveAsync(buffer, CancellationToken.None);
            }
            return found != null;
        });
        return found;
    }

    [Fact]
    public void CustomRoomGoesFromLobbyThroughTheServersStartToTheFinish()
    {
        StartGame();
        int chat = VallaNex.ChatClient.Instance.port = Servers.ChatServer.Start();
        var peer = new Peer(backend);
        OpenJoinCreate();
        Click("CreateButton");
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY && MenuStateController.Instance.CanOpen(MenuState.JOIN_CREATE));
        Assert.True(MyPlayer.Me.IsMaster);
        Assert.Equal(PlayerHelper.Name + "'s room", GameRoom.CurrentRoom.FriendlyName);
        string room = GameRoom.CurrentRoom.ID;

        JsonObject joined = peer.Post("/room/join", new JsonObject { ["version"] = Application.version, ["roomId"] = room, ["car"] = Scenes.Cars[1], ["password"] = "" });
        Assert.Equal(1, (int)joined["successs"]);
        peer.Post("/room/prepare", new JsonObject { ["roomId"] = room, ["state"] = 1 });

        // A line sent from the lobby's chat reaches the others in the room's channel.
        using var talk = new System.Net.Sockets.TcpClient("127.0.0.1", chat) { ReceiveTimeout = 5000 };
        new System.IO.StreamWriter(talk.GetStream()) { AutoFlush = true }.WriteLine("{\"join\":\"" + room + "\"}");
        UnityEngine.UI.InputField chatInput = UnityEngine.Object.FindObjectOfType<CustomRaceController>().chatInput;
        FramesUntil(() =>
        {
            chatInput.text = "hello";
            Click("SendButton");
            return talk.Available > 0;
        });
        Assert.Equal(string.Empty, chatInput.text);
        Assert.Equal("hello", (string)JsonNode.Parse(new System.IO.StreamReader(talk.GetStream()).ReadLine())["message"]);

        // Ready: the lobby shows both players ready, the master's row marked and the others' kick
        // button to the master.
        Click("ReadyButton");
        Transform lobby = UnityEngine.Object.FindObjectOfType<CustomRaceController>().playerRoot;
        CustomRacePlayerItem[] players = null;
        FramesUntil(() => (players = lobby.GetComponentsInChildren<CustomRacePlayerItem>()).Length == 2 && players.All(row => row.readyIcon.activeSelf));
        Assert.Equal(new[] { MyPlayer.Me.ID, peer.Id }, players.Select(row => row.PlayerID));
        Assert.Equal(new[] { PlayerHelper.Name, "Player" + peer.Id }, players.Select(row => row.username.text));
        Assert.Equal(new[] { true, false }, players.Select(row => row.masterIcon.activeSelf));
        Assert.Equal(new[] { false, true }, players.Select(row => row.kickButton.gameObject.activeSelf));

        // The start brings the players, the race server and the key; the game connects.
        Click("startButton");
        FramesUntil(() => MultiplayerHelper.IsInRoom);
        Assert.Equal(2, GameRoom.CurrentRoom.Players.Count);
        using ClientWebSocket socket = Connect(peer.Post("/room/state", new JsonObject { ["roomId"] = room }), peer.Id);
        // The master keeps the room and its player in sync with the others.
        Assert.True((bool)Receive(socket, 4, json => json["inited"] != null)["inited"]);
        Assert.Equal(Scenes.Cars[0], (string)Receive(socket, 2, json => (int)json["id"] == MyPlayer.Me.ID)["metadata"]["car"]);

        // Everyone ready for the helper's wait: the room's map loads, and the race counts down
        // to the start time the race server gave.
        FramesUntil(() => Race.Instance != null && Race.Instance.RaceState == Race.State.STARTED, 0.1f);
        Assert.Equal(GameManager.RaceType.CUSTOMRACE, GameManager.Instance.Settings.raceType);
        Assert.Equal(2, GameManager.Instance.Cars.Count);

        Race.Instance.LapTime(GameManager.Instance.PlayerCar, 40f, GameManager.Instance.Settings.LapCount);
        Assert.Equal(Race.State.STARTED, Race.Instance.RaceState);
        Send(socket, 2, new JsonObject { ["id"] = peer.Id, ["metadata"] = new JsonObject { ["time"] = 41.5 } });
        FramesUntil(() => Race.Instance.RaceState == Race.State.FINISHED);
        Assert.False(CustomRaceHelper.Instance.IsCustomRace);
        Assert.Equal(0, MyPlayer.Me.Placement);

        // The results play in, rows in finishing order with their final times.
        ResultsScreenMulti results = UI.Instance.resultsScreenMulti;
        FramesUntil(() => results.reportEntry.activeSelf);
        Assert.True(results.ContinueButton.interactable);
        ResultsItem[] rows = results.itemAnimationRoot.GetComponentsInChildren<ResultsItem>().OrderBy(row => row.placementIndex).ToArray();
        Assert.Equal(new[] { MyPlayer.Me.ID, peer.Id }, rows.Select(row => row.UserID));
        Assert.Equal(new[] { "1<size=25>st</size>", "2<size=25>nd</size>" }, rows.Select(row => row.Placement.text));
        Assert.Equal(41.5f.HumanTime(true, false), rows[1].Time.text);
    }

    [Fact]
    public void JoiningALockedRoomAsksThePasswordAndTheLobbysPollHandsTheStartOn()
    {
        StartGame();
        var peer = new Peer(backend);
        string room = PeerRoom(peer, "pw");
        OpenJoinCreate();
        MultiplayerHelper.JoinCustomRoom(room);
        FramesUntil(() => PopupController.Instance.inputRoot.activeSelf);
        PopupController.Instance.inputField.text = "pw";
        PopupController.Instance.OnYesButton();
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY);
        Assert.Equal(peer.Id, GameRoom.CurrentRoom.MasterClient.ID);
        Assert.Equal(Scenes.Tracks[1], GameRoom.CurrentRoom.Metadata.GetString("map", null));

        // Short frames: the lobby polls once, 1.5 s after the join (the remote setting for its
        // rate reads 0 here), and the start must come before.
        MultiplayerHelper.changeReadyState(room, true);
        FramesUntil(() => MyPlayer.Me.IsReadyForCustomRace, 0.001f);
        Assert.Equal(1, (int)peer.Post("/room/start", new JsonObject { ["roomId"] = room })["successs"]);
        FramesUntil(() => MultiplayerHelper.IsInRoom);
        Assert.Equal(2, GameRoom.CurrentRoom.Players.Count);
    }

    [Fact]
    public void RoomFailuresLeaveForTheJoinMenuWithTheirReason()
    {
        StartGame();
        var peer = new Peer(backend);
        OpenJoinCreate();
        string Failure(Action act)
        {
            act();
            FramesUntil(() => PopupController.Instance.plainTextRoot.activeSelf && MenuStateController.Instance.CanOpen(MenuState.JOIN_CREATE));
            Assert.Equal(MenuState.JOIN_CREATE, MenuStateController.Instance.CurrentMenuState);
            PopupController.Instance.Hide();
            PopupController.Instance.plainTextRoot.SetActive(false);
            return PopupController.Instance.plainMessage.text;
        }

        // Kicked by the room's master: the lobby's poll finds out.
        string room = PeerRoom(peer);
        Join(room);
        peer.Post("/room/kick", new JsonObject { ["roomId"] = room, ["playerId"] = MyPlayer.Me.ID });
        Assert.Equal("SOCIAL_SHAREING_KICKED_OUT", Failure(() => MultiplayerHelper.refreshRoomState(room)));
        // A room gone since.
        room = PeerRoom(peer);
        Join(room);
        peer.Post("/room/kick", new JsonObject { ["roomId"] = room, ["playerId"] = MyPlayer.Me.ID });
        peer.Post("/room/leave", new JsonObject());
        Assert.Equal("SOCIAL_SHAREING_ROOM_DISAPPEER", Failure(() => MultiplayerHelper.refreshRoomState(room)));
        // A wrong password given.
        room = PeerRoom(peer, "pw");
        Assert.Equal("SOCIAL_PASSWORD_FALSE", Failure(() => MultiplayerHelper.JoinCustomRoom(room, "nope")));
    }

    [Fact]
    public void TheRoomListShowsOpenRoomsAndQuickEnterJoinsOne()
    {
        StartGame();
        var peer = new Peer(backend);
        string room = PeerRoom(peer);
        string updated = null;
        Action<string> onUpdated = region => updated = region;
        MultiplayerHelper.OnRoomsUpdated += onUpdated;
        try
        {
            MultiplayerHelper.CurrentRegion = "local";
            MultiplayerHelper.GetRoomList();
            FramesUntil(() => updated != null);
        }
        finally
        {
            MultiplayerHelper.OnRoomsUpdated -= onUpdated;
        }
        GameRoom listed = Assert.Single(MultiplayerHelper.Rooms);
        Assert.Equal(room, listed.ID);
        Assert.Equal("Player" + peer.Id + "'s room", listed.FriendlyName);
        Assert.Equal(4, listed.MaxPlayers);

        OpenJoinCreate();
        Click("QuickJoinButton");
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY);
        Assert.Equal(room, GameRoom.CurrentRoom.ID);
        Assert.Equal(2, GameRoom.CurrentRoom.Players.Count);
    }

    [Fact]
    public void TheRoomsMasterChangesItsSettingsAndKicksAPlayer()
    {
        StartGame();
        var peer = new Peer(backend);
        OpenJoinCreate();
        MultiplayerHelper.CreateRoom();
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY);
        string room = GameRoom.CurrentRoom.ID;
        peer.Post("/room/join", new JsonObject { ["version"] = Application.version, ["roomId"] = room, ["password"] = "" });

        // A selection saved when the level list was longer: the lobby takes the last valid one.
        CloudPlayerPrefs.Instance.SetInt("selected_level", Scenes.Tracks.Length);
        SettingsManager.Instance.Find("customRaceLapCount").SetValue(5);
        MultiplayerHelper.changeRoomState(room);
        FramesUntil(() => GameRoom.CurrentRoom.Metadata.GetInt("laps", 0) == 5);
        Assert.Equal(2, GameRoom.CurrentRoom.Players.Count);
        Assert.Equal(Scenes.Tracks[LocalDataManager.Instance.PreValidLevel], GameRoom.CurrentRoom.Metadata.GetString("map", null));

        UnityEngine.Object.FindObjectsOfType<CustomRacePlayerItem>().First(row => row.PlayerID == peer.Id).kickButton.onClick.Invoke();
        FramesUntil(() => GameRoom.CurrentRoom.Players.Count == 1);
        Assert.Equal(1, (int)peer.Post("/room/join", new JsonObject { ["version"] = Application.version, ["roomId"] = room, ["password"] = "" })["reason"]);

        // The lobby's leave button leaves the room, which goes with its last player.
        Click("LeaveButton");
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.JOIN_CREATE && peer.Post("/room/list", new JsonObject { ["version"] = Backend.Instance.MultiplayerVersion })["rooms"].AsArray().Count == 0);
    }

    [Fact]
    public void TheRoomSettingsMenuChangesTheServersRoomAsItCloses()
    {
        StartGame();
        var peer = new Peer(backend);
        OpenJoinCreate();
        MultiplayerHelper.CreateRoom();
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY && MenuStateController.Instance.CanOpen(MenuState.CREATE_ROOM));
        string room = GameRoom.CurrentRoom.ID;
        Click("settingsButton");
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.CUSTOMRACE_LOBBY));

        // The next map, a lap more, and the seats past eight back to two.
        RoomCreateController settings = UnityEngine.Object.FindObjectOfType<RoomCreateController>();
        foreach (string button in new[] { "MapButton", "LapsButton", "SeatsButton" })
        {
            settings.transform.Find(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }
        MenuStateController.Instance.PreviousMenu();
        JsonNode listed = null;
        FramesUntil(() => (listed = peer.Post("/room/list", new JsonObject { ["version"] = Backend.Instance.MultiplayerVersion })["rooms"].AsArray().First(r => (string)r["id"] == room))["laps"].GetValue<int>() == 4);
        Assert.Equal(Scenes.Tracks[1], (string)listed["map"]);
        Assert.Equal(2, (int)listed["maxPlayer"]);
    }

    /// <summary>
    /// The game searches from the matchmaking menu while the peer waits; the match (the peer, the
    /// game and two bots that the peer hosts) loads, and the peer joins its race link.
    /// </summary>
    ClientWebSocket StartMatch(Peer peer)
    {
        var search = new JsonObject { ["version"] = Application.version, ["playerInfo"] = new JsonObject { ["car"] = Scenes.Cars[1] } };
        Assert.Equal("searching", (string)peer.Post("/matchmaking", search)["match"]["state"]);
        MenuStateController.Instance.OpenMenu(MenuState.MATCHMAKING);
        FramesUntil(() => GameManager.Instance != null);
        return Connect((JsonObject)peer.Post("/matchmaking", search)["match"], peer.Id);
    }

    [Fact]
    public void MatchmakingFindsAMatchRacesItAndPostsTheResultForRank()
    {
        StartGame();
        var peer = new Peer(backend);
        using ClientWebSocket socket = StartMatch(peer);
        Assert.True(MatchmakingHelper.Instance.MatchFound);
        Assert.True(RankSystem.Instance.IsRankedGame);
        Assert.Equal(4, GameRoom.CurrentRoom.Players.Count);
        Assert.Equal(peer.Id, GameRoom.CurrentRoom.MasterClient.ID);
        FramesUntil(() => Race.Instance.RaceState == Race.State.STARTED, 0.1f);

        Race.Instance.LapTime(GameManager.Instance.PlayerCar, 40f, GameManager.Instance.Settings.LapCount);
        FramesUntil(() => RankSystem.Instance.RankReceived);
        Assert.Equal(30, MyPlayer.Me.Rank);
        Assert.Equal(30, Profile.GetProfile().root.GetInt("rank", 0));
        // The rank ends the online session, and with it the race; the results show the rank won.
        Assert.False(MultiplayerHelper.IsInRoom);
        ResultsScreenMulti results = UI.Instance.resultsScreenMulti;
        ResultsItem mine = null;
        FramesUntil(() => (mine = results.itemAnimationRoot.GetComponentsInChildren<ResultsItem>().FirstOrDefault(row => row.UserID == MyPlayer.Me.ID && row.rankRoot.activeSelf)) != null, 0.1f);
        Assert.True(results.ContinueButton.interactable);
        Assert.Equal(("1<size=25>st</size>", "30", "+30"), (mine.Placement.text, mine.Rank.text, mine.RankAdd.text));
        results.ContinueButton.onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance != null && MenuStateController.Instance.CurrentMenuState == MenuState.MAINMENU);
    }

    [Fact]
    public void WhenTheHostLeavesTheRaceTheNextPlayerDrivesTheBots()
    {
        StartGame();
        var peer = new Peer(backend);
        ClientWebSocket socket = StartMatch(peer);
        FramesUntil(() => MultiplayerHelper.IsInRoom && Race.Instance.RaceState != Race.State.WAITING);
        MyPlayer host = GameRoom.CurrentRoom.MasterClient;
        Assert.False(GameRoom.CurrentRoom.GetMultiplayerBots()[0].IsLocal);

        socket.Abort();
        FramesUntil(() => GameRoom.CurrentRoom.DisconnectedPlayers.Contains(host));
        Assert.False(host.Car.gameObject.activeSelf);
        Assert.True(MyPlayer.Me.IsMaster);
        Assert.True(GameRoom.CurrentRoom.GetMultiplayerBots().All(bot => bot.IsLocal));
        Assert.Equal(2, MyPlayer.Me.IncludePlayersInData.Count);
    }

    /// <summary>
    /// In a match the peer's states on the race's UDP link move its car in the game along their
    /// positions, the bots that the peer hosts keep their grid places until their states come,
    /// and the game's car's states reach the peer.
    /// </summary>
    [Fact]
    public void CarStatesCrossTheRacesUdpLinkBothWays()
    {
        StartGame();
        var peer = new Peer(backend);
        using ClientWebSocket socket = StartMatch(peer);
        string[] address = Servers.RaceServer.UdpAddress.Split(':');
        using var udp = new System.Net.Sockets.UdpClient(address[0], int.Parse(address[1]));
        FramesUntil(() => Race.Instance.RaceState == Race.State.STARTED, 0.1f);
        Transform peerCar = GameRoom.CurrentRoom.Players.Find(player => player.ID == peer.Id).Car.transform;
        Transform botCar = GameRoom.CurrentRoom.GetMultiplayerBots()[0].Car.transform;
        Vector3 grid = botCar.position;

        foreach (Vector3 point in SceneReferences.Instance.DefaultSpline.RealPoints.Take(8).Where((point, i) => i % 2 == 1))
        {
            FramesUntil(() =>
            {
                var state = new JsonObject
                {
                    ["id"] = peer.Id, ["position"] = new JsonArray(point.x, point.y, point.z), ["rotation"] = new JsonArray(0, 0, 0, 1),
                    ["velocity"] = new JsonArray(0, 0, 0), ["angularVelocity"] = new JsonArray(0, 0, 0), ["steerInput"] = 0, ["boosting"] = false,
                    ["drifting"] = false, ["timeStamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000d,
                };
                udp.Send(Encoding.ASCII.GetBytes(state.ToJsonString()));
                return Vector3.Distance(peerCar.position, point) < 0.1f;
            }, 0.1f);
        }
        Assert.Equal(grid, botCar.position);

        // One of the game's car's states that reach the peer is where the car was after a frame.
        var positions = new System.Collections.Generic.List<Vector3>();
        Vector3? sent = null;
        FramesUntil(() =>
        {
            positions.Add(GameManager.Instance.PlayerCar.transform.position);
            System.Net.IPEndPoint from = null;
            while (udp.Available > 0)
            {
                JsonNode state = JsonNode.Parse(udp.Receive(ref from));
                if ((int)state["id"] == MyPlayer.Me.ID)
                {
                    sent = new Vector3((float)state["position"][0], (float)state["position"][1], (float)state["position"][2]);
                }
            }
            return sent.HasValue && positions.Contains(sent.Value);
        }, 0.1f);
    }

    [Fact]
    public void TheMastersKickOnTheRaceLinkSendsTheJoinerBackWithAMessage()
    {
        StartGame();
        var peer = new Peer(backend);
        string room = PeerRoom(peer);
        OpenJoinCreate();
        Join(room);
        MultiplayerHelper.changeReadyState(room, true);
        FramesUntil(() => MyPlayer.Me.IsReadyForCustomRace, 0.001f);
        using ClientWebSocket socket = Connect(peer.Post("/room/start", new JsonObject { ["roomId"] = room }), peer.Id);
        FramesUntil(() => MultiplayerHelper.IsInRoom);

        Send(socket, 4, new JsonObject { ["kicked"] = new JsonArray(MyPlayer.Me.ID) });
        FramesUntil(() => !MultiplayerHelper.IsInRoom);
        Assert.Equal(MenuState.JOIN_CREATE, MenuStateController.Instance.CurrentMenuState);
        Assert.Equal("CANNOT_JOIN_ROOM_REASON2", PopupController.Instance.plainMessage.text);
    }

    [Fact]
    public void ARaceLinkTheServerRefusesFailsTheJoinBackToTheJoinMenu()
    {
        StartGame();
        OpenJoinCreate();
        MultiplayerHelper.CreateRoom();
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY && MenuStateController.Instance.CanOpen(MenuState.JOIN_CREATE));

        // A room whose race the server has not started: the key is not one it gave.
        MultiplayerHelper.Instance.InitRoomRaceInfo(Servers.RaceServer.Url, GameRoom.CurrentRoom.ID, "0123456789abcdef", null, new int[0]);
        FramesUntil(() => PopupController.Instance.plainTextRoot.activeSelf);
        Assert.Equal("JOIN_ROOM_FAILED", PopupController.Instance.plainMessage.text);
        Assert.Equal(MenuState.JOIN_CREATE, MenuStateController.Instance.CurrentMenuState);
        Assert.False(MultiplayerHelper.IsInRoom);
    }

    [Fact]
    public void AReportSentFromTheResultsButtonsReachesTheServerAndTheAddButtonAsksForAFriendRequest()
    {
        StartGame();
        var peer = new Peer(backend);
        using ClientWebSocket socket = StartMatch(peer);
        FramesUntil(() => Race.Instance.RaceState == Race.State.STARTED, 0.1f);
        Race.Instance.LapTime(GameManager.Instance.PlayerCar, 40f, GameManager.Instance.Settings.LapCount);
        ResultsScreenMulti results = UI.Instance.resultsScreenMulti;
        ResultsItem row = null;
        FramesUntil(() => results.reportEntry.activeSelf && (row = results.itemAnimationRoot.GetComponentsInChildren<ResultsItem>().FirstOrDefault(r => r.UserID == peer.Id)) != null, 0.1f);
        Frames(1);

        // The report entry shows the rows' report buttons; the peer's opens the dialog on it.
        results.reportEntry.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(row.reportRoot.activeSelf);
        row.report.onClick.Invoke();
        Report report = UI.Instance.report;
        Assert.True(report.gameObject.activeSelf);
        Assert.Equal(peer.Id, report.playerID);
        report.togList[1].toggle.isOn = true;
        report.ok.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(report.gameObject.activeSelf);
        Assert.False(row.report.interactable);
        FramesUntil(() => Servers.BackendServer.ReportersOf(peer.Id).Contains(MyPlayer.Me.ID));

        // The friend entry swaps the rows' report buttons for their friend buttons.
        results.friendEntry.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(row.friendRoot.activeSelf);
        Assert.False(row.reportRoot.activeSelf);

        // The peer's add button opens the friend request notice; once sent, it is done.
        Assert.True(row.addFriend.gameObject.activeSelf);
        row.addFriend.onClick.Invoke();
        GameObject notice = SubMenuStateController.Instance.subMenus.Find(m => m.state == SubMenuState.SOCIAL_NOTICE).subMenu;
        Assert.True(notice.activeSelf);
        notice.transform.Find("YesButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(row.addFriend.interactable);
    }

    [Fact]
    public void TheSimulatorHandsTheCarsSamplesOnAfterTheirLag()
    {
        var car = new GameObject("car");
        car.SetActive(false);
        ArcadeCarController controller = car.AddComponent<ArcadeCarController>();
        controller.carRigidBody = car.AddComponent<Rigidbody>();
        car.SetActive(true);
        car.transform.position = new Vector3(0, 0, 5);
        controller.carRigidBody.velocity = new Vector3(0, 0, 20);
        MultiplayerCar remote = new GameObject("remote").AddComponent<MultiplayerCar>();
        var rig = new GameObject("rig");
        rig.SetActive(false);
        MultiplayerSimulator simulator = rig.AddComponent<MultiplayerSimulator>();
        simulator.targetCar = car.transform;
        simulator.multiplayerCar = remote;
        rig.SetActive(true);

        // A sample each 0.1 s of fixed time, each handed on 0.1 s after it was taken.
        Frames(8, 0.02f);
        Assert.Single(simulator.messages);
        Assert.Equal(0d, remote.GetLatestMessage().timeStamp);
        Frames(5, 0.02f);
        SyncData sample = remote.GetLatestMessage();
        Assert.Equal(new Vector3(0, 0, 5), sample.position);
        Assert.Equal(new Vector3(0, 0, 20), sample.velocity);
        Assert.True(sample.networkDelay >= 0.1f);
    }
}
