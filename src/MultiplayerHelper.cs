/*
 * Connects the race game to online rooms and keeps local room and player state in step with the
 * server. Network work goes through two routes. One is a set of hook events (DisconnectFunc,
 * JoinRoomFunc and the other Func events) that handlers added elsewhere carry out; they call back
 * through the underscore methods, which update flags and raise the public events. The other is the
 * Backend calls for custom rooms, whose responses rebuild GameRoom.CurrentRoom and MyPlayer.Me
 * from the server's player list. A repeating poll keeps the room current until InitRoomRaceInfo
 * sets isConnectFight and opens the race socket; after that, room callbacks are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using SimpleJson;
using UnityEngine;
using U2Social;

public class MultiplayerHelper : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake. Static methods that start coroutines or call OnExitMethod reach the
	/// component through it.
	/// </summary>
	public static MultiplayerHelper Instance;

	public static event Action OnConnectionDropped;

	public static event Action OnDisconnected;

	public static event Action OnJoinedRoom;

	public static event Action OnJoinRoomFailed;

	public static event Action<string> OnRoomsUpdated;

	public static event Action<MyPlayer> OnPlayerConnected;

	public static event Action<MyPlayer> OnPlayerDisconnected;

	public static event Action OnKickedFromRoom;

	public static event Action<MyPlayer> OnMasterChanged;

	public static event Action<int> OnPingUpdated;

	public static event Action<bool, int> OnJoinCustomLobby;

	public static event Action OnRefreshCustomRaceController;

	/// <summary>
	/// Hook events from here to JoinRoomFunc, GetRoomListFunc and the two metadata hooks are
	/// invoked as commands, not raised as notifications, and their handlers must be attached before
	/// the matching method runs.
	/// </summary>
	public static event Action DisconnectFunc;

	public static event Action<string, int> JoinRoomFunc;

	public static event Action GetRoomListFunc;

	public static event Action UpdatePlayerMetadataFunc;

	public static event Action UpdateRoomMetadataFunc;

	public static bool IsConnected { get; private set; }

	public static bool IsJoiningRoom { get; private set; }

	/// <summary>
	/// Set true by refreshRoomInfo even when the response failed. Set false by ExitRoom and
	/// OnResetState. The room poll drops responses while it is false.
	/// </summary>
	public static bool IsJoinedRoom { get; set; }

	/// <summary>
	/// JoinRoom creates CurrentRoom before the join finishes, so this stays false until
	/// _OnJoinedRoom sets IsConnected.
	/// </summary>
	public static bool IsInRoom
	{
		get
		{
			return IsConnected && GameRoom.CurrentRoom != null;
		}
	}

	/// <summary>
	/// True only when the client is in a room, matchmaking has found a match, and the room holds at
	/// least as many players as the matchmaking list. For example, 3 room players against a list of
	/// 4 gives false.
	/// </summary>
	public static bool AllPlayersConnected
	{
		get
		{
			if (!MultiplayerHelper.IsInRoom)
			{
				return false;
			}
			if (!MatchmakingHelper.Instance.MatchFound)
			{
				return false;
			}
			if (GameRoom.CurrentRoom == null)
			{
				return false;
			}
			if (GameRoom.CurrentRoom.Players.Count < MatchmakingHelper.Instance.PlayerList.Count)
			{
				return false;
			}
			if (!MultiplayerHelper.IsInRoom)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Setting the ping also records it through _OnPingUpdated and raises OnPingUpdated.
	/// </summary>
	public static int Ping
	{
		get
		{
			return MultiplayerHelper._ping;
		}
		set
		{
			MultiplayerHelper._ping = value;
			MultiplayerHelper._OnPingUpdated(value);
		}
	}

	/// <summary>
	/// Moves the last server time forward by the real time since it arrived. For example, setting
	/// 1000 at realtimeSinceStartup 50 makes a read at 53.5 return 1003.5. It uses decimal, so
	/// adding whole seconds does not lose float precision.
	/// </summary>
	public static decimal ServerTime
	{
		get
		{
			return MultiplayerHelper.serverTime + (decimal)Time.realtimeSinceStartup - MultiplayerHelper.serverTimeReceived;
		}
		set
		{
			MultiplayerHelper.serverTime = value;
			MultiplayerHelper.serverTimeReceived = (decimal)Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Throws if read before any instance has run Awake, because it goes through Instance.
	/// </summary>
	public static float MetadataSyncRate
	{
		get
		{
			return MultiplayerHelper.Instance.metadataSyncRate;
		}
	}

	/// <summary>
	/// Only the first instance becomes Instance and subscribes to race, garage, rank and lobby
	/// events. Later instances stay passive.
	/// </summary>
	private void Awake()
	{
		if (MultiplayerHelper.Instance == null)
		{
			MultiplayerHelper.Instance = this;
			Race.OnCountdownStart += MultiplayerHelper.OnCountdownStart;
			Race.OnPlayerFinished += MultiplayerHelper.OnPlayerFinished;
			Race.OnRaceEnd += this.OnRaceEnd;
			Race.OnResetGame += this.OnRaceReset;
			GarageController.OnGarageClosed += this.OnGarageClosed;
			RankSystem.OnRankUpdate += this.OnRankUpdate;
			MultiplayerHelper.OnJoinCustomLobby += this.JoinCustomLobby;
		}
	}

	/// <summary>
	/// Any rank change, whatever its delta, drops the current connection.
	/// </summary>
	private void OnRankUpdate(int deltaRank)
	{
		MultiplayerHelper.Disconnect();
	}

	/// <summary>
	/// Clears a kick left over from a previous run, so _OnDisconnected works again after the
	/// component is re-enabled.
	/// </summary>
	private void OnEnable()
	{
		MultiplayerHelper.isKicked = false;
	}

	/// <summary>
	/// Resets the lap total time of each player's car in the current room. It assumes a room exists
	/// when the game resets.
	/// </summary>
	private void OnRaceReset()
	{
		foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
		{
			if (myPlayer.Car != null)
			{
				myPlayer.Car.lapCheck.TotalTime = 0f;
			}
		}
	}

	private void OnDestroy()
	{
		// A passive instance subscribed nothing, so it removes nothing of the first one's.
		if (MultiplayerHelper.Instance != this)
		{
			return;
		}
		Race.OnCountdownStart -= MultiplayerHelper.OnCountdownStart;
		Race.OnPlayerFinished -= MultiplayerHelper.OnPlayerFinished;
		Race.OnRaceEnd -= this.OnRaceEnd;
		Race.OnResetGame -= this.OnRaceReset;
		GarageController.OnGarageClosed -= this.OnGarageClosed;
		RankSystem.OnRankUpdate -= this.OnRankUpdate;
		MultiplayerHelper.OnJoinCustomLobby -= this.JoinCustomLobby;
	}

	/// <summary>
	/// Skips all kick handling and metadata sync while not in a room.
	/// </summary>
	private void Update()
	{
		if (!MultiplayerHelper.IsInRoom)
		{
			return;
		}
		// In the main menu a kick fully disconnects. isKicked is cleared first so that
		// _OnDisconnected, called from Disconnect, does not return early and can reset state.
		if (Utils.IsMainMenu(null) && GameRoom.CurrentRoom.IsPlayerKicked(MyPlayer.Me))
		{
			MultiplayerHelper.isKicked = false;
			if (MultiplayerHelper.OnKickedFromRoom != null)
			{
				MultiplayerHelper.OnKickedFromRoom();
			}
			MultiplayerHelper.Disconnect();
		}
		else if (GameRoom.CurrentRoom.IsPlayerKicked(MyPlayer.Me) && !MultiplayerHelper.isKicked)
		{
			MultiplayerHelper.isKicked = true;
			MultiplayerHelper.DisconnectFunc();
		}
		// Accumulates frame time and keeps the remainder after each sync. For example, with rate
		// 1, a timer of 0.98 plus a 0.05 frame gives 1.03, so it syncs and carries 0.03. At most
		// one sync happens per frame.
		this.metadataTimer += Time.deltaTime;
		if (this.metadataTimer >= this.metadataSyncRate)
		{
			this.metadataTimer -= this.metadataSyncRate;
			// In the main menu the local metadata is pushed on every tick. Elsewhere it is pushed
			// only when it has changed.
			if (Utils.IsMainMenu(null) || MyPlayer.Me.HasChanged)
			{
				MyPlayer.Me.UpdateMetadata();
			}
			if (MyPlayer.Me.IsMaster)
			{
				// The master makes sure the room is initialised before it pushes room metadata.
				if (!GameRoom.CurrentRoom.IsInited())
				{
					GameRoom.CurrentRoom.InitRoom();
				}
				if (Utils.IsMainMenu(null) || GameRoom.CurrentRoom.HasChanged)
				{
					GameRoom.CurrentRoom.UpdateMetadata();
				}
			}
		}
	}

	/// <summary>
	/// Clamps negative total times of local players to zero when the race ends.
	/// </summary>
	private void OnRaceEnd()
	{
		foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
		{
			if (myPlayer.IsLocal && myPlayer.TotalTime < 0f)
			{
				myPlayer.TotalTime = 0f;
			}
		}
	}

	private void OnGarageClosed()
	{
		MyPlayer.Me.SetBasicMetadata();
	}

	/// <summary>
	/// Each countdown start wipes the per-race metadata, so results from a previous race do not
	/// carry over.
	/// </summary>
	private static void OnCountdownStart(float time)
	{
		MultiplayerHelper.ClearMetadata();
	}

	/// <summary>
	/// Stores the finish time on the local player or bot. Only the player who is Me and in a room
	/// reports the finish onward. A finish from a non-local car is only logged.
	/// </summary>
	private static void OnPlayerFinished(ArcadeCarController car, float time)
	{
		if (car.player.IsLocal)
		{
			car.player.TotalTime = time;
			if (MultiplayerHelper.IsInRoom && car.player.IsMe)
			{
				CheetahImplementation.Instance.handlePlayerFinish(false, time, null);
			}
		}
		else
		{
			Debug.LogError("Player not local: " + car.name);
		}
	}

	/// <summary>
	/// With a room, clears every local player's metadata, drops results if this client is master,
	/// and empties the disconnected list. Without a room it clears only MyPlayer.Me.
	/// </summary>
	public static void ClearMetadata()
	{
		Debug.Log("Clear metadata");
		if (GameRoom.CurrentRoom != null)
		{
			foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
			{
				if (myPlayer.IsLocal)
				{
					Debug.Log("Clear metadata for " + myPlayer.ToString());
					myPlayer.ClearMetadata();
				}
			}
			if (MyPlayer.Me.IsMaster)
			{
				GameRoom.CurrentRoom.Results = null;
			}
			GameRoom.CurrentRoom.DisconnectedPlayers.Clear();
		}
		else
		{
			MyPlayer.Me.ClearMetadata();
		}
	}

	/// <summary>
	/// Runs the transport disconnect hook first, then the local reset and notification in
	/// _OnDisconnected.
	/// </summary>
	public static void Disconnect()
	{
		MultiplayerHelper.DisconnectFunc();
		MultiplayerHelper._OnDisconnected();
	}

	/// <summary>
	/// iRoomType 2 is the custom lobby case. Only that case reports the rejection codes -1001
	/// (already in a room) and -1002 (already joining) through OnJoinCustomLobby.
	/// </summary>
	public static void JoinRoom(string region, string room, int iRoomType = 2, int keyType = 6)
	{
		if (MultiplayerHelper.IsInRoom)
		{
			Debug.LogError("Cannot join room, already in room");
			if (iRoomType == 2 && MultiplayerHelper.OnJoinCustomLobby != null)
			{
				MultiplayerHelper.OnJoinCustomLobby(false, -1001);
			}
			return;
		}
		if (MultiplayerHelper.IsJoiningRoom)
		{
			Debug.LogError("Cannot join room, already joining room");
			if (iRoomType == 2 && MultiplayerHelper.OnJoinCustomLobby != null)
			{
				MultiplayerHelper.OnJoinCustomLobby(false, -1002);
			}
			return;
		}
		// IsJoiningRoom stays true until _OnJoinedRoom, _OnJoinRoomFailed (through Reset) or a
		// room response clears it, which blocks overlapping joins.
		MultiplayerHelper.CurrentRegion = region;
		MultiplayerHelper.IsJoiningRoom = true;
		MultiplayerHelper.pingHistory.Clear();
		MultiplayerHelper.JoinRoomType = iRoomType;
		GameRoom.CurrentRoom = new GameRoom(room);
		// keyType 7 forces an 8-player room and also writes 8 into the custom race max players
		// setting.
		if (keyType == 7)
		{
			SettingsManager.Instance.Find("customRaceMaxPlayers").SetValue(8);
			GameRoom.CurrentRoom.MaxPlayers = 8;
		}
		MultiplayerHelper.JoinRoomFunc(room, keyType);
	}

	public static void GetRoomList()
	{
		MultiplayerHelper.GetRoomListFunc();
	}

	/// <summary>
	/// Only the master may kick, and only while in a room. Anyone else gets a logged error and
	/// nothing else happens.
	/// </summary>
	public static void KickPlayer(MyPlayer player)
	{
		if (!MultiplayerHelper.IsInRoom)
		{
			Debug.LogError("Cannot kick player, not in room");
			return;
		}
		if (!MyPlayer.Me.IsMaster)
		{
			Debug.LogError("Cannot kick player, not master");
			return;
		}
		GameRoom.CurrentRoom.KickPlayer(player);
	}

	public static void UpdatePlayerMetadata()
	{
		if (!MultiplayerHelper.IsInRoom)
		{
			return;
		}
		MultiplayerHelper.UpdatePlayerMetadataFunc();
	}

	/// <summary>
	/// Room metadata is pushed only by the master. Anyone else gets a logged error.
	/// </summary>
	public static void UpdateRoomMetadata()
	{
		if (!MultiplayerHelper.IsInRoom)
		{
			return;
		}
		if (MyPlayer.Me.IsMaster)
		{
			MultiplayerHelper.UpdateRoomMetadataFunc();
		}
		else
		{
			Debug.LogError("Cannot update room metadata because not master");
		}
	}

	/// <summary>
	/// Clears the connection flags and the room list. It does not touch CurrentRoom or isKicked.
	/// </summary>
	private static void Reset()
	{
        Debug.Log("mp multiplayer reset is connect = false");
		MultiplayerHelper.IsConnected = false;
		MultiplayerHelper.IsJoiningRoom = false;
		MultiplayerHelper.Rooms.Clear();
	}

	public static void _OnConnectionDropped()
	{
		Debug.Log("MultiplayerHelper._OnConnectionDropped");
		if (MultiplayerHelper.OnConnectionDropped != null)
		{
			MultiplayerHelper.OnConnectionDropped();
		}
	}

	/// <summary>
	/// IsConnected is read before Reset clears it, so OnDisconnected is raised only on a real
	/// transition from connected. A second disconnect in a row stays silent.
	/// </summary>
	public static void _OnDisconnected()
	{
		Debug.Log("MultiplayerHelper._OnDisconnected");
		if (MultiplayerHelper.isKicked)
		{
			return;
		}
		bool isConnected = MultiplayerHelper.IsConnected;
		// The social state changes only outside the game scene.
		if (!Utils.IsGameScene(null))
		{
			SocialPlayer.Instance.ActState = ActState.危险区;
		}
		MultiplayerHelper.Reset();
		if (isConnected && MultiplayerHelper.OnDisconnected != null)
		{
			MultiplayerHelper.OnDisconnected();
		}
	}

	public static void _OnJoinCustomLobby(bool suc, int code)
	{
		if (MultiplayerHelper.OnJoinCustomLobby != null)
		{
			MultiplayerHelper.OnJoinCustomLobby(suc, code);
		}
	}

	/// <summary>
	/// A failed join clears the joining flag through Reset before listeners hear about it, so they
	/// can retry at once.
	/// </summary>
	public static void _OnJoinRoomFailed()
	{
		Debug.Log("MultiplayerHelper._OnJoinRoomFailed");
		MultiplayerHelper.Reset();
		SocialPlayer.Instance.ActState = ActState.危险区;
		if (MultiplayerHelper.OnJoinRoomFailed != null)
		{
			MultiplayerHelper.OnJoinRoomFailed();
		}
	}

	/// <summary>
	/// The social state is left as it is for JoinRoomType 1, the race connection type set by the
	/// Init methods.
	/// </summary>
	public static void _OnJoinedRoom()
	{
		Debug.Log("MultiplayerHelper._OnJoinedRoom");
		MultiplayerHelper.IsConnected = true;
		MultiplayerHelper.IsJoiningRoom = false;
		if (MultiplayerHelper.JoinRoomType != 1)
		{
			SocialPlayer.Instance.ActState = ActState.休闲对战;
		}
		if (MultiplayerHelper.OnJoinedRoom != null)
		{
			MultiplayerHelper.OnJoinedRoom();
		}
	}

	public static void _OnRoomsUpdated(string region)
	{
		if (MultiplayerHelper.OnRoomsUpdated != null)
		{
			MultiplayerHelper.OnRoomsUpdated(region);
		}
	}

	/// <summary>
	/// A player whose ID is already present is logged and ignored, and no event is raised.
	/// Otherwise the player leaves the disconnected list and joins Players.
	/// </summary>
	public static void _OnPlayerConnected(MyPlayer player)
	{
		foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
		{
			if (myPlayer.ID == player.ID)
			{
				Debug.LogError("Player joined, but already in room! " + player.ToString());
				return;
			}
		}
		GameRoom.CurrentRoom.RemovePlayerInDisConnected(player.ID);
		GameRoom.CurrentRoom.Players.Add(player);
		// When the player who joined is Me, its basic metadata is set. If it is also master, the
		// room is initialised before the metadata push in UpdateData.
		if (player.IsMe)
		{
			player.SetBasicMetadata();
			if (player.IsMaster)
			{
				GameRoom.CurrentRoom.InitRoom();
			}
		}
		// The car is shown again only while the race has not finished.
		if (player.Car != null && Race.Instance.RaceState != Race.State.FINISHED)
		{
			player.Car.gameObject.SetActive(true);
		}
		MultiplayerHelper.UpdateData();
		if (MultiplayerHelper.OnPlayerConnected != null)
		{
			MultiplayerHelper.OnPlayerConnected(player);
		}
	}

	/// <summary>
	/// Pushes bot metadata, then room metadata (master only), then the local player's metadata.
	/// </summary>
	private static void UpdateData()
	{
		MyPlayer.UpdateBotMetadata();
		if (MyPlayer.Me.IsMaster)
		{
			GameRoom.CurrentRoom.UpdateMetadata();
		}
		MyPlayer.Me.UpdateMetadata();
	}

	/// <summary>
	/// Moves the player from Players to DisconnectedPlayers and marks it disconnected. Its car is
	/// hidden unless the race has finished.
	/// </summary>
	public static void _OnPlayerDisconnected(MyPlayer player)
	{
		GameRoom.CurrentRoom.RemovePlayer(player.ID);
		GameRoom.CurrentRoom.DisconnectedPlayers.Add(player);
		player.IsConnected = false;
		if (player.Car != null && Race.Instance.RaceState != Race.State.FINISHED)
		{
			player.Car.gameObject.SetActive(false);
		}
		if (MyPlayer.Me.IsMaster)
		{
			GameRoom.CurrentRoom.UpdateMetadata();
		}
		if (MultiplayerHelper.OnPlayerDisconnected != null)
		{
			MultiplayerHelper.OnPlayerDisconnected(player);
		}
	}

	/// <summary>
	/// Only the master drives bots. A new master elsewhere makes this client stop its bots, and
	/// becoming master makes it take them over.
	/// </summary>
	public static void _OnMasterSwitched(MyPlayer newMaster)
	{
		GameRoom.CurrentRoom.MasterClient = newMaster;
		if (!newMaster.IsMe)
		{
			MultiplayerHelper.DisableBots();
		}
		else
		{
			MultiplayerHelper.EnableBots();
		}
		MyPlayer.UpdateBotMetadata();
		if (MultiplayerHelper.OnMasterChanged != null)
		{
			MultiplayerHelper.OnMasterChanged(newMaster);
		}
	}

	/// <summary>
	/// Each bot resumes with the difficulty stored in its metadata, defaulting to 0.
	/// </summary>
	private static void EnableBots()
	{
		if (GameRoom.CurrentRoom == null)
		{
			return;
		}
		foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
		{
			if (!(myPlayer.Car == null) && myPlayer.IsMultiplayerBot)
			{
				myPlayer.Car.ActivateBot(myPlayer.Metadata.GetFloat("difficulty", 0f));
				// A bot taken over mid-race, once past lap 1 or with the race timer above 3
				// seconds, may miss its next checkpoint.
				if (Race.Instance.RaceState == Race.State.STARTED && (myPlayer.Car.lapCheck.CurrentLap > 1 || Race.Instance.Timer > 3f))
				{
					myPlayer.Car.lapCheck.allowNextMissedCheckpoint = true;
					Debug.Log("Set allow next checkpoint miss to " + myPlayer.Username);
				}
				// While WAITING, bots copy the local player's ready state so the new master does
				// not hold the race back.
				if (Race.Instance.RaceState == Race.State.WAITING && MyPlayer.Me.IsReadyToRace)
				{
					myPlayer.IsReadyToRace = true;
				}
			}
		}
		// The bots go into the local player's data, so the new master sends their state along with
		// its own.
		MyPlayer.Me.IncludePlayersInData = GameRoom.CurrentRoom.GetMultiplayerBots();
	}

	/// <summary>
	/// Stops every bot car and empties the local list of included players, so this client stops
	/// sending bot state.
	/// </summary>
	private static void DisableBots()
	{
		foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
		{
			if (!(myPlayer.Car == null) && myPlayer.IsMultiplayerBot)
			{
				myPlayer.Car.DisableBot();
			}
		}
		MyPlayer.Me.IncludePlayersInData.Clear();
	}

	/// <summary>
	/// Stores at most one ping per second for the average. lastPingTime starts at 0, so updates at
	/// 1.2, 1.8 and 2.3 seconds store only 1.2 and 2.3.
	/// </summary>
	public static void _OnPingUpdated(int ping)
	{
		float elapsed = Time.realtimeSinceStartup - MultiplayerHelper.lastPingTime;
		if (elapsed >= 1f)
		{
			MultiplayerHelper.pingHistory.Add(ping);
			MultiplayerHelper.lastPingTime = Time.realtimeSinceStartup;
		}
		if (MultiplayerHelper.OnPingUpdated != null)
		{
			MultiplayerHelper.OnPingUpdated(ping);
		}
	}

	/// <summary>
	/// Rebuilds Players from the non-bot entries. Each one's included-player list is cleared, so no
	/// one keeps sending removed bots, and the master's bot metadata is then refreshed.
	/// </summary>
	public static void RemoveBots()
	{
		if (GameRoom.CurrentRoom == null)
		{
			return;
		}
		List<MyPlayer> list = new List<MyPlayer>();
		foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
		{
			if (!myPlayer.IsMultiplayerBot)
			{
				myPlayer.IncludePlayersInData.Clear();
				list.Add(myPlayer);
			}
		}
		GameRoom.CurrentRoom.Players = list;
		MyPlayer.UpdateMasterBotMetadata();
	}

	/// <summary>
	/// Fills the empty seats. For example, MaxPlayers 8 with 3 players creates 5 bots with IDs 100
	/// to 500, named with the localised BOT prefix and #1 to #5.
	/// </summary>
	public static void CreateCustomRaceBots()
	{
		int botCount = GameRoom.CurrentRoom.MaxPlayers - GameRoom.CurrentRoom.Players.Count;
		if (botCount > 0)
		{
			CustomConsole.Log("Creating " + botCount + " multiplayer bots.", false);
			for (int i = 1; i <= botCount; i++)
			{
				GameRoom.CurrentRoom.Players.Add(MyPlayer.CreateMultiplayerBot(i * 100, ScriptLocalization.Get("BOT") + " #" + i));
			}
			MyPlayer.UpdateMasterBotMetadata();
		}
	}

	/// <summary>
	/// Each definition gives the car, name, rank, difficulty and track. A missing id defaults to
	/// (index + 1) × -10, so the third bot gets -30.
	/// </summary>
	public static void CreateRacingLeagueBots(JsonArray botDefinitions)
	{
		CustomConsole.Log("Creating " + botDefinitions.Count + " multiplayer bots.", false);
		for (int i = 0; i < botDefinitions.Count; i++)
		{
			JsonObject jsonObject = (JsonObject)botDefinitions[i];
			StoredCar storedCar = CarManager.Instance.FindCar(jsonObject.GetString("car", CarManager.startingCar));
			GameRoom.CurrentRoom.Players.Add(MyPlayer.CreateMultiplayerBot(jsonObject.GetInt("id", (i + 1) * -10), jsonObject.GetString("username", "Player"), jsonObject.GetInt("rank", 0), storedCar, jsonObject.GetFloat("difficulty", 1f), jsonObject.GetJson("track")));
		}
		MyPlayer.UpdateMasterBotMetadata();
	}

	/// <summary>
	/// Maps each online bot's ID as a string to its total time. Clients that are not master get an
	/// empty object.
	/// </summary>
	public static JsonObject GetMultiplayerBotScores()
	{
		JsonObject jsonObject = new JsonObject();
		if (MyPlayer.Me.IsMaster)
		{
			foreach (MyPlayer myPlayer in GameRoom.CurrentRoom.Players)
			{
				if (myPlayer.PlayerType == MyPlayer.Type.ONLINE_BOT)
				{
					jsonObject[myPlayer.ID.ToString()] = myPlayer.TotalTime;
				}
			}
		}
		return jsonObject;
	}

	/// <summary>
	/// Averages only the ping samples taken since the last join or race connection, because those
	/// steps clear the history.
	/// </summary>
	public static Stats GetAveragePingMs()
	{
		Stats stats = new Stats();
		foreach (int value in MultiplayerHelper.pingHistory)
		{
			stats.AddValue(value);
		}
		return stats.Calculate();
	}

	/// <summary>
	/// Handler for OnJoinCustomLobby. Success opens the custom race lobby. Failure closes the popup
	/// and shows a reason chosen by code, with JOIN_ROOM_FAILED for codes not in the list. The two
	/// local codes pass their English message as the lookup key.
	/// </summary>
	private void JoinCustomLobby(bool suc, int code)
	{
		PopupController.Instance.Hide();
		if (suc)
		{
			MenuStateController.Instance.OpenMenu(MenuState.CUSTOMRACE_LOBBY);
			return;
		}
		string text = "JOIN_ROOM_FAILED";
		switch (code)
		{
		case -7:
			text = "CANNOT_JOIN_ROOM_REASON8";
			break;
		case -4:
			text = "CANNOT_JOIN_ROOM_REASON6";
			break;
		case -3:
			text = "CANNOT_JOIN_ROOM_REASON4";
			break;
		case -1:
			text = "CANNOT_JOIN_ROOM_REASON7";
			break;
		case -1002:
			text = "Cannot join room, already joining room";
			break;
		case -1001:
			text = "Cannot join room, already in room";
			break;
		case -8:
			text = "CANNOT_JOIN_ROOM_REASON5";
			break;
		}
		PopupController.Instance.ShowPlainText(ScriptLocalization.Get("CANNOT_JOIN_ROOM_TITLE"), ScriptLocalization.Get(text), null, true, true);
	}

	/// <summary>
	/// Polls refreshRoomState first after 1.5 seconds, then at the refresh rate that the SDK
	/// utility class returns.
	/// </summary>
	public void startRoomInvoke()
	{
		base.InvokeRepeating("refreshRoomState", 1.5f, PriviFenSDKUtils.Instance.getRoomRefreshRate());
	}

	public void cancelRoomInvoke()
	{
		base.CancelInvoke("refreshRoomState");
	}

	/// <summary>
	/// Target of the repeating poll. It needs a current room to ask about.
	/// </summary>
	public void refreshRoomState()
	{
		if (GameRoom.CurrentRoom != null)
		{
			MultiplayerHelper.refreshRoomState(GameRoom.CurrentRoom.ID);
		}
	}

	public static void GetRoomList(string version, string region, Action<Backend.JsonResponse> callback)
	{
		Backend.Instance.GetRoomList(version, region, callback);
	}

	/// <summary>
	/// The request takes the room settings from the saved settings, the selected car, skin and
	/// upgrades, and the selected level. iRoomType 2 shows a waiting popup until refreshRoomInfo
	/// handles the response.
	/// </summary>
	public static void CreateRoom(int iRoomType = 2)
	{
		MultiplayerHelper.Disconnect();
		if (MultiplayerHelper.IsInRoom)
		{
			Debug.LogError("Cannot join room, already in room");
			if (MultiplayerHelper.OnJoinCustomLobby != null)
			{
				MultiplayerHelper.OnJoinCustomLobby(false, -1001);
			}
			return;
		}
		if (MultiplayerHelper.IsJoiningRoom)
		{
			Debug.LogError("Cannot join room, already joining room");
			if (MultiplayerHelper.OnJoinCustomLobby != null)
			{
				MultiplayerHelper.OnJoinCustomLobby(false, -1002);
			}
			return;
		}
		MultiplayerHelper.IsJoiningRoom = true;
		MultiplayerHelper.isConnectFight = false;
		MultiplayerHelper.pingHistory.Clear();
		MultiplayerHelper.JoinRoomType = iRoomType;
		JsonObject jsonObject = new JsonObject();
		jsonObject["version"] = Backend.Instance.MultiplayerVersion;
		jsonObject["roomName"] = MyPlayer.Me.Username + "'s room";
		// The password comes from cloud prefs, where JoinCustomRoom last stored it. An empty map string
		// requests a random level.
		jsonObject["password"] = CloudPlayerPrefs.Instance.GetString("roomPassword", string.Empty).ToString();
		jsonObject["maxPlayer"] = SettingsManager.GetInt("customRaceMaxPlayers");
		jsonObject["turns"] = SettingsManager.GetInt("customRaceLapCount");
		jsonObject["car"] = CarManager.Instance.GetSelectedCar().prefabName;
		jsonObject["skin"] = CarManager.Instance.GetSelectedCar().GetSelectedSkin().uniqueID;
		jsonObject["upgrades"] = Convert.ToBase64String(CarManager.Instance.GetUpgrades(CarManager.Instance.GetSelectedCar().prefabName).Serialize());
		if (LevelManager.Instance.IsSelectedLevelRandom)
		{
			jsonObject["map"] = string.Empty;
		}
		else
		{
			jsonObject["map"] = LevelManager.Instance.GetSelectedLevel().SceneName;
		}
		jsonObject["region"] = MultiplayerHelper.CurrentRegion;
		Debug.Log("mp create room, region =" + MultiplayerHelper.CurrentRegion);
		if (iRoomType == 2)
		{
			PopupController.Instance.ShowWaitForServer(ScriptLocalization.Get("LOADING"), ScriptLocalization.Get("WAITING_FOR_SERVER"), null);
		}
		Backend.Instance.CreateRoom(jsonObject, delegate(Backend.JsonResponse response)
		{
			Debug.Log("mp mp response =" + response.ToString());
			MultiplayerHelper.refreshRoomInfo(response, string.Empty, string.Empty);
		});
	}

	/// <summary>
	/// Asks the server to place the player in any open room in CurrentRegion, sending only the
	/// version and the car setup.
	/// </summary>
	public static void quickEnterRoom()
	{
		MultiplayerHelper.Disconnect();
		if (MultiplayerHelper.IsInRoom)
		{
			Debug.LogError("Cannot join room, already in room");
			if (MultiplayerHelper.OnJoinCustomLobby != null)
			{
				MultiplayerHelper.OnJoinCustomLobby(false, -1001);
			}
			return;
		}
		if (MultiplayerHelper.IsJoiningRoom)
		{
			Debug.LogError("Cannot join room, already joining room");
			if (MultiplayerHelper.OnJoinCustomLobby != null)
			{
				MultiplayerHelper.OnJoinCustomLobby(false, -1002);
			}
			return;
		}
		MultiplayerHelper.IsJoiningRoom = true;
		MultiplayerHelper.IsConnected = false;
		JsonObject jsonObject = new JsonObject();
		jsonObject["version"] = Backend.Instance.MultiplayerVersion;
		jsonObject["region"] = MultiplayerHelper.CurrentRegion;
		jsonObject["car"] = CarManager.Instance.GetSelectedCar().prefabName;
		jsonObject["skin"] = CarManager.Instance.GetSelectedCar().GetSelectedSkin().uniqueID;
		jsonObject["upgrades"] = Convert.ToBase64String(CarManager.Instance.GetUpgrades(CarManager.Instance.GetSelectedCar().prefabName).Serialize());
		Debug.Log("mp quickEnterRoom room =" + jsonObject.ToString());
		MultiplayerHelper.pingHistory.Clear();
		Backend.Instance.QuickEnterRoom(jsonObject, delegate(Backend.JsonResponse response)
		{
			Debug.Log("mp quickEnterRoom response =" + response.ToString());
			MultiplayerHelper.refreshRoomInfo(response, string.Empty, string.Empty);
		});
	}

	/// <summary>
	/// Saves the password after every response, whether or not the join succeeded. CreateRoom and
	/// changeRoomState later read it back.
	/// </summary>
	public static void JoinCustomRoom(string room, string password = "")
	{
		MultiplayerHelper.Disconnect();
		MultiplayerHelper.IsJoiningRoom = true;
		MultiplayerHelper.JoinRoomType = 2;
		JsonObject jsonObject = new JsonObject();
		jsonObject["version"] = Backend.Instance.MultiplayerVersion;
		jsonObject["password"] = password;
		jsonObject["roomId"] = room;
		jsonObject["car"] = CarManager.Instance.GetSelectedCar().prefabName;
		jsonObject["skin"] = CarManager.Instance.GetSelectedCar().GetSelectedSkin().uniqueID;
		jsonObject["upgrades"] = Convert.ToBase64String(CarManager.Instance.GetUpgrades(CarManager.Instance.GetSelectedCar().prefabName).Serialize());
		MultiplayerHelper.isConnectFight = false;
		Debug.Log("mp JoinCustomRoom room =" + room);
		PopupController.Instance.ShowWaitForServer(ScriptLocalization.Get("LOADING"), ScriptLocalization.Get("WAITING_FOR_SERVER"), null);
		Backend.Instance.JoinRoom(jsonObject, delegate(Backend.JsonResponse response)
		{
			Debug.Log("mp JoinCustomRoom response =" + response.ToString());
			MultiplayerHelper.refreshRoomInfo(response, password, room);
			CloudPlayerPrefs.Instance.SetString("roomPassword", password);
		});
	}

	/// <summary>
	/// Same request as JoinCustomRoom, but without saving the password. When refreshRoomInfo
	/// reports failure, it restarts the wait that sends the player to the join menu.
	/// </summary>
	public static void JoinRoomFromFightEnd(string room, string password = "")
	{
		MultiplayerHelper.Disconnect();
		MultiplayerHelper.IsJoiningRoom = true;
		MultiplayerHelper.JoinRoomType = 2;
		JsonObject jsonObject = new JsonObject();
		jsonObject["version"] = Backend.Instance.MultiplayerVersion;
		jsonObject["password"] = password;
		jsonObject["roomId"] = room;
		jsonObject["car"] = CarManager.Instance.GetSelectedCar().prefabName;
		jsonObject["skin"] = CarManager.Instance.GetSelectedCar().GetSelectedSkin().uniqueID;
		jsonObject["upgrades"] = Convert.ToBase64String(CarManager.Instance.GetUpgrades(CarManager.Instance.GetSelectedCar().prefabName).Serialize());
		MultiplayerHelper.isConnectFight = false;
		Debug.Log("mp JoinRoomFromFightEnd room =" + room);
		PopupController.Instance.ShowWaitForServer(ScriptLocalization.Get("LOADING"), ScriptLocalization.Get("WAITING_FOR_SERVER"), null);
		Backend.Instance.JoinRoom(jsonObject, delegate(Backend.JsonResponse response)
		{
			Debug.Log("mp JoinRoomFromFightEnd response =" + response.ToString());
			if (!MultiplayerHelper.refreshRoomInfo(response, password, room))
			{
				if (MultiplayerHelper.Instance.waitExitRoom != null)
				{
					MultiplayerHelper.Instance.StopCoroutine(MultiplayerHelper.Instance.waitExitRoom);
				}
				MultiplayerHelper.Instance.StartCoroutine(MultiplayerHelper.Instance.waitExitRoom = MultiplayerHelper.Instance.WaitExitRoom());
			}
		});
	}

	/// <summary>
	/// Retries every 0.1 seconds until the join menu can be opened, then opens it if it is not
	/// already showing.
	/// </summary>
	private IEnumerator WaitExitRoom()
	{
		if (!MenuStateController.Instance.CanOpen(MenuState.JOIN_CREATE))
		{
			yield return new WaitForSeconds(0.1f);
			Instance.StopCoroutine(Instance.WaitExitRoom());
			if (MenuStateController.Instance.CurrentMenuState != MenuState.JOIN_CREATE)
			{
				Instance.StartCoroutine(Instance.waitExitRoom = Instance.WaitExitRoom());
			}
		}
		else if (MenuStateController.Instance.CurrentMenuState != MenuState.JOIN_CREATE)
		{
			MenuStateController.Instance.OpenMenu(MenuState.JOIN_CREATE);
		}
	}

	/// <summary>
	/// Clears the room flags, stops the poll and any pending menu wait, and tells the server the
	/// player has left. The server's reply is ignored.
	/// </summary>
	public static void ExitRoom(string room)
	{
		MultiplayerHelper.IsJoinedRoom = false;
		MultiplayerHelper.isConnectFight = false;
		MultiplayerHelper.Instance.cancelRoomInvoke();
		MultiplayerHelper.IsConnected = false;
		MultiplayerHelper.IsJoiningRoom = false;
		if (MultiplayerHelper.Instance.waitExitRoom != null)
		{
			MultiplayerHelper.Instance.StopCoroutine(MultiplayerHelper.Instance.waitExitRoom);
		}
		SocialPlayer.Instance.ActState = ActState.危险区;
		Backend.Instance.ExitRoom(room, delegate(Backend.JsonResponse response)
		{
		});
	}

	/// <summary>
	/// Applies a create or join reply. It returns true when the room was entered or a password
	/// prompt took over, and false after OnExitMethod has handled a failure. The reply's success
	/// flag is read from the key "successs".
	/// </summary>
	private static bool refreshRoomInfo(Backend.JsonResponse response, string password = "", string room = "")
	{
		MultiplayerHelper.IsJoinedRoom = true;
		MultiplayerHelper.IsJoiningRoom = false;
		if (!response.success)
		{
			MultiplayerHelper.Instance.OnExitMethod(-1);
			return false;
		}
		if (response.json.GetInt("successs", 0) == 1)
		{
			// On success the poll starts, CurrentRoom is rebuilt from the reply data, and each
			// listed player is updated. The master and the local player are found by their flags
			// and IDs.
			MultiplayerHelper.Instance.startRoomInvoke();
			GameRoom.CurrentRoom = new GameRoom(response.json.GetJson("data").GetString("id", string.Empty).ToString());
			GameRoom.CurrentRoom.SetMetadata(response.json.GetJson("data"));
			foreach (object obj in response.json.GetJson("data").GetArray("players"))
			{
				JsonObject userinfo = (JsonObject)obj;
				MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(userinfo.GetInt("playerId", 0), userinfo);
				if (myPlayer.PlayerIsMaster)
				{
					GameRoom.CurrentRoom.MasterClient = myPlayer;
				}
				if (myPlayer.ID == PlayerHelper.GetID)
				{
					MyPlayer.Me = myPlayer;
				}
			}
			MultiplayerHelper._OnJoinCustomLobby(true, 0);
			if (MultiplayerHelper.OnRefreshCustomRaceController != null)
			{
				MultiplayerHelper.OnRefreshCustomRaceController();
			}
			return true;
		}
		int reason = response.json.GetInt("reason", 0);
		// Reason 8 with no password asks for one and retries through JoinCustomRoom. If that retry
		// fails with reason 8 again, the password is not empty, so it falls through to
		// OnExitMethod(8).
		if (reason == 8 && password == string.Empty)
		{
			PopupController.Instance.ShowInput(ScriptLocalization.Get("ROOM_LOCKED"), ScriptLocalization.Get("ROOM_PASSWORD_ENTER"), delegate(bool ok)
			{
				if (ok)
				{
					MultiplayerHelper.JoinCustomRoom(room, PopupController.LastInput);
				}
			}, false);
			return true;
		}
		MultiplayerHelper.Instance.OnExitMethod(reason);
		return false;
	}

	/// <summary>
	/// Does nothing once the race connection has started. Otherwise it leaves any server room,
	/// returns to the join menu, disconnects, and shows the message for failcode; unknown codes
	/// show the raw number.
	/// </summary>
	public void OnExitMethod(int failcode)
	{
		if (MultiplayerHelper.isConnectFight)
		{
			return;
		}
		if (GameRoom.CurrentRoom != null)
		{
			MultiplayerHelper.ExitRoom(GameRoom.CurrentRoom.ID);
		}
		MenuStateController.Instance.OpenMenu(MenuState.JOIN_CREATE);
		MultiplayerHelper.Disconnect();
		string content = string.Empty;
		// -1 is used for failed requests and lost polls. The positive codes come from the server's
		// reason field or from the poll's state mapping.
		switch (failcode)
		{
		case -1:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_BAD_SIGNAL");
			break;
		case 1:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_KICKED_OUT");
			break;
		case 2:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_ROOM_FULL");
			break;
		case 3:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_ROOM_STARTED");
			break;
		case 4:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_ROOM_DISAPPEER");
			break;
		case 5:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_VERSION_FALSE");
			break;
		case 6:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_UNKNOWN_REASON");
			break;
		case 7:
			content = ScriptLocalization.Get("SOCIAL_SHAREING_ROOM_ALREADY");
			break;
		case 8:
			content = ScriptLocalization.Get("SOCIAL_PASSWORD_FALSE");
			break;
		default:
			content = "mp  errorcode =" + failcode;
			break;
		}
		MultiplayerHelper.Instance.OnError(ScriptLocalization.Get("FRIENDS_INFO"), content);
	}

	/// <summary>
	/// Opens the join menu again after showing the popup, so the player ends up on that menu even
	/// when the caller opened it first.
	/// </summary>
	private void OnError(string title, string content)
	{
		PopupController.Instance.ShowPlainText(title, content, null, true, true);
		MenuStateController.Instance.OpenMenu(MenuState.JOIN_CREATE);
	}

	/// <summary>
	/// Clears the same flags as ExitRoom and stops the poll, without telling the server or changing
	/// the social state.
	/// </summary>
	public static void OnResetState()
	{
		MultiplayerHelper.IsJoinedRoom = false;
		MultiplayerHelper.isConnectFight = false;
		MultiplayerHelper.Instance.cancelRoomInvoke();
        Debug.Log("mp OnResetState IsConnected = false");
		MultiplayerHelper.IsConnected = false;
		MultiplayerHelper.IsJoiningRoom = false;
	}

	/// <summary>
	/// Shows the waiting popup only if the start reply has not come back within one second. The
	/// reply hides the popup again.
	/// </summary>
	private IEnumerator WaitTimeStart()
	{
		yield return new WaitForSeconds(1f);
		if (!MultiplayerHelper._receiveStart)
		{
			PopupController.Instance.ShowWaitForServer(ScriptLocalization.Get("LOADING"), ScriptLocalization.Get("WAITING_FOR_SERVER"), null);
		}
		yield break;
	}

	private IEnumerator WaitTimeChange()
	{
		yield return new WaitForSeconds(1f);
		if (!MultiplayerHelper._receiveChange)
		{
			PopupController.Instance.ShowWaitForServer(ScriptLocalization.Get("LOADING"), ScriptLocalization.Get("WAITING_FOR_SERVER"), null);
		}
		yield break;
	}

	/// <summary>
	/// _receiveStart is cleared before the timer starts and set by the reply, so a fast reply never
	/// shows the popup.
	/// </summary>
	public static void startRoomRace(string room)
	{
		MultiplayerHelper._receiveStart = false;
		MultiplayerHelper.Instance.StopCoroutine(MultiplayerHelper.Instance.WaitTimeStart());
		MultiplayerHelper.Instance.StartCoroutine(MultiplayerHelper.Instance.WaitTimeStart());
		Backend.Instance.StartRoomRace(room, delegate(Backend.JsonResponse response)
		{
			MultiplayerHelper._receiveStart = true;
			PopupController.Instance.Hide();
			if (MultiplayerHelper.isConnectFight)
			{
				return;
			}
			if (!response.success)
			{
				return;
			}
			if (response.json.GetInt("successs", 0) == 1)
			{
				GameRoom.CurrentRoom.SetMetadata(response.json.GetJson("data"));
				foreach (object obj in response.json.GetJson("data").GetArray("players"))
				{
					JsonObject userinfo = (JsonObject)obj;
					MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(userinfo.GetInt("playerId", 0), userinfo);
					// The master reported by a successful start is marked ready for the custom
					// race. Once the master is ready, a later failed poll no longer ends the room.
					if (myPlayer.PlayerIsMaster)
					{
						GameRoom.CurrentRoom.MasterClient = myPlayer;
						GameRoom.CurrentRoom.MasterClient.IsReadyForCustomRace = true;
					}
					if (myPlayer.ID == PlayerHelper.GetID)
					{
						MyPlayer.Me = myPlayer;
					}
				}
				string server = response.json.GetString("server", string.Empty);
				string roomId = response.json.GetString("roomid", string.Empty);
				string key = response.json.GetString("key", string.Empty);
				// The reply carries the race server, room id, key, spawn positions and a UDP
				// server. All of these go to InitRoomRaceInfo, which opens the race socket.
				int[] spawnOrder = response.json.GetIntArray("pos");
				MultiplayerHelper.udpServer = response.json.GetString("udpServer", string.Empty);
				MatchmakingHelper.Instance.setUdpServer(MultiplayerHelper.udpServer);
				MultiplayerHelper.Instance.InitRoomRaceInfo(server, roomId, key, null, spawnOrder);
				if (MultiplayerHelper.OnRefreshCustomRaceController != null)
				{
					MultiplayerHelper.OnRefreshCustomRaceController();
				}
			}
			else
			{
				SubMenuStateController.Instance.OpenSubMenu(SubMenuState.TOAST, null, new object[]
				{
					ToastColor.Red,
					ScriptLocalization.Get("NOT_READY")
				});
			}
		});
	}

	/// <summary>
	/// Works like startRoomRace, with its own flag and one-second popup timer, but it only
	/// refreshes the room and players.
	/// </summary>
	public static void changeReadyState(string room, bool bState)
	{
		MultiplayerHelper._receiveChange = false;
		MultiplayerHelper.Instance.StopCoroutine(MultiplayerHelper.Instance.WaitTimeChange());
		MultiplayerHelper.Instance.StartCoroutine(MultiplayerHelper.Instance.WaitTimeChange());
		Backend.Instance.ChangeReadyState(room, bState, delegate(Backend.JsonResponse response)
		{
			MultiplayerHelper._receiveChange = true;
			PopupController.Instance.Hide();
			if (MultiplayerHelper.isConnectFight)
			{
				return;
			}
			if (!response.success)
			{
				return;
			}
			if (response.json.GetInt("successs", 0) == 1)
			{
				GameRoom.CurrentRoom.SetMetadata(response.json.GetJson("data"));
				foreach (object obj in response.json.GetJson("data").GetArray("players"))
				{
					JsonObject userinfo = (JsonObject)obj;
					MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(userinfo.GetInt("playerId", 0), userinfo);
					if (myPlayer.PlayerIsMaster)
					{
						GameRoom.CurrentRoom.MasterClient = myPlayer;
					}
					if (myPlayer.ID == PlayerHelper.GetID)
					{
						MyPlayer.Me = myPlayer;
					}
				}
				if (MultiplayerHelper.OnRefreshCustomRaceController != null)
				{
					MultiplayerHelper.OnRefreshCustomRaceController();
				}
			}
		});
	}

	/// <summary>
	/// Sends the master's current map, player count, laps, saved password and car setup. An empty
	/// map again means a random level.
	/// </summary>
	public static void changeRoomState(string room)
	{
		JsonObject jsonObject = new JsonObject();
		if (LevelManager.Instance.IsSelectedLevelRandom)
		{
			jsonObject["map"] = string.Empty;
		}
		else
		{
			jsonObject["map"] = LevelManager.Instance.GetSelectedLevel().SceneName;
		}
		jsonObject["maxPlayer"] = SettingsManager.GetInt("customRaceMaxPlayers");
		jsonObject["roomId"] = room;
		jsonObject["car"] = CarManager.Instance.GetSelectedCar().prefabName;
		jsonObject["skin"] = CarManager.Instance.GetSelectedCar().GetSelectedSkin().uniqueID;
		jsonObject["turns"] = SettingsManager.GetInt("customRaceLapCount");
		jsonObject["password"] = CloudPlayerPrefs.Instance.GetString("roomPassword", string.Empty).ToString();
		jsonObject["upgrades"] = Convert.ToBase64String(CarManager.Instance.GetUpgrades(CarManager.Instance.GetSelectedCar().prefabName).Serialize());
		Debug.Log("mp changeRoomState room =" + room);
		Backend.Instance.ChangeRoomState(jsonObject, delegate(Backend.JsonResponse response)
		{
			if (MultiplayerHelper.isConnectFight)
			{
				return;
			}
			Debug.Log("mp changeRoomState response =" + response.ToString());
			if (response.success && response.json.GetInt("successs", 0) == 1)
			{
				GameRoom.CurrentRoom.SetMetadata(response.json.GetJson("data"));
				foreach (object obj in response.json.GetJson("data").GetArray("players"))
				{
					JsonObject userinfo = (JsonObject)obj;
					MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(userinfo.GetInt("playerId", 0), userinfo);
					if (myPlayer.PlayerIsMaster)
					{
						GameRoom.CurrentRoom.MasterClient = myPlayer;
					}
					if (myPlayer.ID == PlayerHelper.GetID)
					{
						MyPlayer.Me = myPlayer;
					}
				}
				if (MultiplayerHelper.OnRefreshCustomRaceController != null)
				{
					MultiplayerHelper.OnRefreshCustomRaceController();
				}
			}
		});
	}

	/// <summary>
	/// Ignores replies once the race connection exists or after the room was left. A failed request
	/// ends the room with -1 only while the master is not yet ready.
	/// </summary>
	public static void refreshRoomState(string room)
	{
		Backend.Instance.RefreshRoomState(room, delegate(Backend.JsonResponse response)
		{
			if (MultiplayerHelper.isConnectFight)
			{
				return;
			}
			if (!MultiplayerHelper.IsJoinedRoom)
			{
				return;
			}
			if (!response.success && !GameRoom.CurrentRoom.MasterClient.IsReadyForCustomRace)
			{
				MultiplayerHelper.Instance.OnExitMethod(-1);
				return;
			}
			if (response.json.GetInt("successs", 0) == 1)
			{
				GameRoom.CurrentRoom.SetMetadata(response.json.GetJson("data"));
				// Players and DisconnectedPlayers are rebuilt from scratch on each successful
				// poll, so the server's list replaces local joins and leaves.
				GameRoom.CurrentRoom.Players.Clear();
				GameRoom.CurrentRoom.DisconnectedPlayers.Clear();
				bool foundMe = false;
				foreach (object obj in response.json.GetJson("data").GetArray("players"))
				{
					JsonObject userinfo = (JsonObject)obj;
					if (response.json.GetInt("state", 0) == 3)
					{
						Debug.Log("mp player info =" + userinfo.ToString());
					}
					MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(userinfo.GetInt("playerId", 0), userinfo);
					if (myPlayer.PlayerIsMaster)
					{
						GameRoom.CurrentRoom.MasterClient = myPlayer;
					}
					if (myPlayer.ID == PlayerHelper.GetID)
					{
						MyPlayer.Me = myPlayer;
						foundMe = true;
					}
				}
				// If the local player is missing from the server list, it has been dropped from
				// the room, and the client exits with -1.
				if (!foundMe)
				{
					MultiplayerHelper.Instance.OnExitMethod(-1);
				}
				else if (response.json.GetInt("state", 0) == 3)
				{
					GameRoom.CurrentRoom.MasterClient.IsReadyForCustomRace = true;
					string server = response.json.GetString("server", string.Empty);
					string roomId = response.json.GetString("roomid", string.Empty);
					string key = response.json.GetString("key", string.Empty);
					int[] spawnOrder = response.json.GetIntArray("pos");
					MultiplayerHelper.udpServer = response.json.GetString("udpServer", string.Empty);
					MatchmakingHelper.Instance.setUdpServer(MultiplayerHelper.udpServer);
					MultiplayerHelper.Instance.InitRoomRaceInfo(server, roomId, key, null, spawnOrder);
				}
				if (MultiplayerHelper.OnRefreshCustomRaceController != null)
				{
					MultiplayerHelper.OnRefreshCustomRaceController();
				}
			}
			else
			{
				// Maps server states to exit codes: 1 to -1, 2 to 1, 3 to 3 and 4 to 4. Other
				// states leave the client in the room.
				switch (response.json.GetInt("state", 0))
				{
				case 1:
					MultiplayerHelper.Instance.OnExitMethod(-1);
					break;
				case 2:
					MultiplayerHelper.Instance.OnExitMethod(1);
					break;
				case 3:
					MultiplayerHelper.Instance.OnExitMethod(3);
					break;
				case 4:
					MultiplayerHelper.Instance.OnExitMethod(4);
					break;
				}
			}
		});
	}

	/// <summary>
	/// After a successful kick, rebuilds the player lists from the returned room.
	/// </summary>
	public static void roomKickPlayer(string roomid, int playid)
	{
		Backend.Instance.RoomKickPlayer(roomid, playid, delegate(Backend.JsonResponse response)
		{
			if (MultiplayerHelper.isConnectFight)
			{
				return;
			}
			if (response.success && response.json.GetInt("successs", 0) == 1)
			{
				GameRoom.CurrentRoom.SetMetadata(response.json.GetJson("data"));
				GameRoom.CurrentRoom.Players.Clear();
				GameRoom.CurrentRoom.DisconnectedPlayers.Clear();
				foreach (object obj in response.json.GetJson("data").GetArray("players"))
				{
					JsonObject userinfo = (JsonObject)obj;
					MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(userinfo.GetInt("playerId", 0), userinfo);
					if (myPlayer.PlayerIsMaster)
					{
						GameRoom.CurrentRoom.MasterClient = myPlayer;
					}
					if (myPlayer.ID == PlayerHelper.GetID)
					{
						MyPlayer.Me = myPlayer;
					}
				}
			}
		});
	}

	/// <summary>
	/// The poll is cancelled before the guard, and the guard lets only the first call per
	/// connection through. A second call, such as a poll arriving after startRoomRace, does
	/// nothing.
	/// </summary>
	public void InitRoomRaceInfo(string server, string room, string key, JsonArray playerinfo, int[] spawnOrder)
	{
		this.cancelRoomInvoke();
		if (MultiplayerHelper.isConnectFight)
		{
			return;
		}
		MultiplayerHelper.isConnectFight = true;
		MultiplayerHelper.pingHistory.Clear();
		MultiplayerHelper.JoinRoomType = 1;
		// The room argument is used only when a new GameRoom is created. Otherwise the URL keeps
		// the existing room's ID.
		if (GameRoom.CurrentRoom == null || playerinfo != null)
		{
			GameRoom.CurrentRoom = new GameRoom(room);
		}
		GameRoom.CurrentRoom.SetMetadataItem("spawnOrder", spawnOrder);
		string text = string.Empty;
		for (int i = 0; i < spawnOrder.Length; i++)
		{
			text += spawnOrder[i];
			text += "  ";
		}
		Debug.Log("mp spawnOrder =" + text);
		GameManager.setSpawnOrder(spawnOrder);
		if (playerinfo != null)
		{
			foreach (object obj in playerinfo)
			{
				JsonObject jsonObject = (JsonObject)obj;
				MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(jsonObject.GetInt("id", 0), jsonObject);
				if (myPlayer.ID == PlayerHelper.GetID)
				{
					MyPlayer.Me = myPlayer;
				}
			}
		}
		// The URL joins server, room ID, local player ID, key and "control" with slashes. For
		// example, server S, room R, player 42 and key K give S/R/42/K/control.
		string url = string.Concat(new object[]
		{
			server,
			"/",
			GameRoom.CurrentRoom.ID,
			"/",
			MyPlayer.Me.ID,
			"/",
			key,
			"/",
			"control"
		});
		CustomConsole.Log("ConnectOutside: " + url, false);
		NetHandler.Instance.ConnectWs(url, "WS_Skidstorm_OutSide");
	}

	/// <summary>
	/// Same setup as InitRoomRaceInfo but without the once-only guard or the poll cancel. It sets
	/// the spawn order after updating players, not before.
	/// </summary>
	public void InitMatchInfo(string server, string room, string key, JsonArray playerinfo, int[] spawnOrder)
	{
		MultiplayerHelper.pingHistory.Clear();
		MultiplayerHelper.JoinRoomType = 1;
		if (GameRoom.CurrentRoom == null || playerinfo != null)
		{
			GameRoom.CurrentRoom = new GameRoom(room);
		}
		GameRoom.CurrentRoom.SetMetadataItem("spawnOrder", spawnOrder);
		if (playerinfo != null)
		{
			foreach (object obj in playerinfo)
			{
				JsonObject jsonObject = (JsonObject)obj;
				MyPlayer myPlayer = CheetahImplementation.Instance.UpdatePlayer(jsonObject.GetInt("id", 0), jsonObject);
				if (myPlayer.ID == PlayerHelper.GetID)
				{
					MyPlayer.Me = myPlayer;
				}
			}
		}
		GameManager.setSpawnOrder(spawnOrder);
		string url = string.Concat(new object[]
		{
			server,
			"/",
			GameRoom.CurrentRoom.ID,
			"/",
			MyPlayer.Me.ID,
			"/",
			key,
			"/",
			"control"
		});
		CustomConsole.Log("ConnectOutside: " + url, false);
		NetHandler.Instance.ConnectWs(url, "WS_Skidstorm_OutSide");
	}

	/// <summary>
	/// 2 is set for custom rooms and 1 for race connections. _OnJoinedRoom reads it to decide
	/// whether to change the social state.
	/// </summary>
	public static int JoinRoomType = 0;

	/// <summary>
	/// Set while a kick outside the main menu is being handled. While it is set, _OnDisconnected
	/// returns early.
	/// </summary>
	public static bool isKicked = false;

	public static string udpServer = string.Empty;

	public static string tcpServer = string.Empty;

	/// <summary>
	/// Set by JoinRoom and sent with create and quick-enter requests.
	/// </summary>
	public static string CurrentRegion;

    public static List<GameRoom> Rooms = new List<GameRoom>();

	private static int _ping;

	public static int OnlinePlayerCount = 0;

	private static decimal serverTimeReceived;

	private static decimal serverTime;

	private static float lastPingTime;

	/// <summary>
	/// Seconds counted toward the next metadata sync in Update.
	/// </summary>
	private float metadataTimer;

	/// <summary>
	/// The running wait for the join menu, which a new wait or leaving the room stops.
	/// </summary>
	private IEnumerator waitExitRoom;

	/// <summary>
	/// Interval in seconds between metadata syncs. It is also exposed through MetadataSyncRate.
	/// </summary>
	public float metadataSyncRate = 1f;

	/// <summary>
	/// One sample per second at most, filled by _OnPingUpdated and read by GetAveragePingMs.
	/// </summary>
	private static List<int> pingHistory = new List<int>();

	/// <summary>
	/// Set when the start reply arrives. WaitTimeStart reads it to decide whether the waiting popup
	/// is needed.
	/// </summary>
	private static bool _receiveStart = false;

	private static bool _receiveChange = false;

	/// <summary>
	/// Set once InitRoomRaceInfo opens the race socket. While it is set, every room callback and
	/// OnExitMethod return early. ExitRoom, OnResetState, CreateRoom and the join methods clear it.
	/// </summary>
	public static bool isConnectFight = false;
}
