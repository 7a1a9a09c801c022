// Stand-in for the AppsFlyer attribution SDK (its legacy static API): nothing is sent; the
// settings and events are only logged.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static void setIsDebug(bool isDebug) => Debug.Log("AppsFlyer debug " + isDebug);

    public static void setCustomerUserID(string id) => Debug.Log("AppsFlyer user " + id);

    public static void setAppsFlyerKey(string key) => Debug.Log("AppsFlyer key " + key);

    public static void setAppID(string appId) => Debug.Log("AppsFlyer app " + appId);

    public static void init(string devKey) => Debug.Log("AppsFlyer init " + devKey);

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
        Debug.Log("AppsFlyer receipt " + price + " " + currency);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("AppsFlyer event " + eventName + ": " + string.Join(", ", eventValues));
    }
}

/// <summary>
/// The SDK's names of in-app event parameters.
/// </summary>
public static class AFInAppEvents
{
    public const string CURRENCY = "af_currency";
    public const string REVENUE = "af_revenue";
    public const string QUANTITY = "af_quantity";
}
