using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A skin swatch button: the skin's base colour with its tinted pattern, its name and price, and
/// marks for locked, selected (the car's skin) and previewed. A click hands the item to
/// OnSelectCallBack.
/// </summary>
public class SkinItemController : MonoBehaviour
{
    public Image baseImage;
    public Image patternImage;
    public Text nameText;
    public Text priceText;
    public GameObject lockedMark;
    public GameObject selectedMark;
    public GameObject previewMark;

    public string paintName;
    public int price;
    /// <summary>
    /// The skin's index in its car's skins.
    /// </summary>
    public int skinID;

    public Action<SkinItemController> OnSelectCallBack;

    public void InitSkin(string name, int price, int skinID, Color baseColor, Sprite pattern, Color patternColor)
    {
        paintName = name;
        this.price = price;
        this.skinID = skinID;
        nameText.text = name;
        priceText.text = price.ToString();
        baseImage.color = baseColor;
        patternImage.sprite = pattern;
        patternImage.color = patternColor;
    }

    /// <summary>
    /// Shows the marks; the price shows only while the skin is locked.
    /// </summary>
    public void UpdateSkin(bool locked, bool selected, bool preview)
    {
        lockedMark.SetActive(locked);
        priceText.gameObject.SetActive(locked);
        selectedMark.SetActive(selected);
        previewMark.SetActive(preview);
    }

    /// <summary>
    /// The button's click.
    /// </summary>
    public void OnClick()
    {
        if (OnSelectCallBack != null)
        {
            OnSelectCallBack(this);
        }
    }
}
