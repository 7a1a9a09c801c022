using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The race screen's UI: the height the touch buttons take along the bottom, the results shown
/// when a single-player race ends (a time trial's time posted) and their continue back to the
/// menus, and the dialog that reports a player of the results.
/// </summary>
public class UI : MonoBehaviour
{
    public static UI Instance;

    public Report report;
    public ResultsScreen resultsScreen;

    /// <summary>
    /// Height in screen pixels of the touch buttons along the bottom edge.
    /// </summary>
    public float buttonBorder;

    void Awake()
    {
        Instance = this;
        Race.OnRaceEnd += OnRaceEnd;
    }

    void OnDestroy()
    {
        Race.OnRaceEnd -= OnRaceEnd;
    }

    /// <summary>
    /// A single-player race ends on its results; a time trial's time goes to the level's
    /// leaderboard, filed under the car.
    /// </summary>
    void OnRaceEnd()
    {
        GameManager.RaceSettings settings = GameManager.Instance.Settings;
        if (settings.IsMultiplayer)
        {
            return;
        }
        resultsScreen.Show();
        if (settings.raceType == GameManager.RaceType.TIMETRIAL && MyPlayer.Me.IsFinished)
        {
            var score = new HighscoreHelper.PostScoreCacheItem(GameManager.sceneName, MyPlayer.Me.TotalTime, GameManager.Instance.PlayerCar.GetMetadata(), settings.CarName);
            HighscoreHelper.PostScore(score, true, response => Debug.Log("Time trial score posted: " + response.success));
        }
    }

    /// <summary>
    /// Leaves the race for the main menu.
    /// </summary>
    public void OnContinueButton()
    {
        SceneManager.LoadScene(Singleton.mainmenuScene);
    }

    /// <summary>
    /// Opens the report dialog on this player; the dialog reads the player when it is enabled.
    /// </summary>
    public void ShowReport(int playerID, string playerName)
    {
        report.playerID = playerID;
        report.playerName = playerName;
        report.gameObject.SetActive(true);
    }
}
