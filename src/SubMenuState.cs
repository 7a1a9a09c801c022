/*
 * Maps each SubMenuState to a menu object and tracks which of them are open, so a state cannot be
 * opened twice. Opening passes a callback and arguments to the menu's Init before animating it in;
 * closing animates it out, removes it from the open list and runs the callback a frame later.
 * Closing a menu that is not open runs the callback at once.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

[Serializable]
public class SubMenuContainer
{
    public SubMenuState state;
    public GameObject subMenu;
}

/// <summary>
/// Each Awake overwrites Instance, so the most recently woken controller is the one other code
/// reaches.
/// </summary>
public class SubMenuStateController : MonoBehaviour
{
    public List<SubMenuContainer> subMenus = new List<SubMenuContainer>();
    /// <summary>
    /// Holds the objects currently open; CanOpen uses it to refuse duplicates.
    /// </summary>
    List<GameObject> _openSubMenus = new List<GameObject>();

    public static SubMenuStateController Instance = null;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Hides any menus still marked open when this controller is destroyed.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < _openSubMenus.Count; i++)
        {
            if (null != _openSubMenus[i])
            {
                _openSubMenus[i].SetActive(false);
            }
        }

        _openSubMenus.Clear();
    }

    GameObject GetSubMenuByState(SubMenuState state)
    {
        // Returns the first entry matching the state, or null when none is configured.
        for (int i = 0; i < subMenus.Count; i++)
        {
            if (subMenus[i].state == state)
            {
                return subMenus[i].subMenu;
            }
        }
        return null;
    }

    public bool CanOpen(SubMenuState state)
    {
        return this.CanOpen(GetSubMenuByState(state));
    }


    /// <summary>
    /// 判断submenu是否可以打开
    /// </summary>
    public bool CanOpen(GameObject subMenu)
    {
        // A null object (an unmapped state) is never openable.
        if (null != subMenu)
        {
            if (_openSubMenus.Contains(subMenu))
            {
                U2.Debugger.LogFormatColor("red", "当前界面是打开中.");
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// 打开submenu，并初始化它
    /// </summary>
    public void OpenSubMenu(SubMenuState state, Action<bool> callBack = null, params object[] args)
    {
        GameObject submenu = this.GetSubMenuByState(state);
        if (CanOpen(submenu) && null != submenu)
        {
            BaseMenuController menu = submenu.GetComponent<BaseMenuController>();
            // Objects without a BaseMenuController are neither tracked nor opened; the arguments
            // go unchanged to Init, for example a toast's colour, text and optional duration.
            if (null != menu)
            {
                _openSubMenus.Add(submenu);
                menu.Init(callBack, args);
                menu.AnimateIn();
            }
        }
    }

    public void CloseSubMenu(SubMenuState state, Action callBack = null)
    {
        GameObject statePopup = this.GetSubMenuByState(state);
        if (_openSubMenus.Contains(statePopup))
        {
            statePopup.GetComponent<BaseMenuController>().AnimateOut(() =>
            {
                // Runs only after the out animation completes, so the menu stays listed as open
                // until then.
                MenuStateController.Instance.SetOpenState(false);
                StartCoroutine(OnCloseSubMenuCallback(statePopup, callBack));
            });
        }
        else
        {
            if (callBack != null)
            {
                callBack();
            }
        }
    }

    IEnumerator OnCloseSubMenuCallback(GameObject statePopup, Action callBack)
    {
        _openSubMenus.Remove(statePopup);

        // Waits one frame after removal before running the callback.
        yield return null;

        if (callBack != null)
        {
            callBack();
        }
    }
}
