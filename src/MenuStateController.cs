using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using VallaNex;

/// <summary>
/// Opens the main menu's top-level menus (MenuState) one at a time: the menu left animates out,
/// then the one opened is initialised and animates in. It keeps the way back for the back button
/// and the full-screen fade and loading cover; when the menu scene starts it opens MenuRoot and
/// shows the popup a race left in popupType, or else the server's messages.
/// </summary>
public class MenuStateController : MonoBehaviour
{
    /// <summary>
    /// The popups a race leaves for the menus to show when the player comes back.
    /// </summary>
    public enum MenuPopup
    {
        NONE,
        RANK_PENALTY,
        CHECKCHEAT,
        DISCONNECT,
        ACTIVEEXIT
    }

    /// <summary>
    /// A menu and the state that opens it.
    /// </summary>
    [Serializable]
    public class MenuContainer
    {
        public MenuState state;
        public BaseMenuController menu;
    }

    public static MenuStateController Instance;

    /// <summary>
    /// Set once the splash hands over to the menu scene; until then no menu opens.
    /// </summary>
    public static bool initMainMenu;

    /// <summary>
    /// The menu opened when the menu scene starts; it goes back to MAINMENU once used.
    /// </summary>
    public static MenuState MenuRoot = MenuState.MAINMENU;

    public static readonly MenuState multiPlayer = MenuState.MULTI;

    public static MenuPopup popupType;

    /// <summary>
    /// True for the frame in which a back button was pressed; menus read it in Update.
    /// </summary>
    public static bool BackButtonPressed;

    public static event Action<MenuState> OnOpenMenu;

    /// <summary>
    /// Raised when the custom race menu (JOIN_CREATE) opens.
    /// </summary>
    public static event Action OnCustomRaceBegin;

    public event Action<Vector3, ItemType> onGetRewardAni;

    public List<MenuContainer> menus = new List<MenuContainer>();

    /// <summary>
    /// The full-screen cover that FadeOut fades in and FadeIn fades away.
    /// </summary>
    public GameObject fade;
    public float fadeTime = 0.5f;

    public GameObject loading;

    public MenuState CurrentMenuState { get; private set; }
    public MenuState PreviousMenuState { get; private set; }

    /// <summary>
    /// The menus to go back through, the last one first.
    /// </summary>
    readonly List<MenuState> history = new List<MenuState>();

    /// <summary>
    /// True while a menu is opening; no other opens meanwhile.
    /// </summary>
    bool opening;

    bool started;
    ActionHandler actions;

    void Awake()
    {
        Instance = this;
        actions = GetComponent<ActionHandler>();
        if (actions == null)
        {
            actions = gameObject.AddComponent<ActionHandler>();
        }
    }

    void Update()
    {
        if (!started && initMainMenu)
        {
            started = true;
            InitMainMenu();
        }
    }

    void LateUpdate()
    {
        BackButtonPressed = false;
    }

    void InitMainMenu()
    {
        MenuState root = MenuRoot;
        MenuRoot = MenuState.MAINMENU;
        // A menu started on other than the main menu goes back to it.
        if (root != MenuState.MAINMENU)
        {
            history.Add(MenuState.MAINMENU);
        }
        OpenMenu(root);
        if (popupType != MenuPopup.NONE)
        {
            PopupController.Instance.ShowPlainText(ScriptLocalization.Get("FRIENDS_INFO"), ScriptLocalization.Get(popupType.ToString()));
            popupType = MenuPopup.NONE;
        }
        else
        {
            // Else the server's gifts and notes not yet seen.
            PopupController.Instance.CheckMessages();
        }
        // The notice of what this version changed, once a session until the player confirms it.
        VersionChangeManger.Instance.OnCheckVersionChange();
        // The scores whose post failed are sent again.
        HighscoreHelper.ProcessCache();
    }

    BaseMenuController GetMenu(MenuState state)
    {
        MenuContainer container = menus.Find(m => m.state == state);
        return container != null ? container.menu : null;
    }

    public MenuState GetMenuState()
    {
        return CurrentMenuState;
    }

    public bool isOpen(MenuState state)
    {
        return CurrentMenuState == state;
    }

    /// <summary>
    /// False while another menu is opening, and for a state with no menu.
    /// </summary>
    public bool CanOpen(MenuState state)
    {
        return !opening && GetMenu(state) != null;
    }

    public void SetOpenState(bool open)
    {
        opening = open;
    }

    /// <summary>
    /// Opens the menu of this state in place of the current one; the menu open already stays.
    /// Opening a menu on the way back goes back to it; any other adds the menu left to the way back.
    /// </summary>
    public void OpenMenu(MenuState state)
    {
        if (state == CurrentMenuState)
        {
            return;
        }
        if (!CanOpen(state))
        {
            Debug.LogWarning("Cannot open menu " + state);
            return;
        }
        BaseMenuController left = GetMenu(CurrentMenuState);
        BaseMenuController next = GetMenu(state);

        int back = history.IndexOf(state);
        if (back >= 0)
        {
            history.RemoveRange(back, history.Count - back);
        }
        else if (CurrentMenuState != MenuState.NONE)
        {
            history.Add(CurrentMenuState);
        }
        PreviousMenuState = CurrentMenuState;
        CurrentMenuState = state;

        opening = true;
        Action show = () =>
        {
            next.Init(null);
            next.AnimateIn(() => opening = false);
        };
        if (left != null)
        {
            left.AnimateOut(show);
        }
        else
        {
            show();
        }

        if (state == MenuState.JOIN_CREATE && OnCustomRaceBegin != null)
        {
            OnCustomRaceBegin();
        }
        if (OnOpenMenu != null)
        {
            OnOpenMenu(state);
        }
    }

    /// <summary>
    /// Goes back to the menu before the current one; with none, nothing happens.
    /// </summary>
    public void PreviousMenu()
    {
        if (history.Count > 0)
        {
            OpenMenu(history[history.Count - 1]);
        }
    }

    /// <summary>
    /// Animates the current menu out, leaving no menu open, then calls back.
    /// </summary>
    public void CloseCurrent(Action onComplete)
    {
        BaseMenuController menu = GetMenu(CurrentMenuState);
        PreviousMenuState = CurrentMenuState;
        CurrentMenuState = MenuState.NONE;
        if (menu != null)
        {
            menu.AnimateOut(onComplete);
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Raises onGetRewardAni: a reward of this type was collected at this position.
    /// </summary>
    public void GetRewardAni(Vector3 position, ItemType type)
    {
        if (onGetRewardAni != null)
        {
            onGetRewardAni(position, type);
        }
    }

    /// <summary>
    /// Fades the cover away, showing the menus.
    /// </summary>
    public void FadeIn()
    {
        fade.SetActive(true);
        actions.ClearActions();
        actions.FadeTo(fade, 1f, 0f, fadeTime, Easing.EasingType.LINEAR).Func(fade, go => go.SetActive(false));
    }

    /// <summary>
    /// Fades the cover in over the menus.
    /// </summary>
    public void FadeOut()
    {
        fade.SetActive(true);
        actions.ClearActions();
        actions.FadeTo(fade, 0f, 1f, fadeTime, Easing.EasingType.LINEAR);
    }

    /// <summary>
    /// Shows the loading screen at once, for a scene load that starts from outside the menus.
    /// </summary>
    public void ForceLoading()
    {
        loading.SetActive(true);
    }
}
