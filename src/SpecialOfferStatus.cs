/// <summary>
/// The special offer pack's state, as the server numbers it.
/// </summary>
public enum SpecialOfferStatus
{
}
