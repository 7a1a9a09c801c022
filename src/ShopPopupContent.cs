/*
 * Fills the shop purchase popup with a title, a reward shown as text, an item image and a currency
 * icon, all passed in by ShowShopPurchase.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopPopupContent : MonoBehaviour {
	public TextMeshProUGUI shopPopupName;
	public TextMeshProUGUI shopCoinAmount;
    public Image shopPopupImage;
    public Image currencyImage;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetInfo(string title, string coinAmount, Sprite itemImage, Sprite currecyIcon)
    {
        shopPopupName.text = title;
        shopCoinAmount.text = coinAmount;
        shopPopupImage.sprite = itemImage;
        currencyImage.sprite = currecyIcon;
    }
}
