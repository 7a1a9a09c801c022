/// <summary>
/// What the rewards menu shows when it opens: a career race's rewards, the XP of a car unlock, or
/// a special offer's chest.
/// </summary>
public enum RewardState
{
    Race,
    Xp,
    SpecialOffer
}
