/*
 * Reports game and purchase events to the AppsFlyer SDK. Start calls InitSDK, which configures the
 * SDK (debug flag, customer user ID from the local player's ID, key and app ID) and then
 * subscribes handlers to static events of the purchase, race reward, race, splash menu and rank
 * systems. OnDestroy removes the same handlers, so the static events keep no reference to a
 * destroyed component. Each handler packs its argument into a string dictionary and sends it as a
 * named rich event. Purchases are the exception: the store receipt is unpacked and submitted for
 * validation first, and a receipt without a payload or signature sends nothing.
 */
using I2.Loc;
using VallaNex;
using SimpleJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class AppsFlyerHelper : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to wake; later instances leave it pointing at the first.
    /// </summary>
    public static AppsFlyerHelper Instance = null;


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
    // Use this for initialization
    void Start()
    {
        // Start runs after every Awake, so MyPlayer.Me must already hold the player whose ID
        // becomes the customer user ID.
        InitSDK();
    }

    public void InitSDK()
    {
        AppsFlyer.setIsDebug(Debug.isDebugBuild);
        AppsFlyer.setCustomerUserID(MyPlayer.Me.ID.ToString());


        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APP_ID");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
        // Every subscription made here needs a matching removal in OnDestroy, or the static event
        // keeps calling this object after it is destroyed.
        InappHelper.OnPurchase += OnPurchase;

        RaceRewardsController.OnLeagueUp += OnLeagueUp;
        RaceRewardsController.OnLevelUp += OnLevelUp;
        Race.OnCareerRaceCompleted += OnCareerRaceCompleted; ;

        SplashMenuController.OnPlayButtonPressed += OnPlayButton;
        RankSystem.OnRankUpdate += OnRankUpdate;
    }

    public void OnDestroy()
    {
        InappHelper.OnPurchase -= OnPurchase;

        RaceRewardsController.OnLeagueUp -= OnLeagueUp;
        RaceRewardsController.OnLevelUp -= OnLevelUp;
        Race.OnCareerRaceCompleted -= OnCareerRaceCompleted; ;

        SplashMenuController.OnPlayButtonPressed -= OnPlayButton;
        RankSystem.OnRankUpdate -= OnRankUpdate;
    }

    public void OnPurchase(Product p, bool success)


    {

        // Failed purchases are not reported at all.
        if (!success) return;//如果付款失败
        
        string app_version = Application.version;
        // The receipt is a JSON object whose Payload field is itself a JSON string, so it is
        // parsed twice: first the outer receipt, then the payload that carries the signature.
        JsonObject jsonReceipt = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(p.receipt);


        if (jsonReceipt.ContainsKey("Payload"))
        {
            string payloadString = jsonReceipt.GetString("Payload", string.Empty);
            Debug.LogFormat("tester  receipt to = payloadString = {0}", payloadString);
            var payload = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(payloadString);
            Debug.LogFormat("tester  receipt to jsonobject_3");
            string bk = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
            if (payload.ContainsKey("signature"))
            {
                Debug.LogFormat("tester  receipt to jsonobject_4");
                string signature = payload.GetString("signature", string.Empty);
                // Validation gets the public key, the whole original receipt, the payload
                // signature and the localized price and currency; no callback is passed, so the
                // purchase event below is sent straight after this call without waiting for a
                // result.
                AppsFlyer.validateReceipt(bk,
                                               p.receipt,
                                                signature,
                                                p.metadata.localizedPrice.ToString()
                                               , p.metadata.isoCurrencyCode
                                               , null
                                               );
                                               Dictionary<string, string> eventValue = new Dictionary<string, string>();
                eventValue.Add(AFInAppEvents.CURRENCY, p.metadata.isoCurrencyCode);    //货币（必选）
                eventValue.Add(AFInAppEvents.REVENUE, p.metadata.localizedPrice.ToString());  //购买的价格
                // Each reported purchase counts as a single item.
                eventValue.Add(AFInAppEvents.QUANTITY, "1");    //道具数量
                eventValue.Add("af_ss_version", app_version);

                AppsFlyer.trackRichEvent("af_purchase", eventValue);//上传

            }
            else
            {
                Debug.LogError("Appsflyer helper: Payload missing signature!");
            }
        }
        else
        {
            Debug.LogError("Appsflyerhelper: Invalid receipt");
        }
    }

    private void OnPlayButton() {
        // The play button reports a login with whatever login type AccountHelper holds at that
        // moment.
        OnLogin(AccountHelper.CurrentLoginType);
    }

    public void OnLogin(AccountHelper.LoginType type)
    {

        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("login_source", type.ToString());

        AppsFlyer.trackRichEvent("af_login", eventValue);

    }

    public void OnLevelUp(int level) {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("level", level.ToString());

        AppsFlyer.trackRichEvent("af_level_up", eventValue);
    }
    public void OnLeagueUp(int league) {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("league", league.ToString());

        AppsFlyer.trackRichEvent("af_league_up", eventValue);
    }
    public void OnCareerRaceCompleted(int trackID)
    {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("Career", trackID.ToString());

        AppsFlyer.trackRichEvent("af_race_number", eventValue);
    }
    public void OnRankUpdate(int delta)
    {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        // delta is sent as given, so a drop in rank reports a negative number.
        eventValue.Add("Multi", delta.ToString());

        AppsFlyer.trackRichEvent("af_race_number", eventValue);
    }
    void OnApplicationPause(bool isPaused)
    {
    }

}
