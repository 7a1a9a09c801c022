/*
 * Sizes the boost and turn buttons from saved settings and orders them. When swapButtons is "Off"
 * the turn button goes last; otherwise the boost button does. That last button's height times the
 * canvas scale factor is stored in UI.Instance.buttonBorder. UpdateButtons runs on every enable
 * and once more in the first Update where the boost height is above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonSettingsController : MonoBehaviour {

    public LayoutElement boostElement;
    public LayoutElement turnElement;
    public Canvas canvas;

    CanvasGroup canvasGroup;
    bool inited = false;

    // Use this for initialization
    void Awake ()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void OnEnable ()
    {
        UpdateButtons();
    }

    public void UpdateButtons ()
    {
        boostElement.preferredHeight = SettingsManager.GetFloat("boostButtonHeight");
        turnElement.preferredHeight = SettingsManager.GetFloat("turnButtonHeight");

        if (SettingsManager.GetString("swapButtons") == "Off")
        {
            turnElement.transform.SetAsLastSibling();
            // Example: a height of 200 on a canvas with scale factor 1.5 gives a border of 300.
            UI.Instance.buttonBorder = turnElement.preferredHeight * canvas.scaleFactor;
        }
        else
        {
            boostElement.transform.SetAsLastSibling();
            UI.Instance.buttonBorder = boostElement.preferredHeight * canvas.scaleFactor;
        }
    }

    private void Update()
    {
        // Applies the settings once more the first time the boost height is positive, for example
        // when it was still 0 after OnEnable.
        if (inited == false && boostElement.preferredHeight > 0)
        {
            inited = true;
            UpdateButtons();
        }
    }
}
