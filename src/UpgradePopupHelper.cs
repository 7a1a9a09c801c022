/*
 * Fills the upgrade and part purchase popups. SetInfo shows the text, an optional XP line and the
 * upgrade image, and SetCar, used only by the part popup, loads a car into the preview.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpgradePopupHelper : MonoBehaviour {
	public TextMeshProUGUI text;
    public TextMeshProUGUI xpText;
	public Image upgradeImage;
    public CarPreviewController carPreview;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetInfo(string upgradeText, Sprite upgradeSprite, int xp = 0)
    {
        text.text = upgradeText;
        if (xpText != null)
        {
            // For example, xp 150 shows "+150xp". Upgrade purchases pass no xp, so they show
            // "+0xp" whenever this label is assigned.
            xpText.text = "+"+xp.ToString()+"xp";
        }
        carPreview.SetFixedRotation(80);
        upgradeImage.sprite = upgradeSprite;
        carPreview.GetComponent<RenderImageRaw>().SetStaticRender();
    }

    public void SetCar(string carName, int skinID)
    {
        carPreview.ShowSelectedCar = false;
        carPreview.UpdateCar(carName, skinID);
    }
}
