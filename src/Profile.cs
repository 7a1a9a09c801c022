using SimpleJson;
using UnityEngine;

/// <summary>
/// The player's profile as the server keeps it (name, rank, linked accounts ...), held as the
/// JSON object root. It is kept in PlayerPrefs, so the last known profile is there before the
/// next login.
/// </summary>
public class Profile
{
    const string PrefsKey = "profile";

    static Profile instance;

    public JsonObject root;

    /// <summary>
    /// The one profile, read from PlayerPrefs on first use (empty when none was saved).
    /// </summary>
    public static Profile GetProfile()
    {
        if (instance == null)
        {
            instance = new Profile();
            instance.root = PlayerPrefs.GetString(PrefsKey, string.Empty).ToJson();
            if (instance.root == null)
            {
                instance.root = new JsonObject();
            }
        }
        return instance;
    }

    public void SetRoot(JsonObject json)
    {
        root = json;
    }

    public void Save()
    {
        PlayerPrefs.SetString(PrefsKey, root.ToString());
        PlayerPrefs.Save();
    }

    public string GetUsername()
    {
        return root.GetString("username", string.Empty);
    }
}
