/*
 * Builds the paint menu for the selected car. It creates one button per skin and splits them
 * between a common list and a rare list. Tapping a button only previews that skin on the 3D model
 * through CarSelectorSwap. UpdateButtons then redraws every button and picks which panel shows:
 * the select/buy button, the pay-activity view or the football view. OnSelectButton either equips
 * an unlocked skin or runs the purchase flow through popups, EconomyHelper and shop redirects. The
 * car, the previewed button and the pay-activity info are set in OnEnable and SetSkinButtons, and
 * every later handler reads them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class CarPaintController : BaseMenuController
{
    public GameObject PaintItemPrefab;

    public Transform commonRoot;
    public Transform rareRoot;

    public Text carName;
    public Text skinName;

    public CarSelectorSwap carSelector;

    public SelectionButton selectionButton;

    public GameObject viewPay;
    public Button viewPayButton;
    public GameObject viewFootBall;

    /// <summary>
    /// Car whose skins are listed. It is refreshed from CarManager's selected car on every
    /// OnEnable.
    /// </summary>
    StoredCar car;
    /// <summary>
    /// Button currently previewed. All handlers read its skinID and price, so it must be set before
    /// UpdateButtons runs.
    /// </summary>
    SkinItemController preview;

    /// <summary>
    /// Pay activity info. When null, the view button does nothing and no pay-activity uploads are
    /// made.
    /// </summary>
    PayActivity _payActivityInfo;

    /// <summary>
    /// Raised with the skin's uniqueID and price after a purchase or a pay-activity reward.
    /// </summary>
    public static Action<string, int> OnSkinPurchased;

    List<SkinItemController> skinButtons = new List<SkinItemController>();
    
    /// <summary>
    /// The listener is added once here rather than in OnEnable, so repeated enables don't stack
    /// listeners.
    /// </summary>
    void Awake(){
        if(null != viewPayButton){
            viewPayButton.onClick.AddListener(OnSelectViewButton);
        }
    }

    void OnEnable(){
        // The flag is consumed here so the 3D model re-applies the selected skin once after a
        // chest changed it.
        if(ChestOpenController.chestPurkka){
            ChestOpenController.chestPurkka = false;
            carSelector.UpdateSkin();
        }
        
        car = CarManager.Instance.GetSelectedCar();
        carName.text = ScriptLocalization.Get(car.carDisplayName);
        skinName.text = car.GetSelectedSkin().friendlyName;
        SetSkinButtons();

        _payActivityInfo = SingletonMono<ActivityManager>.Instance.GetActivityInfoByType<PayActivity>(ActivityType.Pay);
        // A player below the activity's openLevel (for example level 4 with openLevel 5) is
        // treated as if no activity existed.
        if (_payActivityInfo != null && EconomyHelper.Level < _payActivityInfo.conditions.openLevel)
        {
            _payActivityInfo = null;
        }

        // This is paired with the removal in OnDisable, so each enable adds the handler exactly
        // once.
        ActivityManager.OnReward += OnRewardCallBack;
    }

    public void OnDisable()
    {
        // Persists skin selections and purchases made in this menu when it closes.
        CloudPlayerPrefs.Instance.Save();
        ActivityManager.OnReward -= OnRewardCallBack;
    }

    /// <summary>
    /// Rebuilds all skin buttons from scratch. It expects the car to have at least one skin, since
    /// the fallback reads skinButtons[0].
    /// </summary>
    public void SetSkinButtons(){
        Clear();
        for(int i = 0; i < car.Skins.Count; ++i)
        {
            SkinItemController skin = GameObject.Instantiate(PaintItemPrefab).GetComponent<SkinItemController>();
            CarSkinDef skinDef = car.Skins[i];
            // Gives each skin definition a reference back to its car before it is shown.
            skinDef.car = car;
            // COMMON and FREE skins go to the common list. Every other category, such as RARE, PAY
            // or FOOTBALL, goes to the rare list.
            if(skinDef.category == CarSkinDef.SkinCategory.COMMON || skinDef.category == CarSkinDef.SkinCategory.FREE)
            {
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position under the new parent.
                skin.transform.SetParent(commonRoot, false);
            }
            else
            {
                skin.transform.SetParent(rareRoot, false);
            }
            skin.gameObject.SetActive(true);
            // The loop index i is passed as the button's skin index, which the rest of the class
            // looks up through car.GetSkin.
            skin.InitSkin(skinDef.friendlyName, skinDef.price, i, skinDef.baseColor, skinDef.patternSprite, skinDef.patternColor);
            skin.GetComponentInChildren<ButtonHelper>().UpdateColors();
            // Clicks route to OnSkinButton, which previews the skin rather than equipping it.
            skin.OnSelectCallBack = OnSkinButton;

            skinButtons.Add(skin);

            if(i == car.GetSelectedSkinIndex())
            {
                preview = skin;
            }
        }

        // If no button matched the car's selected skin index, the first skin is previewed.
        if(null == preview)
        {
            preview = skinButtons[0];
        }

        UpdateButtons();
    }

    public void SetCarPaint(int skinID){
        skinName.text = car.GetSkin(skinID).friendlyName;
        carSelector.UpdateSkin(car.GetSkin(skinID));
    }

    public void SelectCarSkin(int skinID){
        car.SetSkin(skinID);
        UpdateButtons();
    }

    /// <summary>
    /// Recomputes each button's locked, selected and preview flags, then chooses the panel for the
    /// previewed skin. For example, previewing a locked PAY skin hides the selection button and
    /// shows viewPay. A locked RARE skin keeps the selection button, with isUnlocked false and
    /// isRare true.
    /// </summary>
    void UpdateButtons(){
        for(int i = 0; i < skinButtons.Count; ++i){
            CarSkinDef skin = car.GetSkin(skinButtons[i].skinID);
            bool isLocked = !CarManager.Instance.IsSkinUnlocked(car, skin.uniqueID);
            bool isSelected = car.GetSelectedSkinIndex() == skinButtons[i].skinID;
            bool isPreview = preview == skinButtons[i];
            skinButtons[i].UpdateSkin(isLocked, isSelected, isPreview);
        }

        CarSkinDef skinPreview = car.GetSkin(preview.skinID);
        // If the previewed skin can't be found, the panels keep whatever state they last had.
        if(null != skinPreview)
        {
            bool isUnlocked = CarManager.Instance.IsSkinUnlocked(car, skinPreview.uniqueID);
            if(isUnlocked)
            {
                selectionButton.gameObject.SetActive(true);
                viewPay.SetActive(false);
                viewFootBall.SetActive(false);
                bool isSelected = car.GetSelectedSkinIndex() == preview.skinID;
                bool isRare = skinPreview.category == CarSkinDef.SkinCategory.RARE;
                selectionButton.Set(isUnlocked, isSelected, isRare, preview.price);
            }
            else
            {
                // Locked PAY skins get the pay activity panel instead of the selection button.
                if (skinPreview.category == CarSkinDef.SkinCategory.PAY)
                {
                    selectionButton.gameObject.SetActive(false);
                    viewPay.SetActive(true);
                    viewFootBall.SetActive(false);
                    if (null != _payActivityInfo)
                    {
                        // Uploaded with entry value 1 each time a locked PAY skin is previewed.
                        // The view button uploads the same data with 2.
                        Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.PayActivity, InfocActivity.GetEntranceInfocDatas(_payActivityInfo.id, 103, 1));
                    }
                }
                else if(skinPreview.category == CarSkinDef.SkinCategory.FOOTBALL){
                    // Locked FOOTBALL skins show only their own panel, with no selection button.
                    selectionButton.gameObject.SetActive(false);
                    viewPay.SetActive(false);
                    viewFootBall.SetActive(true);
                }
                else
                {
                    // Any other locked skin keeps the selection button, set with isUnlocked false.
                    selectionButton.gameObject.SetActive(true);
                    viewPay.SetActive(false);
                    viewFootBall.SetActive(false);
                    bool isSelected = car.GetSelectedSkinIndex() == preview.skinID;
                    bool isRare = skinPreview.category == CarSkinDef.SkinCategory.RARE;
                    selectionButton.Set(isUnlocked, isSelected, isRare, preview.price);
                }
            }
        }
    }

    /// <summary>
    /// Previewing saves nothing. It only redraws the buttons and repaints the 3D model.
    /// </summary>
    public void OnSkinButton(SkinItemController skinItem){
        preview = skinItem;
        UpdateButtons();
        SetCarPaint(preview.skinID);
    }

    /// <summary>
    /// Equips the previewed skin if it is unlocked. Otherwise, after a confirmation popup, it
    /// charges HARD currency for RARE skins and SOFT currency for every other category.
    /// </summary>
    public void OnSelectButton()
    {
        // Local copy captured by the callbacks below, so tapping another skin while a popup is
        // open doesn't change which skin is bought.
        var preview = this.preview;
        bool isLocked = !CarManager.Instance.IsSkinUnlocked(car, car.GetSkin(preview.skinID).uniqueID);
         
        if (isLocked)
        {
            CurrencyManager.CurrencyType currency = CurrencyManager.CurrencyType.SOFT;
            if (car.GetSkin(preview.skinID).category == CarSkinDef.SkinCategory.RARE)
            {
                currency = CurrencyManager.CurrencyType.HARD;
            }

            PopupController.Instance.ShowPaintPurchase(preview.paintName, car.prefabName, preview.skinID, car.GetSkin(preview.skinID), currency, ok =>
            {
                if (ok)
                {
                    // Checks the balance before the EconomyHelper request. If there isn't enough
                    // currency, the player gets an offer or the shop instead.
                    if (CurrencyManager.Instance.CanPurchase(currency, preview.price))
                    {
                        EconomyHelper.Skin(car.prefabName, car.GetSkin(preview.skinID).uniqueID, (result) =>
                        {
                            if (result.success)
                            {
                                SoundManager.Instance.PlaySound("PAINT");
                                if(OnSkinPurchased != null)
                                {
                                    OnSkinPurchased.Invoke(car.GetSkin(preview.skinID).uniqueID, preview.price);
                                }
                                Debug.Log("purchased succesfully");

                                // Equips the bought skin straight away, then redraws so its button
                                // shows as unlocked and selected.
                                SelectCarSkin(preview.skinID);
                                UpdateButtons();
                                // Currency and skin index are both sent shifted up by one, so skin
                                // index 0 is reported as 1.
                                Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Economy, InfocEconomy.GetEconomyInfocDatas((int)currency + 1, preview.price, car.prefabName, preview.skinID + 1, string.Empty, 103));
                            }
                            else
                            {
                                PopupController.Instance.ShowPlainText(ScriptLocalization.Get("ERROR"), ScriptLocalization.Get("ERROR_GENERIC"));
                                Debug.LogError(result.json.ToString());
                            }
                        });
                    }
                    else
                    {
                        if (currency == CurrencyManager.CurrencyType.SOFT)
                        {
                            // The same bundle offer is checked for both coins and diamonds. When
                            // it can't show, a confirmation popup leads to the matching shop tab.
                            if (MyAdManager.Instance.CanShowOffer("bundlepack1"))
                            {
                                AnalyticsManager.Instance.SendEvent("Economy:Offer:OutOfCoins:Paint");
                                MyAdManager.Instance.ShowOffer("OUT_OF_COINS");
                            }
                            else
                            {
                                PopupController.Instance.ConfirmationPopup(
                                ScriptLocalization.Get("OUT_OF_COINS"),
                                ScriptLocalization.Get("GO_SHOP_COINS"),
                                shopOk =>
                                {
                                    if (shopOk)
                                    {
                                        Debug.Log("can open coins now");
                                        AnalyticsManager.Instance.SendEvent("Shop:Open:PaintCoins");
                                        // The shop reads this static tab, so it is set before the
                                        // menu opens.
                                        ShopTabController.openState = ShopState.COINS;
                                        MenuStateController.Instance.OpenMenu(MenuState.SHOP);
                                    }
                                });
                            }
                        }
                        else if (currency == CurrencyManager.CurrencyType.HARD)
                        {
                            if (MyAdManager.Instance.CanShowOffer("bundlepack1"))
                            {
                                AnalyticsManager.Instance.SendEvent("Economy:Offer:OutOfDiamonds:Paint");
                                MyAdManager.Instance.ShowOffer("OUT_OF_DIAMONDS");
                            }
                            else
                            {
                                PopupController.Instance.ConfirmationPopup(
                                ScriptLocalization.Get("OUT_OF_DIAMONDS"),
                                ScriptLocalization.Get("GO_SHOP_DIAMONDS"),
                                shopOk =>
                                {
                                    if (shopOk)
                                    {
                                        Debug.Log("can open diamonds now");
                                        AnalyticsManager.Instance.SendEvent("Shop:Open:PaintDiamonds");
                                        ShopTabController.openState = ShopState.DIAMONDS;
                                        MenuStateController.Instance.OpenMenu(MenuState.SHOP);
                                    }
                                });
                            }
                        }
                    }
                }
            });
        }
        else
        {
            SelectCarSkin(preview.skinID);
        }
    }

    /// <summary>
    /// Does nothing while the pay activity info is null.
    /// </summary>
    void OnSelectViewButton()
    {
        if (null != _payActivityInfo)
        {
            SubMenuStateController.Instance.OpenSubMenu(SubMenuState.PAY_ACTIVITY);
            Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.PayActivity, InfocActivity.GetEntranceInfocDatas(_payActivityInfo.id, 103, 2));
        }
    }

    /// <summary>
    /// Only rewards for the tracked pay activity count. The previewed skin is treated as the
    /// rewarded one, and it is announced, equipped and redrawn.
    /// </summary>
    void OnRewardCallBack(int activityId)
    {
        if (_payActivityInfo == null || _payActivityInfo.id != activityId) return;
        SoundManager.Instance.PlaySound("PAINT");

        Debug.LogFormat("OnPayActivity reward success and refresh skin id = {0}", preview.skinID);
        if (OnSkinPurchased != null)
        {
            OnSkinPurchased.Invoke(car.GetSkin(preview.skinID).uniqueID, preview.price);
        }
        SelectCarSkin(preview.skinID);
        UpdateButtons();
    }

    /// <summary>
    /// Collects the children of both lists first, then destroys them. It also empties skinButtons
    /// so the list holds no destroyed buttons.
    /// </summary>
    void Clear()
    {
        List<GameObject> toDestroy = new List<GameObject>();
        foreach(Transform t in commonRoot) {
            toDestroy.Add(t.gameObject);
        }
        foreach(Transform t in rareRoot) {
            toDestroy.Add(t.gameObject);
        }
        foreach(GameObject g in toDestroy) {
            Destroy(g);
        }
        skinButtons.Clear();
    }
}
