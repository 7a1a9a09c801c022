using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Base of tests that start where the player reaches the main menu: the host's scenes against
/// the backend stand-in, logged in as a new guest.
/// </summary>
public abstract class MainMenuTest : EngineTest
{
    protected MainMenuTest()
    {
        // The backend gets the same car and track lists the client uses. Its URL is registered
        // before the splash loads, so the guest login goes to it.
        string url = Servers.BackendServer.Start(Scenes.Cars, Scenes.Tracks);
        Scenes.Register(new ServerUrls { Backend = url });
        TutorialSceneController.IsTutorialCompleted = true;
        // A new run: the splash has not handed over to the menus yet.
        MenuStateController.initMainMenu = false;
        SceneManager.LoadScene(Scenes.Splash);
        // The play button is clicked only once it is shown and the guest login has finished.
        FramesUntil(() => SplashMenuController.Instance != null && SplashMenuController.Instance.playButton.gameObject.activeSelf && !AccountHelper.IsLoggingIn);
        SplashMenuController.Instance.playButton.onClick.Invoke();
        // CanOpen(MainMenu) is taken as the sign that no menu is still animating in; OpenedUntil
        // waits on the same condition.
        FramesUntil(() => MenuStateController.Instance != null && MenuStateController.Instance.CurrentMenuState == MenuState.MAINMENU && MenuStateController.Instance.CanOpen(MenuState.MAINMENU));
    }

    public override void Dispose()
    {
        // Stops the backend this test started before the engine state is torn down.
        Servers.BackendServer.Stop();
        base.Dispose();
    }

    /// <summary>
    /// Opens the menu and runs frames until it has animated in.
    /// </summary>
    protected static T Open<T>(MenuState state) where T : Component
    {
        MenuStateController.Instance.OpenMenu(state);
        OpenedUntil(state);
        // Returns the first component of type T in the scene, so T should belong only to the menu
        // just opened.
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// Runs frames until the menu of the state is open and has animated in.
    /// </summary>
    protected static void OpenedUntil(MenuState state)
    {
        FramesUntil(() => MenuStateController.Instance.CurrentMenuState == state && MenuStateController.Instance.CanOpen(MenuState.MAINMENU));
    }
}

/// <summary>
/// The garage: the car carousel, unlocking a car part by part, paint, and the car built and
/// unlocked screens, bought through the backend stand-in.
/// </summary>
public class GarageTests : MainMenuTest
{
    [Fact]
    public void TheGarageShowsTheOwnedCarAndTheNextCarsPartsToBuy()
    {
        GarageController garage = Open<GarageController>(MenuState.GARAGE);
        CarSelectorSwap selector = garage.carSelector;
        GarageCar shown = selector.GetGarageCarById(0);
        Assert.True(shown.gameObject.activeInHierarchy);
        // Car 0 is the starting car and is owned, so the normal menu shows. Car 1 has no parts and
        // shows the lock menu.
        Assert.Equal(CarManager.startingCar, selector.GetSelectedCar().prefabName);
        Assert.True(garage.normalMenu.activeSelf);
        Assert.False(garage.lockMenu.activeSelf);
        // The bar fills 20/30, about 0.667, compared to three decimal places.
        Assert.Equal(20f / 30f, selector.speedBar.defaultBar.fillAmount, 3);

        garage.transform.Find("NextButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(shown.gameObject.activeSelf);
        Assert.True(selector.GetGarageCarById(1).gameObject.activeInHierarchy);
        Assert.True(garage.lockMenu.activeSelf);
        CarUnlockMenuController unlock = selector.carUnlock;
        Assert.All(unlock.partButtons, b => Assert.False(b.ownedMark.activeSelf));
        // Part 0 of the next car costs 4 diamonds, and no part of it is owned yet.
        Assert.Equal("4", unlock.partButtons[0].costText.text);
        // A car without its parts is not selected for racing.
        Assert.Equal(CarManager.startingCar, CarManager.Instance.GetSelectedCar().prefabName);
        garage.transform.Find("PreviousButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(shown.gameObject.activeSelf);
        Assert.True(garage.normalMenu.activeSelf);
    }

    /// <summary>
    /// Clicks the part's button in the garage and confirms the purchase popup.
    /// </summary>
    static void BuyPart(CarUnlockMenuController unlock, int part)
    {
        unlock.partButtons[part].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        PopupController.Instance.YesButton.onClick.Invoke();
    }

    [Fact]
    public void PartsAreBoughtWithDiamondsAndTheFifthBuildsTheCarWhichIsThenUnlocked()
    {
        GarageController garage = Open<GarageController>(MenuState.GARAGE);
        garage.carSelector.OnNextButton();
        CarUnlockMenuController unlock = garage.carSelector.carUnlock;

        unlock.partButtons[0].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // The popup shows the part, its price in diamonds and the car in its preview.
        Assert.True(PopupController.Instance.partRoot.activeSelf);
        Assert.Equal("4", PopupController.Instance.YesButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("+50xp", PopupController.Instance.partRoot.GetComponent<UpgradePopupHelper>().xpText.text);
        Assert.NotNull(PopupController.Instance.partRoot.GetComponentInChildren<GarageCar>());
        PopupController.Instance.YesButton.onClick.Invoke();
        // The player starts with 20 diamonds, so one part at 4 leaves 16. The wallet changes only
        // when the server's answer arrives, hence the wait.
        FramesUntil(() => EconomyHelper.Diamonds == 16);
        Assert.Equal(new[] { CarManager.CarPart.BODY }, CarManager.Instance.GetCarParts("5.Mustang"));
        Assert.Equal(RewardState.Xp, RaceRewardsMenuController.openState);
        // One part does not unlock the car: GetUnlockedCarID stays 0 until all five parts are
        // owned.
        Assert.Equal(0, CarManager.Instance.GetUnlockedCarID());
        // The rewards menu shows the part's experience, as the server granted it.
        OpenedUntil(MenuState.REWARDS);
        RaceRewardsMenuController rewards = UnityEngine.Object.FindObjectOfType<RaceRewardsMenuController>();
        Assert.Equal("+50xp", rewards.xpText.text);

        // Parts 1 to 4 at 4 diamonds each spend the remaining 16. The fifth part makes car 1 the
        // one to unlock.
        for (int part = 1; part < 5; part++)
        {
            BuyPart(unlock, part);
            FramesUntil(() => CarManager.Instance.GetCarParts("5.Mustang").Count == part + 1);
        }
        Assert.Equal(0, EconomyHelper.Diamonds);
        Assert.Equal(1, CarManager.Instance.GetUnlockedCarID());

        // Past the rewards, the car is built, then unlocked, then back in the garage.
        rewards.continueButton.onClick.Invoke();
        OpenedUntil(MenuState.CAR_BUILD);
        CarBuildMenuController build = UnityEngine.Object.FindObjectOfType<CarBuildMenuController>();
        Assert.Equal("5.Mustang", build.carSelector.GetSelectedCar().prefabName);
        Assert.Same(build.carSelector.carLockMaterial, build.carSelector.GetGarageCarById(1).carMesh.GetComponent<MeshRenderer>().material);
        build.transform.Find("OkButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        OpenedUntil(MenuState.CAR_UNLOCK);
        // The unlocked car id is back to 0 once the unlock screen has opened.
        Assert.Equal(0, CarManager.Instance.GetUnlockedCarID());
        UnityEngine.Object.FindObjectOfType<CarUnlockAnimationMenuController>().buttonRoot.Find("OkButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        OpenedUntil(MenuState.GARAGE);
        Assert.True(garage.normalMenu.activeSelf);
        Assert.Equal("5.Mustang", garage.carSelector.GetSelectedCar().prefabName);
    }

    [Fact]
    public void APaintIsPreviewedThenBoughtWithCoinsAndSelected()
    {
        Open<GarageController>(MenuState.GARAGE);
        CarPaintController paint = Open<CarPaintController>(MenuState.PAINT);
        StoredCar car = CarManager.Instance.GetSelectedCar();
        SkinItemController[] items = paint.commonRoot.GetComponentsInChildren<SkinItemController>();
        // The selected car has two common paints, Red and Blue, and one rare paint.
        Assert.Equal(new[] { "Red", "Blue" }, items.Select(i => i.paintName));
        Assert.Single(paint.rareRoot.GetComponentsInChildren<SkinItemController>());
        Material body = paint.carSelector.GetGarageCarById(0).carMesh.GetComponent<MeshRenderer>().material;

        items[1].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // Clicking Blue only previews it: the body material turns blue and the buy button shows,
        // but nothing is bought yet.
        Assert.Equal(new Color(0f, 0f, 1f, 1f), body.color);
        Assert.True(paint.selectionButton.buyRoot.activeSelf);
        paint.selectionButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(PopupController.Instance.paintRoot.activeSelf);
        Assert.Equal("600", PopupController.Instance.YesButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        // The popup's preview shows the car in the paint.
        Assert.Equal(new Color(0f, 0f, 1f, 1f), PopupController.Instance.paintRoot.GetComponentInChildren<GarageCar>().carMesh.GetComponent<MeshRenderer>().material.color);
        PopupController.Instance.YesButton.onClick.Invoke();
        FramesUntil(() => car.GetSelectedSkinIndex() == 1);
        // 600 of the 1000 coins are spent, leaving 400, and the skin datsun_blue2 is recorded as
        // unlocked and selected.
        Assert.Equal(400, EconomyHelper.Coins);
        Assert.True(CarManager.Instance.IsSkinUnlocked(car, "datsun_blue2"));
        Assert.True(paint.selectionButton.selectedRoot.activeSelf);
    }

    [Fact]
    public void APaintBoughtIsSelectedEvenWhenAnotherIsPreviewedBeforeTheServerAnswers()
    {
        Open<GarageController>(MenuState.GARAGE);
        CarPaintController paint = Open<CarPaintController>(MenuState.PAINT);
        StoredCar car = CarManager.Instance.GetSelectedCar();
        SkinItemController[] items = paint.commonRoot.GetComponentsInChildren<SkinItemController>();
        // Blue is previewed and bought, then Red is previewed while the purchase is still with the
        // server. The answer must still select Blue, index 1.
        items[1].OnClick();
        paint.OnSelectButton();
        PopupController.Instance.YesButton.onClick.Invoke();
        items[0].OnClick();
        // The wait ends when the 600 coins are taken, which is when the server has answered.
        FramesUntil(() => EconomyHelper.Coins == 400);
        Assert.Equal(1, car.GetSelectedSkinIndex());
    }

    [Fact]
    public void PurchasesTheWalletCannotPayOrTheServerRefusesBuyNothing()
    {
        GarageController garage = Open<GarageController>(MenuState.GARAGE);
        CarPaintController paint = Open<CarPaintController>(MenuState.PAINT);
        // A rare paint costs diamonds: 50 are more than the 20 held, so the shop is offered.
        paint.rareRoot.GetComponentInChildren<SkinItemController>().OnClick();
        paint.OnSelectButton();
        // The popup's price icon is the diamond sprite, since the rare paint is priced in
        // diamonds.
        Assert.Same(CurrencyManager.Instance.diamondIcon, PopupController.Instance.yesIcon.sprite);
        PopupController.Instance.YesButton.onClick.Invoke();
        Assert.True(PopupController.Instance.plainTextRoot.activeSelf);
        Assert.Equal("OUT_OF_DIAMONDS", PopupController.Instance.popupHeader.text);
        // Yes on the out-of-diamonds popup is what opens the shop.
        PopupController.Instance.YesButton.onClick.Invoke();

        // The shop opens on its diamonds tab: the highlight takes the tab's place and width; a
        // click on the coins tab moves it there.
        OpenedUntil(MenuState.SHOP);
        ShopTabController tabs = UnityEngine.Object.FindObjectOfType<ShopTabController>();
        TabButton[] tabButtons = tabs.GetComponentsInChildren<TabButton>();
        Frames(1);
        Assert.Equal(200f, tabs.selected.anchoredPosition.x);
        Assert.Equal(180f, tabs.selected.sizeDelta.x);
        // The selected tab's label is white and the other gray; the coins tab comes first.
        Assert.Equal(new[] { Color.gray, Color.white }, tabButtons.Select(t => t.text.color));
        tabButtons[0].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // The highlight moves at once on the click, with no frame run.
        Assert.Equal(0f, tabs.selected.anchoredPosition.x);
        Assert.Equal(new[] { Color.white, Color.gray }, tabButtons.Select(t => t.text.color));

        // A part already owned is refused by the server, which takes nothing.
        MenuStateController.Instance.OpenMenu(MenuState.GARAGE);
        OpenedUntil(MenuState.GARAGE);
        garage.carSelector.OnNextButton();
        BuyPart(garage.carSelector.carUnlock, 0);
        FramesUntil(() => EconomyHelper.Diamonds == 16);
        // Part 0 is owned now, so buying it again gets the ERROR popup and the diamonds stay at
        // 16.
        BuyPart(garage.carSelector.carUnlock, 0);
        FramesUntil(() => PopupController.Instance.popupHeader.text == "ERROR");
        Assert.Equal(16, EconomyHelper.Diamonds);
    }

    [Fact]
    public void TheAE86ScreenShowsTheCarInItsFirstSkinAndItsPurchaseEndsUnpaidUntilTheStorePaysForTheWholeCar()
    {
        // Browsed to in the garage, the event car's panel holds the button that opens its offer.
        GarageController garage = Open<GarageController>(MenuState.GARAGE);
        garage.carSelector.OnNextButton();
        garage.transform.Find("NextButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // After the two steps right, GetPreviousCar returns the event car.
        StoredCar car = CarManager.Instance.GetPreviousCar();
        Assert.Equal(ActivityUtils.FootBallWorldCup_CarName, car.prefabName);
        // Skin 1 is chosen before the offer opens, so the check below shows that opening the offer
        // puts the car back on skin 0.
        car.SetSkin(1);
        GameObject panel = garage.carSelector.carUnlock.footBallWorldCupRoot;
        Assert.True(panel.activeInHierarchy);
        panel.transform.Find("OfferButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        CarUnlockAE86Controller ae86 = UnityEngine.Object.FindObjectOfType<CarUnlockAE86Controller>();
        Assert.Equal(0, car.GetSelectedSkinIndex());
        Assert.False(ae86.discountBuy.activeSelf);

        string bought = null;
        bool paid = true;
        // Records the product id and whether it was paid. It is removed in finally so the static
        // event does not keep it.
        Action<UnityEngine.Purchasing.Product, bool> purchased = (product, success) => { bought = product.definition.id; paid = success; };
        InappHelper.OnPurchase += purchased;
        try
        {
            ae86.buyButton.onClick.Invoke();
            FramesUntil(() => bought != null);
        }
        finally
        {
            InappHelper.OnPurchase -= purchased;
        }
        Assert.Equal(ActivityUtils.Key_ProductId_AE86, bought);
        // Without the fake store the purchase ends unpaid and grants no part and no unlock, though
        // CarManager already knows the car.
        Assert.False(paid);
        Assert.Equal(0, CarManager.Instance.GetUnlockedCarID());
        Assert.NotNull(CarManager.Instance.FindCar(ActivityUtils.FootBallWorldCup_CarName));
        Assert.Empty(CarManager.Instance.GetCarParts(ActivityUtils.FootBallWorldCup_CarName));

        // The store paid (the test's fake store): the server gives the car's five parts, the car
        // is the one to unlock and the offer closes.
        UnityEngine.Purchasing.StandardPurchasingModule.Instance().useFakeStoreAlways = true;
        try
        {
            ae86.buyButton.onClick.Invoke();
            FramesUntil(() => CarManager.Instance.GetUnlockedCarID() != 0);
        }
        finally
        {
            // Reset so that later tests buy through the normal store.
            UnityEngine.Purchasing.StandardPurchasingModule.Instance().useFakeStoreAlways = false;
        }
        Assert.Equal(5, CarManager.Instance.GetCarParts(ActivityUtils.FootBallWorldCup_CarName).Count);
        // The car to unlock is given by the car's index in Scenes.Cars.
        Assert.Equal(Array.IndexOf(Scenes.Cars, ActivityUtils.FootBallWorldCup_CarName), CarManager.Instance.GetUnlockedCarID());
        FramesUntil(() => !ae86.gameObject.activeInHierarchy);
    }

    [Fact]
    public void AChestCardShowsAPartOnTheCarRenderedForTheCardThenACurrency()
    {
        // The rewards menu's card, shown.
        RaceRewardsMenuController.openState = RewardState.Xp;
        ChestItemDisplayController display = Open<RaceRewardsMenuController>(MenuState.REWARDS).item;
        display.gameObject.SetActive(true);
        display.rotateSpeed = 90;
        CarPreviewController preview = display.partRoot.GetComponent<CarPreviewController>();
        Transform duplicate = display.transform.Find("DisplayRoot/ChetsItem/DuplicateRoot");

        display.ShowPart("5.Mustang", CarManager.CarPart.ENGINE, "ENGINE", true);
        Assert.Same(CarManager.Instance.GetPartSprite(CarManager.CarPart.ENGINE), display.partImage.sprite);
        GarageCar car = display.partRoot.GetComponentInChildren<GarageCar>();
        // The part's car is put on layer 9 and drawn into the preview's texture.
        Assert.Equal(9, car.carMesh.layer);
        Assert.Same(preview.CarTexture, car.carMesh.GetComponent<MeshRenderer>().material.mainTexture);
        Assert.True(display.partRoot.activeSelf);

        display.ShowCurrency("COINS", 100, CurrencyManager.CurrencyType.SOFT, true);
        // Showing a currency hides the part, writes the amount, shows the angle root and hides the
        // duplicate root.
        Assert.False(display.partRoot.activeSelf);
        Assert.Equal("100", display.amountText.text);
        Assert.False(duplicate.gameObject.activeSelf);
        Assert.True(display.angleRoot.activeSelf);
        // With rotateSpeed 90, these 60 frames leave the back effect at 90 degrees about z, 1.5
        // degrees a frame.
        Frames(60);
        Assert.Equal(90f, display.backEffect.localEulerAngles.z, 0);
    }
}
