using System;
using SimpleJson;

/// <summary>
/// The football world cup event: while it is active the AE86 is sold at a discount with event
/// skins, until the event closes.
/// </summary>
public class FootBallWorldCupActivity : BaseActivity
{
    public ActivityStatusType status;

    /// <summary>
    /// Absolute close time, so the countdown stays right however long ago Parse ran.
    /// </summary>
    long closeTimeStamp;

    /// <summary>
    /// The time left until the event closes; negative once it has.
    /// </summary>
    public TimeSpan GetTimeSpan()
    {
        return U2.TimeUtils.GetTimeSpan(closeTimeStamp);
    }

    /// <summary>
    /// Reads {"id": number, "status": number, "leftTime": milliseconds until the close}.
    /// </summary>
    public override void Parse(JsonObject jsonObject)
    {
        type = ActivityType.FootBallWorldCup;
        id = jsonObject.GetInt("id", 0);
        status = (ActivityStatusType)jsonObject.GetInt("status", 0);
        closeTimeStamp = U2.TimeUtils.GetUtcTimeStamp(DateTime.UtcNow.AddMilliseconds(jsonObject.GetLong("leftTime", 0)));
    }
}
