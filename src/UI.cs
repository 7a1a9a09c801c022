using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The race screen's UI: the height the touch buttons take along the bottom, the online results
/// shown as an online race ends, the results' continue back to the menus, and the dialog that
/// reports a player of the results.
/// </summary>
public class UI : MonoBehaviour
{
    public static UI Instance;

    public Report report;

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
    /// The race's final state: an online race's results play in.
    /// </summary>
    void OnRaceEnd()
    {
        if (GameManager.Instance.Settings.IsMultiplayer)
        {
            resultsScreenMulti.AnimationFinish();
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
