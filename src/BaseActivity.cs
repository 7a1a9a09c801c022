using SimpleJson;
using UnityEngine.Purchasing;

/// <summary>
/// An activity the server runs, read from the server's data by Parse. ActivityManager keeps one
/// per type.
/// </summary>
public abstract class BaseActivity
{
    public int id;
    public ActivityType type;

    /// <summary>
    /// Whether the activity's data is kept between sessions, under cacheKey.
    /// </summary>
    protected bool isNeedCache;
    protected string cacheKey;

    /// <summary>
    /// Whether the activity has a reward waiting to be claimed.
    /// </summary>
    protected bool isRewardSate;

    protected BaseActivity()
    {
        SetActivityCacheInfo();
    }

    protected virtual void SetActivityCacheInfo()
    {
    }

    public abstract void Parse(JsonObject jsonObject = null);

    /// <summary>
    /// How a purchase ended, with the server's answer to it; an activity tied to the product
    /// grants its reward here.
    /// </summary>
    public virtual void OnPurchaseWithResponse(Product product, bool success, JsonObject json)
    {
    }

    /// <summary>
    /// Drops what the activity holds when a newer copy replaces it.
    /// </summary>
    public virtual void Release()
    {
    }

    /// <summary>
    /// Tells ActivityManager's listeners that the activity granted its reward.
    /// </summary>
    protected void OnEventReward(int activityId)
    {
        ActivityManager.OnReward?.Invoke(activityId);
    }
}
