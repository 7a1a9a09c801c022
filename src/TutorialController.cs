using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the race's tutorial panels by number; closing the one shown raises OnTutorialClose.
/// </summary>
public class TutorialController : MonoBehaviour
{
    public static TutorialController Instance;

    public static event Action OnTutorialClose;

    public List<GameObject> tutorials = new List<GameObject>();

    int shown = -1;

    void Awake()
    {
        Instance = this;
    }

    public void ShowTutorial(int index)
    {
        shown = index;
        tutorials[index].SetActive(true);
    }

    /// <summary>
    /// The shown panel's close button.
    /// </summary>
    public void CloseTutorial()
    {
        tutorials[shown].SetActive(false);
        shown = -1;
        if (OnTutorialClose != null)
        {
            OnTutorialClose();
        }
    }
}
