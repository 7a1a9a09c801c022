/*
 * Runs the splash screen: it shows the Play button only once a login has been recorded and keeps
 * the login, logout and middle panels in step with the current account type every frame. Update
 * polls the static initFade flag to start the fade-in, which also begins loading the main menu
 * scene in the background. Pressing Play either sends a first-time player straight into a career
 * race or shows a loading overlay and unloads the splash scene. Login and logout buttons go
 * through AccountHelper, and their callbacks update the logout panel or show offline popups.
 */
using System;
using U2;
using VallaNex;
using U2Social;

using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class SplashMenuController : BaseMenuController
{
	/// <summary>
	/// Only the first instance to wake is kept here; later instances leave it unchanged.
	/// </summary>
	public static SplashMenuController Instance = null;

	public GameObject startFade;
	public GameObject sceneRoot;
	public Button playButton;

	public GameObject loadingIndicator;
	public GameObject loadingText;

	public GameObject loginRoot;
	public GameObject logoutRoot;
	public GameObject midRoot;

	public Image socialImage_1;
	public Image socialImage_2;
	public GameObject socialText;
	public GameObject facebookButton;
	public GameObject socialButton;

	public GameObject title;
	public GameObject gamelogo;

	/// <summary>
	/// Set elsewhere and polled in Update, so the fade starts on the next frame this controller
	/// runs, and it starts once per time the flag is raised.
	/// </summary>
	public static bool initFade = false;

	public static event Action OnPlayButtonPressed;

	/// <summary>
	/// Raised by SetKickOut; the next Start re-initialises login and clears it.
	/// </summary>
	public static bool isKickOut
	{
		get;set;
	}

	void Start()
	{
		Debug.Log("devlog : isKickOut is " + isKickOut);
		PopupController.ForceKeepOpen = false;
		if(isKickOut)
		{
			AccountHelper.InitLogin();
			isKickOut = false;
		}
		// Sets the shared social player's activity state each time the splash screen starts.
		Singleton<SocialPlayer>.Instance.ActState = ActState.危险区;
	}

	public void SetKickOut()
	{
		// The flag alone does nothing until Start runs again, which calls AccountHelper.InitLogin
		// and resets it.
		isKickOut = true;
		LocalDataManager.Instance.SetSyncedOffline(false);
	}

	public void Awake()
	{
		Debug.Log("devlog : ***&&&%%% SplashMenuController Awake");
		if(null == Instance)
		{
			Instance = this;
		}

		// Initialises the promotion singleton on every Awake, including ones that do not become
		// Instance.
		SingletonMono<PromotionUtil>.Instance.init();
	}

	private ActionHandler fadeActions;

	/// <summary>
	/// On confirmation it records exit data, saves cloud prefs before killing the application so
	/// unsaved values are kept, and on cancel it only logs.
	/// </summary>
	public override void OnBackButton()
	{
		PopupController.Instance.ConfirmationPopup(I2.Loc.ScriptLocalization.Get("EXIT_SKIDSTORM"), 
			I2.Loc.ScriptLocalization.Get("CONFIRM_EXIT"), 
			ok =>
			{
				if (ok)
				{
					Crasheye.AddExtraData("exit", "ok");
                    Debug.Log("ok button");
					CloudPlayerPrefs.Instance.Save();
					ApplicationUtils.KillApplication();
				}
				else
				{
                    Debug.Log("cancel button");
				}
			}
		);
	}

	public void StartFade()
	{
        Debug.Log("start splash");
		// The main menu scene starts loading here, so by the time LoadMainMenu runs it only has to
		// unload the splash scene.
		AsyncSceneManager.Instance.AsyncLoad(Singleton.mainmenuScene, AsyncSceneManager.ActionType.LOAD);
		fadeActions = gameObject.AddComponent<ActionHandler>();
		startFade.SetActive(true);
		// Fades startFade from alpha 1 to 0 over 0.7 seconds, then hides it; ShowLoading clears
		// these actions so the fade cannot hide the loading overlay.
		fadeActions.FadeTo(startFade, 1, 0, 0.7f, Easing.EasingType.EASE_OUT).Func(gameObject,
			go =>
			{
				startFade.SetActive(false);
			});

		MusicManager.Instance.PlayMusic("MENU_MUSIC");

        Crasheye.AddExtraData("splash", "ok");
	}

	/// <summary>
	/// Makes sure the cloud prefs are saved at most once per instance, even though the logged-in
	/// flag is written every frame.
	/// </summary>
	private bool saved = false;
	private bool IsLoggingIn = false;

	public override void Update()
	{
		base.Update();
		if (initFade)
		{
			StartFade();

			initFade = false;
		}

		// Until any login is recorded the Play button stays hidden behind the loading indicator.
		if (HasNotLoggedIn())
		{
			playButton.gameObject.SetActive(false);
			loadingIndicator.SetActive(true);
		}
		else
		{
			// Persisting this flag means HasNotLoggedIn returns false on later launches even
			// before the backend login completes.
			CloudPlayerPrefs.Instance.SetInt("hasLoggedIn",1);
			if (!saved)
			{
				saved = true;
				CloudPlayerPrefs.Instance.Save();
			}

			playButton.gameObject.SetActive(true);
			loadingIndicator.SetActive(false);
		}

		// Runs every frame, so the login panels follow account changes without further calls.
		SetLoggedIn(AccountHelper.CurrentLoginType != AccountHelper.LoginType.GUEST);
	}

	public static bool HasNotLoggedIn()
	{
		// True only when the backend has not logged in and the stored flag is still 0 (the default
		// when the key is missing).
		return !Backend.HasLoggedIn && CloudPlayerPrefs.Instance.GetInt("hasLoggedIn") == 0;
	}

	public void OnPlayButton()
	{
		// Presses are ignored while a login is in progress.
		if (AccountHelper.IsLoggingIn)
			return;

		// A profile rank above 0, or a player who is not new, counts as having finished the
		// tutorial, which rules out the first-race path below.
		if (MyExtensions.GetInt(Profile.GetProfile().root, "rank") > 0 && !TutorialSceneController.IsTutorialCompleted)
        {
			TutorialSceneController.IsTutorialCompleted = true;
        }

        if(!Singleton<NetCacheDataManager>.Instance.isNewPlayer())
        {
            TutorialSceneController.IsTutorialCompleted = true;
        }

        // The first-race path needs: not going to the account menu, a normal account state, an
        // unfinished tutorial and a device type below the NewPlayerAfterDevice threshold.
        if (!AccountHelper.GotoAccountMenu && Backend.AccountStates == AccountState.Normal && !TutorialSceneController.IsTutorialCompleted &&
           Backend.Instance.deviceType < NetCacheDataManager.NewPlayerAfterDevice.DATE_2017_DECEMBER)
        {

            ShowLoading();

            // set the special car for first driver

            const string DatsunGuid = "2.Datsun";
            // Sets a fixed car and skin for the first race; the car is assumed to exist in the car
            // manager.
            StoredCar storedCar = CarManager.Instance.FindCar(DatsunGuid);
            storedCar.SetSkin(storedCar.GetSkinId("datsun_blue2"));

            CloudPlayerPrefs.Instance.SetInt("firstRace", 1);
            CupDef cupDef = LevelManager.Instance.careerCup;

            // find the first uncompleted track in the first cup
            int trackId = 0;
            // Picks the first track whose showPosition is 0, for example [3, 0, 0] gives index 1;
            // if none is 0, index 0 is used.
            for (int i = 0; i < cupDef.tracks.Count; i++)
            {
                if (cupDef.showPosition[i] == 0)
                {
                    trackId = i;
                    break;
                }
            }
            GameManager.GrandPrix(cupDef.tracks[trackId]);
        }
        else
		{
			CloudPlayerPrefs.Instance.SetInt("firstRace",0);
			LoadMainMenu();
		}
		// Raised on both paths, after the race or the main menu load has been started.
		if (OnPlayButtonPressed != null)
		{
			OnPlayButtonPressed();
		}
	}

	public void ShowLoading()
	{
		// Stops the pending fade-out so it cannot deactivate startFade after it is reused as the
		// overlay.
		if (fadeActions != null)
		{
			fadeActions.ClearActions();
		}
		if (contentWindow != null)
		{
			contentWindow.SetActive(false);
		}
		if (startFade != null)
		{
			startFade.SetActive(true);
			Image img = startFade.GetComponent<Image>();
			if (img != null)
			{
				// Reuses the fade image as a half-transparent black overlay behind the loading
				// text.
				img.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
			}
		}
		if (loadingText != null)
		{
			loadingText.SetActive(true);
		}
	}

	public void LoadMainMenu()
	{
		ShowLoading();
		AsyncSceneManager.Instance.AsyncLoad("splash", AsyncSceneManager.ActionType.UNLOAD);
		// Tells the main menu controller to initialise itself when it next runs.
		MenuStateController.initMainMenu = true;
	}

	private void OnLoginButton(AccountHelper.LoginType type)
	{
		if (!AccountHelper.CanLogin())
			return;
		// Kept true only until LoginAndBind calls back, and cleared before the result is handled.
		AccountHelper.OnRealLogin = true;
		AccountHelper.LoginAndBind(type, success =>
			{
				AccountHelper.OnRealLogin = false;
				if (success)
				{
					if (logoutRoot != null)
					{
						SplashLogoutHelper helper = logoutRoot.GetComponent<SplashLogoutHelper>();
						if (helper != null)
						{
							helper.OnFacebookLogin();
						}
					}
				}
				else
				{
					PopupController.Instance.ShowPlainText(I2.Loc.ScriptLocalization.Get("OFFLINE_LOGIN"),
						I2.Loc.ScriptLocalization.Get( "OFFLINE_LOGIN_CONTENT"));
				}
			});
	}

	public void OnFacebookButton()
	{
		OnLoginButton(AccountHelper.LoginType.FACEBOOK);
	}

	public void OnGoogleButton()
	{
		OnLoginButton(AccountHelper.LoginType.SOCIAL);
	}

	public void SetLoggedIn(bool logged)
	{
		// With logged true: middle and logout panels shown, login panel hidden; guest with no
		// login ever recorded: only the middle panel; guest with a recorded login: only the login
		// panel.
		midRoot.SetActive(logged || HasNotLoggedIn());
		loginRoot.SetActive(!logged && !HasNotLoggedIn());
		if (logged)
		{
			AccountHelper.LoginType type = AccountHelper.CurrentLoginType;
			if (type == AccountHelper.LoginType.FACEBOOK)
			{
				// Assumes logoutRoot carries a SplashLogoutHelper; only Facebook and social logins
				// update its display.
				logoutRoot.GetComponent<SplashLogoutHelper>().OnFacebookLogin();
			}
			else if (type == AccountHelper.LoginType.SOCIAL)
			{
				logoutRoot.GetComponent<SplashLogoutHelper>().OnGoogleLogin();
			}
		}
		logoutRoot.SetActive(logged);
	}

	public void OnLogoutButton()
	{
		if (!AccountHelper.CanLoginOut())
			return;
		PopupController.Instance.ShowWaitForServer(I2.Loc.ScriptLocalization.Get("LOGOUT"),
			I2.Loc.ScriptLocalization.Get("ASYNC_DATA"));
		// On success the account falls back to a guest login; on failure an offline notice is
		// shown.
		AccountHelper.LogoutNew(suc =>
			{
				if (suc)
				{
					AccountHelper.LoginGuest();
				}
				else
				{
					PopupController.Instance.ShowPlainText(I2.Loc.ScriptLocalization.Get("OFFLINE_LOGOUT"),
						I2.Loc.ScriptLocalization.Get( "OFFLINE_LOGOUT_CONTENT"));
					Debug.Log("SplashMenuController OnLogoutButton");
				}
			});
	}
}
