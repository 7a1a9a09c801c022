/*
 * A single shared popup that each Show method fills with one kind of content and then opens. A
 * typical Show method returns early while ForceKeepOpen is set, calls DisableContent to hide every
 * content root and both buttons, turns on its own root and buttons, calls Show to enable the
 * canvas and camera and slide the stripe in, and stores its callback. OnYesButton and OnNoButton
 * hide the popup and then call the stored callback with true or false, so only the callback from
 * the most recent Show call ever runs. CheckMessages turns unseen server messages into a currency,
 * bundle or text popup.
 */
using System;
using UnityEngine;
using VallaNex;
using I2.Loc;
using UnityEngine.UI;
using TMPro;

public class PopupController : MonoBehaviour {
	/// <summary>
	/// While true, no Show method opens anything and Hide returns without closing, so the popup
	/// already on screen stays up.
	/// </summary>
	public static bool ForceKeepOpen = false;
	private static PopupController _instance;
	/// <summary>
	/// Copied from the input field in OnYesButton before the callback runs, on every yes press and
	/// not only for input popups.
	/// </summary>
	public static string LastInput;

	public GameObject stripe;
	public GameObject InputEater;
	public GameObject FadeBackground;
	public GameObject normalBG;
	public GameObject specialBG;

	public TextMeshProUGUI popupHeader;
	
	//Content
	public Text        plainMessage;
	public Button      bundleButton;
	public Button      YesButton;
	public Button      NoButton;
	public InputField  inputField;
	public Image       yesIcon;
	public GameObject  inputRoot;
	public GameObject  plainTextRoot;
	public GameObject  upgradeRoot;
	public GameObject  partRoot;
	public GameObject  currencyRoot;
    public GameObject  bundleRoot;
    public GameObject  shopRoot;
    public GameObject  waitServerRoot;
    public GameObject paintRoot;
    public GameObject timeTrialRoot;
	public GameObject specialRoot;
    public GameObject loginRoot;

	private ActionHandler actionHandler;
	private Canvas canvas;
	private Camera camera;

	/// <summary>
	/// Set by Show and cleared by Hide. This public field hides the inherited MonoBehaviour.enabled
	/// member, so assigning it does not turn the component on or off.
	/// </summary>
	public bool enabled = false;

	/// <summary>
	/// Callback of the most recent Show call. A later Show replaces it, and ShowCurrency,
	/// ShowBundle and ShowSpecial set it to null.
	/// </summary>
	private Action<bool> confirmCallback;
	
	private bool clickToClose = true;

	/// <summary>
	/// Invoked at the end of each Hide that actually closes the popup, which means one not blocked
	/// by ForceKeepOpen.
	/// </summary>
	public static Action OnPopupClosed;

    /// <summary>
    /// Returns the instance registered in Awake, or searches the scene if none has been set yet.
    /// The result can still be null if no popup exists.
    /// </summary>
    public static PopupController Instance
    {
        get
        {
			if (_instance == null) {
				_instance = FindObjectOfType<PopupController> ();
			}
            return _instance;
        }
        private set { _instance = value;}
    }

    private void Awake()
    {
        // DontDestroyOnLoad below keeps this popup and its registration alive across scene loads.
        Instance = this;

        actionHandler = GetComponent<ActionHandler>();
        canvas = GetComponentInChildren<Canvas>();
        camera = GetComponent<Camera>();

		DontDestroyOnLoad(gameObject);
    }

	private bool CanShow{
		get{
			return ForceKeepOpen == false;
		}
	}

	/// <summary>
	/// Plain text with YES and CANCEL buttons. The callback gets true or false depending on which
	/// button is pressed.
	/// </summary>
	public void ConfirmationPopup(string header, string text, Action<bool> callback){
		if (CanShow == false) return;
		DisableContent ();

		plainTextRoot.SetActive (true);
		plainMessage.text = text;

		SetOkButton (I2.Loc.ScriptLocalization.Get ("YES"), false, null);
		SetCancelButton (I2.Loc.ScriptLocalization.Get ("CANCEL"));

		Show (header);
		confirmCallback = callback;
	}

	/// <summary>
	/// Opens with no content and no buttons under the header "advertisement". confirmCallback is
	/// left unchanged, so it has to be closed by a Hide call from elsewhere.
	/// </summary>
	public void ShowEmpty(){
		if (CanShow == false) return;
		DisableContent();

		Show ("advertisement");
	}

	/// <summary>
	/// The yes button shows the price with the HARD currency icon. The currencyIcon argument is
	/// only used inside the shop content.
	/// </summary>
	public void ShowShopPurchase(int price, string reward, string header, string text, Sprite itemIcon, Sprite currencyIcon, Action<bool> callback){
		if (CanShow == false) return;
		DisableContent();

		shopRoot.SetActive(true);
		ShopPopupContent helper = shopRoot.GetComponent<ShopPopupContent>();
		helper.SetInfo(text, reward, itemIcon, currencyIcon);

		SetOkButton(price.ToString (), true, CurrencyManager.Instance.GetCurrencyIcon (CurrencyManager.CurrencyType.HARD));
		SetCancelButton(I2.Loc.ScriptLocalization.Get("CANCEL"));

		Show(header);
		confirmCallback = callback;
	}

    /// <summary>
    /// With disableCancel set, only the OK button is shown, so the popup can be closed only by
    /// confirming.
    /// </summary>
    public void ShowInput(string header, string inputText, Action<bool> callback, bool disableCancel = false){
		if (CanShow == false) return;
		DisableContent();

        inputRoot.SetActive(true);
        InputPopupHelper helper = inputRoot.GetComponent<InputPopupHelper>();
		helper.text.text = inputText;

		if (!disableCancel) {
			SetCancelButton (ScriptLocalization.Get ("CANCEL"));
		}
        SetOkButton(ScriptLocalization.Get("OK"), false, null);

		Show(header);
		confirmCallback = callback;
	}

	/// <summary>
	/// Shows no yes or no buttons. The login helper's own cancel button calls OnNoButton, which
	/// passes false to the callback stored here.
	/// </summary>
	public void ShowLogin(string header, string text, Action<bool> callback){
		if (CanShow == false) return;
		DisableContent();

		loginRoot.SetActive (true);
		LoginPopupHelper helper = loginRoot.GetComponent<LoginPopupHelper>();
		helper.text.text = text;

		Show(header);
		confirmCallback = callback;
	}

	/// <summary>
	/// Opens without animation so the stripe snaps into place. There are no buttons, so the popup
	/// stays open until Hide is called from elsewhere.
	/// </summary>
	public void ShowWaitForServer(string header, string text, Action<bool> callback = null){
		if (CanShow == false) return;
		DisableContent();

		waitServerRoot.SetActive (true);
		WaitForServerPopup helper = waitServerRoot.GetComponent<WaitForServerPopup>();
		helper.text.text = text;

		Show(header, false);
		confirmCallback = callback;
	}

	public void ShowRate(Action<bool> callback = null, bool animate = true){
		if (CanShow == false) return;
		DisableContent();

		plainTextRoot.SetActive (true);
		plainMessage.text = I2.Loc.ScriptLocalization.Get ("RATE_CONTENT");

		SetOkButton (I2.Loc.ScriptLocalization.Get ("RATE"), false, null);
		SetCancelButton (I2.Loc.ScriptLocalization.Get ("CANCEL"));
        Show(I2.Loc.ScriptLocalization.Get("RATE_US"), animate);
		confirmCallback = callback;
	}

	/// <summary>
	/// Same layout as the rate popup, but uses the force update text keys for the body, both
	/// buttons and the header.
	/// </summary>
	public void showUpdate (Action<bool> callback, bool animate = true) {
		if (CanShow == false) return;
		DisableContent ();

		plainTextRoot.SetActive (true);
		plainMessage.text = I2.Loc.ScriptLocalization.Get ("FORCE_UPDATE_DESC");

		SetOkButton (I2.Loc.ScriptLocalization.Get ("FORCE_UPDATE_BUTTON"), false, null);
		SetCancelButton (I2.Loc.ScriptLocalization.Get ("CANCEL_UPDATE_BUTTON"));
		Show (I2.Loc.ScriptLocalization.Get ("FORCE_UPDATE_TITLE"), animate); 
		confirmCallback = callback;
	}

	/// <summary>
	/// With useOk false, no button is shown at all.
	/// </summary>
	public void ShowPlainText(string header, string text, Action<bool> callback = null, bool animate = true, bool useOk = true){
		if (CanShow == false) return;
		DisableContent ();

		plainTextRoot.SetActive (true);
		plainMessage.text = text;

		if (useOk) {
			SetOkButton (I2.Loc.ScriptLocalization.Get ("OK"), false, null);
		}

		Show(header, animate);
		confirmCallback = callback;
	}

    /// <summary>
    /// The price comes from skin.price, and the yes button icon comes from the currency argument
    /// rather than a fixed currency.
    /// </summary>
    public void ShowPaintPurchase(string text, string carName, int skinID, CarSkinDef skin, CurrencyManager.CurrencyType currency, Action<bool> callback)
    {
		if (CanShow == false) return;
		DisableContent();

        paintRoot.SetActive(true);
        PaintPopupHelper helper = paintRoot.GetComponent<PaintPopupHelper>();
        helper.SetInfo(text, skin);
        helper.SetCar(carName, skinID);

        SetOkButton(skin.price.ToString(), true, CurrencyManager.Instance.GetCurrencyIcon(currency));
        SetCancelButton(I2.Loc.ScriptLocalization.Get("CANCEL"));

        Show(I2.Loc.ScriptLocalization.Get("CONFIRM_PURCHASE"));
        confirmCallback = callback;
    }

    public void ShowNameChange(string oldName, string newName, int price, Action<bool> callback)
    {
		if (CanShow == false) return;
		DisableContent();

        plainTextRoot.SetActive(true);
        // Each name is wrapped in a green color tag before being put into {0} and {1}. For
        // example, oldName "Racer" becomes "<color=#00FF00>Racer</color>".
        string text = string.Format(I2.Loc.ScriptLocalization.Get("NAME_CHANGE_DESCR"), "<color=#00FF00>"+oldName+"</color>", "<color=#00FF00>"+newName+"</color>");
        plainMessage.text = text;

        // A price of zero or less shows the FREE label with no icon.
        if (price > 0)
        {
            SetOkButton(price.ToString(), true, CurrencyManager.Instance.GetCurrencyIcon(CurrencyManager.CurrencyType.HARD));
        }
        else
        {
            SetOkButton(I2.Loc.ScriptLocalization.Get("FREE"), false, null);
        }
        SetCancelButton(I2.Loc.ScriptLocalization.Get("CANCEL"));

        Show(I2.Loc.ScriptLocalization.Get("CONFIRM_NAME_CHANGE"));
        confirmCallback = callback;
    }

	/// <summary>
	/// Same as the upgrade purchase but with a car preview and an XP line, and it is priced in HARD
	/// currency instead of SOFT.
	/// </summary>
	public void ShowPartPurchase(string text, Sprite upgradeSprite, string carName, int skinID, int price, int unlockXP, Action<bool> callback)
	{
		if (CanShow == false) return;
		DisableContent();

		partRoot.SetActive(true);
		UpgradePopupHelper helper = partRoot.GetComponent<UpgradePopupHelper>();
		helper.SetInfo (text, upgradeSprite, unlockXP);
		helper.SetCar (carName, skinID);

		SetOkButton(price.ToString(), true, CurrencyManager.Instance.GetCurrencyIcon(CurrencyManager.CurrencyType.HARD));
		SetCancelButton(I2.Loc.ScriptLocalization.Get("CANCEL"));

		Show (I2.Loc.ScriptLocalization.Get ("CONFIRM_PURCHASE"));
		confirmCallback = callback;
	}

    /// <summary>
    /// Runs only when skip_tutorial is 0 or missing, the selected car is the starting car, it has
    /// no upgrades, and TUTORIAL_CONFIRM is still 0. It then hides the menu tutorial and removes
    /// the cancel button so the player can only confirm. It also sets TUTORIAL_CONFIRM to 1 so this
    /// happens at most once.
    /// </summary>
    public void OnUpgradeSkipTutorial()
    {
        bool isTutorialSkipped = PlayerPrefs.GetInt("skip_tutorial", 0) > 0;
        if (isTutorialSkipped == false)
        {
            int upgradeCount = CarManager.Instance.GetTotalUpgradeCount(CarManager.Instance.GetSelectedCar().prefabName);
            if (CarManager.Instance.GetSelectedCar().prefabName == CarManager.startingCar && upgradeCount == 0 && CloudPlayerPrefs.Instance.GetInt("TUTORIAL_CONFIRM", 0) == 0)
            {
                MenuTutorialController.Instance.HideTutorial();
                NoButton.gameObject.SetActive(false);
                CloudPlayerPrefs.Instance.SetInt("TUTORIAL_CONFIRM", 1);
            }
        }
    }

    public void ShowUpgradePurchase(string text, Sprite upgradeSprite, int price, Action<bool> callback)
    {
		if (CanShow == false) return;
		DisableContent();

        upgradeRoot.SetActive(true);
        UpgradePopupHelper helper = upgradeRoot.GetComponent<UpgradePopupHelper>();
        helper.SetInfo(text, upgradeSprite);

        SetOkButton(price.ToString(), true, CurrencyManager.Instance.GetCurrencyIcon(CurrencyManager.CurrencyType.SOFT));
        SetCancelButton(I2.Loc.ScriptLocalization.Get("CANCEL"));

        Show(I2.Loc.ScriptLocalization.Get("CONFIRM_PURCHASE"));
        confirmCallback = callback;

        // Must come after SetCancelButton; called earlier, the cancel button it hides would be
        // turned back on.
        OnUpgradeSkipTutorial();
    }

    /// <summary>
    /// Only a cancel button is shown and the header is the player name. Racing and watching are
    /// started by the helper's own buttons.
    /// </summary>
    public void ShowTimeTrial(Highscore score, string playerName, string time, Action<bool> callback)
    {
		if (CanShow == false) return;
		DisableContent();

        timeTrialRoot.SetActive(true);
        TimeTrialPopupHelper helper = timeTrialRoot.GetComponent<TimeTrialPopupHelper>();
        helper.SetInfo(score, time);

        SetCancelButton(I2.Loc.ScriptLocalization.Get("CANCEL"));

        Show(playerName);
        confirmCallback = callback;
    }

	/// <summary>
	/// The callback is cleared, so OK only closes the popup. This is also the target of "diamonds"
	/// and "coins" messages in CheckMessages.
	/// </summary>
	public void ShowCurrency(string text, int amount, CurrencyManager.CurrencyType currencyType){
		if (CanShow == false) return;
		DisableContent();

        currencyRoot.SetActive(true);
        CurrencyPopupHelper helper = currencyRoot.GetComponent<CurrencyPopupHelper>();
        helper.SetInfo(text, amount.ToString(), currencyType);

        SetOkButton(I2.Loc.ScriptLocalization.Get("OK"), false, null);
		Show (I2.Loc.ScriptLocalization.Get("PURCHASE_COMPLETED"));
		confirmCallback = null;
	}

    public void ShowBundle(string text, int coinAmount, int diamondAmount)
    {
		if (CanShow == false) return;
		DisableContent();

        bundleRoot.SetActive(true);
		BundlePopupHelper helper = bundleRoot.GetComponent<BundlePopupHelper>();
		helper.SetInfo(text, coinAmount.ToString(), diamondAmount.ToString());
		
		SetOkButton (ScriptLocalization.Get("OK"), false, null);
		Show (I2.Loc.ScriptLocalization.Get ("PURCHASE_COMPLETED"));
		confirmCallback = null;
    }

	/// <summary>
	/// DisableContent(true) switches to the special background. bundleButton is turned back on here
	/// after DisableContent turned it off, and text is used as a localization key for the header.
	/// </summary>
	public void ShowSpecial(string text)
    {
		if (CanShow == false) return;
		DisableContent(true);

        specialRoot.SetActive(true);

		SetCancelButton (I2.Loc.ScriptLocalization.Get ("CANCEL"));
		bundleButton.gameObject.SetActive (true);

		Show (I2.Loc.ScriptLocalization.Get(text));
		confirmCallback = null;
    }

	/// <summary>
	/// Keeps the stripe's current y. With animate, the stripe is placed at x 1500 and, after 0.1s,
	/// moves to x 0 over 0.4s.
	/// </summary>
	private void Show(string headerText, bool animate = true){
		enabled = true;
		canvas.enabled = true;
		camera.enabled = true;

		popupHeader.text = headerText;

		// Clears any pending hide slide, whose final step would otherwise deactivate the stripe
		// after it has been shown again.
		actionHandler.ClearActions ();
		stripe.SetActive (true);

		Vector3 stripeFinalPos = new Vector3 (0, stripe.GetComponent<RectTransform> ().anchoredPosition.y, 0);

		if (animate) {
			stripe.transform.localPosition = new Vector3 (1500, stripe.GetComponent<RectTransform>().anchoredPosition.y, 0);
			actionHandler.Delay (0.1f).MoveTo (stripe, stripeFinalPos, 0.4f, Easing.EasingType.SINE_OUT);
		} else {
			stripe.transform.localPosition = stripeFinalPos;
		}

		InputEater.SetActive (true);
		FadeBackground.SetActive (true);
	}

	/// <summary>
	/// Disables the canvas, camera and input eater right away. It then slides the stripe to x -1500
	/// over 0.4s and deactivates it when the slide ends.
	/// </summary>
	public void Hide(){
        if (ForceKeepOpen)
            return;

		canvas.enabled = false;
		camera.enabled = false;
		InputEater.SetActive (false);
		enabled = false;

		actionHandler.ClearActions ();
		actionHandler.MoveTo (stripe, new Vector3 (-1500, stripe.GetComponent<RectTransform>().anchoredPosition.y, 0), 0.4f, Easing.EasingType.SINE_OUT)
			.Func(gameObject, delegate(GameObject go) {
				Debug.Log("popup hide action");
				stripe.gameObject.SetActive(false);
			});

		FadeBackground.SetActive (false);

        if (OnPopupClosed != null)
        {
            OnPopupClosed();
        }
	}

	/// <summary>
	/// Resets to the empty state that each Show method builds on. useSpecialBG chooses which of the
	/// two backgrounds is active.
	/// </summary>
	public void DisableContent(bool useSpecialBG = false){
		normalBG.SetActive(!useSpecialBG);
		specialBG.SetActive(useSpecialBG);

		bundleButton.gameObject.SetActive (false);

		YesButton.gameObject.SetActive (false);
		NoButton.gameObject.SetActive (false);
		inputRoot.SetActive (false);
		plainTextRoot.SetActive (false);
		upgradeRoot.SetActive (false);
		partRoot.SetActive (false);
		currencyRoot.SetActive (false);
        shopRoot.SetActive(false);
        waitServerRoot.SetActive (false);
        paintRoot.SetActive(false);
        timeTrialRoot.SetActive(false);
        bundleRoot.SetActive(false);
		specialRoot.SetActive (false);
		loginRoot.SetActive (false);
	}

    /// <summary>
    /// The icon is shown only when useIcon is true. A null sprite with useIcon true keeps whatever
    /// sprite the icon had before.
    /// </summary>
    public void SetOkButton(string text, bool useIcon, Sprite iconSprite) {
		YesButton.gameObject.SetActive (true);
        YesButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
		yesIcon.gameObject.SetActive (useIcon);
		if (iconSprite != null && useIcon) {
			yesIcon.sprite = iconSprite;
		}
	}

	public void SetCancelButton(string text) {
		NoButton.gameObject.SetActive (true);
        NoButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
	}

	/// <summary>
	/// Hide runs before the callback, so a callback that opens a new popup is not closed straight
	/// away. The callback still runs when ForceKeepOpen blocks Hide.
	/// </summary>
	public void OnNoButton(){
		Hide();

		if (confirmCallback != null) {
			confirmCallback (false);
		}
	}
		
	public void OnYesButton (){
		LastInput = inputField.text;
		Hide();

		if (confirmCallback != null) {
			confirmCallback (true);
		}
	}

	/// <summary>
	/// Each unseen message overwrites type, amount and message, so only the last unseen one in the
	/// array is shown, although every one is marked seen. For example, unseen coins 100 followed by
	/// diamonds 5 shows only the 5 diamonds popup. If nothing is unseen, type stays empty and no
	/// popup opens. Either way the prefs are saved and the backend is asked to clear the messages.
	/// </summary>
	public void CheckMessages(){
		SimpleJson.JsonArray array = EconomyHelper.LatestResponse.GetArray ("messages");

		string type = string.Empty;
		int amount = 0;
		string source = string.Empty;
		string message = string.Empty;
		CurrencyManager.CurrencyType currencyType = CurrencyManager.CurrencyType.SOFT;

		foreach (SimpleJson.JsonObject obj in array) {
			// A message with no id uses the key "message" alone, so all such messages share one
			// seen flag.
			string messageId = obj.GetString ("id", string.Empty);
			string shown = CloudPlayerPrefs.Instance.GetString ("message" + messageId, string.Empty);
			bool messageNotShown = (string.IsNullOrEmpty (shown));
			if (messageNotShown) {

				type = obj.GetString ("type", string.Empty);
				amount = obj.GetInt ("amount", 0);
				source = obj.GetString ("source", string.Empty);
				message = obj.GetString ("message", string.Empty);
				currencyType = CurrencyManager.CurrencyType.SOFT;

				if (type == "diamonds") {
					currencyType = CurrencyManager.CurrencyType.HARD;
				}

				CloudPlayerPrefs.Instance.SetString ("message" + messageId, "seen");					
			}
		}

        if (string.IsNullOrEmpty(type) == false)
        {
            if (type == "diamonds")
            {
                string text = string.Format(I2.Loc.ScriptLocalization.Get("RECEIVED_DIAMONDS"), amount.ToString());
                ShowCurrency(text, amount, currencyType);
            }
            else if (type == "coins")
            {
                string text = string.Format(I2.Loc.ScriptLocalization.Get("RECEIVED_COINS"), amount.ToString());
                ShowCurrency(text, amount, currencyType);
            }
            else if (type == "bundlepack1")
            {
                // Bundle amounts come from shared prefs rather than from the message. The title is
                // RECEIVED_COINS formatted with an empty string.
                int coinAmount = (int)CloudPlayerPrefs.SharedInstance.GetInt("bundlepack1_coins", 0);
                int diamondAmount = (int)CloudPlayerPrefs.SharedInstance.GetInt("bundlepack1_diamonds", 0);
                string text = string.Format(I2.Loc.ScriptLocalization.Get("RECEIVED_COINS"), string.Empty);
                ShowBundle(text, coinAmount, diamondAmount);
            }
            else if (type == "text")
            {
                // Any other type shows nothing, but the message is still marked seen.
                ShowPlainText(ScriptLocalization.Get("MESSAGE"), message);
            }
        }

		CloudPlayerPrefs.Instance.Save ();

		Backend.Instance.ClearMessages(delegate(Backend.JsonResponse resp) {
			if (!resp.success) {
				Debug.LogError ("Clear messages error");
			}
		});
	}


	/// <summary>
	/// The message is treated as a localization key. ShowPlainText checks CanShow again before
	/// opening.
	/// </summary>
	public void ShowErrorPopup(string message, Action<bool> callback = null){
		if (CanShow == false) return;

		string header = ScriptLocalization.Get ("ERROR");
		message = ScriptLocalization.Get (message);
		ShowPlainText (header, message, callback);
	}
}
