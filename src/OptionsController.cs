/*
 * Drives the options menu. Tab buttons along the top bar switch between five panels, and the
 * sliders and language selector push their changes straight into the sound, music and localization
 * systems. The About tab swaps between its menu and a data-management page. Each time the menu is
 * enabled it resets to the General tab, re-syncs the language setting and shows the data page only
 * where GDPR is enforced. Leaving the menu saves cloud preferences and reloads settings. A
 * developer panel, shown only when the game config allows it, edits the server host, other cars'
 * mass and a persisted unlock-all-levels flag.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using DG.Tweening;
using Facebook.Unity;
using TMPro;
using UnityEngine.Events;

public class OptionsController : BaseMenuController
{
	public Transform topBar;
	//topbar back
	public Transform topBarBack;

    public GameObject generalRoot;
	public GameObject graphicsRoot;
	public GameObject audioRoot;
	public GameObject aboutRoot;
	public GameObject developRoot;
	public GameObject TabButtonAbout;

	public GameObject developOption;

	public GameObject aboutDatabButton;

	public GameObject aboutMenu;

	public GameObject aboutData;


	//develpert
	public InputField IpInput;
	public InputField massInput;

	public Text IpText;
	public Text UnlockLevelText;

    public SelectionButtonController languageSelect;

	public TabController tabController;

	public SliderSelectionController soundSlider, musicSlider;

	private bool _unlockAllLevel = false;
	/// <summary>
	/// Subscribes the three change handlers; OnDestroy removes exactly the same three, so the two
	/// methods must be edited together.
	/// </summary>
	void Awake()
	{
		languageSelect.onSelectionChanged += OnLanguageChange;

		soundSlider.OnValueChanged += OnSoundVolumeChange;

		musicSlider.OnValueChanged += OnMusicVolumeChange;

		//开发者选项是否开启，线上版本需要关闭
		if (developOption != null) {
			developOption.SetActive (GameConfig.DevelopOption);
		}
	}
	void OnDestroy()
	{
		languageSelect.onSelectionChanged -= OnLanguageChange;

		soundSlider.OnValueChanged -= OnSoundVolumeChange;

		musicSlider.OnValueChanged -= OnMusicVolumeChange;
	}

	/// <summary>
	/// Runs on every activation, so the menu always reopens with the top bar visible and the
	/// General tab selected.
	/// </summary>
	void OnEnable()
	{
		ShowTopBar (true);
		UnityEngine.Debug.Log ("[OptionsController] OnEnable  checkIfGDPRAgreedPolicyUpdates():" + CMPGDPRUtilsHelp.checkIfGDPRAgreedPolicyUpdates ());
		UnityEngine.Debug.Log ("[OptionsController] OnEnable  checkIfGDPRAgreedAdStayInformed():" + CMPGDPRUtilsHelp.checkIfGDPRAgreedAdStayInformed ());

		//如果不在欧盟范围，自动关闭数据管理选项
		aboutDatabButton.gameObject.SetActive (CMPGDPRUtilsHelp.checkIsGDPREnforcedCountry ());

		UpdateDefaultLanguage ();
		OnGeneralButton ();

	}

	//创建之前的数据的时候UI传递进来的是key：iso-639-1，所以通过GetLanguageCode转化
	public void UpdateDefaultLanguage ()
	{	
		// Reads the language name saved under the "I2 Language" key, falling back to English when
		// nothing was saved, and stores its code in the selector's setting, because the selector
		// works with codes rather than names.
		string savedLanguage = PlayerPrefs.GetString ("I2 Language", "English");

		string code = I2.Loc.LocalizationManager.GetLanguageCode (savedLanguage);
		Debug.Log ("i2 language: " + savedLanguage + " : " + code);

		SettingsManager.Setting setting = SettingsManager.Instance.Find (languageSelect.settingsKey);
		setting.SetValue (code);

	}

    public void OnSoundVolumeChange(float volume)
	{
		SoundManager.Instance.SetVolume (volume);
	}

	public void OnMusicVolumeChange(float volume)
	{
		MusicManager.Instance.SetVolume (volume);
	}

	void OnDisable()
	{
		// Persists cloud preferences and reloads settings so the values held in memory match what
		// is stored.
		CloudPlayerPrefs.Instance.Save ();
		SettingsManager.Instance.LoadSettings ();
	}

	public override void OnBackButton ()
	{
		// Reloads settings before returning to the main menu, so the stored values are reapplied.
		SettingsManager.Instance.LoadSettings ();

		MenuStateController.Instance.OpenMenu (MenuState.MAINMENU);
	}

	public void SetButtonActive (int idx)
	{
		// Position in this list is the tab index: 0 General, 1 Graphics, 2 Audio, 3 About, 4
		// Develop. Null roots are skipped, and an index outside 0 to 4 hides all of them.
		List<GameObject> gameObjects = new List<GameObject> (5) {
			generalRoot,
			graphicsRoot,
			audioRoot,
			aboutRoot, 
			developRoot
		};

		for (int i = 0; i < gameObjects.Count; i++) {
			if (gameObjects [i] != null) {
				gameObjects [i].gameObject.SetActive (i == idx);
			}
		}
	}

	public void OnGeneralButton ()
	{
        SelectTab(0);
	}

	public void OnGraphicsButton ()
	{
        SelectTab(1);
    }

	public void OnAudioButton ()
	{
        SelectTab(2);
    }

	public void OnAboutButton ()
	{
        SelectTab(3);
        // Opening About always shows its menu rather than the data page.
        ShowAboutMenu (true);

    }

	public void OnDevelopButton ()
	{
        SelectTab(4);
        //data init
        if (IpInput != null) {
			// Only the host part of the server URL is shown; the scheme, port and path are
			// dropped.
			string host = new System.Uri (Backend.Instance.ServerUrl).Host;
			IpInput.text = host;
		}
		if(massInput)
		 {
			massInput.text = GameConfig.otherCarMass.ToString ();
		}

		//data init
		if (UnlockLevelText != null) {
			// The label follows the persisted flag, not the private field.
			UnlockLevelText.text = UnlockAllLevel ? "开" : "关";
		}
	}

	public void OnTermsOfService ()
	{
		string Terms_Of_Service_Url = "http://www.examplepublisher.example/protocol/site/tos.html";
		Application.OpenURL (Terms_Of_Service_Url);
	}

	public void OnPrivacyPolicy ()
	{
		string Privacy_Policy_Url = "http://www.examplepublisher.example/protocol/site/privacy.html";
		Application.OpenURL (Privacy_Policy_Url);


	}

	public void OnADChoices ()
	{
		string url = "http://www.examplepublisher.example/protocol/site/ad-choice.html";
		Application.OpenURL (url);

	}

	public void OnDataManagement()
	{
		// Switches to the data page with the back bar and reports the click as type 5.
		ShowTopBar (false);

		ShowAboutMenu (false);

		//点击时长：reportType 5DataManagement
		Singleton<InfocManager>.Instance.InfocUpLoad (InfocType.Report, 5, 1);
	}

	public void OnClickTopBarBack()
	{
		ShowTopBar (true);

		ShowAboutMenu (true);

	}

	void ShowTopBar(bool show)
	{
		topBar.gameObject.SetActive (show);
		topBarBack.gameObject.SetActive (!show);
	}

	void ShowAboutMenu(bool show)
	{
		aboutData.gameObject.SetActive (!show);
		aboutMenu.gameObject.SetActive (show);
	}


	public void OnDeleteMyData()
	{
		string packageName = "com.examplestudio.racinggame";

		string url = "http://www.examplepublisher.example/en-us/opt-out/index.html?pkg=" + packageName;

		// Opens the opt-out page with the package name passed as the pkg query parameter.
		Application.OpenURL (url);

	}

	public void OnDontCollectMyData()
	{
		//点击时长：reportType 6DoNotCollectMyData
		Singleton<InfocManager>.Instance.InfocUpLoad (InfocType.Report, 6, 1);

		// The OK button is relabelled Cancel and the cancel button Confirm (see below). So ok
		// being true means the player backed out, reported as 8. False means they confirmed, which
		// reports 7 and clears the stay-informed GDPR flag.
		PopupController.Instance.ShowPlainText (I2.Loc.ScriptLocalization.Get("Opt out of interest-based ads"), I2.Loc.ScriptLocalization.Get("No more customized ads will be sent to you using your ad ID. With this feature turned off, you will continue to game and watch ads, but those ads are not placed based on your interest.\nNote that you have to manually restart the game to turn off this feature; restart might cause you to lose your game progress and settings.\n\nAre you sure to opt out of interest-based ads ?"), (ok) => {
			if (ok) {
				//点击时长：reportType 8DataManagementCancel
				Singleton<InfocManager>.Instance.InfocUpLoad (InfocType.Report, 8, 1);

				UnityEngine.Debug.Log ("click Cancel");
			} else {
				//点击时长：reportType 7DataManagementConfirm
				Singleton<InfocManager>.Instance.InfocUpLoad (InfocType.Report, 7, 1);
				UnityEngine.Debug.Log ("click Confirm");

				#region   拒绝后，隐私政策弹窗屏蔽，仅在数据管里中 Opt out of interest-based ads 选项控制
				CMPGDPRUtilsHelp.setGDPRAgreedAdStayInformed (false);
				#endregion
			}
		}, true, true);
		PopupController.Instance.SetOkButton (I2.Loc.ScriptLocalization.Get("Cancel"), false, null);
		// When a forced update is pending, the popup is kept open and gets no Confirm button.
		if (Backend.ForceUpdate) {
			PopupController.ForceKeepOpen = true;
		} else {
			PopupController.Instance.SetCancelButton (I2.Loc.ScriptLocalization.Get("Confirm"));
		}
	}

    #region develpert
    public void DevelopSetIP()
	{
		if (IpInput != null) {
			string text = IpInput.text.Replace(" ",string.Empty);

			if (text.IndexOf ("http") == -1) {
				text = "http://" + text;
			}
			if (SystemSafety.GetValue ("DIY_SERVER_IP", (string)null) != text) {
				Debug.Log (text + " this new server ip has been saved, you have to reboot client !");
				SystemSafety.SetValue ("DIY_SERVER_IP", text);
			}
		}
	}

	public void DevelopSetMass()
	{
		if (!massInput) {
			return;
		}
		try {
			// Text that fails to parse is ignored, and the previous mass stays.
			GameConfig.otherCarMass =float.Parse(massInput.text.Replace(" ",string.Empty));
		} catch {
			
		}
	}


	/// <summary>
	/// Persisted through SystemSafety under the UnlockAllLevel key; false until set.
	/// </summary>
	public static bool UnlockAllLevel
	{
		get{
			return SystemSafety.GetValue ("UnlockAllLevel", false);
		}
		set{
			SystemSafety.SetValue ("UnlockAllLevel", value);
		}
	}

	public void SetUnlockAllLevel()
	{
		// Toggles the stored flag and updates the label to match.
		bool selected = !UnlockAllLevel;

		if (UnlockLevelText != null) {
			UnlockLevelText.text = selected ? "开" : "关";
		}
		UnlockAllLevel = selected;

	}

	#endregion

	public void OnLanguageChange()
	{
		string code = SettingsManager.GetString("language");
		string language = I2.Loc.LocalizationManager.GetLanguageFromCode (code,true);
		// Switches only when the localization manager knows the language.
		if (I2.Loc.LocalizationManager.HasLanguage (language, true, true, true)) {
			I2.Loc.LocalizationManager.CurrentLanguage = language;
		}


		// Deactivating first makes the activation in SelectTab a real off-to-on change, so
		// components under the General panel get OnEnable again after the language switch.
		generalRoot.SetActive (false);
		OnGeneralButton ();
	}

	void SelectTab(int index)
    {
		SetButtonActive (index);
        // Every top bar child must carry a ButtonHelper and a TextMeshProUGUI. The child whose
        // position equals the tab index turns white and the rest grey, then ButtonHelper refreshes
        // its colors.
        for (int i = 0; i < topBar.childCount; i++)
        {
            bool selected = index == i;
			ButtonHelper btn = topBar.GetChild (i).GetComponent<ButtonHelper> ();
			topBar.GetChild (i ).GetComponent<TextMeshProUGUI> ().color = selected? new Color(1,1,1): new Color(0.5f,0.5f,0.5f) ;
			btn.UpdateColors ();
        }
    }

	public void OnTOSButton()
	{
		Application.OpenURL ("http://www.examplepublisher.example/protocol/site/tos.html");
	}
}
