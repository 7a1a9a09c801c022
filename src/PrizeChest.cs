/*
 * Holds one chest's type, source, upgrade flags and item list. isLocalPrice tests chestSource
 * against localPrice, which holds the special-offer chest source.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrizeChest
{
    public bool isVideoUpgrade;
    public bool isUpgraded;
    public string chestSource = string.Empty;
    public ChestType type;

    public int startCount;//Key 消耗的起始点

    public List<ChestItem> chestItems = new List<ChestItem>();

    public static string[] localPrice = new string[]{ChestHelper.SpecialOfferChest};

    public bool isLocalPrice
    {
        get
        {
            return chestSource.Contains(localPrice);
        }
    }
}
