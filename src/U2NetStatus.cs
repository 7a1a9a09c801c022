using UnityEngine;

/// <summary>
/// The device's network state.
/// </summary>
public static class U2NetStatus
{
    /// <summary>
    /// True while the device reports a network connection.
    /// </summary>
    public static bool IsNetAvailable
    {
        get
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
