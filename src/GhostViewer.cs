using UnityEngine;

/// <summary>
/// Reads ghosts shipped with the game as text (a track's crown ghosts).
/// </summary>
public static class GhostViewer
{
    /// <summary>
    /// The ghost in a text asset, written as a leaderboard entry.
    /// </summary>
    public static Highscore GetGhostFromText(TextAsset text)
    {
        return new Highscore(text.text.ToJson(), 0);
    }
}
