using UnityEngine;
using TMPro;

/// <summary>
/// Fills the bundle reward layout; amounts arrive already formatted as strings.
/// </summary>
public class BundlePopupHelper : MonoBehaviour {
	public TextMeshProUGUI titleText;
    public TextMeshProUGUI coinAmount;
    public TextMeshProUGUI diamondAmount;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void SetInfo(string text, string coinAmount, string diamondAmount){
		titleText.text = text;
        this.coinAmount.text = coinAmount;
        this.diamondAmount.text = diamondAmount;
	}
}
