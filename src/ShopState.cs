/// <summary>
/// The shop's tabs, by the currency they sell.
/// </summary>
public enum ShopState
{
    COINS,
    DIAMONDS
}
