/// <summary>
/// Names the activities use: cache keys, store product ids and the football event's car.
/// </summary>
public static class ActivityUtils
{
    public const string Key_Activity_SpecialOffer = "Key_Activity_SpecialOffer";

    /// <summary>
    /// The store's product for the AE86, and its discounted version sold during the football
    /// world cup event.
    /// </summary>
    public const string Key_ProductId_AE86 = "ae86";
    public const string Key_ProductId_FootBall_AE86 = "ae86_football";

    /// <summary>
    /// The event's car and its event skins (indexes into the car's skins); the third is shown
    /// first.
    /// </summary>
    public const string FootBallWorldCup_CarName = "AE86";
    public static readonly int[] FootBallWorldCup_CarSkins = { 1, 2, 3 };
}
