using UnityEngine;

/// <summary>
/// Whether the player has been through the tutorial race, kept in PlayerPrefs.
/// </summary>
public static class TutorialSceneController
{
    public static bool IsTutorialCompleted
    {
        get { return PlayerPrefs.GetInt("tutorial_completed", 0) == 1; }
        set { PlayerPrefs.SetInt("tutorial_completed", value ? 1 : 0); }
    }
}
