/// <summary>
/// The project's object layers.
/// </summary>
public static class LayerHelper
{
    /// <summary>
    /// The layer of the player's car.
    /// </summary>
    public static readonly int playerLayer = 8;
}
