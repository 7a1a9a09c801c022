/*
 * Runs the lobby side of a custom multiplayer race: it listens to connection, room, menu and race
 * events, keeps the room settings current while this player is room master, and launches the race
 * once everyone is ready. IsCustomRace is set by the menu's begin event and cleared by the race's
 * end, a disconnect or a failed join, and the event handlers and Update do nothing while it is
 * false. Update counts StartGameTimer up while the room is all ready with more than one player and
 * resets it otherwise. Once StartGameWaitTime seconds have passed, it starts the multiplayer race
 * on the map named in the room metadata.
 */
using System;
using Facebook.MiniJSON;
using UnityEngine;
using I2.Loc;

public class CustomRaceHelper : MonoBehaviour
{
    public static CustomRaceHelper Instance;

    private bool botsCreated;
    private bool wasKicked;

    public int StartGameWaitTime = 3;
    public bool IsCustomRace { get; private set; }
    public float StartGameTimer { get; private set; }

    public float StartGameTimeLeft
    {
        // Clamped at zero so the countdown never goes negative; for example, a wait of 3 and a
        // timer of 3.4 give 0, not -0.4.
        get { return Mathf.Max(0f, StartGameWaitTime - StartGameTimer); }
    }

    private void Awake()
    {
        // Only the first instance subscribes. OnDestroy on a later copy removes nothing, because
        // delegate removal matches the handler's target instance.
        if (Instance == null)
        {
            Instance = this;
            MultiplayerHelper.OnDisconnected += OnDisconnect;
            MultiplayerHelper.OnJoinedRoom += OnJoinedRoom;
            MultiplayerHelper.OnKickedFromRoom += OnKicked;
            MultiplayerHelper.OnJoinRoomFailed += OnFailedToJoinRoom;
            RoomCreateController.OnSettingsClosed += OnSettingsClosed;
            GarageController.OnGarageClosed += OnGarageClosed;
            MenuStateController.OnCustomRaceBegin += OnBegin;
            Race.OnCustomRaceEnd += OnEnd;
        }
    }

    private void OnDestroy()
    {
        MultiplayerHelper.OnDisconnected -= OnDisconnect;
        MultiplayerHelper.OnJoinedRoom -= OnJoinedRoom;
        MultiplayerHelper.OnKickedFromRoom -= OnKicked;
        MultiplayerHelper.OnJoinRoomFailed -= OnFailedToJoinRoom;
        RoomCreateController.OnSettingsClosed -= OnSettingsClosed;
        GarageController.OnGarageClosed -= OnGarageClosed;
        MenuStateController.OnCustomRaceBegin -= OnBegin;
        Race.OnCustomRaceEnd -= OnEnd;
    }

    private void OnGarageClosed()
    {
        if (!IsCustomRace) return;
        SetRoomSettings();
    }

    private void OnSettingsClosed()
    {
        if (!IsCustomRace) return;
        SetRoomSettings();
    }

    /// <summary>
    /// The error is shown only in the main menu. wasKicked, set by OnKicked and cleared on every
    /// join, selects between the kicked message and the plain disconnect message.
    /// </summary>
    private void OnDisconnect()
    {
        Debug.Log("custom race helper disconnect");
        if (!IsCustomRace) return;
        IsCustomRace = false;
        if (Utils.IsMainMenu(null))
        {
            if (wasKicked)
            {
                OnError(ScriptLocalization.Get("CANNOT_JOIN_ROOM_TITLE"), ScriptLocalization.Get("CANNOT_JOIN_ROOM_REASON2"));
            }
            else
            {
                OnError("Disconnected", ScriptLocalization.Get("CANNOT_JOIN_ROOM_REASON3"));
            }
        }
    }

    private void OnJoinedRoom()
    {
        if (!IsCustomRace) return;
        wasKicked = false;
        SetRoomSettings();
    }

    private void OnKicked()
    {
        if (!IsCustomRace) return;
        wasKicked = true;
    }

    private void OnFailedToJoinRoom()
    {
        if (!IsCustomRace) return;
        IsCustomRace = false;
        OnError(ScriptLocalization.Get("ERROR"), ScriptLocalization.Get("JOIN_ROOM_FAILED"));
    }

    private void Update()
    {
        if (!IsCustomRace) return;
        if (!Utils.IsMainMenu(null)) return;

        // A player left alone in the room loses the ready flag, so they must ready up again when
        // others join.
        if (MultiplayerHelper.IsInRoom && MyPlayer.Me.IsReadyForCustomRace && GameRoom.CurrentRoom.Players.Count <= 1)
        {
            MyPlayer.Me.IsReadyForCustomRace = false;
        }

        if (GameRoom.CurrentRoom != null && GameRoom.CurrentRoom.IsAllReadyForCustomRace && GameRoom.CurrentRoom.Players.Count > 1)
        {
            StartGameTimer += Time.deltaTime;
            if (StartGameTimeLeft <= 0f)
            {
                string map = MyExtensions.GetString(GameRoom.CurrentRoom.Metadata, "map", string.Empty);
                if (!MultiplayerHelper.IsInRoom)
                {
                    Debug.Log("MultiplayerHelper.IsInRoom = false");
                    return;
                }
                // An empty map name ends the attempt: it shows an error popup, returns to the
                // join/create menu and disconnects.
                if (string.IsNullOrEmpty(map))
                {
                    Debug.LogError("CustomRace: cannot open empty scene. Disconnect.");
                    OnError("Error", "Level not found");
                    MultiplayerHelper.Disconnect();
                }
                else
                {
                    Debug.LogError("enter game success");
                    GameManager.Multiplayer(GameManager.RaceType.CUSTOMRACE, map);
                }
            }
        }
        else
        {
            // Outside the all-ready state the countdown restarts from zero, so a single player
            // un-readying stops the launch.
            botsCreated = false;
            StartGameTimer = 0f;
            // A master whose room has become closed reapplies the settings, which sets IsOpen back
            // to true.
            if (MultiplayerHelper.IsInRoom && MyPlayer.Me.IsMaster && !GameRoom.CurrentRoom.IsOpen)
            {
                SetRoomSettings();
            }
        }
    }

    private void OnError(string title, string content)
    {
        PopupController.Instance.ShowPlainText(title, content, null, true, true);
        MenuStateController.Instance.OpenMenu(MenuState.JOIN_CREATE);
    }

    private void CreateBots()
    {
        // botsCreated makes repeated calls create bots once; Update clears it whenever the room
        // leaves the all-ready state.
        if (!botsCreated)
        {
            botsCreated = true;
            MultiplayerHelper.CreateCustomRaceBots();
        }
    }

    /// <summary>
    /// Only the master writes the room properties: a name built from the username, max players and
    /// laps from settings, the selected level's scene, the random flag and the stored password. Any
    /// player in a room then reports the room ID.
    /// </summary>
    public void SetRoomSettings()
    {
        if (GameRoom.CurrentRoom != null && MyPlayer.Me.IsMaster)
        {
            Debug.Log("Set room settings");
            GameRoom.CurrentRoom.FriendlyName = MyPlayer.Me.Username + "'s room";
            GameRoom.CurrentRoom.MaxPlayers = SettingsManager.GetInt("customRaceMaxPlayers");
            GameRoom.CurrentRoom.IsVisible = true;
            GameRoom.CurrentRoom.IsOpen = true;
            GameRoom.CurrentRoom.SetMetadataItem("scene", LevelManager.Instance.GetSelectedLevel().SceneName);
            GameRoom.CurrentRoom.SetMetadataItem("isRandom", LevelManager.Instance.IsSelectedLevelRandom);
            GameRoom.CurrentRoom.SetMetadataItem("laps", SettingsManager.GetInt("customRaceLapCount"));
            GameRoom.CurrentRoom.SetMetadataItem("password", CloudPlayerPrefs.Instance.GetString("roomPassword", string.Empty).ToString());
        }
        if (GameRoom.CurrentRoom != null)
        {
            CMPShareLoginReceive.Instance.HadJoinRoom(GameRoom.CurrentRoom.ID);
        }
    }

    private void OnEnd()
    {
        IsCustomRace = false;
    }

    private void OnBegin()
    {
        IsCustomRace = true;
    }
}
