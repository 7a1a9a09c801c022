using System;
using SimpleJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The rewards menu (REWARDS). openState, set by the menu that opens it, says which rewards it
/// shows: the experience a part purchase gained, or the chest that a race's claim or a special
/// offer put last in the economy's chests. Continue opens the chest, then collects its items one
/// by one (a currency flies to its counter), then leads on: to the car built menu when a car has
/// just been unlocked, else back.
/// </summary>
public class RaceRewardsMenuController : BaseMenuController
{
    public static RewardState openState;

    public ChestController chest;
    public ChestItemDisplayController item;
    public TextMeshProUGUI xpText;
    public Button continueButton;

    PrizeChest prize;

    /// <summary>
    /// The index of the chest's item shown; -1 while the chest is closed.
    /// </summary>
    int shown;

    public override void Init(Action<bool> callBack, params object[] args)
    {
        RaceRewardsController.Instance.Show();
        xpText.gameObject.SetActive(openState == RewardState.Xp);
        xpText.text = "+" + RaceRewardsController.Instance.XpGained + "xp";
        prize = openState == RewardState.Xp ? null : GetChest();
        shown = -1;
        item.gameObject.SetActive(false);
        chest.gameObject.SetActive(prize != null);
        if (prize != null)
        {
            chest.ShowChest(prize.type);
        }
    }

    /// <summary>
    /// The last of the economy's chests: its coins, diamonds and parts. A special offer's chest
    /// is special, a race's by its place: first gold, second silver, else bronze. Null when there
    /// is none.
    /// </summary>
    static PrizeChest GetChest()
    {
        JsonArray chests = EconomyHelper.LatestResponse.GetArray("chests");
        if (chests == null || chests.Count == 0)
        {
            return null;
        }
        JsonObject json = (JsonObject)chests[chests.Count - 1];
        PrizeChest prize = new PrizeChest();
        prize.chestSource = json.GetString("source", string.Empty);
        prize.type = prize.isLocalPrice ? ChestType.SPECIAL : (ChestType)Mathf.Max((int)ChestType.BRONZE, (int)ChestType.GOLD - json.GetInt("placement"));
        if (json.GetInt("coins") > 0)
        {
            prize.chestItems.Add(new ChestItem(ChestItemType.GOLD, json.GetInt("coins"), string.Empty, true, false, 0));
        }
        if (json.GetInt("diamonds") > 0)
        {
            prize.chestItems.Add(new ChestItem(ChestItemType.PREMIUM, json.GetInt("diamonds"), string.Empty, true, false, 0));
        }
        foreach (JsonObject part in json.GetArray("chests"))
        {
            bool duplicate = part.GetBool("partsisDuplicate", false);
            prize.chestItems.Add(new ChestItem(ChestItemType.PART, part.GetInt("partindex"), part.GetString("partscar"), !duplicate, part.GetBool("partscarUnlocked", false), part.GetInt("partscoins")));
        }
        return prize;
    }

    /// <summary>
    /// What an item gives: a part owned already gives its coins instead.
    /// </summary>
    static ChestItem Given(ChestItem chestItem)
    {
        return chestItem.toSellItem != null ? chestItem.toSellItem : chestItem;
    }

    void ShowItem(ChestItem chestItem)
    {
        item.gameObject.SetActive(true);
        if (chestItem.type == ChestItemType.PART)
        {
            CarManager.CarPart part = (CarManager.CarPart)chestItem.value;
            item.ShowPart(chestItem.carName, part, I2.Loc.ScriptLocalization.Get(CarManager.Instance.GetPartName(part).ToUpper()), chestItem.isNew);
        }
        else if (chestItem.type == ChestItemType.GOLD)
        {
            item.ShowCurrency(I2.Loc.ScriptLocalization.Get("COINS"), chestItem.value, CurrencyManager.CurrencyType.SOFT, false);
        }
        else
        {
            item.ShowCurrency(I2.Loc.ScriptLocalization.Get("DIAMONDS"), chestItem.value, CurrencyManager.CurrencyType.HARD, false);
        }
    }

    /// <summary>
    /// Coins and diamonds fly from the item to their counter.
    /// </summary>
    void Collect(ChestItem chestItem)
    {
        if (chestItem.type == ChestItemType.GOLD || chestItem.type == ChestItemType.PREMIUM)
        {
            MenuStateController.Instance.GetRewardAni(item.transform.position, chestItem.type == ChestItemType.GOLD ? ItemType.Gold : ItemType.Diamond);
        }
    }

    public void OnContinueButton()
    {
        if (prize != null && shown < 0)
        {
            chest.OpenChest();
        }
        else if (prize != null && shown < prize.chestItems.Count)
        {
            Collect(Given(prize.chestItems[shown]));
        }
        shown++;
        if (prize != null && shown < prize.chestItems.Count)
        {
            ShowItem(Given(prize.chestItems[shown]));
            return;
        }
        if (CarManager.Instance.GetUnlockedCarID() != 0)
        {
            MenuStateController.Instance.OpenMenu(MenuState.CAR_BUILD);
        }
        else
        {
            MenuStateController.Instance.PreviousMenu();
        }
    }
}
