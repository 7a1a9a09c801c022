using System;
using UnityEngine.UI;

/// <summary>
/// The room settings menu of the player's custom race room (track, laps, seats), which
/// MultiplayerHelper.CreateRoom and changeRoomState send. Each button steps its setting to the
/// next choice, back to the first after the last. When it closes, the room the player leads is
/// changed on the server, and OnSettingsClosed tells the room to take the settings.
/// </summary>
public class RoomCreateController : BaseMenuController
{
    public static event Action OnSettingsClosed;

    const int MaxLaps = 5;
    const int MinSeats = 2;
    const int MaxSeats = 8;

    public Text mapText;
    public Text lapsText;
    public Text seatsText;

    void OnEnable()
    {
        UpdateTexts();
    }

    void OnDisable()
    {
        if (GameRoom.CurrentRoom != null && MyPlayer.Me.IsMaster)
        {
            MultiplayerHelper.changeRoomState(GameRoom.CurrentRoom.ID);
        }
        if (OnSettingsClosed != null)
        {
            OnSettingsClosed();
        }
    }

    public void OnMapButton()
    {
        LevelManager levels = LevelManager.Instance;
        int next = levels.levels.IndexOf(levels.GetSelectedLevel()) + 1;
        levels.SetSelectedLevel(levels.levels[next % levels.levels.Count]);
        UpdateTexts();
    }

    public void OnLapsButton()
    {
        SettingsManager.Instance.Find("customRaceLapCount").SetValue(SettingsManager.GetInt("customRaceLapCount") % MaxLaps + 1);
        UpdateTexts();
    }

    public void OnSeatsButton()
    {
        int seats = SettingsManager.GetInt("customRaceMaxPlayers") + 1;
        SettingsManager.Instance.Find("customRaceMaxPlayers").SetValue(seats > MaxSeats ? MinSeats : seats);
        UpdateTexts();
    }

    void UpdateTexts()
    {
        mapText.text = LevelManager.Instance.GetSelectedLevel().FriendlyName;
        lapsText.text = SettingsManager.GetInt("customRaceLapCount").ToString();
        seatsText.text = SettingsManager.GetInt("customRaceMaxPlayers").ToString();
    }
}
