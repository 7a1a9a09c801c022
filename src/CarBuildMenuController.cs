/*
 * Menu for the car that is being unlocked. On enable it fills the localized BUILD_CAR_INFO text
 * with the car's localized name in gold, points the car selector at that car and plays the chest
 * sound. The OK button fades the menu system out and opens the car unlock menu half a second
 * later.
 */
using UnityEngine;
using VallaNex;
using System;
using UnityEngine.UI;

public class CarBuildMenuController : BaseMenuController
{
    public CarSelectorSwap carSelector;
    public Text title;

    public void OnEnable()
    {
        string carName = I2.Loc.ScriptLocalization.Get(CarManager.Instance.GetCar(CarManager.Instance.GetUnlockedCarID()).carDisplayName);
        string desc = I2.Loc.ScriptLocalization.Get("BUILD_CAR_INFO");
        // The localized text needs a {0} placeholder to receive the coloured name.
        title.text = string.Format(desc, "<color=#FFCA22FF>" + carName + "</color>");

        carSelector.SelectCar(CarManager.Instance.GetUnlockedCarID());
        carSelector.UpdateCarMenu(CarManager.Instance.GetUnlockedCarID());

        SoundManager.Instance.PlaySound("CHEST_OPEN");
    }

    public void OnOkButton()
    {
        MenuStateController.Instance.FadeOut();

        // The 0.5 second Delay on this object's ActionHandler opens the next menu only after the
        // fade has started.
        GetComponent<ActionHandler>()
            .Delay(0.5f)
            .Func(gameObject, (GameObject go) => 
            {
                MenuStateController.Instance.OpenMenu(MenuState.CAR_UNLOCK);
            }, null);
    }
}
