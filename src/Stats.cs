using System.Collections.Generic;

/// <summary>
/// Collects samples (such as ping times) and works out their average.
/// </summary>
public class Stats
{
    readonly List<double> values = new List<double>();

    /// <summary>
    /// The mean of the samples, set by Calculate; 0 when there are none.
    /// </summary>
    public double Average { get; private set; }

    public void AddValue(double value)
    {
        values.Add(value);
    }

    /// <summary>
    /// Works out the figures from the samples added so far and returns this object.
    /// </summary>
    public Stats Calculate()
    {
        double sum = 0;
        foreach (double value in values)
        {
            sum += value;
        }
        Average = values.Count > 0 ? sum / values.Count : 0;
        return this;
    }
}
