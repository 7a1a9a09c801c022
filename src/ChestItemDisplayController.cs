/*
 * Shows a single chest reward as a car part, a car skin or a currency amount by toggling
 * background, preview and icon objects. Parts and skins use partRoot's car preview at a fixed
 * rotation with a static render. Currency hides the preview and shows currency sprites instead.
 * The back effect spins every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;
using DG.Tweening;
#pragma warning disable

public class ChestItemDisplayController : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI amountText;
    public Image currencyIconImage;
    public Image currencyImage;
    public Image partImage;
    public SkinItemController skinItem;
    public GameObject partRoot;
    public Transform backEffect;//动画背景设置旋转
    public float rotateSpeed;//设置旋转速度
    public GameObject angleRoot;//设置x1 x2 x3 等
    public Animator animator;

    public GameObject NormalBGRoot;
    public GameObject PartBGRoot;

    public TextMeshProUGUI titlePartText;
    public GameObject LiuGuangObject;

    void Test()
    {
        partRoot.GetComponent<RenderImageRaw>().SetStaticRender();
    }

    public void ShowPart(string carName, CarManager.CarPart partType, string name, bool isNew)
    {
        // Part view turns the shine and part background on and the normal background and
        // multiplier off.
        LiuGuangObject.SetActive(true);
        PartBGRoot.SetActive(true);
        NormalBGRoot.SetActive(false);
        angleRoot.SetActive(false);
        partRoot.GetComponent<CarPreviewController>().InstantiateCar(carName, 0, true);
        partRoot.GetComponent<CarPreviewController>().SetFixedRotation(80);
        partRoot.GetComponent<RenderImageRaw>().SetStaticRender();

        partImage.gameObject.SetActive(true);
        skinItem.gameObject.SetActive(false);
        partImage.sprite = CarManager.Instance.GetPartSprite(partType);
        // For parts the name goes in amountText, not titleText.
        amountText.text =  name;
        partRoot.SetActive(true);

        currencyImage.gameObject.SetActive(false);
        if (isNew)
        {         
            currencyIconImage.gameObject.SetActive(false);
            titlePartText.text = I2.Loc.ScriptLocalization.Get("NEW") ;
        }
        else
        {
            // A part that is not new drops the part background and title, leaving only the preview
            // and the name.
            PartBGRoot.SetActive(false);
            currencyIconImage.gameObject.SetActive(false);          
            titleText.gameObject.SetActive(false);
        }

    }

    public void ShowSkin(string carName, int skinID, bool isNew)
    {
        angleRoot.SetActive(false);
        partRoot.GetComponent<CarPreviewController>().UpdateCar(carName, skinID);
        partRoot.GetComponent<CarPreviewController>().SetFixedRotation(80);
        partRoot.GetComponent<RenderImageRaw>().SetStaticRender();

        partImage.gameObject.SetActive(false);
        skinItem.gameObject.SetActive(true);

        var car = CarManager.Instance.FindCar(carName);
        var s = car.GetSkin(skinID);
        // The skin item is built from the skin's base color and pattern so it matches the car
        // preview.
        skinItem.InitSkin(string.Empty, 0, skinID, s.baseColor, s.patternSprite, s.patternColor);
        skinItem.UpdateSkin(false, false, false);



        // The title reads the localized car display name, then " skin: ", then the skin's friendly
        // name.
        titleText.text = I2.Loc.ScriptLocalization.Get(car.carDisplayName) + " skin: " + car.GetSkin(skinID).friendlyName;
        partRoot.SetActive(true);

        currencyImage.gameObject.SetActive(false);

        if (isNew)
        {
            currencyIconImage.gameObject.SetActive(false);
            // For skins the NEW marker goes in amountText, coloured green.
            amountText.text = "<color=green>" + I2.Loc.ScriptLocalization.Get("NEW") + "</color>";
        }
        else
        {
            titleText.gameObject.SetActive(false);
        }
    }

    public void ShowCurrency(string name, int add, CurrencyManager.CurrencyType type, bool bIsShowX2)
    {
        LiuGuangObject.SetActive(false);
        PartBGRoot.SetActive(false);
        NormalBGRoot.SetActive(true);
        // The multiplier root is shown only when bIsShowX2 is set.
        angleRoot.SetActive(bIsShowX2);
        // This child path must exist under the object, because Find returns null otherwise and the
        // call throws.
        gameObject.transform.Find("DisplayRoot/ChetsItem/DuplicateRoot").gameObject.SetActive(false);
       
        partRoot.SetActive(false);
        titleText.gameObject.SetActive(true);
        titleText.text = name;
        amountText.text = add.ToString();
        currencyIconImage.gameObject.SetActive(true);
        currencyIconImage.sprite = CurrencyManager.Instance.GetCurrencyIcon(type);

        currencyImage.gameObject.SetActive(true);
        currencyImage.sprite = CurrencyManager.Instance.GetCurrencySprite(type);
    }

    public void Hide()
    {
        // Only the preview is hidden; other objects keep their last state.
        partRoot.SetActive(false);
    }

    public void Update()
    {
        // Spins the back effect about z at rotateSpeed degrees per second.
        backEffect.Rotate(new Vector3(0, 0, Time.deltaTime * rotateSpeed));
    }
}
