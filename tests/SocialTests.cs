using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using CyvaVik;
using U2Social;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The social link and invite links, the friends' leaderboard, chat, activities, the store and the
/// game's telemetry, run in the host's scenes against the server stand-ins.
/// </summary>
public class SocialTests : EngineTest
{
    string backend;
    int socialPort;

    /// <summary>
    /// Starts the servers and the game, logs in as a guest and presses Play; returns once the
    /// main menu is open and the social link is up.
    /// </summary>
    void StartGame(int social = 0)
    {
        backend = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks);
        socialPort = social != 0 ? social : Servers.SocialServer.Start();
        Scenes.Register(new ServerUrls { Backend = backend, Social = socialPort });
        TutorialSceneController.IsTutorialCompleted = true;
        SceneManager.LoadScene(Scenes.Splash);
        FramesUntil(() => SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeSelf && !AccountHelper.IsLoggingIn);
        SplashMenuController.Instance.playButton.onClick.Invoke();
        FramesUntil(() => MenuStateController.Instance != null && MenuStateController.Instance.CurrentMenuState == MenuState.MAINMENU && SingletonMono<SocialClient>.Instance.IsConnect);
    }

    public override void Dispose()
    {
        Servers.ChatServer.Stop();
        Servers.SocialServer.Stop();
        Servers.BackendServer.Stop();
        base.Dispose();
    }

    /// <summary>
    /// Another player's device on the backend: posts signed as the game's client signs.
    /// </summary>
    static JsonNode Post(string url, string path, string device, string token, JsonObject body)
    {
        string text = body.ToJsonString();
        string md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
        var login = new JsonObject { ["device"] = device, ["platform"] = "11", ["timestamp"] = "1", ["version"] = Application.version, ["hash"] = md5(device + "11" + "1" + Application.version), ["request_hash"] = md5(text), ["token"] = token };
        var request = new HttpRequestMessage(HttpMethod.Post, url + path) { Content = new StringContent(text) };
        request.Headers.Add("login", login.ToJsonString());
        using (var http = new HttpClient())
        {
            return JsonNode.Parse(http.Send(request).Content.ReadAsStream());
        }
    }

    /// <summary>
    /// Another player's social link, framed as the game's: commands out, commands in by id.
    /// </summary>
    sealed class Peer : IDisposable
    {
        readonly TcpClient tcp = new TcpClient();
        readonly NetworkStream stream;

        public Peer(int port, int id)
        {
            tcp.Connect("127.0.0.1", port);
            stream = tcp.GetStream();
            stream.ReadTimeout = 5000;
            Send(SocialPlayer.CMD_LOGIN, BitConverter.GetBytes(id).Concat(Encoding.UTF8.GetBytes("token")).ToArray());
            Assert.Equal(1, BitConverter.ToInt32(Next(SocialPlayer.CMD_LOGIN), 0));
        }

        public void Send(int command, byte[] payload)
        {
            var ints = new[] { 1129140300, payload.Length, command, 1, 1, 0 };
            stream.Write(ints.SelectMany(BitConverter.GetBytes).Concat(payload).Concat(BitConverter.GetBytes(1280331075)).ToArray());
        }

        /// <summary>
        /// The payload of the next frame of the command; frames of other commands are skipped.
        /// </summary>
        public byte[] Next(int command)
        {
            while (true)
            {
                byte[] head = Read(SocialConfig.HEADER_LENTH);
                byte[] payload = Read(BitConverter.ToInt32(head, 4));
                Read(SocialConfig.TAILER_LENTH);
                if (BitConverter.ToInt32(head, 8) == command)
                {
                    return payload;
                }
            }
        }

        byte[] Read(int count)
        {
            var bytes = new byte[count];
            for (int got = 0; got < count;)
            {
                int read = stream.Read(bytes, got, count - got);
                if (read == 0)
                {
                    throw new IOException("closed");
                }
                got += read;
            }
            return bytes;
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }

    [Fact]
    public void InviteLinksBefriendTheInviterAndJoinTheirRoom()
    {
        StartGame();
        // The social login's friend list has come.
        int lists = 0;
        SingletonMono<SocialClient>.Instance.AddListener(SocialFriend.CMD_FRIEND_LIST, data => lists++);
        FramesUntil(() => lists > 0);
        // The inviter, on another device, has a room and has asked the player to be friends.
        string token = Post(backend, "/login", "inviter", null, new JsonObject())["token"].GetValue<string>();
        JsonNode room = Post(backend, "/room/create", "inviter", token, new JsonObject { ["version"] = Backend.Instance.MultiplayerVersion, ["maxPlayer"] = 4, ["car"] = Scenes.Cars[0] });
        int inviterId = room["data"]["master"].GetValue<int>();
        string roomId = room["data"]["id"].GetValue<string>();
        using (var inviter = new Peer(socialPort, inviterId))
        {
            inviter.Send(SocialFriend.CMD_ADD_FRIEND, BitConverter.GetBytes(MyPlayer.Me.ID));

            // A link to the inviter (the native side hands over its parameters): the player asks
            // back, which makes them friends on both sides.
            CMPShareLoginReceive.Instance.OnLoginReceive("playerId=" + inviterId);
            FramesUntil(() => SocialFriend.Instance.IsMyFriend(inviterId));
            byte[] list = inviter.Next(SocialFriend.CMD_FRIEND_LIST);
            Assert.Equal(new[] { 0, 1, MyPlayer.Me.ID }, Enumerable.Range(0, 3).Select(i => BitConverter.ToInt32(list, i * 4)));

            // The player's own share button hands a link to the system's share sheet.
            CMPShareLoginReceive.Instance.OnSendShareMessage(roomId, "local");

            // A link to the inviter's room joins it.
            CMPShareLoginReceive.Instance.OnLoginReceive("playerId=" + inviterId + "&roomId=" + roomId + "&region=local");
            FramesUntil(() => GameRoom.CurrentRoom != null && GameRoom.CurrentRoom.ID == roomId && GameRoom.CurrentRoom.Players.Count == 2);
        }
    }

    [Fact]
    public void AFrameWithAWrongMarkerIsDroppedAndTheNextCommandsStillCome()
    {
        // The social server's end of the link is the test's own.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            StartGame(((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
            using TcpClient server = listener.AcceptTcpClient();
            var got = new List<int>();
            SingletonMono<SocialClient>.Instance.AddListener(0x1000ff, data => got.Add(BitConverter.ToInt32(data, 0)));
            byte[] frame(int head, int value) => new[] { head, 4, 0x1000ff, 1, 1, 0, value, 1280331075 }.SelectMany(BitConverter.GetBytes).ToArray();
            foreach (byte[] chunk in new[] { frame(1129140300, 1), frame(0, 2), frame(1129140300, 3) })
            {
                server.GetStream().Write(chunk);
                Thread.Sleep(200);
                Frames(2);
            }
            FramesUntil(() => got.Count == 2);
            Assert.Equal(new[] { 1, 3 }, got);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void AFriendRequestConfirmedInTheSocialNoticeReachesTheOtherPlayer()
    {
        StartGame();
        int otherId = Post(backend, "/login", "other", null, new JsonObject())["player"]["id"].GetValue<int>();
        using (var other = new Peer(socialPort, otherId))
        {
            // As a results row's add button opens it.
            bool? sent = null;
            SubMenuStateController.Instance.OpenSubMenu(SubMenuState.SOCIAL_NOTICE, b => sent = b, SocialNoticeType.AddFriend, otherId);
            GameObject notice = SubMenuStateController.Instance.subMenus.Find(m => m.state == SubMenuState.SOCIAL_NOTICE).subMenu;
            Assert.True(notice.activeSelf);
            notice.transform.Find("YesButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(sent);
            Assert.Equal(MyPlayer.Me.ID, BitConverter.ToInt32(other.Next(SocialFriend.CMD_ADD_FRIEND), 0));
        }
    }

    [Fact]
    public void TheFriendsLeaderboardShowsTheTimeTrialTracksTimesBestFirst()
    {
        StartGame();
        string track = LevelManager.Instance.GetSelectedLevel().SceneName;
        var friends = new SimpleJson.JsonObject();
        var names = new List<string>();
        foreach (double time in new[] { 70.5, 62.25, 80 })
        {
            string device = "friend" + time;
            JsonNode login = Post(backend, "/login", device, null, new JsonObject());
            Post(backend, "/highscores/post/" + track, device, login["token"].GetValue<string>(), new JsonObject { ["score"] = time, ["filter"] = Scenes.Cars[0] });
            names.Add(login["player"]["username"].GetValue<string>());
            friends[device] = device;
        }
        bool updated = false;
        Backend.Instance.UpdateFriends(friends, ok => updated = ok);
        FramesUntil(() => updated);

        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.TIME_TRIAL));
        MenuStateController.Instance.OpenMenu(MenuState.TIME_TRIAL);
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.LEADERBOARDS));
        UnityEngine.Object.FindObjectOfType<TimeTrialMenuController>().transform.Find("LeaderboardButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        FramesUntil(() => UnityEngine.Object.FindObjectsOfType<TopPlayerItem>().Length == 3);
        TopPlayerItem[] rows = UnityEngine.Object.FindObjectOfType<LeaderboardMenuController>().itemRoot.GetComponentsInChildren<TopPlayerItem>();
        Assert.Equal(new[] { names[1], names[0], names[2] }, rows.Select(r => r.name.text));
        Assert.Equal(new[] { 62.25f, 70.5f, 80f }.Select(t => t.HumanTime(true, false)), rows.Select(r => r.score.text));
    }

    [Fact]
    public void TheSignInCalendarComesAtLoginAndPaysEachDayOnce()
    {
        StartGame();
        FramesUntil(() => ActivityManager.Instance.GetActivityInfoByType<SignInActivity>(ActivityType.SignIn) != null);
        SignInActivity signIn = ActivityManager.Instance.GetActivityInfoByType<SignInActivity>(ActivityType.SignIn);
        Assert.Equal(7, signIn.dayRewardList.Count);
        Assert.True(signIn.canReward);
        Assert.Equal(0, signIn.currentDayIndex);
        int coins = EconomyHelper.Coins;

        // The day's reward claimed, then the calendar asked for again: the day is taken.
        var claims = new List<Backend.JsonResponse>();
        Backend.Instance.GetActivityReward(new object[] { signIn.id }, claims.Add);
        FramesUntil(() => claims.Count == 1);
        Assert.Equal(coins + signIn.dayRewardList[0].itemNum, EconomyHelper.Coins);
        ActivityManager.Instance.OnSendActivityDatasRequest(signIn.id);
        FramesUntil(() => ActivityManager.Instance.GetActivityInfoByType<SignInActivity>(ActivityType.SignIn) != signIn);
        signIn = ActivityManager.Instance.GetActivityInfoByType<SignInActivity>(ActivityType.SignIn);
        Assert.False(signIn.canReward);
        Assert.Equal(0, signIn.currentDayIndex);

        // A second claim the same day pays nothing.
        Backend.Instance.GetActivityReward(new object[] { signIn.id }, claims.Add);
        FramesUntil(() => claims.Count == 2);
        Assert.Equal(0, claims[1].json.GetInt("result", -1));
        Assert.Equal(coins + signIn.dayRewardList[0].itemNum, EconomyHelper.Coins);
    }

    [Fact]
    public void TheCupsSpecialOfferStaysUnpaidUntilTheStorePaysThenItsChestOpensTheRewards()
    {
        StartGame();
        FramesUntil(() => ActivityManager.Instance.GetActivityInfoByType<SpecialOfferActivity>(ActivityType.SpecialOffer) != null && MenuStateController.Instance.CanOpen(MenuState.REWARDS));
        SpecialOfferActivity offer = ActivityManager.Instance.GetActivityInfoByType<SpecialOfferActivity>(ActivityType.SpecialOffer);
        string product = offer.SpecialOfferInfo.productId;
        // The pack on offer is the one for the player's cup, open for the rest of the day.
        Assert.True(offer.IsMissSpecialOffer);
        Assert.Equal(ActivityStatus.Open, offer.ActivityStatus);
        Assert.InRange(offer.GetTimeSpan().TotalHours, 0, 24);
        var ends = new List<bool>();
        Action<UnityEngine.Purchasing.Product, bool> ended = (bought, paid) => ends.Add(paid);
        InappHelper.OnPurchase += ended;
        try
        {
            // The store takes no payment: the purchase ends unpaid and nothing is given.
            InappHelper.Instance.Purchase(product);
            Assert.Equal(new[] { false }, ends);

            // The store paid (the test's fake store): the server pays the pack, whose chest is
            // shown on the rewards menu, and the offer closes for the day.
            UnityEngine.Purchasing.StandardPurchasingModule.Instance().useFakeStoreAlways = true;
            InappHelper.Instance.Purchase(product);
            FramesUntil(() => ends.Count == 2 && MenuStateController.Instance.CurrentMenuState == MenuState.REWARDS);
            Assert.True(ends[1]);
            var chest = (SimpleJson.JsonObject)EconomyHelper.LatestResponse.GetArray("chests")[0];
            Assert.Equal(ChestHelper.SpecialOfferChest, chest.GetString("source"));
            Assert.Equal(Scenes.Cars.Length, chest.GetArray("chests").Count);
            FramesUntil(() => ActivityManager.Instance.GetActivityInfoByType<SpecialOfferActivity>(ActivityType.SpecialOffer).ActivityStatus == ActivityStatus.Finished);

            // Bought again the same day, the pack is not given again, and the player is told.
            int coins = EconomyHelper.Coins;
            InappHelper.Instance.Purchase(product);
            FramesUntil(() => ends.Count == 3 && PopupController.Instance.plainMessage.text == I2.Loc.ScriptLocalization.Get("PURCHASE_BONUS_STATUS0"));
            Assert.Equal(coins, EconomyHelper.Coins);
        }
        finally
        {
            UnityEngine.Purchasing.StandardPurchasingModule.Instance().useFakeStoreAlways = false;
            InappHelper.OnPurchase -= ended;
        }
    }

    [Fact]
    public void TheGamesEventsGoToAppsFlyerAndOnAnIPhoneInBatchesToTheServer()
    {
        var answers = new List<float>();
        Action<float> answered = seconds => answers.Add(seconds);
        VallaNex.Analytics.OnResponse += answered;
        Application.platform = RuntimePlatform.IPhonePlayer;
        TextWriter console = Console.Out;
        var log = new StringWriter();
        try
        {
            // The login and Play are recorded (AppsFlyer's SDK logs what it is given), and sent
            // to the server once the menu has waited its interval.
            Console.SetOut(TextWriter.Synchronized(log));
            StartGame();
            Console.SetOut(console);
            Assert.Contains("AppsFlyer event af_login: [login_source, GUEST]", log.ToString());
            Assert.Contains(VallaNex.Analytics.Instance.cache, e => ((SimpleJson.JsonObject)e).GetString("event_data") == "BackendLogin:Success");
            FramesUntil(() => answers.Count == 1, 0.25f);
            Assert.Empty(VallaNex.Analytics.Instance.cache);

            // Elsewhere the game's own analytics take nothing.
            Application.platform = RuntimePlatform.Android;
            AnalyticsManager.Instance.SendEvent("Progress:Test");
            Assert.Empty(VallaNex.Analytics.Instance.cache);
        }
        finally
        {
            Console.SetOut(console);
            Application.platform = RuntimePlatform.LinuxPlayer;
            VallaNex.Analytics.OnResponse -= answered;
        }
    }

    [Fact]
    public void ChatLinesReachTheOthersInTheChannelAndAFailedLinkIsTriedAgain()
    {
        // No chat server yet: the channel's link fails and is not left waiting.
        StartGame();
        ChatController chat = ChatController.Instance;
        chat.ConnectIfNeeded("1000");
        FramesUntil(() => !chat.IsConnectingToChannel("1000"));
        Assert.False(chat.CanChatInChannel("1000"));

        VallaNex.ChatClient.Instance.port = Servers.ChatServer.Start();
        using (var peer = new TcpClient("127.0.0.1", VallaNex.ChatClient.Instance.port))
        {
            peer.ReceiveTimeout = 5000;
            var lines = new StreamReader(peer.GetStream());
            var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };
            writer.WriteLine("{\"join\":\"1000\",\"user\":{\"username\":\"other\"}}");
            chat.ConnectIfNeeded("1000");
            FramesUntil(() => chat.CanChatInChannel("1000"));
            chat.SendChatMessage("1000", "hello");
            JsonNode line = JsonNode.Parse(lines.ReadLine());
            Assert.Equal("hello", line["message"].GetValue<string>());
            Assert.Equal(Profile.GetProfile().GetUsername(), line["user"]["username"].GetValue<string>());

            // Leaving the room (as the race does) closes its channel.
            VallaNex.ChatClient.Instance.LeaveRoom("1000");
            Assert.False(chat.CanChatInChannel("1000"));
        }
    }
}

public class CMPGDPRUtilsHelpTests : EngineTest
{
    [Fact]
    public void RefusalsAreStoredAndRefusingThePolicyQuits()
    {
        CMPGDPRUtilsHelp.setGDPRAgreedAdStayInformed(false);
        Assert.Equal(1, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 0));

        CMPGDPRUtilsHelp.onGDPRAgree("true");
        Assert.Equal(0, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 1));
        Assert.False(EngineHost.QuitRequested);

        CMPGDPRUtilsHelp.onGDPRAgree("0");
        Assert.Equal(1, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 0));
        Assert.True(EngineHost.QuitRequested);
    }
}
