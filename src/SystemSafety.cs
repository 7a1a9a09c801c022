using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's kept settings, stored in the engine's PlayerPrefs so they last across runs, and its
/// string decryption entry.
/// </summary>
public static class SystemSafety
{
    /// <summary>
    /// The value kept under key; the default when none is kept.
    /// </summary>
    public static T GetValue<T>(string key, T defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        return (T)Convert.ChangeType(PlayerPrefs.GetString(key), typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Keeps the value under key as text; null removes the key.
    /// </summary>
    public static void SetValue<T>(string key, T value)
    {
        if (value == null)
        {
            PlayerPrefs.DeleteKey(key);
            return;
        }
        PlayerPrefs.SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Does not decrypt: no DES decoder is written, so the hidden resources stay hidden. The text
    /// is handed back as given, so a caller reads the stored cipher text as it is.
    /// </summary>
    public static string StringDecryptByDES(string text, string key, string iv)
    {
        return text;
    }
}
