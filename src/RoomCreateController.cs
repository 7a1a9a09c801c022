using System;

/// <summary>
/// The room settings menu of the player's custom race room (track, laps, password). When it
/// closes, OnSettingsClosed tells the room to take the settings.
/// </summary>
public class RoomCreateController : BaseMenuController
{
    public static event Action OnSettingsClosed;

    void OnDisable()
    {
        if (OnSettingsClosed != null)
        {
            OnSettingsClosed();
        }
    }
}
