using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The player's settings by name. Each setting's default and kind (whole number, number or text)
/// come from the Settings data file among the game's resources; values the player sets are kept
/// in PlayerPrefs, so they hold across runs.
/// </summary>
public class SettingsManager : SingletonMono<SettingsManager>
{
    /// <summary>
    /// One named setting, holding an int, a float or a string as its default does.
    /// </summary>
    public class Setting
    {
        readonly string key;
        readonly object defaultValue;

        internal object Value { get; private set; }

        internal Setting(string key, object defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
            switch (defaultValue)
            {
                case int i:
                    Value = PlayerPrefs.GetInt(key, i);
                    break;
                case float f:
                    Value = PlayerPrefs.GetFloat(key, f);
                    break;
                default:
                    Value = PlayerPrefs.GetString(key, (string)defaultValue);
                    break;
            }
        }

        /// <summary>
        /// Sets the value, turned into the setting's kind, and stores it.
        /// </summary>
        public void SetValue(object value)
        {
            switch (defaultValue)
            {
                case int _:
                    int i = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    PlayerPrefs.SetInt(key, i);
                    Value = i;
                    break;
                case float _:
                    float f = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    PlayerPrefs.SetFloat(key, f);
                    Value = f;
                    break;
                default:
                    string s = Convert.ToString(value, CultureInfo.InvariantCulture);
                    PlayerPrefs.SetString(key, s);
                    Value = s;
                    break;
            }
        }
    }

    readonly Dictionary<string, Setting> settings = new Dictionary<string, Setting>();

    void Awake()
    {
        LoadSettings();
    }

    /// <summary>
    /// Reads the settings afresh: the defaults from the data file, then the stored values.
    /// </summary>
    public void LoadSettings()
    {
        settings.Clear();
        TextAsset data = Resources.Load<TextAsset>("Settings");
        if (data == null)
        {
            Debug.LogError("Settings data file missing");
            return;
        }
        foreach (KeyValuePair<string, object> entry in SimpleJson.SimpleJson.DeserializeObject<JsonObject>(data.text))
        {
            // Whole numbers in the file are int settings, numbers with a fraction float ones.
            object defaultValue = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
            if (entry.Value is long)
            {
                defaultValue = (int)(long)entry.Value;
            }
            else if (entry.Value is double)
            {
                defaultValue = (float)(double)entry.Value;
            }
            settings[entry.Key] = new Setting(entry.Key, defaultValue);
        }
    }

    /// <summary>
    /// The setting of this name, or null when there is none.
    /// </summary>
    public Setting Find(string key)
    {
        Setting setting;
        if (!settings.TryGetValue(key, out setting))
        {
            Debug.LogError("No setting " + key);
        }
        return setting;
    }

    public static float GetFloat(string key)
    {
        return Convert.ToSingle(Instance.Find(key)?.Value, CultureInfo.InvariantCulture);
    }

    public static int GetInt(string key)
    {
        return Convert.ToInt32(Instance.Find(key)?.Value, CultureInfo.InvariantCulture);
    }

    public static string GetString(string key)
    {
        return Convert.ToString(Instance.Find(key)?.Value, CultureInfo.InvariantCulture);
    }
}
