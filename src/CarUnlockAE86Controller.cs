/*
 * Shows the AE86 unlock page, whose pricing and skin choices depend on whether the football World
 * Cup activity is active. OnEnable subscribes to activity refreshes and purchase results, then
 * runs OnInit. OnInit reads the activity state and picks the in-app product id and the discount
 * badges. During the activity it also fills the skin list and starts a one-second countdown.
 * Picking a skin repaints the car and every skin item. A successful purchase unlocks the World Cup
 * car and closes the submenu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;


/// <summary>
/// Skin items are paired by position with ActivityUtils.FootBallWorldCup_CarSkins, so the list must
/// not be longer than that array.
/// </summary>
public class CarUnlockAE86Controller : MonoBehaviour
{
    public List<SkinItemController> skinItems = new List<SkinItemController>();

    public GameObject discountSkin;

    public Button buyButton;

    public GameObject discountBuy;

    public Text discountTimeText;

    public InappItemHelper inappItem;

    public CarSelectorSwap carSelector;

    // 刷新活动信息
    private FootBallWorldCupActivity _footBallWorldCupActivity;
    private bool _isInFootBallWorldCupActivity = false; // 是否处于世界杯活动期间内

    /// <summary>
    /// The car from CarManager.GetPreviousCar; skins are applied to it directly and mirrored in
    /// carSelector.
    /// </summary>
    private StoredCar _car = null;

    private SkinItemController _currentSelect = null;

    void Awake()
    {
        // Paired with the RemoveListener in OnDestroy so the button never calls into a destroyed
        // controller.
        buyButton.onClick.AddListener(OnBuy);
    }

    void OnDestroy()
    {
        buyButton.onClick.RemoveListener(OnBuy);
    }

    void OnEnable()
    {
        ActivityManager.OnRefresh += this.OnInit;
        InappHelper.OnPurchase += OnPurchase;
        // Subscriptions come first, so an activity refresh after enabling re-runs the same
        // initialisation.
        OnInit();
    }
    void OnDisable()
    {
        ActivityManager.OnRefresh -= this.OnInit;
        InappHelper.OnPurchase -= OnPurchase;
        // Stops the countdown while hidden; OnInit restarts it on the next enable.
        CancelInvoke("OnTimerSecond");
    }

    // Use this for initialization
    void OnInit()
    {
        // Cleared first so a refresh after the activity ends falls back to the regular product.
        this._isInFootBallWorldCupActivity = false;

        this._footBallWorldCupActivity = ActivityManager.Instance.GetActivityInfoByType<FootBallWorldCupActivity>(ActivityType.FootBallWorldCup);
        if (null != this._footBallWorldCupActivity && this._footBallWorldCupActivity.status == ActivityStatusType.Active)
        {
            this._isInFootBallWorldCupActivity = true;
        }

        discountSkin.SetActive(this._isInFootBallWorldCupActivity ? true : false);
        discountBuy.SetActive(this._isInFootBallWorldCupActivity ? true : false);
        // The purchase button buys whichever product id is set here; the discounted World Cup
        // product is used only while the activity is active.
        inappItem.itemId = this._isInFootBallWorldCupActivity ? ActivityUtils.Key_ProductId_FootBall_AE86 : ActivityUtils.Key_ProductId_AE86;

        _car = CarManager.Instance.GetPreviousCar();
        // The badges and product id above are already updated, so a missing car leaves only the
        // skins untouched.
        if (null == _car)
        {
            U2.Debugger.LogFormatColor("red", "错误的车辆数据.");
            return;
        }
        
        if (this._isInFootBallWorldCupActivity)
        {
            // The third World Cup skin is applied by default when the page opens.
            _car.SetSkin(ActivityUtils.FootBallWorldCup_CarSkins[2]);
            carSelector.UpdateSkin(_car.GetSkin(ActivityUtils.FootBallWorldCup_CarSkins[2]));
            // Calls the timer once now so the text is filled before the first repeat one second
            // later.
            this.OnTimerSecond();
            InvokeRepeating("OnTimerSecond", 1f, 1f);

            for (int i = 0; i < this.skinItems.Count; i++)
            {
                if (null != this.skinItems[i])
                {
                    int skinId = ActivityUtils.FootBallWorldCup_CarSkins[i];
                    // A skin id with no definition yields null and that item is left
                    // uninitialised.
                    CarSkinDef skin = _car.Skins[skinId];
                    if (null != skin)
                    {
                        this.skinItems[i].InitSkin(skin.friendlyName, skin.price, skinId, skin.baseColor, skin.patternSprite, skin.patternColor);
                        this.skinItems[i].GetComponentInChildren<ButtonHelper>().UpdateColors();

                        this.skinItems[i].OnSelectCallBack = this.OnSelectSkinItem;

                        // After the SetSkin above, this normally marks the item holding the
                        // default World Cup skin.
                        if (skinId == _car.GetSelectedSkinIndex())
                        {
                            _currentSelect = this.skinItems[i];     // 当前已购买的皮肤是解锁皮肤
                        }

                        bool isCurrentBuySkin = _car.GetSelectedSkinIndex() == this.skinItems[i].skinID;
                        bool isSelect = this._currentSelect == this.skinItems[i];
                        this.skinItems[i].UpdateSkin(false, isCurrentBuySkin, isSelect);
                    }
                }
            }
        }
        else
        {
            _car.SetSkin(0);
            carSelector.UpdateSkin(_car.GetSkin(0));
        }    
    }

    // 计时
    void OnTimerSecond()
    {
        // A negative span means the end time has passed; the timer stops and new activity data is
        // requested.
        TimeSpan ts = this._footBallWorldCupActivity.GetTimeSpan();
        if (ts.Ticks < 0)
        {
            this.CancelInvoke("OnTimerSecond");
            // 活动时间到了
            ActivityManager.Instance.OnSendActivityDatasRequest(this._footBallWorldCupActivity.id);
            return;
        }

        // More than three days shows a localised day count. Otherwise total hours are shown: 2
        // days 5 h 7 min 9 s prints "53:07:09".
        if (ts.Days > 3)
        {
            this.discountTimeText.text = string.Format(I2.Loc.ScriptLocalization.Get("COUNTDOWN_DAYS"), ts.Days);
        }
        else
        {
            this.discountTimeText.text = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours + 24 * ts.Days, ts.Minutes, ts.Seconds);
        }
    }

    private void OnSelectSkinItem(SkinItemController skinItem)
    {
        // Selecting a skin applies it to the car at once; no purchase check happens here.
        _car.SetSkin(skinItem.skinID);
        carSelector.UpdateSkin(_car.GetSkin(skinItem.skinID));

        _currentSelect = skinItem;
        // Every item is repainted so only the new selection stays highlighted.
        for (int i = 0; i < this.skinItems.Count; i++)
        {
            if (null != this.skinItems[i])
            {
                bool isCurrentBuySkin = _car.GetSelectedSkinIndex() == this.skinItems[i].skinID;
                bool isSelect = this._currentSelect == this.skinItems[i];
                this.skinItems[i].UpdateSkin(false, isCurrentBuySkin, isSelect);
            }
        }
    }

    void OnBuy()
    {
        if (this._isInFootBallWorldCupActivity)
        {
            // Page-action analytics are sent only during the activity, because they need the
            // activity id.
            InfocManager.Instance.InfocUpLoad(
            InfocType.FootBallWorldCup,
            InfocActivity.GetPageActionInfocDatas(
            this._footBallWorldCupActivity.id,
            FootBallWorldCupAction.PAGE_ACTION_304));
        }

        if (null != inappItem)
        {
            inappItem.TryPurchase();
        }
    }

    void OnPurchase(Product product, bool success)
    {
        // The reward is granted only when the confirmed product id equals Key_ProductId_AE86.
        if (success && product.definition.id == ActivityUtils.Key_ProductId_AE86)
        {
            this.GetActivityReward();
        }
    }

    void GetActivityReward()
    {
        // If no car matches the World Cup car name, nothing is unlocked and the submenu stays
        // open.
        StoredCar carData = CarManager.Instance.FindCar(ActivityUtils.FootBallWorldCup_CarName);
        if (null != carData)
        {
            // 解锁世界杯AE86
            CarManager.Instance._bIsShowFirstCarBuild = true;
            // The car's index in CarManager.Cars is stored as the unlocked car id, which the
            // unlock animation menu reads on enable.
            CarManager.Instance.SetUnlockedCarID(CarManager.Instance.Cars.IndexOf(carData));
            CarManager.Instance.CheckForUnlock();
            SubMenuStateController.Instance.CloseSubMenu(SubMenuState.FOOTBALL_WORLDCUP, null);
        }
    }
}
