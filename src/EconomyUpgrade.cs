/// <summary>
/// Codes of the economy telemetry's spending screens for upgrades.
/// </summary>
public static class EconomyUpgrade
{
    /// <summary>
    /// A car part bought on the garage's unlock panel.
    /// </summary>
    public const int UPGRADE_101 = 101;
}
