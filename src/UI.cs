using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The race screen's UI: the height the touch buttons take along the bottom, the results shown
/// as a race ends (online results, or a single-player race's with a time trial's time posted),
/// the results' continue back to the menus, and the dialog that reports a player of the results.
/// </summary>
public class UI : MonoBehaviour
{
    public static UI Instance;

    public Report report;
    public ResultsScreen resultsScreen;

    public ResultsScreenMulti resultsScreenMulti;

    /// <summary>
    /// Height in screen pixels of the touch buttons along the bottom edge.
    /// </summary>
    public float buttonBorder;

    void Awake()
    {
        Instance = this;
        Race.OnRaceEnd += OnRaceEnd;
        Race.OnCustomRaceEnd += OnCustomRaceEnd;
    }

    void OnDestroy()
    {
        Race.OnRaceEnd -= OnRaceEnd;
        Race.OnCustomRaceEnd -= OnCustomRaceEnd;
    }

    /// <summary>
    /// The race's final state: an online race's results play in; a single-player race ends on
    /// its results, and a time trial's time goes to the level's leaderboard, filed under the car.
    /// </summary>
    void OnRaceEnd()
    {
        GameManager.RaceSettings settings = GameManager.Instance.Settings;
        if (settings.IsMultiplayer)
        {
            resultsScreenMulti.AnimationFinish();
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
    /// A custom race's results are final as it ends.
    /// </summary>
    void OnCustomRaceEnd()
    {
        resultsScreenMulti.OnCustomRaceEnd();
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
