using System;
using UnityEngine;

/// <summary>
/// The garage screen: the car carousel and, under it, the lock menu (the parts still to get) for a
/// car not yet built or the normal menu for a built one.
/// </summary>
public class GarageController : MonoBehaviour
{
    /// <summary>
    /// Raised when the garage closes, after the player may have changed car, paint or upgrades.
    /// </summary>
    public static event Action OnGarageClosed;

    public CarSelectorSwap carSelector;
    public GameObject lockMenu;
    public GameObject normalMenu;

    /// <summary>
    /// Shows the carousel's car with its stats and the panel that fits it each time the garage
    /// opens.
    /// </summary>
    void OnEnable()
    {
        carSelector.UpdateCurrent();
    }

    void OnDisable()
    {
        if (OnGarageClosed != null)
        {
            OnGarageClosed();
        }
    }

    public void SetLockMenu()
    {
        lockMenu.SetActive(true);
        normalMenu.SetActive(false);
        // The car's parts to buy, the level it needs, or the event's panel for the event's car.
        carSelector.carUnlock.SetAvailable(carSelector.GetSelectedCar());
    }

    public void SetNormalMenu()
    {
        lockMenu.SetActive(false);
        normalMenu.SetActive(true);
    }
}
