using System;
using UnityEngine;
using UnityEngine.UI;
using VallaNex;

/// <summary>
/// The custom race lobby (CUSTOMRACE_LOBBY): a row for each player of the room, refreshed when
/// the room's data comes and when players come, go or the master changes; the ready button, the
/// master's start, settings and kick buttons, and the room's chat. Leaving goes back to the menu
/// before the lobby.
/// </summary>
public class CustomRaceController : BaseMenuController
{
    public CustomRacePlayerItem playerPrefab;
    public Transform playerRoot;
    public Text roomText;
    public GameObject startButton;
    public GameObject settingsButton;
    public InputField chatInput;

    public override void Init(Action<bool> callBack, params object[] args)
    {
        Refresh();
        ChatController.Instance.ConnectIfNeeded(GameRoom.CurrentRoom.ID);
    }

    void OnEnable()
    {
        MultiplayerHelper.OnRefreshCustomRaceController += Refresh;
        MultiplayerHelper.OnPlayerConnected += OnPlayerChanged;
        MultiplayerHelper.OnPlayerDisconnected += OnPlayerChanged;
        MultiplayerHelper.OnMasterChanged += OnPlayerChanged;
    }

    void OnDisable()
    {
        MultiplayerHelper.OnRefreshCustomRaceController -= Refresh;
        MultiplayerHelper.OnPlayerConnected -= OnPlayerChanged;
        MultiplayerHelper.OnPlayerDisconnected -= OnPlayerChanged;
        MultiplayerHelper.OnMasterChanged -= OnPlayerChanged;
    }

    void OnPlayerChanged(MyPlayer player)
    {
        Refresh();
    }

    /// <summary>
    /// Shows the current room: one row per player, and the master's buttons to its master only.
    /// </summary>
    void Refresh()
    {
        if (GameRoom.CurrentRoom == null)
        {
            return;
        }
        foreach (Transform row in playerRoot)
        {
            Destroy(row.gameObject);
        }
        foreach (MyPlayer player in GameRoom.CurrentRoom.Players)
        {
            Instantiate(playerPrefab, playerRoot).SetPlayer(player);
        }
        roomText.text = GameRoom.CurrentRoom.ID;
        startButton.SetActive(MyPlayer.Me.IsMaster);
        settingsButton.SetActive(MyPlayer.Me.IsMaster);
    }

    public void OnReadyButton()
    {
        MultiplayerHelper.changeReadyState(GameRoom.CurrentRoom.ID, !MyPlayer.Me.IsReadyForCustomRace);
    }

    public void OnStartButton()
    {
        MultiplayerHelper.startRoomRace(GameRoom.CurrentRoom.ID);
    }

    public void OnSettingsButton()
    {
        MenuStateController.Instance.OpenMenu(MenuState.CREATE_ROOM);
    }

    public void OnSendButton()
    {
        if (!string.IsNullOrEmpty(chatInput.text))
        {
            ChatController.Instance.SendChatMessage(GameRoom.CurrentRoom.ID, chatInput.text);
            chatInput.text = string.Empty;
        }
    }

    /// <summary>
    /// Leaves the room and its chat, then goes back.
    /// </summary>
    public override void OnBackButton()
    {
        ChatClient.Instance.LeaveRoom(GameRoom.CurrentRoom.ID);
        MultiplayerHelper.ExitRoom(GameRoom.CurrentRoom.ID);
        base.OnBackButton();
    }
}
