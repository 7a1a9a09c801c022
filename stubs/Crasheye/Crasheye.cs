// Stand-in for the Crasheye crash-report SDK: no reports are made; extra data is only logged.
using UnityEngine;

public static class Crasheye
{
    /// <summary>
    /// Adds a key and value to later crash reports.
    /// </summary>
    public static void AddExtraData(string key, string value)
    {
        Debug.Log("Crasheye extra data: " + key + " = " + value);
    }
}
