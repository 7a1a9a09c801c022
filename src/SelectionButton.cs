using TMPro;
using UnityEngine;

/// <summary>
/// The paint menu's select button: for an owned skin it reads as selected or as selectable; for a
/// locked one it shows the price, in coins, or in diamonds for a rare skin.
/// </summary>
public class SelectionButton : MonoBehaviour
{
    public GameObject selectRoot;
    public GameObject selectedRoot;
    public GameObject buyRoot;
    public TextMeshProUGUI priceText;
    public GameObject coinIcon;
    public GameObject diamondIcon;

    public void Set(bool unlocked, bool selected, bool rare, int price)
    {
        selectRoot.SetActive(unlocked && !selected);
        selectedRoot.SetActive(unlocked && selected);
        buyRoot.SetActive(!unlocked);
        priceText.text = price.ToString();
        coinIcon.SetActive(!rare);
        diamondIcon.SetActive(rare);
    }
}
