/// <summary>
/// Codes of actions on the football world cup activity's page, for its telemetry.
/// </summary>
public static class FootBallWorldCupAction
{
    /// <summary>
    /// The buy button pressed.
    /// </summary>
    public const int PAGE_ACTION_304 = 304;
}
