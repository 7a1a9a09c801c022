/*
 * Drives the main menu through frames the way a player would, using tab clicks, back presses,
 * popup buttons and sliders, and then checks which menu is open, what each popup shows and what
 * settings are stored. Menus are opened with Open, OpenedUntil and the local Tab helper, and
 * frames are run with Frames and FramesUntil until a condition holds; Back builds on these to
 * press the device's back button. Several tests change static state:
 * PopupController.ForceKeepOpen, static event subscriptions and GameConfig.otherCarMass. They
 * restore it in finally blocks so the following tests start from the same state.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VallaNex;
using Xunit;

/// <summary>
/// The main menu's menus, popups and overlays as the player reaches them from the start.
/// </summary>
public class MainMenuTests : MainMenuTest
{
    /// <summary>
    /// A shortcut to the shared popup singleton. Every popup test opens, reads and clicks through
    /// this one instance.
    /// </summary>
    static PopupController Popup => PopupController.Instance;

    /// <summary>
    /// The label of the yes button, read from the first TextMeshProUGUI under it. It is used to
    /// check which wording a dialog gave that button.
    /// </summary>
    static string YesText => Popup.YesButton.GetComponentInChildren<TextMeshProUGUI>().text;

    /// <summary>
    /// Presses the device's back button for one frame, then runs frames until the menus settle.
    /// </summary>
    static void Back()
    {
        // The flag is static and is set only here. Frames(1) gives the controller a frame to act
        // on it before the wait starts.
        MenuStateController.BackButtonPressed = true;
        Frames(1);
        // CanOpen(MAINMENU) turning true marks the end of any menu transition, so the assertions
        // that follow see the settled state.
        FramesUntil(() => MenuStateController.Instance.CanOpen(MenuState.MAINMENU));
    }

    /// <summary>
    /// Clicks the tab of the menu state on the open menu's tab bar, then runs frames until that
    /// menu is open.
    /// </summary>
    static T Tab<T>(MenuState state) where T : Component
    {
        // Single throws unless exactly one active tab button matches. The test therefore fails at
        // once if the tab is missing or if two active tab bars both have it. Tab buttons of hidden
        // menus are skipped by the activeInHierarchy check.
        TabButton tab = UnityEngine.Object.FindObjectsOfType<TabButton>().Single(t => t.menuState == state && t.gameObject.activeInHierarchy);
        // Invoking onClick runs the button's listeners as a tap would, without going through UI
        // raycasts.
        tab.GetComponent<Button>().onClick.Invoke();
        OpenedUntil(state);
        // Returns the first T found after the menu has opened. FindObjectOfType skips inactive
        // objects, so this is the controller of the menu now showing.
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    [Fact]
    public void MenusOpenOneAtATimeAndTheBackButtonRetracesTheWay()
    {
        // Garage, then paint from the garage's tab bar. Only the newest menu stays active and
        // interactable, and each Back steps back one menu.
        GarageController garage = Tab<GarageController>(MenuState.GARAGE);
        CarPaintController paint = Tab<CarPaintController>(MenuState.PAINT);
        Assert.True(paint.gameObject.activeSelf);
        Assert.False(garage.gameObject.activeSelf);
        Assert.True(paint.contentWindow.GetComponent<CanvasGroup>().interactable);

        Back();
        Assert.Equal(MenuState.GARAGE, MenuStateController.Instance.CurrentMenuState);
        Assert.True(garage.gameObject.activeSelf);
        Assert.False(paint.gameObject.activeSelf);
        Back();
        Assert.Equal(MenuState.MAINMENU, MenuStateController.Instance.CurrentMenuState);
        // The way back is used up: back in the main menu stays there.
        Back();
        Assert.Equal(MenuState.MAINMENU, MenuStateController.Instance.CurrentMenuState);

        // A menu with its own way back: the time trial's leads to the single player menu.
        Tab<BaseMenuController>(MenuState.SINGLE);
        // The time trial is opened from a button on the single player menu rather than from a tab,
        // so the test waits for its state directly.
        GameObject.Find("TimeTrialButton").GetComponent<Button>().onClick.Invoke();
        OpenedUntil(MenuState.TIME_TRIAL);
        Back();
        Assert.Equal(MenuState.SINGLE, MenuStateController.Instance.CurrentMenuState);

        // The menus started on the multiplayer menu, as a custom race left before its finish
        // starts them, go back to the main menu.
        MenuStateController.MenuRoot = MenuStateController.multiPlayer;
        // Reloading the scene with MenuRoot set rebuilds the menus starting from that root.
        UnityEngine.SceneManagement.SceneManager.LoadScene(Singleton.mainmenuScene);
        OpenedUntil(MenuState.MULTI);
        Back();
        Assert.Equal(MenuState.MAINMENU, MenuStateController.Instance.CurrentMenuState);
    }

    [Fact]
    public void OpeningAMenuOnTheWayBackCutsTheWayThereAndNoneOpensWhileOneIsOpening()
    {
        // The path runs main, garage, paint, options, garage. Opening the garage a second time
        // while it is already on the way back cuts the path to main and garage, so one Back lands
        // on the main menu rather than on options.
        Open<GarageController>(MenuState.GARAGE);
        Open<CarPaintController>(MenuState.PAINT);
        Open<GarageController>(MenuState.OPTIONS);
        Open<GarageController>(MenuState.GARAGE);
        Back();
        Assert.Equal(MenuState.MAINMENU, MenuStateController.Instance.CurrentMenuState);

        // Both calls come in the same frame. The second arrives while the garage is still opening
        // and is expected to be ignored, so the state stays GARAGE.
        MenuStateController.Instance.OpenMenu(MenuState.GARAGE);
        MenuStateController.Instance.OpenMenu(MenuState.OPTIONS);
        Assert.Equal(MenuState.GARAGE, MenuStateController.Instance.CurrentMenuState);
    }

    [Fact]
    public void TheServersUnseenGiftShowsOnceWhenTheMenuStartsAndIsCleared()
    {
        // The gift popup is expected to be showing already when the test starts, with the amount
        // 1000 and the header text PURCHASE_COMPLETED.
        Assert.True(Popup.enabled);
        Assert.True(Popup.currencyRoot.activeSelf);
        Assert.Equal("1000", Popup.currencyRoot.GetComponent<CurrencyPopupHelper>().currencyAmount.text);
        Assert.Equal("PURCHASE_COMPLETED", Popup.popupHeader.text);
        // Yes is expected to close the popup by disabling the controller component, which stays in
        // the scene.
        Popup.YesButton.onClick.Invoke();
        Assert.False(Popup.enabled);

        // The server forgets it; seen here, it would not show again anyway.
        bool refreshed = false;
        // Refresh completes asynchronously, so frames run until its callback sets the flag before
        // the latest response is read.
        Backend.Instance.Refresh(r => refreshed = true);
        FramesUntil(() => refreshed);
        Assert.Empty(EconomyHelper.LatestResponse.GetArray("messages"));
        // The seen mark is stored per player under the prefix followed by MyPlayer.Me.ID. The
        // empty default makes a missing key fail the equality.
        Assert.Equal("seen", CloudPlayerPrefs.Instance.GetString("messagewelcome" + MyPlayer.Me.ID, string.Empty));
    }

    [Fact]
    public void PopupsAnswerOnlyTheirOwnCallerAndStayWhenKeptOpen()
    {
        // Nullable results tell a callback that never ran (null) apart from a yes (true) or a no
        // (false).
        bool? first = null, second = null;
        Popup.ConfirmationPopup("EXIT", "SURE", ok => first = ok);
        Assert.True(Popup.NoButton.gameObject.activeSelf);
        // An input popup opened over the confirmation replaces it. Its last argument hides the no
        // button, and yes then answers only the input's callback, so first stays null.
        Popup.ShowInput("NAME", "ENTER_NAME", ok => second = ok, true);
        Assert.False(Popup.NoButton.gameObject.activeSelf);
        Popup.inputField.text = "Racer";
        Popup.YesButton.onClick.Invoke();
        Assert.Null(first);
        Assert.True(second);
        // The text typed in the field is kept in the static LastInput after yes.
        Assert.Equal("Racer", PopupController.LastInput);

        Popup.ConfirmationPopup("EXIT", "SURE", ok => first = ok);
        Popup.NoButton.onClick.Invoke();
        Assert.False(first);
        Assert.False(Popup.enabled);

        // ForceKeepOpen is static and outlives the test, so the finally block resets it even when
        // an assertion throws.
        PopupController.ForceKeepOpen = true;
        try
        {
            Popup.ShowPlainText("UPDATE", "FORCE_UPDATE_DESC");
            Assert.False(Popup.enabled);
        }
        finally
        {
            PopupController.ForceKeepOpen = false;
        }
    }

    [Fact]
    public void ATimeTrialScoreShowsItsTimeAndTheCarInTheSkinItWasDrivenIn()
    {
        // A highscore entry built from JSON fields. The skin field decides how the car in the
        // popup is painted, and the rank of 1 is passed separately.
        var entry = new SimpleJson.JsonObject { ["id"] = 7, ["player"] = "Racer", ["score"] = 62.3f, ["filter"] = "5.Mustang", ["skin"] = "mustang_blue2" };
        bool? answer = null;
        Popup.ShowTimeTrial(new Highscore(entry, 1), "Racer", "01:02.30", ok => answer = ok);
        Assert.True(Popup.timeTrialRoot.activeSelf);
        Assert.Equal("Racer", Popup.popupHeader.text);
        Assert.Equal("01:02.30", Popup.timeTrialRoot.GetComponent<TimeTrialPopupHelper>().time.text);
        GarageCar car = Popup.timeTrialRoot.GetComponentInChildren<GarageCar>();
        // The given skin is expected to paint the car mesh's material pure, opaque blue.
        Assert.Equal(new Color(0f, 0f, 1f, 1f), car.carMesh.GetComponent<MeshRenderer>().material.color);
        // The time trial popup offers only closing: yes is hidden, and no answers false.
        Assert.False(Popup.YesButton.gameObject.activeSelf);
        Popup.NoButton.onClick.Invoke();
        Assert.False(answer);
    }

    [Fact]
    public void AToastShowsItsTextInItsColourAndClosesItselfAfterASecondAndAHalf()
    {
        // The toast is the first registered sub menu. Its controller is fetched up front so its
        // state can still be checked after it closes.
        ToastController toast = SubMenuStateController.Instance.subMenus[0].subMenu.GetComponent<ToastController>();
        bool? closed = null;
        SubMenuStateController.Instance.OpenSubMenu(SubMenuState.TOAST, ok => closed = ok, ToastColor.Red, "NOT_READY");
        Assert.True(toast.gameObject.activeSelf);
        Assert.Equal("NOT_READY", toast.toastText.text);
        Assert.Equal(Color.red, toast.toastText.color);
        // While a toast is showing, another one cannot open.
        Assert.False(SubMenuStateController.Instance.CanOpen(SubMenuState.TOAST));

        // The close callback is expected to fire between frame 80 and frame 100, which brackets
        // the second and a half. The toast deactivates and allows a new one only after 30 more
        // frames.
        Frames(80);
        Assert.Null(closed);
        Frames(20);
        Assert.True(closed);
        Frames(30);
        Assert.False(toast.gameObject.activeSelf);
        Assert.True(SubMenuStateController.Instance.CanOpen(SubMenuState.TOAST));
    }

    [Fact]
    public void OptionsSetTheVolumesAndTheTabsAndBackReturnsToTheMainMenu()
    {
        OptionsController options = Open<OptionsController>(MenuState.OPTIONS);
        Assert.True(options.generalRoot.activeSelf);
        // Top bar child 2 is the audio tab. Selecting it swaps the general panel for the audio
        // panel and turns that tab's label white.
        options.topBar.GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.True(options.audioRoot.activeSelf);
        Assert.False(options.generalRoot.activeSelf);
        Assert.Equal(new Color(1, 1, 1), options.topBar.GetChild(2).GetComponent<TextMeshProUGUI>().color);

        // Setting slider.value fires onValueChanged, so the volumes reach the audio sources and
        // prefs without running a frame.
        options.soundSlider.slider.value = 0.25f;
        options.musicSlider.slider.value = 0.5f;
        Assert.Equal(0.25f, SoundManager.Instance.GetComponent<AudioSource>().volume);
        Assert.Equal(0.5f, MusicManager.Instance.GetComponent<AudioSource>().volume);
        // The default of 1 matches neither set value, so a volume that was never saved fails this
        // check.
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("sound_volume", 1f));

        Back();
        Assert.Equal(MenuState.MAINMENU, MenuStateController.Instance.CurrentMenuState);
        // After the options have closed, the stored value can still be read back through
        // SettingsManager.
        Assert.Equal(0.25f, SettingsManager.GetFloat("sound_volume"));
    }

    [Fact]
    public void TheLanguageChosenIsKeptWhenTheOptionsReopen()
    {
        OptionsController options = Open<OptionsController>(MenuState.OPTIONS);
        // English is the starting language. Choice values are language codes, and picking de
        // switches the localization manager to German.
        Assert.Equal("en", SettingsManager.GetString("language"));
        Button german = options.languageSelect.choices.Single(c => c.value == "de").button;
        german.onClick.Invoke();
        Assert.Equal("German", I2.Loc.LocalizationManager.CurrentLanguage);

        Back();
        Open<OptionsController>(MenuState.OPTIONS);
        Assert.Equal("de", SettingsManager.GetString("language"));
        // On reopening, the chosen language's button is not interactable, which marks it as the
        // current choice.
        Assert.False(german.interactable);
    }

    [Fact]
    public void TheChestBonusShowsTheServersBoostsAndNoCountdownWhenFull()
    {
        ChestBonusController bonus = Object.FindObjectOfType<ChestBonusController>();
        // One frame lets the bonus controller fill in its texts before they are read. At a full
        // 3/3 the countdown's parent is hidden.
        Frames(1);
        Assert.Equal("3/3", bonus.boostCount.text);
        Assert.False(bonus.timeLeft.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void OptingOutOfInterestBasedAdsTakesTheConfirmButtonNotCancel()
    {
        OptionsController options = Open<OptionsController>(MenuState.OPTIONS);
        // The about tab's data button swaps the about menu for the data panel.
        options.topBar.GetChild(3).GetComponent<Button>().onClick.Invoke();
        options.aboutDatabButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(options.aboutData.activeSelf);
        Assert.False(options.aboutMenu.activeSelf);
        Button dontCollect = options.aboutData.transform.Find("DontCollectButton").GetComponent<Button>();
        dontCollect.onClick.Invoke();
        // The first dialog puts Cancel on the yes button, so pressing yes declines and the opt-out
        // key stays 0.
        Assert.Equal("Cancel", YesText);
        Popup.YesButton.onClick.Invoke();
        Assert.Equal(0, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 0));

        dontCollect.onClick.Invoke();
        // Confirm sits on the no button, and pressing it stores 1 under the opt-out key.
        Assert.Equal("Confirm", Popup.NoButton.GetComponentInChildren<TextMeshProUGUI>().text);
        Popup.NoButton.onClick.Invoke();
        Assert.Equal(1, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 0));
    }

    [Fact]
    public void TheDeveloperTabKeepsTheServerAddressForTheNextStartAndSetsTheOtherCarsMass()
    {
        OptionsController options = Open<OptionsController>(MenuState.OPTIONS);
        // Child 4 of the top bar is the developer tab.
        options.topBar.GetChild(4).GetComponent<Button>().onClick.Invoke();
        Assert.True(options.developRoot.activeSelf);
        Assert.Equal("127.0.0.1", options.IpInput.text);
        // The typed address has a stray space before the port. It is expected to be stored with
        // the space dropped and an http scheme added.
        options.IpInput.text = "10.0.0.2 :8080";
        options.developRoot.transform.Find("SetIPButton").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("http://10.0.0.2:8080", SystemSafety.GetValue("DIY_SERVER_IP", string.Empty));

        // otherCarMass is static game config, so it is saved here and restored in finally.
        float mass = GameConfig.otherCarMass;
        try
        {
            options.massInput.text = "2.5";
            options.DevelopSetMass();
            Assert.Equal(2.5f, GameConfig.otherCarMass);
            // Text that does not parse as a number leaves the last valid mass, 2.5, in place.
            options.massInput.text = "heavy";
            options.DevelopSetMass();
            Assert.Equal(2.5f, GameConfig.otherCarMass);
        }
        finally
        {
            GameConfig.otherCarMass = mass;
        }
    }
}

/// <summary>
/// The rewards menu as a track's chest and a part that levels the player up reach it.
/// </summary>
public class RewardsTests : MainMenuTest
{
    /// <summary>
    /// Looked up on every access, so it always returns the rewards menu that is active at that
    /// moment.
    /// </summary>
    static RaceRewardsMenuController Rewards => UnityEngine.Object.FindObjectOfType<RaceRewardsMenuController>();

    [Fact]
    public void ATracksChestShowsItsChestAndItsCoinsFlyToTheCoinCounter()
    {
        // Two stars on the second track that the server has not taken yet.
        Singleton<LevelSaveMgr>.Instance.SaveLevel(1, 2, 1);
        // CareerButton index 1 is the second track, and clicking its chest opens the rewards menu.
        Open<CareerMenuController>(MenuState.CAREER).content.GetComponentsInChildren<CareerButton>()[1].OnClickChest();
        OpenedUntil(MenuState.REWARDS);
        // Two stars are second place: a silver chest, held shut until continue opens it.
        Animator silver = Rewards.chest.chests.Find(c => c.type == ChestType.SILVER).root.GetComponent<Animator>();
        Assert.True(silver.gameObject.activeSelf);
        // An Animator speed of 0 holds the chest shut. The first continue sets the speed to 1 and
        // shows the 200 coin reward.
        Assert.Equal(0f, silver.speed);
        Rewards.continueButton.onClick.Invoke();
        Assert.Equal(1f, silver.speed);
        Assert.Equal("200", Rewards.item.amountText.text);

        // Counts OnNewLogin calls so the test can require exactly one refresh after the coins are
        // claimed. The event is static, so the handler is removed in finally.
        int refreshes = 0;
        System.Action<bool> refreshed = ok => refreshes++;
        Backend.OnNewLogin += refreshed;
        Vector3 start = Rewards.item.transform.position;
        ItemFlayAni counter = UnityEngine.Object.FindObjectsOfType<ItemFlayAni>().First(c => c.itemType == ItemType.Gold);
        try
        {
            Rewards.continueButton.onClick.Invoke();
            // The counter's ani child holds the five flying coin icons. The wait ends once every
            // icon has landed and hidden itself and a refresh has arrived.
            Transform[] icons = Enumerable.Range(0, 5).Select(i => counter.transform.Find("ani").GetChild(i)).ToArray();
            FramesUntil(() => icons.All(i => !i.gameObject.activeSelf) && refreshes > 0);
            // Thirty extra frames give a second refresh time to arrive, so a count of 1 really
            // means only one refresh.
            Frames(30);
            Assert.Equal(1, refreshes);
            float way = Vector3.Distance(start, counter.transform.position);
            // Each icon must end closer to the counter than 15% of the start-to-counter distance.
            // For example, a 400 unit flight allows less than 60.
            Assert.All(icons, i => Assert.True(Vector3.Distance(i.position, counter.transform.position) < way * 0.15f));
        }
        finally
        {
            Backend.OnNewLogin -= refreshed;
        }
        Assert.True(counter.GetComponent<Animation>().isPlaying);
        Assert.Equal(MenuState.CAREER, MenuStateController.Instance.CurrentMenuState);
    }

    [Fact]
    public void APartThatLevelsThePlayerUpShowsTheLevelUpPanelAndContinueGoesBack()
    {
        // A part worth a level's experience.
        CarManager.Instance.FindCar("5.Mustang").unlockXp = 1000;
        int level = 0;
        System.Action<int> levelUp = l => level = l;
        RaceRewardsController.OnLevelUp += levelUp;
        try
        {
            GarageController garage = Open<GarageController>(MenuState.GARAGE);
            // Next selects another car. Its first part button opens a confirmation, and yes buys
            // the part and opens the rewards menu.
            garage.carSelector.OnNextButton();
            garage.carSelector.carUnlock.partButtons[0].GetComponent<Button>().onClick.Invoke();
            PopupController.Instance.YesButton.onClick.Invoke();
            OpenedUntil(MenuState.REWARDS);
        }
        finally
        {
            RaceRewardsController.OnLevelUp -= levelUp;
        }
        Assert.Equal(2, level);
        Assert.Equal("+1000xp", Rewards.xpText.text);
        LevelUpManager panel = UnityEngine.Object.FindObjectOfType<LevelUpManager>();
        Assert.Equal("2", panel.levelText.text);
        // Tapping the level-up panel hides it. Continue then returns to the garage the part was
        // bought from.
        panel.GetComponent<Button>().onClick.Invoke();
        Assert.False(panel.gameObject.activeSelf);

        Rewards.continueButton.onClick.Invoke();
        OpenedUntil(MenuState.GARAGE);
    }
}
