using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using VallaNex;

/// <summary>
/// The addresses of the started server stand-ins that the scenes point the game at.
/// </summary>
public class ServerUrls
{
    /// <summary>
    /// The backend's base URL, set as Backend.ServerUrl.
    /// </summary>
    public string Backend;

    /// <summary>
    /// The social server's port on 127.0.0.1, set as SocialClient.port; 0 when none runs.
    /// </summary>
    public int Social;

    /// <summary>
    /// The chat server's port on 127.0.0.1, set as ChatClient.port; 0 when none runs.
    /// </summary>
    public int Chat;
}

/// <summary>
/// What the game's scenes hold, built in place of the engine's scene files: the splash (the first
/// scene, with the objects that outlive it), the main menu and the race tracks. Each object is
/// made inactive, given its components and inspector values, then woken, as a scene load does.
/// </summary>
public static class Scenes
{
    public const string Splash = "splash";

    /// <summary>
    /// The cars the game offers, as CarManager's inspector lists them.
    /// </summary>
    public static readonly string[] Cars = { CarManager.startingCar, "5.Mustang", ActivityUtils.FootBallWorldCup_CarName };

    /// <summary>
    /// The career cup's tracks in order; "newGuider" is the guided first race. Each is a scene.
    /// </summary>
    public static readonly string[] Tracks = { "newGuider", "Canyon", "Harbour" };

    /// <summary>
    /// Registers the scene builders and the build's scene list, the splash first.
    /// </summary>
    public static void Register(ServerUrls servers)
    {
        EngineHost.BuildScenes.Clear();
        EngineHost.BuildScenes.Add(Splash);
        EngineHost.BuildScenes.Add(Singleton.mainmenuScene);
        EngineHost.BuildScenes.AddRange(Tracks);
        EngineHost.SceneBuilders[Splash] = () => BuildSplash(servers);
        foreach (string car in Cars)
        {
            EngineHost.Prefabs["Cars_garage/" + car + "_garage"] = () => GarageCar(car);
        }
        EngineHost.Prefabs["Video/AVProVideo"] = VideoView;
        EngineHost.SceneBuilders[Singleton.mainmenuScene] = BuildMainMenu;
        foreach (string track in Tracks)
        {
            EngineHost.SceneBuilders[track] = BuildTrack;
        }
    }

    /// <summary>
    /// The game's shared settings from its own defaults (the league limits, the car upgrade
    /// settings), as the editor uploads them with Backend.SaveShared: the shared store's bytes,
    /// compressed. The backend stand-in is started holding them.
    /// </summary>
    public static byte[] SharedSettings()
    {
        // A store that is never woken, so it neither registers nor loads.
        CloudPlayerPrefs prefs = Inactive("SharedSettings").AddComponent<CloudPlayerPrefs>();
        prefs.SetInt("data_version", 1);
        foreach (int limit in LeagueManager.DefaultLimits)
        {
            prefs.AddIntToList("leagueLimits", limit);
        }
        // The career page's rewards, one for each of its reward items, in coins.
        foreach (int coins in new[] { 100, 200, 300 })
        {
            prefs.AddStringToList("careerSpecialChestsNew01", "{\"coins\":" + coins + "}");
        }
        prefs.SetString(typeof(CarUpgradeManager).Name, "{\"settings\":" + JsonUtility.ToJson(new CarUpgradeManager.Settings()) + "}");
        byte[] bytes = CLZF2.Compress(prefs.CreateBytes());
        UnityEngine.Object.DestroyImmediate(prefs.gameObject);
        return bytes;
    }

    /// <summary>
    /// The splash: the managers that live for the whole run (kept across loads with the popup,
    /// which marks its object so), the login and the splash menu with its play button.
    /// </summary>
    static void BuildSplash(ServerUrls servers)
    {
        // The popup keeps its object across scene loads, so the managers sit on it too.
        GameObject persistent = Inactive("Persistent");
        persistent.AddComponent<Camera>();
        persistent.AddComponent<ActionHandler>();
        PopupController popup = persistent.AddComponent<PopupController>();
        Wire(popup, persistent);
        UI("PopupCanvas", persistent).AddComponent<Canvas>();
        FillPopup(popup);
        Manager<CurrencyManager>(persistent);
        Manager<SkinAtlasRenderer>(persistent);
        Manager<CarUpgradeManager>(persistent).settings = new CarUpgradeManager.Settings();

        Manager<CloudPlayerPrefs>(persistent);
        // The second store holds the server's shared settings; the inspector marks it shared.
        CloudPlayerPrefs shared = Manager<CloudPlayerPrefs>(persistent);
        typeof(CloudPlayerPrefs).GetField("is_shared", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(shared, true);
        Backend backend = Manager<Backend>(persistent);
        backend.ServerUrl = servers.Backend;
        LevelManager levels = Manager<LevelManager>(persistent);
        FillLevels(levels);
        CarManager cars = Manager<CarManager>(persistent);
        FillCars(cars);
        // The online transport sits beside the multiplayer helper.
        GameObject multiplayer = Child("MultiplayerHelper", persistent);
        multiplayer.AddComponent<MultiplayerHelper>();
        multiplayer.AddComponent<CheetahImplementation>();
        // The custom race lobby's helper outlives the race, whose end it hears.
        multiplayer.AddComponent<CustomRaceHelper>();
        // The remote settings (such as the room refresh rate).
        Manager<PriviFenSDKUtils>(persistent);
        Manager<DailyChallengeHelper>(persistent);
        // The AI drivers' difficulty.
        Manager<AdaptiveDifficulty>(persistent);
        Manager<VallaNex.Analytics>(persistent).ServerUrl = servers.Backend + "/event";
        Manager<AnalyticsManager>(persistent);
        Manager<AppsFlyerHelper>(persistent);
        // Logs the application's pauses and resumes.
        Manager<ApplicationUtils>(persistent);
        Manager<VersionChangeManger>(persistent).versionChangeInfos = VersionNotices();
        // The social link points at the social server on 127.0.0.1 (at its written port, where no
        // one listens, when the run starts none).
        CyvaVik.SocialClient social = Manager<CyvaVik.SocialClient>(persistent);
        social.host = "127.0.0.1";
        social.port = servers.Social != 0 ? servers.Social : social.port;
        // Asks for the server's activities (the sign-in calendar, the special offer) at each login.
        Manager<ActivityManager>(persistent);
        // The chat link points at the chat server on 127.0.0.1.
        ChatClient.Instance.host = "127.0.0.1";
        ChatClient.Instance.port = servers.Chat;
        persistent.SetActive(true);
        // The receiver of shared room links, which the custom race lobby reports joins to.
        CMPShareLoginReceive.Initialize();
        // Made here, on the game thread, for the actions that other threads post.
        new GameObject("UnityThreadDispatcher", typeof(UnityThreadDispatcher));

        GameObject splash = Inactive("Splash");
        splash.AddComponent<AsyncSceneManager>();
        splash.AddComponent<AccountHelper>();
        SplashMenuController menu = splash.AddComponent<SplashMenuController>();
        GameObject logout = UI("logoutRoot", splash);
        Wire(logout.AddComponent<SplashLogoutHelper>(), logout);
        menu.logoutRoot = logout;
        Wire(menu, splash);
        menu.playButton.onClick.AddListener(menu.OnPlayButton);
        // The sign-in buttons and the logout panel's button, as the inspector hooks them.
        menu.facebookButton.AddComponent<Button>().onClick.AddListener(menu.OnFacebookButton);
        menu.socialButton.AddComponent<Button>().onClick.AddListener(menu.OnGoogleButton);
        UI("LogoutButton", logout).AddComponent<Button>().onClick.AddListener(menu.OnLogoutButton);
        // The shine that sweeps across the play button every two seconds.
        PlayHightlightController shine = menu.playButton.gameObject.AddComponent<PlayHightlightController>();
        shine.highLightItem = (RectTransform)UI("highLightItem", menu.playButton.gameObject).transform;
        shine.time = 2f;
        splash.SetActive(true);

        // The logo intro hands over to the splash: its fade starts loading the main menu.
        SplashMenuController.initFade = true;
    }

    /// <summary>
    /// The main menu: the menu states and the menu the splash hands over to (the main menu's own
    /// controller is not among the game's files: a plain menu stands in its place), the garage,
    /// the options and the toast overlay.
    /// </summary>
    static void BuildMainMenu()
    {
        GameObject root = Inactive("MainMenu");
        MenuStateController states = root.AddComponent<MenuStateController>();
        Wire(states, root);
        BaseMenuController main = Menu<BaseMenuController>("MainMenuWindow", root);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.MAINMENU, menu = main });
        // The main menu's tab bar leads to the menus that no code of the game opens.
        MenuTabs(main.gameObject, MenuState.CAREER, MenuState.SINGLE, MenuState.MULTI, MenuState.GARAGE, MenuState.OPTIONS);
        // The daily challenge's button starts the day's challenge race.
        UI("DailyChallengeButton", main.gameObject).AddComponent<Button>().onClick.AddListener(DailyChallengeHelper.Instance.OpenGame);
        // The chest boost counter, with the countdown that it hides when the boosts are full.
        GameObject bonus = UI("ChestBonus", main.gameObject);
        ChestBonusController chestBonus = bonus.AddComponent<ChestBonusController>();
        chestBonus.timeLeft = UI("timeLeft", UI("Countdown", bonus)).AddComponent<TMPro.TextMeshProUGUI>();
        Wire(chestBonus, bonus);
        // The custom race menus: join or create, and the room's lobby.
        BuildCustomRaceMenus(root, states);
        // The chat of the custom race rooms.
        Manager<ChatController>(root);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.MATCHMAKING, menu = Menu<MatchMakingController>("MatchMaking", root) });
        // Fetches the server's notice as the menu scene starts; the notice dialog on the main
        // menu's window shows it.
        root.AddComponent<NewsHelper>();
        GameObject notice = UI("Notice", main.gameObject);
        NoticeMenuController noticeMenu = notice.AddComponent<NoticeMenuController>();
        Wire(noticeMenu, notice);
        noticeMenu.noticeDlg.SetActive(false);
        noticeMenu.noticeBtnText.gameObject.AddComponent<Button>().onClick.AddListener(noticeMenu.onNoticeClickCallBack);
        noticeMenu.sureBtnText.gameObject.AddComponent<Button>().onClick.AddListener(noticeMenu.onCloseClickCallBack);
        BuildGarage(root, states);
        BuildOptions(root, states);
        SubMenuStateController overlays = root.AddComponent<SubMenuStateController>();
        ToastController toast = Menu<ToastController>("Toast", root);
        toast.redColor = Color.red;
        toast.yellowColor = new Color(1f, 0.92f, 0.016f);
        toast.greenColor = Color.green;
        toast.writeColor = Color.white;
        overlays.subMenus.Add(new SubMenuContainer { state = SubMenuState.TOAST, subMenu = toast.gameObject });
        BuildSinglePlayerMenus(root, states);
        BuildRoomSettings(root, states);
        BuildLeaderboard(root, states);
        BuildNotices(root, overlays);
        BuildCarOffer(root, overlays);
        BuildShop(root, states);
        root.SetActive(true);
        // The share bridges start with the menu, once logged in, so that a link the game was
        // opened with can join its room; they live on across scenes.
        CMPShareUtils.Initialize();
        CMPShareLoginReceive.Initialize();
    }

    /// <summary>
    /// The multiplayer menu that the career's multiplayer prompt opens (its controller is not
    /// among the game's files: a plain menu with its matchmaking and custom race buttons), the
    /// custom race menu with its create, quick join and join buttons, and the room's lobby with
    /// its row, whose copies are shown, and its ready, start, settings, leave and chat buttons.
    /// </summary>
    static void BuildCustomRaceMenus(GameObject root, MenuStateController states)
    {
        BaseMenuController multi = Menu<BaseMenuController>("MultiMenu", root);
        UI("MatchmakingButton", multi.gameObject).AddComponent<Button>().onClick.AddListener(() => MenuStateController.Instance.OpenMenu(MenuState.MATCHMAKING));
        UI("CustomRaceButton", multi.gameObject).AddComponent<Button>().onClick.AddListener(() => MenuStateController.Instance.OpenMenu(MenuState.JOIN_CREATE));
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.MULTI, menu = multi });

        JoinCreateMenuController join = Menu<JoinCreateMenuController>("JoinCreate", root);
        UI("CreateButton", join.gameObject).AddComponent<Button>().onClick.AddListener(join.OnCreateButton);
        UI("QuickJoinButton", join.gameObject).AddComponent<Button>().onClick.AddListener(join.OnQuickJoinButton);
        UI("JoinButton", join.gameObject).AddComponent<Button>().onClick.AddListener(join.OnJoinButton);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.JOIN_CREATE, menu = join });

        CustomRaceController lobby = Menu<CustomRaceController>("CustomRaceLobby", root);
        GameObject prefabs = UI("LobbyPrefabs", root);
        prefabs.SetActive(false);
        lobby.playerPrefab = Part<CustomRacePlayerItem>("PlayerItem", prefabs);
        lobby.playerPrefab.kickButton.onClick.AddListener(lobby.playerPrefab.OnKickButton);
        lobby.playerRoot = UI("Rows", lobby.gameObject).transform;
        UI("ReadyButton", lobby.gameObject).AddComponent<Button>().onClick.AddListener(lobby.OnReadyButton);
        lobby.startButton.AddComponent<Button>().onClick.AddListener(lobby.OnStartButton);
        lobby.settingsButton.AddComponent<Button>().onClick.AddListener(lobby.OnSettingsButton);
        UI("LeaveButton", lobby.gameObject).AddComponent<Button>().onClick.AddListener(lobby.OnBackButton);
        UI("SendButton", lobby.gameObject).AddComponent<Button>().onClick.AddListener(lobby.OnSendButton);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.CUSTOMRACE_LOBBY, menu = lobby });
    }

    /// <summary>
    /// The custom race room's settings menu, with its map, laps and seats buttons.
    /// </summary>
    static void BuildRoomSettings(GameObject root, MenuStateController states)
    {
        RoomCreateController room = Menu<RoomCreateController>("RoomSettings", root);
        UI("MapButton", room.gameObject).AddComponent<Button>().onClick.AddListener(room.OnMapButton);
        UI("LapsButton", room.gameObject).AddComponent<Button>().onClick.AddListener(room.OnLapsButton);
        UI("SeatsButton", room.gameObject).AddComponent<Button>().onClick.AddListener(room.OnSeatsButton);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.CREATE_ROOM, menu = room });
    }

    /// <summary>
    /// The friends' leaderboard and its row, whose copies are shown.
    /// </summary>
    static void BuildLeaderboard(GameObject root, MenuStateController states)
    {
        LeaderboardMenuController board = Menu<LeaderboardMenuController>("Leaderboard", root);
        GameObject prefabs = UI("LeaderboardPrefabs", root);
        prefabs.SetActive(false);
        board.itemPrefab = Part<TopPlayerItem>("TopPlayerItem", prefabs);
        board.itemPrefab.trophySprite = new Sprite { name = "trophy" };
        board.itemPrefab.legendarySprite = new Sprite { name = "legendary" };
        board.itemPrefab.gameObject.AddComponent<Button>().onClick.AddListener(board.itemPrefab.OnClick);
        board.itemRoot = UI("Rows", board.gameObject).transform;
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.LEADERBOARDS, menu = board });
    }

    /// <summary>
    /// The social notice and version change sub-menus with their buttons, and the version label.
    /// </summary>
    static void BuildNotices(GameObject root, SubMenuStateController overlays)
    {
        SocialNotice(root, overlays);
        VersionChangeController version = Menu<VersionChangeController>("VersionChange", root);
        UI("ConfirmButton", version.gameObject).AddComponent<Button>().onClick.AddListener(version.OnConfirmButton);
        UI("CloseButton", version.gameObject).AddComponent<Button>().onClick.AddListener(version.OnCloseButton);
        overlays.subMenus.Add(new SubMenuContainer { state = SubMenuState.VERSION_CHANGE, subMenu = version.gameObject });
        GameObject label = UI("VersionText", root);
        label.AddComponent<TMPro.TextMeshProUGUI>();
        label.AddComponent<VersionText>();
    }

    /// <summary>
    /// The social notice sub-menu (a results row's friend request) with its Yes and No buttons.
    /// </summary>
    static void SocialNotice(GameObject root, SubMenuStateController overlays)
    {
        SocialNoticeController social = Menu<SocialNoticeController>("SocialNotice", root);
        UI("YesButton", social.gameObject).AddComponent<Button>().onClick.AddListener(social.OnYesButton);
        UI("NoButton", social.gameObject).AddComponent<Button>().onClick.AddListener(social.OnNoButton);
        overlays.subMenus.Add(new SubMenuContainer { state = SubMenuState.SOCIAL_NOTICE, subMenu = social.gameObject });
    }

    /// <summary>
    /// What this version changed: one notice, a blank picture, shown until the player confirms it.
    /// </summary>
    static VersionChangeInfos VersionNotices()
    {
        VersionChangeInfos infos = ScriptableObject.CreateInstance<VersionChangeInfos>();
        infos.changeInfos.Add(new VersionChangeInfo { versionChangeKey = "version_change_" + Application.version, isNotice = true, changeSprite = new Sprite { name = "versionChange" } });
        return infos;
    }

    /// <summary>
    /// The offer of the event's car as its sub-menu: the store item, the garage's car, its skins
    /// and the buy button.
    /// </summary>
    static void BuildCarOffer(GameObject root, SubMenuStateController overlays)
    {
        BaseMenuController menu = Menu<BaseMenuController>("CarOffer", root);
        CarUnlockAE86Controller offer = menu.gameObject.AddComponent<CarUnlockAE86Controller>();
        Wire(offer, menu.gameObject);
        offer.inappItem = Part<InappItemHelper>("inappItem", menu.gameObject);
        offer.carSelector = root.GetComponentInChildren<CarSelectorSwap>(true);
        for (int i = 0; i < ActivityUtils.FootBallWorldCup_CarSkins.Length; i++)
        {
            GameObject item = UI("Skin" + i, menu.gameObject);
            SkinItemController skin = item.AddComponent<SkinItemController>();
            Wire(skin, item);
            Tappable(item);
            item.GetComponent<Button>().onClick.AddListener(skin.OnClick);
            offer.skinItems.Add(skin);
        }
        overlays.subMenus.Add(new SubMenuContainer { state = SubMenuState.FOOTBALL_WORLDCUP, subMenu = menu.gameObject });
    }

    /// <summary>
    /// A tab bar of a tab for each menu state, side by side; a tab opens its menu. The menu whose
    /// window holds the bar has its controller missing from the game's files, so the bar's
    /// callback stands in for it.
    /// </summary>
    static void MenuTabs(GameObject window, params MenuState[] menus)
    {
        TabController tabs = UI("MenuTabs", window).AddComponent<TabController>();
        TabButton[] buttons = Tabs(tabs, menus.Select(menu => menu.ToString()).ToArray());
        for (int i = 0; i < menus.Length; i++)
        {
            buttons[i].menuState = menus[i];
        }
        tabs.onTabButton = i => MenuStateController.Instance.OpenMenu(buttons[i].menuState);
    }

    /// <summary>
    /// The shop, which a menu short of coins or diamonds opens (its controller is not among the
    /// game's files: a plain menu stands in its place), with its tab bar: a tab for each currency,
    /// side by side.
    /// </summary>
    static void BuildShop(GameObject root, MenuStateController states)
    {
        BaseMenuController shop = Menu<BaseMenuController>("Shop", root);
        ShopTabController tabs = UI("TabBar", shop.gameObject).AddComponent<ShopTabController>();
        TabButton[] buttons = Tabs(tabs, Enum.GetNames(typeof(ShopState)));
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].shopState = (ShopState)i;
        }
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.SHOP, menu = shop });
    }

    /// <summary>
    /// Gives a tab bar its highlight and colours, and a tab of each name side by side, each
    /// clicking through to its TabButton.
    /// </summary>
    static TabButton[] Tabs(TabController tabs, string[] names)
    {
        tabs.selected = (RectTransform)UI("Selected", tabs.gameObject).transform;
        tabs.selectedColor = Color.white;
        tabs.inactiveColor = Color.gray;
        TabButton[] buttons = new TabButton[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            GameObject tab = UI(names[i], tabs.gameObject);
            ((RectTransform)tab.transform).anchoredPosition = new Vector2(200 * i, 0);
            ((RectTransform)tab.transform).sizeDelta = new Vector2(180, 60);
            Tappable(tab);
            buttons[i] = tab.AddComponent<TabButton>();
            buttons[i].text = tab.AddComponent<TMPro.TextMeshProUGUI>();
            tab.GetComponent<Button>().onClick.AddListener(buttons[i].OnClick);
        }
        return buttons;
    }

    /// <summary>
    /// The popup's contents: each root gets its helper, the previews their cars, and the Yes and
    /// No buttons their labels and clicks.
    /// </summary>
    static void FillPopup(PopupController popup)
    {
        PaintPopupHelper paint = popup.paintRoot.AddComponent<PaintPopupHelper>();
        Wire(paint, popup.paintRoot);
        paint.skin = Part<SkinItemController>("skin", popup.paintRoot);
        paint.carPreview = Preview(popup.paintRoot);
        foreach (GameObject root in new[] { popup.upgradeRoot, popup.partRoot })
        {
            UpgradePopupHelper upgrade = root.AddComponent<UpgradePopupHelper>();
            Wire(upgrade, root);
            upgrade.carPreview = Preview(root);
        }
        TimeTrialPopupHelper timeTrial = popup.timeTrialRoot.AddComponent<TimeTrialPopupHelper>();
        Wire(timeTrial, popup.timeTrialRoot);
        timeTrial.carPreview = Preview(popup.timeTrialRoot);
        UI("RaceButton", popup.timeTrialRoot).AddComponent<Button>().onClick.AddListener(timeTrial.OnRaceButton);
        UI("WatchButton", popup.timeTrialRoot).AddComponent<Button>().onClick.AddListener(timeTrial.OnWatchButton);
        Wire(popup.currencyRoot.AddComponent<CurrencyPopupHelper>(), popup.currencyRoot);
        Wire(popup.bundleRoot.AddComponent<BundlePopupHelper>(), popup.bundleRoot);
        Wire(popup.inputRoot.AddComponent<InputPopupHelper>(), popup.inputRoot);
        LoginPopupHelper login = popup.loginRoot.AddComponent<LoginPopupHelper>();
        Wire(login, popup.loginRoot);
        UI("FacebookButton", popup.loginRoot).AddComponent<Button>().onClick.AddListener(login.OnFacebookButton);
        UI("GoogleButton", popup.loginRoot).AddComponent<Button>().onClick.AddListener(login.OnGoogleButton);
        UI("CancelButton", popup.loginRoot).AddComponent<Button>().onClick.AddListener(login.OnCancelButton);
        Wire(popup.waitServerRoot.AddComponent<WaitForServerPopup>(), popup.waitServerRoot);
        Wire(popup.shopRoot.AddComponent<ShopPopupContent>(), popup.shopRoot);
        UI("label", popup.YesButton.gameObject).AddComponent<TMPro.TextMeshProUGUI>();
        UI("label", popup.NoButton.gameObject).AddComponent<TMPro.TextMeshProUGUI>();
        popup.YesButton.onClick.AddListener(popup.OnYesButton);
        popup.NoButton.onClick.AddListener(popup.OnNoButton);
    }

    /// <summary>
    /// A car preview that a popup shows its car in, rendered to an image.
    /// </summary>
    static CarPreviewController Preview(GameObject parent)
    {
        GameObject go = UI("carPreview", parent);
        go.SetActive(false);
        go.AddComponent<Camera>();
        go.AddComponent<RawImage>();
        go.AddComponent<RenderImageRaw>();
        CarPreviewController preview = go.AddComponent<CarPreviewController>();
        preview.carRoot = go.transform;
        preview.ShowSelectedCar = false;
        go.SetActive(true);
        return preview;
    }

    /// <summary>
    /// The garage: the car carousel on the stage and the menus around it (the garage with its lock
    /// and normal panels, paint, the car built and the car unlocked).
    /// </summary>
    static void BuildGarage(GameObject root, MenuStateController states)
    {
        GameObject stage = Inactive("CarSelector");
        stage.transform.SetParent(root.transform, false);
        CarSelectorSwap selector = stage.AddComponent<CarSelectorSwap>();
        Wire(selector, stage);
        foreach (FieldInfo field in typeof(CarSelectorSwap).GetFields().Where(f => f.FieldType == typeof(StatsItem) || f.FieldType == typeof(Material)))
        {
            field.SetValue(selector, field.FieldType == typeof(Material) ? new Material(Shader.Find(field.Name)) : Part<StatsItem>(field.Name, stage));
        }
        selector.shadowRenderer = Part<DynamicShadowProjector.DrawTargetObject>("shadowRenderer", stage);
        selector.shadowRenderer.gameObject.AddComponent<DynamicShadowProjector.ShadowTextureRenderer>();
        selector.shadowRenderer.gameObject.AddComponent<ShadowProjectorFollow>();

        BaseMenuController window = Menu<BaseMenuController>("GarageWindow", root);
        GarageController garage = window.gameObject.AddComponent<GarageController>();
        Wire(garage, window.gameObject);
        garage.carSelector = selector;
        selector.garage = garage;
        // The carousel's arrows step through the cars.
        UI("PreviousButton", window.gameObject).AddComponent<Button>().onClick.AddListener(selector.OnPreviousButton);
        UI("NextButton", window.gameObject).AddComponent<Button>().onClick.AddListener(selector.OnNextButton);
        CarUnlockMenuController unlock = garage.lockMenu.AddComponent<CarUnlockMenuController>();
        Wire(unlock, garage.lockMenu);
        unlock.garage = garage;
        unlock.voidButton = Part<VideoButton>("voidButton", garage.lockMenu);
        foreach (CarManager.CarPart part in Enum.GetValues(typeof(CarManager.CarPart)))
        {
            GameObject button = UI(part.ToString(), unlock.partRoot);
            button.AddComponent<Button>().onClick.AddListener(() => unlock.OnPartButton(button));
            UnlockButtonHelper helper = button.AddComponent<UnlockButtonHelper>();
            Wire(helper, button);
            helper.partType = part;
            helper.currencyType = CurrencyManager.CurrencyType.HARD;
            unlock.partButtons.Add(helper);
        }
        selector.carUnlock = unlock;

        CarPaintController paint = Menu<CarPaintController>("PaintWindow", root);
        paint.carSelector = selector;
        paint.selectionButton = Part<SelectionButton>("selectionButton", paint.gameObject);
        paint.selectionButton.gameObject.AddComponent<Button>().onClick.AddListener(paint.OnSelectButton);
        GameObject item = UI("PaintItem", root);
        item.SetActive(false);
        SkinItemController skin = item.AddComponent<SkinItemController>();
        Wire(skin, item);
        Tappable(item);
        item.GetComponent<Button>().onClick.AddListener(skin.OnClick);
        paint.PaintItemPrefab = item;
        // The event car's panel and its skin's view hold the button that opens the car's offer.
        foreach (GameObject panel in new[] { unlock.footBallWorldCupRoot, paint.viewFootBall })
        {
            UI("OfferButton", panel).AddComponent<Button>().onClick.AddListener(() => SubMenuStateController.Instance.OpenSubMenu(SubMenuState.FOOTBALL_WORLDCUP));
        }

        CarBuildMenuController build = Menu<CarBuildMenuController>("CarBuildWindow", root);
        build.carSelector = selector;
        build.gameObject.AddComponent<ActionHandler>();
        UI("OkButton", build.gameObject).AddComponent<Button>().onClick.AddListener(build.OnOkButton);
        CarUnlockAnimationMenuController unlocked = Menu<CarUnlockAnimationMenuController>("CarUnlockWindow", root);
        unlocked.carSelector = selector;
        unlocked.gameObject.AddComponent<ActionHandler>();
        UI("OkButton", unlocked.buttonRoot.gameObject).AddComponent<Button>().onClick.AddListener(unlocked.OnOkButton);

        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.GARAGE, menu = window });
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.PAINT, menu = paint });
        // The garage's tabs: the car and its paint.
        MenuTabs(window.gameObject, MenuState.GARAGE, MenuState.PAINT);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.CAR_BUILD, menu = build });
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.CAR_UNLOCK, menu = unlocked });
        stage.SetActive(true);
    }

    /// <summary>
    /// The options menu: its five tabs, named on the top bar, the language choice and the volume
    /// sliders.
    /// </summary>
    static void BuildOptions(GameObject root, MenuStateController states)
    {
        OptionsController options = Menu<OptionsController>("OptionsWindow", root);
        UnityEngine.Events.UnityAction[] tabClicks = { options.OnGeneralButton, options.OnGraphicsButton, options.OnAudioButton, options.OnAboutButton, options.OnDevelopButton };
        for (int i = 0; i < 5; i++)
        {
            GameObject tab = UI("Tab" + i, options.topBar.gameObject);
            tab.AddComponent<TMPro.TextMeshProUGUI>();
            Tappable(tab);
            tab.GetComponent<Button>().onClick.AddListener(tabClicks[i]);
        }
        // A button for each of the game's languages, by its code.
        GameObject languages = UI("languageSelect", options.gameObject);
        languages.SetActive(false);
        options.languageSelect = languages.AddComponent<SelectionButtonController>();
        foreach (string code in new[] { "en", "de", "fr", "es", "it", "pt", "ru", "ja", "ko", "zh" })
        {
            options.languageSelect.choices.Add(new SelectionButtonController.Choice { value = code, button = UI(code, languages).AddComponent<Button>() });
        }
        languages.SetActive(true);
        options.languageSelect.settingsKey = "language";
        options.soundSlider = Part<SliderSelectionController>("soundSlider", options.gameObject);
        options.soundSlider.settingsKey = "sound_volume";
        options.musicSlider = Part<SliderSelectionController>("musicSlider", options.gameObject);
        options.musicSlider.settingsKey = "music_volume";
        // The about tab's links and its data panel (the back bar returns from it), and the
        // developer tab's buttons.
        UI("TermsButton", options.aboutMenu).AddComponent<Button>().onClick.AddListener(options.OnTermsOfService);
        UI("PrivacyButton", options.aboutMenu).AddComponent<Button>().onClick.AddListener(options.OnPrivacyPolicy);
        UI("ADChoicesButton", options.aboutMenu).AddComponent<Button>().onClick.AddListener(options.OnADChoices);
        options.aboutDatabButton.AddComponent<Button>().onClick.AddListener(options.OnDataManagement);
        UI("DeleteMyDataButton", options.aboutData).AddComponent<Button>().onClick.AddListener(options.OnDeleteMyData);
        UI("DontCollectButton", options.aboutData).AddComponent<Button>().onClick.AddListener(options.OnDontCollectMyData);
        options.topBarBack.gameObject.AddComponent<Button>().onClick.AddListener(options.OnClickTopBarBack);
        UI("SetIPButton", options.developRoot).AddComponent<Button>().onClick.AddListener(options.DevelopSetIP);
        UI("SetMassButton", options.developRoot).AddComponent<Button>().onClick.AddListener(options.DevelopSetMass);
        UI("UnlockLevelButton", options.developRoot).AddComponent<Button>().onClick.AddListener(options.SetUnlockAllLevel);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.OPTIONS, menu = options });
    }

    /// <summary>
    /// Makes the UI object a button with its pressed and normal looks.
    /// </summary>
    static void Tappable(GameObject go)
    {
        go.AddComponent<Button>();
        ButtonHelper helper = go.AddComponent<ButtonHelper>();
        helper.rootTransform = (RectTransform)go.transform;
        helper.normalState = ScriptableObject.CreateInstance<ButtonState>();
        // The normal look keeps the authored size and colours.
        helper.normalState.scale = 1;
        helper.normalState.bgColor = Color.white;
    }

    /// <summary>
    /// The garage model of a car, the prefab under Resources/Cars_garage: a body that takes the
    /// skin, windows, lights and four wheels of tire and rim.
    /// </summary>
    static GameObject GarageCar(string name)
    {
        var go = new GameObject(name + "_garage");
        GarageCar car = go.AddComponent<GarageCar>();
        car.carMesh = Drawn("Body", go).gameObject;
        car.carWindows = Drawn("Windows", go).gameObject;
        car.carLights = Child("Lights", go);
        for (int i = 0; i < 4; i++)
        {
            MeshRenderer tire = Drawn("Tire" + i, go);
            car.tireControllers.Add(new GarageCar.Tire { tire = tire, rim = Drawn("Rim", tire.gameObject) });
        }
        return go;
    }

    /// <summary>
    /// The video view, the prefab under Resources/Video: the media player and its controller.
    /// </summary>
    static GameObject VideoView()
    {
        var go = new GameObject("AVProVideo", typeof(RectTransform));
        VideoController video = go.AddComponent<VideoController>();
        video.mediaPlayer = go.AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
        video.rectTrans = (RectTransform)go.transform;
        return go;
    }

    static MeshRenderer Drawn(string name, GameObject parent)
    {
        MeshRenderer renderer = Child(name, parent).AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard"));
        return renderer;
    }

    /// <summary>
    /// The single-player races: the career's list of seasons and tracks, a track's page with the
    /// race button, the rewards a track's chest opens, the parts the tracks unlock, the time
    /// trial, the menus' tutorials and the cover drawn over the menus while a race loads.
    /// </summary>
    static void BuildSinglePlayerMenus(GameObject root, MenuStateController states)
    {
        // The list's prefabs wait under a hidden holder; their copies are shown.
        GameObject prefabs = UI("CareerPrefabs", root);
        prefabs.SetActive(false);
        CareerMenuController career = Menu<CareerMenuController>("CareerMenu", root);
        foreach (GameObject prefab in new[] { career.levelPrefab, career.comingSoonPrefab, career.seaonBarPrefab, career.seaonPrefab, career.multiplayerPromptPrefab })
        {
            prefab.transform.SetParent(prefabs.transform, false);
        }
        // A track's tile opens its page and its chest claims the result kept on the device.
        CareerButton level = TrackButton(career.levelPrefab);
        Tappable(level.gameObject);
        level.GetComponent<Button>().onClick.AddListener(level.OnClick);
        level.chest.AddComponent<Button>().onClick.AddListener(level.OnClickChest);
        TrackButton(career.comingSoonPrefab);
        GameObject stats = UI("Stats", career.seaonBarPrefab);
        Wire(stats.AddComponent<CareerStats>(), stats);
        UI("CareerButtons", career.seaonPrefab);
        career.multiplayerPromptPrefab.AddComponent<Button>();
        UI("StartButton", career.gameObject).AddComponent<Button>().onClick.AddListener(career.StartCareer);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.CAREER, menu = career });

        CareerPageMenuController page = Menu<CareerPageMenuController>("CareerPage", root);
        page.careerButton = TrackButton(UI("Track", page.gameObject));
        UI("RaceButton", page.gameObject).AddComponent<Button>().onClick.AddListener(page.OnRaceButton);
        UI("GarageButton", page.gameObject).AddComponent<Button>().onClick.AddListener(page.OnGarageButton);
        for (int i = 0; i < 3; i++)
        {
            page.ghostTimes.Add(UI("GhostTime" + i, page.gameObject).AddComponent<TMPro.TextMeshProUGUI>());
            GameObject item = UI("Reward" + i, page.gameObject);
            CareerRewardItem reward = item.AddComponent<CareerRewardItem>();
            Wire(reward, item);
            page.rewardItems.Add(reward);
            page.rewardTexts.Add(UI("RewardText", item).AddComponent<TMPro.TextMeshProUGUI>());
        }
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.CAREER_PAGE, menu = page });
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.REWARDS, menu = BuildRewards(root) });
        TimeTrialMenuController timeTrial = Menu<TimeTrialMenuController>("TimeTrialMenu", root);
        UI("StartRaceButton", timeTrial.gameObject).AddComponent<Button>().onClick.AddListener(timeTrial.OnStartRaceButton);
        UI("LeaderboardButton", timeTrial.gameObject).AddComponent<Button>().onClick.AddListener(timeTrial.OnLeaderboardButton);
        UI("GarageButton", timeTrial.gameObject).AddComponent<Button>().onClick.AddListener(timeTrial.OnGarageButton);
        UI("TrackButton", timeTrial.gameObject).AddComponent<Button>().onClick.AddListener(timeTrial.OnTrackButton);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.TIME_TRIAL, menu = timeTrial });
        // The single player menu the time trial's Back leads to is not among the game's files: a
        // plain menu stands in its place.
        BaseMenuController single = Menu<BaseMenuController>("SINGLE", root);
        UI("TimeTrialButton", single.gameObject).AddComponent<Button>().onClick.AddListener(() => MenuStateController.Instance.OpenMenu(MenuState.TIME_TRIAL));
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.SINGLE, menu = single });
        BuildTrackSelect(root, states);

        // What each career place unlocks: the first tracks a part of the starting car, the third
        // the second car.
        CareerPartRewardConfig parts = root.AddComponent<CareerPartRewardConfig>();
        parts.parts.Add(new UnlockCarPart { carName = CarManager.startingCar, part = CarManager.CarPart.ENGINE });
        parts.parts.Add(new UnlockCarPart { carName = CarManager.startingCar, part = CarManager.CarPart.WHEELS });
        parts.parts.Add(new UnlockCarPart { carName = Cars[1], part = CarManager.CarPart.BODY });
        // The menus' tutorial overlays: the career page points a new player to the garage.
        GameObject tutorials = UI("MenuTutorials", root);
        UI("TUTORIAL_GARAGE", tutorials).SetActive(false);
        tutorials.AddComponent<MenuTutorialController>();
        GameObject cover = UI("SceneTransition", root);
        Transition(cover);
        cover.SetActive(false);
        root.AddComponent<SceneTransitionController>().transition = cover.GetComponent<BaseTransition>();
    }

    /// <summary>
    /// The time trial's track choice: the level button, whose copies are shown, and the random
    /// button.
    /// </summary>
    static void BuildTrackSelect(GameObject root, MenuStateController states)
    {
        TrackSelectMenuController tracks = Menu<TrackSelectMenuController>("TrackSelect", root);
        GameObject prefabs = UI("TrackSelectPrefabs", root);
        prefabs.SetActive(false);
        tracks.levelPrefab.transform.SetParent(prefabs.transform, false);
        UI("Name", tracks.levelPrefab.gameObject).AddComponent<TMPro.TextMeshProUGUI>();
        UI("RandomButton", tracks.gameObject).AddComponent<Button>().onClick.AddListener(tracks.OnRandomButton);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.TRACK_SELECT, menu = tracks });
    }

    /// <summary>
    /// The rewards menu: the chest, the item card, the experience won and the continue button; the
    /// race rewards screen, awake with the main menu, and its level-up panel (a tap closes it); the
    /// coin and diamond counters that rewards fly to, and the fly-in prefabs under Resources.
    /// </summary>
    static RaceRewardsMenuController BuildRewards(GameObject root)
    {
        RaceRewardsMenuController menu = Menu<RaceRewardsMenuController>("RewardsMenu", root);
        menu.continueButton.onClick.AddListener(menu.OnContinueButton);
        GameObject chest = UI("Chest", menu.contentWindow);
        menu.chest = chest.AddComponent<ChestController>();
        Wire(menu.chest, chest);
        foreach (ChestType type in Enum.GetValues(typeof(ChestType)))
        {
            GameObject model = UI(type.ToString(), menu.chest.chestRoot.gameObject);
            model.AddComponent<Animator>();
            menu.chest.chests.Add(new ChestController.Reward { root = model, type = type, openAnimationClip = "Open" });
        }
        GameObject card = UI("Item", menu.contentWindow);
        menu.item = card.AddComponent<ChestItemDisplayController>();
        menu.item.partRoot = Preview(card).gameObject;
        Wire(menu.item, card);
        menu.item.skinItem = Part<SkinItemController>("skin", card);
        // The card's duplicate badge, which ShowCurrency hides by its path.
        Child("DuplicateRoot", Child("ChetsItem", Child("DisplayRoot", card)));

        RaceRewardsController rewards = UI("RaceRewards", root).AddComponent<RaceRewardsController>();
        GameObject levelUp = UI("LevelUp", rewards.gameObject);
        Wire(levelUp.AddComponent<LevelUpManager>(), levelUp);
        levelUp.AddComponent<Button>().onClick.AddListener(() => levelUp.SetActive(false));
        levelUp.SetActive(false);
        rewards.levelUpPanel = levelUp;

        // The counters on the top bar, coins on the left.
        foreach (ItemType type in new[] { ItemType.Gold, ItemType.Diamond })
        {
            GameObject counter = UI(type + "Counter", root);
            counter.transform.localPosition = new Vector3(type == ItemType.Gold ? -300 : 300, 600, 0);
            counter.AddComponent<Animation>();
            counter.AddComponent<ItemFlayAni>().itemType = type;
        }
        EngineHost.Prefabs["Prefabs/Animation_coin"] = () => FlyIn("coin_");
        EngineHost.Prefabs["Prefabs/Animation_diamond"] = () => FlyIn("diamond_");
        return menu;
    }

    /// <summary>
    /// A fly-in prefab: blank, holding the five icons that ItemFlayAni moves (prefix01 to prefix05).
    /// </summary>
    static GameObject FlyIn(string icon)
    {
        var go = new GameObject("Animation_" + icon.TrimEnd('_'));
        for (int i = 1; i <= 5; i++)
        {
            Child(icon + "0" + i, go);
        }
        return go;
    }

    /// <summary>
    /// A career track's button: picture, name, stars, lock, unlocked part and chest.
    /// </summary>
    static CareerButton TrackButton(GameObject go)
    {
        CareerButton button = go.AddComponent<CareerButton>();
        Wire(button, go);
        for (int i = 0; i < 3; i++)
        {
            UI("Star" + i, button.starRoot.gameObject).AddComponent<Image>();
        }
        return button;
    }

    /// <summary>
    /// A race track: its race line (a closed loop, drawn on early career tracks), start grid and
    /// shared references, the race, the game manager, the tutorial panels, the race screen and the
    /// grid's cars, which the game manager seats the players in.
    /// </summary>
    static void BuildTrack()
    {
        const int GridPlaces = 4;
        const float Radius = 60f;
        GameObject track = Inactive("Track");
        SceneReferences references = track.AddComponent<SceneReferences>();
        references.DefaultSpline = Child("RaceLine", track).AddComponent<Spline>();
        for (int i = 0; i < 64; i++)
        {
            float angle = i * Mathf.PI * 2 / 64;
            references.DefaultSpline.RealPoints.Add(new Vector3(Mathf.Sin(angle) * Radius, 0, Mathf.Cos(angle) * Radius - Radius));
        }
        for (int i = 0; i < GridPlaces; i++)
        {
            GameObject place = Child("SpawnPoint" + i, track);
            place.transform.position = new Vector3(i % 2 * 4f - 2f, 0, -4f * (i / 2));
            references.SpawnPoints.Add(place.transform);
        }
        track.AddComponent<Race>();
        track.AddComponent<GameManager>();
        TutorialController tutorials = track.AddComponent<TutorialController>();
        for (int i = 0; i < 4; i++)
        {
            GameObject panel = UI("Tutorial" + i, track);
            panel.SetActive(false);
            panel.AddComponent<Button>().onClick.AddListener(tutorials.CloseTutorial);
            tutorials.tutorials.Add(panel);
        }
        BuildRaceUI(track);
        Guideline guide = Child("Guideline", track).AddComponent<Guideline>();
        guide.raceLine = guide.gameObject.AddComponent<LineRenderer>();
        BuildTrackParts(track, references);
        track.SetActive(true);

        StoredCar stored = CarManager.Instance.FindCar(GameManager.GlobalSettings.CarName ?? CarManager.startingCar);
        for (int i = 0; i < GridPlaces; i++)
        {
            GameObject car = Inactive("Car" + i);
            car.transform.position = references.SpawnPoints[i].position;
            car.transform.rotation = Quaternion.Euler(0, 90, 0);
            ArcadeCarController controller = car.AddComponent<ArcadeCarController>();
            controller.storedCar = stored;
            controller.upgradeLevels = stored.defaultValues;
            controller.carRigidBody = car.AddComponent<Rigidbody>();
            controller.carModel = Child("Model", car).transform;
            Child("LapCheck", car).AddComponent<LapCheck>();
            BuildCarParts(controller);
            car.SetActive(true);
        }
    }

    /// <summary>
    /// The race screen: the results (shown when the race ends) with their rows and the career
    /// star header, the online results screen (awake from the start, so that it hears the result
    /// that may come before the race ends), the report dialog, the rows' friend request notice and
    /// the pause menu (hidden until opened).
    /// </summary>
    static void BuildRaceUI(GameObject track)
    {
        GameObject ui = UI("RaceUI", track);
        UI raceUI = ui.AddComponent<UI>();
        ui.AddComponent<ResultsHelper>();

        GameObject reportObject = UI("Report", ui);
        reportObject.SetActive(false);
        raceUI.report = reportObject.AddComponent<Report>();
        Wire(raceUI.report, reportObject);
        raceUI.report.ok.gameObject.AddComponent<Button>().onClick.AddListener(raceUI.report.OnReport);
        raceUI.report.cancel.gameObject.AddComponent<Button>().onClick.AddListener(raceUI.report.OnCancel);
        raceUI.report.togList = new List<ReportToggle>();
        for (int i = 0; i < 3; i++)
        {
            GameObject toggle = UI("Reason" + i, reportObject);
            ReportToggle reason = toggle.AddComponent<ReportToggle>();
            Wire(reason, toggle);
            reason.reasonIdx = i;
            raceUI.report.togList.Add(reason);
        }

        GameObject resultsObject = UI("ResultsScreen", ui);
        resultsObject.SetActive(false);
        resultsObject.AddComponent<ActionHandler>();
        ResultsScreen results = resultsObject.AddComponent<ResultsScreen>();
        results.report = raceUI.report;
        Wire(results, resultsObject);
        UI("Text", results.ContinueButton.gameObject).AddComponent<TMPro.TextMeshProUGUI>();
        results.ContinueButton.onClick.AddListener(raceUI.OnContinueButton);
        results.reportEntry.AddComponent<Button>().onClick.AddListener(results.ShowReportBtn);
        results.friendEntry.AddComponent<Button>().onClick.AddListener(results.ShowFriendBtn);
        StarHeaderController header = results.starHeader.AddComponent<StarHeaderController>();
        Wire(header, results.starHeader);
        for (int i = 0; i < 3; i++)
        {
            GameObject star = UI("Star" + i, results.starHeader);
            ResultsStarController starController = star.AddComponent<ResultsStarController>();
            Wire(starController, star);
            header.stars.Add(starController);
        }
        // The rows' prefabs wait under a hidden holder; their copies are shown.
        GameObject prefabs = UI("Prefabs", resultsObject);
        prefabs.SetActive(false);
        results.ResultsItemPrefab = ResultsRow("ResultsItem", prefabs);
        results.ResultsItemTimePrefab = ResultsRow("ResultsItemTime", prefabs);
        raceUI.resultsScreen = results;

        GameObject multiObject = UI("ResultsMulti", ui);
        ResultsScreenMulti multi = multiObject.AddComponent<ResultsScreenMulti>();
        GameObject row = ResultsRow("ResultsItemMulti", ui);
        row.SetActive(false);
        multi.ResultsItemPrefab = row;
        multi.itemAnimationRoot = UI("Rows", multiObject).transform;
        multi.itemAnimationRoot.gameObject.AddComponent<VerticalLayoutGroup>();
        multi.placementController = UI("Placement", multiObject).AddComponent<PlacementController>();
        Wire(multi.placementController, multi.placementController.gameObject);
        multi.placementController.trophies.Add(UI("Trophy", multi.placementController.gameObject).transform);
        Wire(multi, multiObject);
        UI("Text", multi.ContinueButton.gameObject).AddComponent<TMPro.TextMeshProUGUI>();
        multi.ContinueButton.onClick.AddListener(raceUI.OnContinueButton);
        multi.reportEntry.AddComponent<Button>().onClick.AddListener(multi.ShowReportBtn);
        multi.friendEntry.AddComponent<Button>().onClick.AddListener(multi.ShowFriendBtn);
        raceUI.resultsScreenMulti = multi;

        SocialNotice(ui, ui.AddComponent<SubMenuStateController>());
        GameObject pause = UI("PauseMenu", ui);
        pause.SetActive(false);
        pause.AddComponent<PauseMenu>();
        BuildRaceHUD(ui, results);
    }

    /// <summary>
    /// The track's own parts: the ground the tires find (asphalt under the race line, gravel
    /// beyond z = 8), the shared car sounds, the light and ground mesh of the car shadows, the
    /// main camera with its chase camera and intro fly-over, and the race's audio listener.
    /// </summary>
    static void BuildTrackParts(GameObject track, SceneReferences references)
    {
        GameObject ground = Child("Ground", track);
        TrackProperties surfaces = ground.AddComponent<TrackProperties>();
        surfaces.trackData = new List<TrackData> { new TrackData(), new TrackData { offroad = true } };
        surfaces.triangleTypes = new[] { 0, 0, 1, 1 };
        RaycastPrecalc.RaycastPrecalculate casts = ground.AddComponent<RaycastPrecalc.RaycastPrecalculate>();
        casts.vertices = new[] { new Vector3(-100, 0, -140), new Vector3(100, 0, -140), new Vector3(100, 0, 8), new Vector3(-100, 0, 8), new Vector3(100, 0, 100), new Vector3(-100, 0, 100) };
        casts.triangles = new[] { 0, 2, 1, 0, 3, 2, 3, 4, 2, 3, 5, 4 };
        references.MeshTransform = ground.transform;
        references.MeshTree = ScriptableObject.CreateInstance<FastShadowReceiver.MeshTreeBase>();
        references.CarShadowLight = Child("ShadowLight", track).transform;
        references.CarShadowLight.rotation = Quaternion.Euler(60, 30, 0);
        references.NetworkZone = Child("NetworkZone", track).transform;
        references.NetworkZone.position = new Vector3(0, 0, -60);
        CarSoundsShared sounds = Child("CarSounds", track).AddComponent<CarSoundsShared>();
        foreach (List<AudioClip> clips in new[] { sounds.boost, sounds.carHit, sounds.worldHit, sounds.landingHit })
        {
            clips.Add(new AudioClip());
        }

        // One intro run: along the grid's side, looking at the grid.
        references.CameraSplines = Child("CameraSplines", track).transform;
        GameObject run = Child("Run0", references.CameraSplines.gameObject);
        Child("Path", run).AddComponent<Spline>().RealPoints.AddRange(new[] { new Vector3(-30, 10, 20), new Vector3(30, 10, 20) });
        Child("LookAt", run).AddComponent<Spline>().RealPoints.AddRange(new[] { new Vector3(-10, 0, -2), new Vector3(10, 0, -2) });
        GameObject camera = Child("Main Camera", track);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>().offset = new Vector3(0, 3, -7);
        camera.AddComponent<CameraPathController>();
        GameObject listener = Child("AudioListener", track);
        listener.AddComponent<AudioListener>();
        listener.AddComponent<AudioListenerController>();
    }

    /// <summary>
    /// A race car's own parts, as its prefab holds them: four tires with their wheels, the sounds,
    /// the effects' visibility and the shadow.
    /// </summary>
    static void BuildCarParts(ArcadeCarController controller)
    {
        GameObject car = controller.gameObject;
        for (int i = 0; i < 4; i++)
        {
            TireController tire = Child("Tire" + i, car).AddComponent<TireController>();
            tire.transform.localPosition = new Vector3(i % 2 * 2 - 1, 0.5f, i / 2 * 3 - 1.5f);
            tire.tireModel = Child("Wheel", tire.gameObject).transform;
            tire.tiltDir = i % 2 * 2 - 1;
            tire.rigidbody = controller.carRigidBody;
            tire.car = controller;
        }

        GameObject soundObject = Child("Sounds", car);
        CarSoundController sound = soundObject.AddComponent<CarSoundController>();
        sound.engine = Child("Engine", soundObject).AddComponent<EngineSoundController>();
        sound.engine.source = sound.engine.gameObject.AddComponent<AudioSource>();
        sound.driftSource = Child("Drift", soundObject).AddComponent<AudioSource>();
        sound.effectSource = Child("Effects", soundObject).AddComponent<AudioSource>();
        sound.offroadSource = Child("Offroad", soundObject).AddComponent<AudioSource>();
        sound.engine.source.clip = new AudioClip();
        sound.offroadSource.clip = new AudioClip();
        sound.driftLoop = new AudioClip();
        sound.driftGravel = new AudioClip();
        sound.sharedSounds = UnityEngine.Object.FindObjectOfType<CarSoundsShared>();

        car.AddComponent<CarEffectsController>().visibilityHelper = controller.carModel.gameObject.AddComponent<CarVisibilityHelper>();
        GameObject shadowObject = Child("Shadow", car);
        CarShadow shadow = shadowObject.AddComponent<CarShadow>();
        shadow.car = car.transform;
        shadow.arcadeCar = controller;
        shadow.projector = Child("Projector", shadowObject).transform;
        shadow.shadowRenderer = shadowObject.AddComponent<MeshRenderer>();
        shadow.shadowRenderer.sharedMaterial = new Material(Shader.Find("Shadow"));
        shadowObject.AddComponent<FastShadowReceiver.MeshShadowReceiver>();
    }

    /// <summary>
    /// The race HUD: the touch controls laid out on the race canvas, the boost bar whose ready
    /// mark sits on the boost button, and the results' remove-ads button.
    /// </summary>
    static void BuildRaceHUD(GameObject ui, ResultsScreen results)
    {
        GameObject controls = UI("Controls", ui);
        controls.AddComponent<CanvasGroup>();
        ButtonSettingsController buttons = controls.AddComponent<ButtonSettingsController>();
        buttons.canvas = ui.AddComponent<Canvas>();
        Wire(buttons, controls);
        BoostHelper boost = Part<BoostHelper>("BoostBar", ui);
        boost.boostObjects.Add(UI("BoostReady", buttons.boostElement.gameObject));

        GameObject removeAds = UI("RemoveAds", results.adContainer);
        InappItemHelper item = removeAds.AddComponent<InappItemHelper>();
        item.itemId = "removeads";
        removeAds.AddComponent<Button>().onClick.AddListener(item.TryPurchase);
    }

    /// <summary>
    /// A results row with its report and add-friend buttons.
    /// </summary>
    static GameObject ResultsRow(string name, GameObject parent)
    {
        GameObject row = UI(name, parent);
        ResultsItem item = row.AddComponent<ResultsItem>();
        Wire(item, row);
        item.report.onClick.AddListener(item.OnReport);
        // The add button starts hidden; another player's row shows it.
        item.addFriend.gameObject.SetActive(false);
        item.addFriend.onClick.AddListener(item.OnAddFriend);
        return row;
    }

    static void FillLevels(LevelManager levels)
    {
        CupDef cup = ScriptableObject.CreateInstance<CupDef>();
        for (int i = 0; i < Tracks.Length; i++)
        {
            levels.levels.Add(new Level { SceneName = Tracks[i], FriendlyName = Tracks[i], levelID = Tracks[i], Country = string.Empty });
            TrackDef track = ScriptableObject.CreateInstance<TrackDef>();
            track.name = track.trackName = Tracks[i];
            track.crownGhosts.AddRange(new[] { 58f, 63f, 68f }.Select(time => CrownGhost(time, track.lapCount)));
            cup.tracks.Add(track);
            cup.showPosition.Add(i);
        }
        levels.careerCup = cup;
    }

    /// <summary>
    /// A crown ghost as the game ships it, a leaderboard entry in text: its time and a run that
    /// drives the race line's loop for the laps in that time.
    /// </summary>
    static TextAsset CrownGhost(float time, int laps)
    {
        const float Radius = 60f;
        var poses = new SimpleJson.JsonArray();
        for (int i = 0; i * ArcadeCarController.GhostInterval <= time; i++)
        {
            float angle = i * ArcadeCarController.GhostInterval / time * laps * Mathf.PI * 2;
            poses.AddRange(new object[] { Mathf.Sin(angle) * Radius, 0f, Mathf.Cos(angle) * Radius - Radius, 90 + angle * Mathf.Rad2Deg });
        }
        var ghost = new SimpleJson.JsonObject { ["interval"] = ArcadeCarController.GhostInterval, ["poses"] = poses };
        var entry = new SimpleJson.JsonObject { ["player"] = new SimpleJson.JsonObject { ["username"] = "Crown" }, ["score"] = time, ["filter"] = CarManager.startingCar, ["metadata"] = new SimpleJson.JsonObject { ["ghost"] = ghost } };
        return new TextAsset(System.Text.Encoding.UTF8.GetBytes(entry.ToString()));
    }

    static void FillCars(CarManager cars)
    {
        foreach (string name in Cars)
        {
            string shortName = name.Substring(name.IndexOf('.') + 1).ToLower();
            var car = new StoredCar { prefabName = name, carDisplayName = name };
            car.defaultValues = new CarProperties.Values { normalMaxSpeed = 20, boostMaxSpeed = 28, acceleration = 10, turnSpeed = 90, normalfriction = 1, boostPerSecond = 0.2f, offroad = 0.5f };
            car.maxValues = new CarProperties.Values { normalMaxSpeed = 30, boostMaxSpeed = 40, acceleration = 15, turnSpeed = 120, normalfriction = 1, boostPerSecond = 0.3f, offroad = 0.8f };
            car.speedCount = car.accelerationCount = car.handlingCount = car.nitroCount = car.offroadCount = 5;
            car.unlockPartPrice = 4;
            car.unlockXp = 50;
            car.shadowSprite = new Sprite { texture = new Texture { width = 64, height = 64 }, textureRect = new Rect(0, 0, 64, 64) };
            car.Skins.Add(new CarSkinDef { uniqueID = shortName + "_red", friendlyName = "Red", category = CarSkinDef.SkinCategory.FREE, baseColor = Color.red });
            car.Skins.Add(new CarSkinDef { uniqueID = shortName + "_blue2", friendlyName = "Blue", category = CarSkinDef.SkinCategory.COMMON, baseColor = new Color(0f, 0f, 1f, 1f), price = 600 });
            car.Skins.Add(new CarSkinDef { uniqueID = shortName + "_gold", friendlyName = "Gold", category = CarSkinDef.SkinCategory.RARE, baseColor = new Color(1f, 0.8f, 0f, 1f), price = 50 });
            cars.Cars.Add(car);
        }
        foreach (CarManager.CarPart part in Enum.GetValues(typeof(CarManager.CarPart)))
        {
            cars.partSprites.Add(new Sprite { name = part.ToString() });
        }
    }

    /// <summary>
    /// A new inactive object: its behaviours wake when it is activated, after their fields are set.
    /// </summary>
    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// An object under the parent, so that its behaviours wake with the parent's.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// A behaviour of the game on its own UI object under the parent, wired before it wakes (tests
    /// build parts of scenes with it too).
    /// </summary>
    public static T Part<T>(string name, GameObject parent) where T : MonoBehaviour
    {
        GameObject go = UI(name, parent);
        go.SetActive(false);
        T part = go.AddComponent<T>();
        Wire(part, go);
        go.SetActive(true);
        return part;
    }

    /// <summary>
    /// A manager on its own object under the parent.
    /// </summary>
    static T Manager<T>(GameObject parent) where T : MonoBehaviour
    {
        return Child(typeof(T).Name, parent).AddComponent<T>();
    }

    /// <summary>
    /// A UI object under the parent.
    /// </summary>
    static GameObject UI(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// A menu on its own object, with its content window that animates in and out.
    /// </summary>
    static T Menu<T>(string name, GameObject parent) where T : BaseMenuController
    {
        GameObject go = UI(name, parent);
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        Wire(menu, go);
        Transition(menu.contentWindow);
        return menu;
    }

    static void Transition(GameObject window)
    {
        window.AddComponent<CanvasGroup>();
        window.AddComponent<BaseTransition>();
    }

    /// <summary>
    /// Does the inspector's part for a behaviour's references to engine objects: each empty field
    /// of a GameObject or an engine component gets a blank UI object named after the field, under
    /// the owner, with that component.
    /// </summary>
    public static void Wire(MonoBehaviour behaviour, GameObject owner)
    {
        for (Type t = behaviour.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool inspector = field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
                if (!inspector || field.GetValue(behaviour) as UnityEngine.Object != null)
                {
                    continue;
                }
                Type type = field.FieldType;
                bool engine = type.Namespace != null && (type.Namespace.StartsWith("UnityEngine") || type.Namespace == "TMPro");
                if (type == typeof(GameObject))
                {
                    field.SetValue(behaviour, UI(field.Name, owner));
                }
                else if (engine && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    GameObject go = UI(field.Name, owner);
                    field.SetValue(behaviour, type == typeof(RectTransform) ? go.transform : go.AddComponent(type));
                }
            }
        }
    }
}
