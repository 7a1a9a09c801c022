/// <summary>
/// The sub-menus (overlays over the current menu) that SubMenuStateController opens and closes.
/// </summary>
public enum SubMenuState
{
    TOAST,
    PAY_ACTIVITY,
    SOCIAL_NOTICE,
    VERSION_CHANGE,
    FOOTBALL_WORLDCUP
}
