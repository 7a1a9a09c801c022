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
    public static readonly string[] Cars = { CarManager.startingCar, "5.Mustang" };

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
        EngineHost.SceneBuilders[Singleton.mainmenuScene] = BuildMainMenu;
        foreach (string track in Tracks)
        {
            EngineHost.SceneBuilders[track] = BuildTrack;
        }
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
        Wire(popup.waitServerRoot.AddComponent<WaitForServerPopup>(), popup.waitServerRoot);
        UI("PopupCanvas", persistent).AddComponent<Canvas>();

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
        Manager<DailyChallengeHelper>(persistent);
        Manager<VallaNex.Analytics>(persistent).ServerUrl = servers.Backend + "/event";
        Manager<AnalyticsManager>(persistent);
        Manager<AppsFlyerHelper>(persistent);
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
        // The remote settings (room refresh rate and such) the game reads through the native SDK.
        Manager<PriviFenSDKUtils>(persistent);
        persistent.SetActive(true);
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
        splash.SetActive(true);

        // The logo intro hands over to the splash: its fade starts loading the main menu.
        SplashMenuController.initFade = true;
    }

    /// <summary>
    /// The main menu: the menu states and the menu the splash hands over to (the main menu's own
    /// controller is not among the game's files: a plain menu stands in its place).
    /// </summary>
    static void BuildMainMenu()
    {
        GameObject root = Inactive("MainMenu");
        MenuStateController states = root.AddComponent<MenuStateController>();
        Wire(states, root);
        BaseMenuController main = Menu<BaseMenuController>("MainMenuWindow", root);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.MAINMENU, menu = main });
        // Fetches the server's notice as the menu scene starts.
        root.AddComponent<NewsHelper>();
        // The rewards a purchase brings (a special offer's chest) open here.
        BaseMenuController rewards = Menu<RaceRewardsMenuController>("RewardsWindow", root);
        states.menus.Add(new MenuStateController.MenuContainer { state = MenuState.REWARDS, menu = rewards });
        root.SetActive(true);
        // The share bridges start with the menu, once logged in, so that a link the game was
        // opened with can join its room; they live on across scenes.
        CMPShareUtils.Initialize();
        CMPShareLoginReceive.Initialize();
    }

    /// <summary>
    /// A race track: its race line (a closed loop), start grid and shared references, the race,
    /// the game manager, the tutorial panels and the grid's cars, which the game manager seats the
    /// players in.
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
            tutorials.tutorials.Add(panel);
        }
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
            car.SetActive(true);
        }
    }

    static void FillLevels(LevelManager levels)
    {
        CupDef cup = ScriptableObject.CreateInstance<CupDef>();
        for (int i = 0; i < Tracks.Length; i++)
        {
            levels.levels.Add(new Level { SceneName = Tracks[i], FriendlyName = Tracks[i], levelID = Tracks[i] });
            TrackDef track = ScriptableObject.CreateInstance<TrackDef>();
            track.name = track.trackName = Tracks[i];
            cup.tracks.Add(track);
            cup.showPosition.Add(i);
        }
        levels.careerCup = cup;
    }

    static void FillCars(CarManager cars)
    {
        foreach (string name in Cars)
        {
            string shortName = name.Substring(name.IndexOf('.') + 1).ToLower();
            var car = new StoredCar { prefabName = name, carDisplayName = name };
            car.defaultValues = new CarProperties.Values { normalMaxSpeed = 20, boostMaxSpeed = 28, acceleration = 10, turnSpeed = 90, normalfriction = 1, boostPerSecond = 0.2f, offroad = 0.5f };
            car.Skins.Add(new CarSkinDef { uniqueID = shortName + "_red", friendlyName = "Red", category = CarSkinDef.SkinCategory.FREE, baseColor = Color.red });
            car.Skins.Add(new CarSkinDef { uniqueID = shortName + "_blue2", friendlyName = "Blue", category = CarSkinDef.SkinCategory.COMMON, baseColor = new Color(0f, 0f, 1f, 1f) });
            cars.Cars.Add(car);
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
    static void Wire(MonoBehaviour behaviour, GameObject owner)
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
