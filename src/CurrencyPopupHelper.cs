/*
 * Fills the currency popup with a title, an amount that is already formatted as text, and an icon
 * sprite that the currency manager looks up from the currency type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CurrencyPopupHelper : MonoBehaviour {
	public TextMeshProUGUI titleText;
    public TextMeshProUGUI currencyAmount;
    public Image currencyIcon;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetInfo(string text, string currencyAmount, CurrencyManager.CurrencyType currencyType){
		titleText.text = text;
		this.currencyAmount.text = currencyAmount;
        currencyIcon.sprite = CurrencyManager.Instance.GetCurrencyIcon(currencyType);
	}
}
