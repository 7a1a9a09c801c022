using System;

/// <summary>
/// The custom race menu, where the player hosts or joins a room (JOIN_CREATE). Leaving it with the
/// back button ends the custom race session that opening it began.
/// </summary>
public class CustomRaceController : BaseMenuController
{
    public static event Action OnCustomRaceEnd;

    public override void OnBackButton()
    {
        if (OnCustomRaceEnd != null)
        {
            OnCustomRaceEnd();
        }
        base.OnBackButton();
    }
}
