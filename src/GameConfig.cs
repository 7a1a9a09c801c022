/// <summary>
/// Build-wide settings.
/// </summary>
public static class GameConfig
{
    /// <summary>
    /// Turns on the developer options (server address, car mass, unlock all levels); off in
    /// release builds.
    /// </summary>
    public static bool DevelopOption = false;

    /// <summary>
    /// The mass for other players' cars, set in the developer options.
    /// </summary>
    public static float otherCarMass = 1f;
}
