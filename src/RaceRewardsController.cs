using System;
using UnityEngine;

/// <summary>
/// The race rewards screen. Each time it shows it raises OnLevelUp or OnLeagueUp when the
/// player's level or league has risen since it last showed, showing the level-up panel on a level
/// up, and it leads back to the main menu. It shows as the main menu starts and each time the
/// rewards menu opens.
/// </summary>
public class RaceRewardsController : MonoBehaviour
{
    public static RaceRewardsController Instance;

    public static event Action<int> OnLevelUp;
    public static event Action<int> OnLeagueUp;

    /// <summary>
    /// The level-up panel (LevelUpManager), shown on a level up.
    /// </summary>
    public GameObject levelUpPanel;

    /// <summary>
    /// The experience the economy gained since the screen last showed.
    /// </summary>
    public int XpGained { get; private set; }

    /// <summary>
    /// The level, league and experience when the screen last showed, once it has.
    /// </summary>
    static bool shown;
    static int lastLevel;
    static int lastLeague;
    static int lastXp;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        Show();
    }

    public void Show()
    {
        int level = EconomyHelper.Level;
        int league = LeagueManager.Instance.GetCurrentLeague().leagueNumber;
        int xp = EconomyHelper.LatestResponse.GetInt("xp", 0);
        XpGained = shown ? xp - lastXp : 0;
        if (shown && level > lastLevel)
        {
            OnLevelUp?.Invoke(level);
            levelUpPanel.SetActive(true);
        }
        if (shown && league > lastLeague)
        {
            OnLeagueUp?.Invoke(league);
        }
        shown = true;
        lastLevel = level;
        lastLeague = league;
        lastXp = xp;
    }

    public void BackToMenu()
    {
        MenuStateController.Instance.OpenMenu(MenuState.MAINMENU);
    }
}
