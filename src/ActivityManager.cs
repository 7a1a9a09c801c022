using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Keeps the activities the server runs, one per type. Activity data ({"activities": [...]}, each
/// with its "type") replaces the activities it holds and raises OnRefresh; all are asked for at
/// each login. A purchase's server answer is handed to every activity.
/// </summary>
public class ActivityManager : SingletonMono<ActivityManager>
{
    public static event Action OnRefresh;

    /// <summary>
    /// Raised with an activity's id when it grants its reward.
    /// </summary>
    public static Action<int> OnReward;

    readonly Dictionary<ActivityType, BaseActivity> activities = new Dictionary<ActivityType, BaseActivity>();

    /// <summary>
    /// Placed in a scene or made on first use, it asks at once when the login is done already.
    /// </summary>
    void Awake()
    {
        Backend.OnLogin += OnLogin;
        if (Backend.HasLoggedIn)
        {
            OnSendActivityDatasRequest(0);
        }
    }

    void OnDestroy()
    {
        Backend.OnLogin -= OnLogin;
    }

    void OnLogin(bool success)
    {
        if (success)
        {
            OnSendActivityDatasRequest(0);
        }
    }

    /// <summary>
    /// The activity of the type; null when none runs or it is not a T.
    /// </summary>
    public T GetActivityInfoByType<T>(ActivityType type) where T : BaseActivity
    {
        BaseActivity activity;
        return activities.TryGetValue(type, out activity) ? activity as T : null;
    }

    /// <summary>
    /// Asks the server for an activity's data; id 0 asks for all.
    /// </summary>
    public void OnSendActivityDatasRequest(int id)
    {
        Backend.Instance.GetActivityDatas(id, response =>
        {
            if (!response.success)
            {
                Debug.LogError("Activity data failed: " + response.message);
                return;
            }
            JsonArray list = response.json.GetArray("activities");
            foreach (JsonObject json in list != null ? list : new JsonArray())
            {
                BaseActivity activity = Create((ActivityType)json.GetInt("type", 0));
                if (activity == null)
                {
                    continue;
                }
                activity.Parse(json);
                BaseActivity old;
                if (activities.TryGetValue(activity.type, out old))
                {
                    old.Release();
                }
                activities[activity.type] = activity;
            }
            OnRefresh?.Invoke();
        });
    }

    static BaseActivity Create(ActivityType type)
    {
        switch (type)
        {
            case ActivityType.Pay:
                return new PayActivity();
            case ActivityType.SignIn:
                return new SignInActivity();
            case ActivityType.SpecialOffer:
                return new SpecialOfferActivity();
            case ActivityType.FootBallWorldCup:
                return new FootBallWorldCupActivity();
            default:
                return null;
        }
    }

    /// <summary>
    /// The activity's outcome in a purchase answer, {"actdata": {"status": number}}; 1 grants the
    /// reward, 0 is a failure.
    /// </summary>
    public int GetActivityResult(JsonObject json)
    {
        return json.GetJson("actdata").GetInt("status", 0);
    }

    /// <summary>
    /// The pack bought, {"actdata": {"packId": number}}.
    /// </summary>
    public int GetActivityPackID(JsonObject json)
    {
        return json.GetJson("actdata").GetInt("packId", 0);
    }

    public void OnPurchaseWithResponse(Product product, bool success, JsonObject json)
    {
        foreach (BaseActivity activity in new List<BaseActivity>(activities.Values))
        {
            activity.OnPurchaseWithResponse(product, success, json);
        }
    }
}
