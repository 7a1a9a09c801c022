using UnityEngine;

/// <summary>
/// Lets the game's config change a behaviour's settings without a new build: the shared cloud
/// prefs may hold a JSON string for the behaviour, whose fields then overwrite its own.
/// </summary>
public static class SharedJsonExtensions
{
    /// <summary>
    /// Overwrites the behaviour's fields named in the JSON the shared prefs hold under the key (an
    /// empty key takes the behaviour's class name); nothing changes while there is none.
    /// </summary>
    public static void ParseSharedJson(this MonoBehaviour behaviour, string key)
    {
        if (CloudPlayerPrefs.SharedInstance == null)
        {
            return;
        }
        string json = CloudPlayerPrefs.SharedInstance.GetString(string.IsNullOrEmpty(key) ? behaviour.GetType().Name : key, string.Empty);
        if (!string.IsNullOrEmpty(json))
        {
            JsonUtility.FromJsonOverwrite(json, behaviour);
        }
    }
}
