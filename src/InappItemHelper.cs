using System;
using UnityEngine;

/// <summary>
/// A store item's buy button: buys the item's product through InappHelper.
/// </summary>
public class InappItemHelper : MonoBehaviour
{
    /// <summary>
    /// Raised with the diamonds paid and the coins got when diamonds are turned into coins.
    /// </summary>
    public static event Action<int, int> OnCoinConversion;

    public string itemId;

    public void TryPurchase()
    {
        InappHelper.Instance.Purchase(itemId);
    }
}
