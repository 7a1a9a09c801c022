using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the custom race lobby: a player's name, whether the player is ready and leads the
/// room, and the kick button that the room's master sees on the others' rows.
/// </summary>
public class CustomRacePlayerItem : MonoBehaviour
{
    public Text username;
    public GameObject readyIcon;
    public GameObject masterIcon;
    public Button kickButton;

    public int PlayerID { get; private set; }

    public void SetPlayer(MyPlayer player)
    {
        PlayerID = player.ID;
        username.text = player.Username;
        readyIcon.SetActive(player.IsReadyForCustomRace);
        masterIcon.SetActive(player.IsMaster);
        kickButton.gameObject.SetActive(MyPlayer.Me.IsMaster && !player.IsMe);
    }

    public void OnKickButton()
    {
        MultiplayerHelper.roomKickPlayer(GameRoom.CurrentRoom.ID, PlayerID);
    }
}
