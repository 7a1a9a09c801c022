using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A part button of the car unlock panel: the part, its icon and what buying it costs, or a mark
/// once it is owned.
/// </summary>
public class UnlockButtonHelper : MonoBehaviour
{
    public CarManager.CarPart partType;
    public Image icon;
    public CurrencyManager.CurrencyType currencyType;
    public int cost;
    public TextMeshProUGUI costText;
    public GameObject ownedMark;

    /// <summary>
    /// Shows the part as owned, which cannot be bought again, or as for sale at the price.
    /// </summary>
    public void Set(bool owned, int price)
    {
        cost = price;
        costText.text = price.ToString();
        ownedMark.SetActive(owned);
        GetComponent<Button>().interactable = !owned;
    }
}
