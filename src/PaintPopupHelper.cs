/*
 * Fills the paint purchase popup. SetInfo shows the text and builds a skin swatch from a skin
 * definition, and SetCar loads the chosen car and skin into the preview.
 */
using UnityEngine;
using TMPro;

public class PaintPopupHelper : MonoBehaviour {
	public TextMeshProUGUI text;
    public SkinItemController skin;
    public CarPreviewController carPreview;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetInfo(string upgradeText, CarSkinDef carSkin)
    {
        text.text = upgradeText;
        carPreview.SetFixedRotation(80);
        skin.InitSkin(carSkin.friendlyName, carSkin.price, 0,
                      carSkin.baseColor, carSkin.patternSprite, carSkin.patternColor);
        skin.UpdateSkin(false, false, false);
        // ShowPaintPurchase calls SetInfo before SetCar, so this static render switch happens
        // before the preview's car is updated.
        carPreview.GetComponent<RenderImageRaw>().SetStaticRender();
    }

    public void SetCar(string carName, int skinID)
    {
        carPreview.ShowSelectedCar = false;
        carPreview.UpdateCar(carName, skinID);
    }
}
