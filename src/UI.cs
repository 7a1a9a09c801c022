using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The race screen's UI: the height the touch buttons take along the bottom, the results'
/// continue back to the menus, and the dialog that reports a player of the results.
/// </summary>
public class UI : MonoBehaviour
{
    public static UI Instance;

    public Report report;

    /// <summary>
    /// Height in screen pixels of the touch buttons along the bottom edge.
    /// </summary>
    public float buttonBorder;

    void Awake()
    {
        Instance = this;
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
