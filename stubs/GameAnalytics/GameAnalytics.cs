// Stand-in for the GameAnalytics SDK: nothing is sent; events are only logged.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName) => Debug.Log("GameAnalytics design " + eventName);

        public static void NewDesignEvent(string eventName, float eventValue) => Debug.Log("GameAnalytics design " + eventName + " = " + eventValue);

        public static void SetFacebookId(string facebookId) => Debug.Log("GameAnalytics facebook id " + facebookId);

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            // Ignores cartType, receipt and signature, which the real SDK sends with the event.
            Debug.Log("GameAnalytics business " + itemType + " " + itemId + " " + amount + " " + currency);
        }
    }
}
