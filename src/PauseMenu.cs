using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The race's pause menu: while it is shown a single player race stands still (a multiplayer race
/// runs on). Its buttons restart the race or leave it for the main menu, raising OnRestart or
/// OnExit first.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    public static event Action OnRestart;
    public static event Action OnExit;

    void OnEnable()
    {
        if (!GameManager.Instance.Settings.IsMultiplayer)
        {
            Time.timeScale = 0;
        }
    }

    void OnDisable()
    {
        Time.timeScale = 1;
    }

    public void Restart()
    {
        if (OnRestart != null)
        {
            OnRestart();
        }
        gameObject.SetActive(false);
        Race.Instance.ResetGame();
    }

    public void Exit()
    {
        if (OnExit != null)
        {
            OnExit();
        }
        gameObject.SetActive(false);
        SceneManager.LoadScene(Singleton.mainmenuScene);
    }
}
