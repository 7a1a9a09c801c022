using UnityEngine.UI;

/// <summary>
/// The custom race menu (JOIN_CREATE): creates a room, quick-joins an open one, or joins the room
/// whose id is given, with its password if it has one. A joined room opens its lobby.
/// </summary>
public class JoinCreateMenuController : BaseMenuController
{
    public InputField roomInput;
    public InputField passwordInput;

    public void OnCreateButton()
    {
        MultiplayerHelper.CreateRoom();
    }

    public void OnQuickJoinButton()
    {
        MultiplayerHelper.quickEnterRoom();
    }

    public void OnJoinButton()
    {
        MultiplayerHelper.JoinCustomRoom(roomInput.text, passwordInput.text);
    }
}
