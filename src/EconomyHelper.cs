using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// The player's economy as the server last sent it (coins, diamonds, level, the timed boosts
/// ...), and the purchases that change it. Purchases are decided by the server: a reply that
/// succeeds carries the new economy, which replaces the old one.
/// </summary>
public static partial class EconomyHelper
{
    static JsonObject latestResponse = new JsonObject();

    /// <summary>
    /// The timed values built from the economy, kept so changes made to them hold until the next
    /// economy arrives.
    /// </summary>
    static readonly Dictionary<string, IntervalHelper> intervals = new Dictionary<string, IntervalHelper>();

    /// <summary>
    /// The economy object of the latest server reply; setting it drops the timed values built from
    /// the old one.
    /// </summary>
    public static JsonObject LatestResponse
    {
        get { return latestResponse; }
        set
        {
            latestResponse = value != null ? value : new JsonObject();
            intervals.Clear();
        }
    }

    public static int Coins
    {
        get { return LatestResponse.GetInt("coins", 0); }
    }

    public static int Diamonds
    {
        get { return LatestResponse.GetInt("diamonds", 0); }
    }

    public static int Level
    {
        get { return LatestResponse.GetInt("level", 0); }
    }

    public static IntervalHelper GetChestBoost()
    {
        return GetInterval("chestBoost");
    }

    public static IntervalHelper GetFreeDiamonds()
    {
        return GetInterval("freeDiamonds");
    }

    public static IntervalHelper GetFreeDisconnects()
    {
        return GetInterval("freeDisconnects");
    }

    static IntervalHelper GetInterval(string key)
    {
        IntervalHelper interval;
        if (!intervals.TryGetValue(key, out interval))
        {
            interval = new IntervalHelper(LatestResponse.GetJson(key), Utils.TimestampInt());
            intervals[key] = interval;
        }
        return interval;
    }

    /// <summary>
    /// Buys a car's skin at its price: diamonds for a rare skin, else coins.
    /// </summary>
    public static void Skin(string car, string skin, Action<Backend.JsonResponse> callback)
    {
        CarSkinDef def = CarManager.Instance.FindCar(car).Skins.Find(s => s.uniqueID == skin);
        var input = new JsonObject();
        input["type"] = "skin";
        input["car"] = car;
        input["skin"] = skin;
        input["price"] = def.price;
        input["currency"] = def.category == CarSkinDef.SkinCategory.RARE ? "diamonds" : "coins";
        Purchase(input, callback);
    }

    /// <summary>
    /// Buys one part of a locked car (the part's number in CarManager.CarPart) at the car's part
    /// price in diamonds, for the car's part experience.
    /// </summary>
    public static void Unlock(string car, int part, Action<Backend.JsonResponse> callback)
    {
        var input = new JsonObject();
        input["type"] = "unlock";
        input["car"] = car;
        input["part"] = part;
        input["price"] = CarManager.Instance.FindCar(car).unlockPartPrice;
        input["xp"] = CarManager.Instance.FindCar(car).unlockXp;
        input["currency"] = "diamonds";
        Purchase(input, callback);
    }

    /// <summary>
    /// Claims the daily challenge reward for a race time.
    /// </summary>
    public static void DailyChallenge(float time, Action<Backend.JsonResponse> callback)
    {
        var input = new JsonObject();
        input["type"] = "dailyChallenge";
        input["time"] = time;
        Purchase(input, callback);
    }

    /// <summary>
    /// Claims an activity's reward; parameters[0] is the activity ID.
    /// </summary>
    public static void GetActivityReward(object[] parameters, Action<Backend.JsonResponse> callback)
    {
        Backend.Instance.GetActivityReward((int)parameters[0], response => Apply(response, callback));
    }

    static void Purchase(JsonObject input, Action<Backend.JsonResponse> callback)
    {
        Backend.Instance.BackendPurchase(input, response => Apply(response, callback));
    }

    /// <summary>
    /// Takes the economy of a successful reply, then hands the reply on.
    /// </summary>
    public static void Apply(Backend.JsonResponse response, Action<Backend.JsonResponse> callback)
    {
        if (response.success && response.json.GetJson("economy") != null)
        {
            LatestResponse = response.json.GetJson("economy");
        }
        if (callback != null)
        {
            callback(response);
        }
    }
}
