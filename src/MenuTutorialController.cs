using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the menus' tutorial overlays, the children of this object named by their tutorial key.
/// One shows at a time; while one is open the menus ignore the back button.
/// </summary>
public class MenuTutorialController : MonoBehaviour
{
    public static MenuTutorialController Instance;

    /// <summary>
    /// The tutorial shown, or waiting for its delay to pass.
    /// </summary>
    GameObject current;

    public bool isOpen
    {
        get { return current != null; }
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Shows the tutorial of this key after delay seconds, in place of one already open; an
    /// unknown key is logged.
    /// </summary>
    public void ShowTutorial(string key, float delay)
    {
        Transform tutorial = transform.Find(key);
        if (tutorial == null)
        {
            Debug.LogWarning("No tutorial " + key);
            return;
        }
        HideTutorial();
        current = tutorial.gameObject;
        StartCoroutine(Show(current, delay));
    }

    IEnumerator Show(GameObject tutorial, float delay)
    {
        yield return new WaitForSeconds(delay);
        // A tutorial hidden during its delay stays hidden.
        if (current == tutorial)
        {
            tutorial.SetActive(true);
        }
    }

    public void HideTutorial()
    {
        if (current != null)
        {
            current.SetActive(false);
            current = null;
        }
    }
}
