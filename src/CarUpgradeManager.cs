/*
 * Looks up upgrade and skin prices and per-stat upgrade data for cars. The first instance becomes
 * the static Instance. It runs ParseSharedJson at start and again whenever shared cloud prefs
 * load. Prices come from the "cars" section of EconomyHelper.LatestResponse, keyed by car prefab
 * name. GetUpgradeData combines saved upgrade counts from CarManager with the car's own limits and
 * value ranges. OnCarUpgraded is raised only through the static UpgradeDone.
 */
using SimpleJson;
using System;
using UnityEngine;

public class CarUpgradeManager : MonoBehaviour
{
    public static event Action<UpgradeType, int> OnCarUpgraded;

    /// <summary>
    /// Later instances leave this unchanged and do not subscribe to cloud loads.
    /// </summary>
    public static CarUpgradeManager Instance = null;
    public Settings settings;

    [Serializable]
    public class UpgradeData
    {
        public UpgradeType type;
        public int count;
        public int countTotal;
        public float multiplier;
        public float defaultValue;
        public float maxValue;
    }

    [Serializable]
    public class Settings
    {
        public float speedPriceMultiplier = 2.5f;
        public float accelerationPriceMultiplier = 1.25f;
        public float handlingPriceMultiplier = 0.75f;
        public float nitroPriceMultiplier = 1.0f;
        public float offroadPriceMultiplier = 0.5f;
        public int startPrice = 200;
        public int maxPrice = 30000;
        public int priceRounder = 100;    // 价格以(100)为单位进行
    }
    public enum UpgradeType
    {
        SPEED,
        ACCELERATION,
        HANDLING,
        NITRO,
        OFFROAD,
    }
    private void Awake()
    {
        if (Instance == null)    // 不能重复生成实例
        {
            Instance = this;
            this.ParseSharedJson(string.Empty);
            CloudPlayerPrefs.OnLoaded += OnCloudLoad;
        }
    }

    private void OnDestroy()
    {
        CloudPlayerPrefs.OnLoaded -= OnCloudLoad;
    }

    private void OnCloudLoad(CloudPlayerPrefs prefs)
    {
        // Only shared prefs cause a re-parse; other loads leave the data as it is.
        if (prefs.IsShared)
        {
            this.ParseSharedJson(string.Empty);
        }
    }

    public static void UpgradeDone(UpgradeType type, int price)
    {
        if (OnCarUpgraded != null)
        {
            OnCarUpgraded(type, price);
        }
    }

    public int GetUpgradePrice(StoredCar car, UpgradeType upgradeType)       // 获取车辆升级所需金额
    {
        JsonObject cars = EconomyHelper.LatestResponse.GetJson("cars");
        JsonObject carJson = cars.GetJson(car.prefabName);
        // The enum ordinal picks the price, so HANDLING reads entry 2. A missing key or a
        // too-short array falls back to 1000.
        if (carJson.ContainsKey("upgradePrices"))
        {
            int index = (int)upgradeType;
            JsonArray prices = (JsonArray)carJson["upgradePrices"];
            if (prices.Count > index)
            {
                return int.Parse(prices[index].ToString());
            }
        }
        return 1000;
    }

    public int GetSkinPrice(StoredCar car, string skinName)
    {
        JsonObject cars = EconomyHelper.LatestResponse.GetJson("cars");
        JsonObject carJson = cars.GetJson(car.prefabName);
        JsonObject skins = carJson.GetJson("skinPrices");
        // Reads the price under the skin's name from the car's skinPrices object, passing 1 as the
        // second argument of GetInt.
        return skins.GetInt(skinName, 1);
    }

    public UpgradeData GetUpgradeData(StoredCar car, UpgradeType upgradeType)   // 获取抽象数据
    {
        UpgradeData data = new UpgradeData();
        switch (upgradeType)
        {
            case UpgradeType.SPEED:
                // Saved counts above the car's limit are clamped: a saved 7 with speedCount 5
                // gives count 5.
                data.count = Mathf.Min(CarManager.Instance.GetUpgradeCount(car.prefabName, 0), car.speedCount);
                data.countTotal = car.speedCount;
                data.multiplier = this.settings.speedPriceMultiplier;
                data.defaultValue = car.defaultValues.normalMaxSpeed;
                data.maxValue = car.maxValues.normalMaxSpeed;
                break;
            case UpgradeType.ACCELERATION:
                data.count = Mathf.Min(CarManager.Instance.GetUpgradeCount(car.prefabName, 1), car.accelerationCount);
                data.countTotal = car.accelerationCount;
                data.multiplier = this.settings.accelerationPriceMultiplier;
                data.defaultValue = car.defaultValues.acceleration;
                data.maxValue = car.maxValues.acceleration;
                break;
            case UpgradeType.HANDLING:
                data.count = Mathf.Min(CarManager.Instance.GetUpgradeCount(car.prefabName, 2), car.handlingCount);
                data.countTotal = car.handlingCount;
                data.multiplier = this.settings.handlingPriceMultiplier;
                data.defaultValue = car.defaultValues.turnSpeed;
                data.maxValue = car.maxValues.turnSpeed;
                break;
            case UpgradeType.NITRO:
                data.count = Mathf.Min(CarManager.Instance.GetUpgradeCount(car.prefabName, 3), car.nitroCount);
                data.countTotal = car.nitroCount;
                data.multiplier = this.settings.nitroPriceMultiplier;
                data.defaultValue = car.defaultValues.boostPerSecond;
                data.maxValue = car.maxValues.boostPerSecond;
                break;
            case UpgradeType.OFFROAD:
                data.count = Mathf.Min(CarManager.Instance.GetUpgradeCount(car.prefabName, 4), car.offroadCount);
                data.countTotal = car.offroadCount;
                data.multiplier = this.settings.offroadPriceMultiplier;
                data.defaultValue = car.defaultValues.offroad;
                data.maxValue = car.maxValues.offroad;
                break;
            // An unknown type returns a fresh UpgradeData with all fields at default values.
            default:
                break;
        }
        return data;
    }

}
