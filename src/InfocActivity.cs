/// <summary>
/// Rows of the activity telemetry (InfocType.PayActivity, InfocType.FootBallWorldCup).
/// </summary>
public static class InfocActivity
{
    /// <summary>
    /// An activity's entrance on a screen (by the screen's code): 1 when shown, 2 when clicked.
    /// </summary>
    public static object[] GetEntranceInfocDatas(int activityId, int screen, int action)
    {
        return new object[] { activityId, screen, action };
    }

    /// <summary>
    /// An action on an activity's page, by the action's code.
    /// </summary>
    public static object[] GetPageActionInfocDatas(int activityId, int action)
    {
        return new object[] { activityId, action };
    }
}
