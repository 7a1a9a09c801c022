/// <summary>
/// Rows of the economy telemetry (InfocType.Economy).
/// </summary>
public static class InfocEconomy
{
    /// <summary>
    /// A spend: currency (1-based), amount, car, skin (1-based, 0 for none), extra text and the
    /// spending screen's code.
    /// </summary>
    public static object[] GetEconomyInfocDatas(int currency, int amount, string car, int skin, string extra, int source)
    {
        return new object[] { currency, amount, car, skin, extra, source };
    }
}
