using System;
using UnityEngine;

/// <summary>
/// The race rewards screen. Each time it shows it raises OnLevelUp or OnLeagueUp when the
/// player's level or league has risen since it last showed, and it leads back to the main menu.
/// </summary>
public class RaceRewardsController : MonoBehaviour
{
    public static RaceRewardsController Instance;

    public static event Action<int> OnLevelUp;
    public static event Action<int> OnLeagueUp;

    /// <summary>
    /// The level and league when the screen last showed, once it has.
    /// </summary>
    static bool shown;
    static int lastLevel;
    static int lastLeague;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        int level = EconomyHelper.Level;
        int league = LeagueManager.Instance.GetCurrentLeague().leagueNumber;
        if (shown && level > lastLevel)
        {
            OnLevelUp?.Invoke(level);
        }
        if (shown && league > lastLeague)
        {
            OnLeagueUp?.Invoke(league);
        }
        shown = true;
        lastLevel = level;
        lastLeague = league;
    }

    public void BackToMenu()
    {
        MenuStateController.Instance.OpenMenu(MenuState.MAINMENU);
    }
}
