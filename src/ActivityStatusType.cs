/// <summary>
/// The football world cup activity's state as the server numbers it; any other number means it
/// is not running.
/// </summary>
public enum ActivityStatusType
{
    Active = 1
}
