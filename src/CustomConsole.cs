using UnityEngine;

/// <summary>
/// The game's console log.
/// </summary>
public static class CustomConsole
{
    /// <summary>
    /// Logs the message, as an error when error is set.
    /// </summary>
    public static void Log(string message, bool error)
    {
        if (error)
        {
            Debug.LogError(message);
        }
        else
        {
            Debug.Log(message);
        }
    }
}
