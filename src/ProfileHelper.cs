using System;
using SimpleJson;

/// <summary>
/// Sends the player's profile to the server and tells listeners when the server took it.
/// </summary>
public static class ProfileHelper
{
    public static event Action OnProfileChanged;

    /// <summary>
    /// Writes the changed fields (none when null) into the profile and uploads a copy of it; the
    /// server drops a copy's linked accounts, the profile keeps them. When the server takes it
    /// the profile is saved and OnProfileChanged fires; callback, when given, gets the outcome.
    /// </summary>
    public static void Upload(JsonObject changes, Action<bool> callback)
    {
        Profile profile = Profile.GetProfile();
        if (changes != null)
        {
            foreach (var pair in changes)
            {
                profile.root[pair.Key] = pair.Value;
            }
        }
        var copy = new JsonObject();
        foreach (var pair in profile.root)
        {
            copy[pair.Key] = pair.Value;
        }
        Backend.Instance.UpdateProfile(copy, (success, response) =>
        {
            if (success)
            {
                profile.Save();
                if (OnProfileChanged != null)
                {
                    OnProfileChanged();
                }
            }
            if (callback != null)
            {
                callback(success);
            }
        });
    }
}
