/// <summary>
/// Names of chest sources.
/// </summary>
public static class ChestHelper
{
    /// <summary>
    /// The source of a chest bought as a special offer, priced in the game rather than by the store.
    /// </summary>
    public const string SpecialOfferChest = "specialOffer";
}
