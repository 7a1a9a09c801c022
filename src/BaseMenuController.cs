/*
 * Base for menu screens: it shows and hides contentWindow through that object's BaseTransition
 * component and reacts to the back action. While either transition runs, the window's CanvasGroup
 * blocks input. AnimateIn turns input back on in OnComplete, and AnimateOut deactivates the whole
 * object once its transition ends. Subclasses can override Init, OnBackButton and Update.
 */
using UnityEngine;
using VallaNex;
using System;
using UnityEngine.UI;
using DG.Tweening;

public class BaseMenuController : MonoBehaviour
{
    public GameObject contentWindow;
    public string menuTitle;

    /// <summary>
    /// Default does nothing and never invokes callBack.
    /// </summary>
    public virtual void Init(Action<bool> callBack, params object[] args) { }

    /// <summary>
    /// Kept because the transition calls back OnComplete with no argument; a second AnimateIn
    /// before the first finishes replaces it.
    /// </summary>
    private Action onCompleteAction;

    public void AnimateIn(Action onComplete = null)
    {
        onCompleteAction = onComplete;

        gameObject.SetActive(true);
        contentWindow.GetComponent<BaseTransition>().AnimateIn(OnComplete);
        contentWindow.GetComponent<CanvasGroup>().interactable = false;
    }

    public void OnComplete()
    {
        contentWindow.GetComponent<CanvasGroup>().interactable = true;

        if (onCompleteAction != null)
        {
            onCompleteAction();
        }
    }
    public void AnimateOut(Action onComplete = null)
    {
        contentWindow.GetComponent<BaseTransition>().AnimateOut(() =>
        {
            gameObject.SetActive(false);

            if (onComplete != null)
            {
                onComplete();
            }
        });

        contentWindow.GetComponent<CanvasGroup>().interactable = false;
    }

    public virtual void OnBackButton()
    {
        if (MenuStateController.Instance != null)
            MenuStateController.Instance.PreviousMenu();

        if (null != gameObject)
            Debug.Log("gameObject: " + gameObject.name);
    }

    public virtual void Update()
    {
        // The back action is ignored while a tutorial is open. Escape also needs the popup
        // controller to be disabled, but the BackButtonPressed flag does not.
        if (MenuTutorialController.Instance == null || (MenuTutorialController.Instance != null && MenuTutorialController.Instance.isOpen == false))
        {
            if (MenuStateController.BackButtonPressed || (Input.GetKeyDown(KeyCode.Escape) && PopupController.Instance.enabled == false))
                OnBackButton();
        }
    }
}
