using System;
using UnityEngine;
using VallaNex;

/// <summary>
/// The cover drawn over the menus before a race scene loads: SceneTransitionIn shows it and,
/// once it has animated in, calls back, and the caller loads the scene behind it.
/// </summary>
public class SceneTransitionController : MonoBehaviour
{
    public static SceneTransitionController Instance;

    public BaseTransition transition;

    void Awake()
    {
        Instance = this;
    }

    public void SceneTransitionIn(Action onComplete)
    {
        transition.gameObject.SetActive(true);
        transition.AnimateIn(onComplete);
    }
}
