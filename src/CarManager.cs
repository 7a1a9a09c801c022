using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The game's cars and where the player stands with them. The parts, upgrades and bought skins
/// come from the economy the server last sent (economy.cars.&lt;prefabName&gt; holds "parts", the
/// owned part numbers; "upgrades", the bought upgrades per value in CarUpgradeManager.UpgradeType
/// order; and "skins", the unique IDs of the bought skins). The selected car, the car whose unlock
/// is still to be shown and the cars already seen unlocked are kept in the cloud prefs.
/// </summary>
public class CarManager : MonoBehaviour
{
    /// <summary>
    /// The parts a car is built from; a car with all five is unlocked.
    /// </summary>
    public enum CarPart
    {
        BODY,
        ENGINE,
        GEARBOX,
        WHEELS,
        NITRO,
    }

    /// <summary>
    /// The car new players drive.
    /// </summary>
    public const string startingCar = "2.Datsun";

    const int PartsPerCar = 5;
    const int UpgradeValues = 5;

    public static CarManager Instance;

    /// <summary>
    /// Raised with the car's name when CheckForUnlock finds it newly unlocked.
    /// </summary>
    public static event Action<string> OnCarUnlocked;

    public List<StoredCar> Cars = new List<StoredCar>();

    /// <summary>
    /// The icons of the parts, in CarPart order.
    /// </summary>
    public List<Sprite> partSprites = new List<Sprite>();

    /// <summary>
    /// Set when a car is won whole, so that its build is shown first when its unlock is shown.
    /// </summary>
    public bool _bIsShowFirstCarBuild;

    /// <summary>
    /// The car the garage showed last; null until it shows one.
    /// </summary>
    string previousCar;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The car with this prefab name; null when there is none.
    /// </summary>
    public StoredCar FindCar(string name)
    {
        return Cars.Find(car => car.prefabName == name);
    }

    /// <summary>
    /// The car at this index of Cars; null outside the list.
    /// </summary>
    public StoredCar GetCar(int id)
    {
        return id >= 0 && id < Cars.Count ? Cars[id] : null;
    }

    /// <summary>
    /// The car the player races with; the starting car until another is selected.
    /// </summary>
    public StoredCar GetSelectedCar()
    {
        return FindCar(CloudPlayerPrefs.Instance.GetString("selected_car", startingCar));
    }

    public void SelectCar(StoredCar car)
    {
        CloudPlayerPrefs.Instance.SetString("selected_car", car.prefabName);
    }

    /// <summary>
    /// The car the garage showed last; the selected car until the garage shows one.
    /// </summary>
    public StoredCar GetPreviousCar()
    {
        return previousCar == null ? GetSelectedCar() : FindCar(previousCar);
    }

    public int GetPreviousCarID()
    {
        return Cars.IndexOf(GetPreviousCar());
    }

    public void SetPreviousCar(string name)
    {
        previousCar = name;
    }

    /// <summary>
    /// The index of the car whose unlock is still to be shown; 0 once it has been shown.
    /// </summary>
    public int GetUnlockedCarID()
    {
        return CloudPlayerPrefs.Instance.GetInt("unlocked_car_id", 0);
    }

    public void SetUnlockedCarID(int id)
    {
        CloudPlayerPrefs.Instance.SetInt("unlocked_car_id", id);
    }

    /// <summary>
    /// The player's state of the car in the economy; null when it has none.
    /// </summary>
    static JsonObject OwnedCar(string name)
    {
        return EconomyHelper.LatestResponse.GetJson("cars").GetJson(name);
    }

    /// <summary>
    /// The parts of the car the player owns, each once.
    /// </summary>
    public List<CarPart> GetCarParts(string name)
    {
        int[] parts = OwnedCar(name).GetIntArray("parts");
        return parts == null ? new List<CarPart>() : parts.Distinct().Select(part => (CarPart)part).ToList();
    }

    /// <summary>
    /// The localization term of the part's name.
    /// </summary>
    public string GetPartName(CarPart part)
    {
        return part.ToString();
    }

    public Sprite GetPartSprite(CarPart part)
    {
        return partSprites[(int)part];
    }

    /// <summary>
    /// The number of cars with all their parts.
    /// </summary>
    public int GetUnlockedCarCount()
    {
        return Cars.Count(car => GetCarParts(car.prefabName).Count >= PartsPerCar);
    }

    /// <summary>
    /// Raises OnCarUnlocked for each car that has all its parts and was not unlocked at an earlier
    /// check, and remembers it.
    /// </summary>
    public void CheckForUnlock()
    {
        List<string> seen = CloudPlayerPrefs.Instance.GetStringList("unlocked_cars").Select(name => (string)name).ToList();
        foreach (StoredCar car in Cars)
        {
            if (GetCarParts(car.prefabName).Count >= PartsPerCar && !seen.Contains(car.prefabName))
            {
                CloudPlayerPrefs.Instance.AddStringToList("unlocked_cars", car.prefabName);
                if (OnCarUnlocked != null)
                {
                    OnCarUnlocked(car.prefabName);
                }
            }
        }
    }

    /// <summary>
    /// The upgrades bought for one of the car's values (0 speed, 1 acceleration, 2 handling,
    /// 3 nitro, 4 offroad).
    /// </summary>
    public int GetUpgradeCount(string name, int value)
    {
        int[] upgrades = OwnedCar(name).GetIntArray("upgrades");
        return upgrades != null && value < upgrades.Length ? upgrades[value] : 0;
    }

    public int GetTotalUpgradeCount(string name)
    {
        return Enumerable.Range(0, UpgradeValues).Sum(value => GetUpgradeCount(name, value));
    }

    /// <summary>
    /// The car's driving values after the player's upgrades: each moves from the car's base value
    /// to its top value by the share of its upgrades bought.
    /// </summary>
    public CarProperties.Values GetUpgrades(string name)
    {
        StoredCar car = FindCar(name);
        CarProperties.Values from = car.defaultValues;
        CarProperties.Values to = car.maxValues;
        return new CarProperties.Values
        {
            normalMaxSpeed = Upgraded(from.normalMaxSpeed, to.normalMaxSpeed, GetUpgradeCount(name, 0), car.speedCount),
            boostMaxSpeed = Upgraded(from.boostMaxSpeed, to.boostMaxSpeed, GetUpgradeCount(name, 0), car.speedCount),
            acceleration = Upgraded(from.acceleration, to.acceleration, GetUpgradeCount(name, 1), car.accelerationCount),
            turnSpeed = Upgraded(from.turnSpeed, to.turnSpeed, GetUpgradeCount(name, 2), car.handlingCount),
            normalfriction = Upgraded(from.normalfriction, to.normalfriction, GetUpgradeCount(name, 2), car.handlingCount),
            boostPerSecond = Upgraded(from.boostPerSecond, to.boostPerSecond, GetUpgradeCount(name, 3), car.nitroCount),
            offroad = Upgraded(from.offroad, to.offroad, GetUpgradeCount(name, 4), car.offroadCount),
        };
    }

    static float Upgraded(float from, float to, int count, int total)
    {
        return total > 0 ? Mathf.Lerp(from, to, (float)count / total) : from;
    }

    /// <summary>
    /// True for a FREE skin and for a skin the player has bought.
    /// </summary>
    public bool IsSkinUnlocked(StoredCar car, string uniqueID)
    {
        CarSkinDef skin = car.Skins.Find(s => s.uniqueID == uniqueID);
        if (skin != null && skin.category == CarSkinDef.SkinCategory.FREE)
        {
            return true;
        }
        JsonArray bought = OwnedCar(car.prefabName).GetArray("skins");
        return bought != null && bought.Contains(uniqueID);
    }
}
