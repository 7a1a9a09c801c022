/*
 * Manages the garage panel for locked cars: the level gate, five-part collection and part
 * purchases. UpdateParts records the current car and refreshes the part count and buttons.
 * OnPartButton depends on that car name. A confirmed purchase with enough currency is sent to the
 * backend through EconomyHelper.Unlock. On success, other listeners are notified and the rewards
 * menu opens. Collecting the fifth part also marks the car as the unlocked car id. Otherwise the
 * player is routed to an out-of-diamonds offer or the diamond shop.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using System;
using static Backend;

public class CarUnlockMenuController : MonoBehaviour
{
    /// <summary>
    /// Raised after a part unlock succeeds on the backend, with the car prefab name and the price
    /// paid.
    /// </summary>
    public static event Action<string, int> OnPartPurchased;

    public TMPro.TextMeshProUGUI partText;
    public GameObject partRoot;
    public GameObject availableRoot;
    public GameObject footBallWorldCupRoot;   // FootBallWorldCupRoot
    public TMPro.TextMeshProUGUI availableText;

    public VideoButton voidButton;

    public GarageController garage;
    public List<UnlockButtonHelper> partButtons = new List<UnlockButtonHelper>();
    /// <summary>
    /// Set by UpdateParts; OnPartButton looks up the car by this name, so UpdateParts must run
    /// first.
    /// </summary>
    private string currentCar = string.Empty;
    public void OnEnable()
    {
        // The video button is shown only while free diamonds remain above zero.
        voidButton.gameObject.SetActive(EconomyHelper.GetFreeDiamonds().getValue() > 0 ? true : false);
        this.voidButton.SetVedioFrom(vedioFromWhere.VEDIO_FROM_GARAGE);
    }

    public void SetAvailable(StoredCar car)
    {
        var level = EconomyHelper.Level;
        // A requiredLevelNew of 0 or more overrides requiredLevel. For example, -1 and 12 with
        // player level 10 leave the car locked, and the text shows level 12.
        var requiredLevel = car.requiredLevelNew >= 0 ? car.requiredLevelNew : car.requiredLevel;
        var isUnlock = level >= requiredLevel;
        this.availableRoot.SetActive(!isUnlock);

        // The World Cup car hides the part panel and shows its own root once the level is reached.
        if (car.prefabName == ActivityUtils.FootBallWorldCup_CarName)
        {
            this.partRoot.SetActive(false);
            this.footBallWorldCupRoot.SetActive(isUnlock);
        }
        else
        {
            this.partRoot.SetActive(isUnlock);
            this.footBallWorldCupRoot.SetActive(false);
        }
        string levelString = "<color=green> " + I2.Loc.ScriptLocalization.Get("LEVEL") + " " + requiredLevel.ToString() + " </color>";
        availableText.text = string.Format(I2.Loc.ScriptLocalization.Get("CAR_UNLOCK_LEAGUE"), levelString);

    }

    /// <summary>
    /// Unlike the car overload, this one leaves the World Cup root unchanged.
    /// </summary>
    public void SetAvailable(bool available, int requiredLevel)
    {
        partRoot.SetActive(available);
        availableRoot.SetActive(!available);
        string levelString = "<color=green> " + I2.Loc.ScriptLocalization.Get("LEVEL") + " " + requiredLevel.ToString() + " </color>";
        availableText.text = string.Format(I2.Loc.ScriptLocalization.Get("CAR_UNLOCK_LEAGUE"), levelString);
    }

    public void OnPartButton(GameObject sender)
    {
        UnlockButtonHelper uh = sender.GetComponent<UnlockButtonHelper>();

        StoredCar car = CarManager.Instance.FindCar(currentCar);
        string name = I2.Loc.ScriptLocalization.Get(car.carDisplayName) + " " + I2.Loc.ScriptLocalization.Get(CarManager.Instance.GetPartName(uh.partType).ToUpper());
        // Nothing happens until the popup confirms. Affordability is checked only after
        // confirmation, against the button's own currency and cost.
        PopupController.Instance.ShowPartPurchase(name, uh.icon.sprite, car.prefabName, car.GetSelectedSkinIndex(), uh.cost, car.unlockXp, (bool ok) =>
        {
            if (ok)
            {
                if (CurrencyManager.Instance.CanPurchase(uh.currencyType, uh.cost))
                {
                    var partType = (int)uh.partType;
                    // The part index is the button's CarPart cast to int; the backend decides the
                    // result.
                    EconomyHelper.Unlock(currentCar, partType, (result) =>
                    {
                        if (!result.success)
                        {
                            PopupController.Instance.ShowPlainText(I2.Loc.ScriptLocalization.Get("ERROR"), I2.Loc.ScriptLocalization.Get("ERROR_GENERIC"));
                            Debug.LogError(result.json.ToString());
                        }
                        else
                        {
                            if (OnPartPurchased != null)
                            {
                                OnPartPurchased(car.prefabName, uh.cost);
                            }
                            SoundManager.Instance.PlaySound("PURCHASE");
                            // Five owned parts complete the car. Its index is stored as the
                            // unlocked car id for the unlock animation menu, then saved.
                            bool unlock = CarManager.Instance.GetCarParts(car.prefabName).Count >= 5;
                            if (unlock)
                            {
                                CarManager.Instance.SetUnlockedCarID(CarManager.Instance.Cars.IndexOf(car));
                                CloudPlayerPrefs.Instance.SaveToBackend();
                            }
                            Debug.Log("gained xp after part purchase");
                            RaceRewardsMenuController.openState = RewardState.Xp;
                            MenuStateController.Instance.OpenMenu(MenuState.REWARDS);
                            // The currency type is shifted by one for the analytics record.
                            Singleton<InfocManager>.Instance.InfocUpLoad(
                              InfocType.Economy,
                              InfocEconomy.GetEconomyInfocDatas((int)uh.currencyType + 1, uh.cost, car.prefabName, 0, string.Empty, EconomyUpgrade.UPGRADE_101));
                        }
                    });
                }
                else if (MyAdManager.Instance.CanShowOffer("bundlepack1"))
                {

                    AnalyticsManager.Instance.SendEvent("Economy:Offer:OutOfDiamonds:CarUnlock");
                    MyAdManager.Instance.ShowOffer("OUT_OF_DIAMONDS");

                }
                else
                {
                    PopupController.Instance.ConfirmationPopup(I2.Loc.ScriptLocalization.Get("OUT_OF_DIAMONDS"), I2.Loc.ScriptLocalization.Get("GO_SHOP_DIAMONDS"), (bool shopOk) =>
                    {
                        if (shopOk)
                        {
                            Debug.Log("can open diamonds now");
                            AnalyticsManager.Instance.SendEvent("Shop:Open:CarUnlock");
                            ShopTabController.openState = ShopState.DIAMONDS;
                            MenuStateController.Instance.OpenMenu(MenuState.SHOP);
                        }
                    });
                }
            }
        });
    }

    public void UpdateParts(string carName)
    {
        currentCar = carName;
        List<CarManager.CarPart> parts = CarManager.Instance.GetCarParts(currentCar);
        // Produces text such as "3/5 " for the localised PARTS_GAINED format.
        var s = parts.Count + "/5 ";

        partText.text = string.Format(I2.Loc.ScriptLocalization.Get("PARTS_GAINED"), s);

        // A completed car refreshes the garage selector's current entry.
        if (parts.Count >= 5)
        {
            garage.carSelector.UpdateCurrent();
        }
        for (int i = 0; i < partButtons.Count; i++)
        {
            // Each button is marked owned if its part type is in the car's part list; every button
            // gets the car's unlockPartPrice.
            bool selected = parts.Contains(partButtons[i].partType);
            partButtons[i].Set(selected, CarManager.Instance.FindCar(carName).unlockPartPrice);
        }
    }

}
