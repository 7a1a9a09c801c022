/// <summary>
/// The rewards menu (REWARDS). openState, set by the menu that opens it, says which rewards it
/// shows.
/// </summary>
public class RaceRewardsMenuController : BaseMenuController
{
    public static RewardState openState;
}
