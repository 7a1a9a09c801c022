/*
 * Represents a special-offer pack activity. Parse reads status, pack id, pack status and remaining
 * time from server JSON, and looks up local offer data for that pack and for the player's rank.
 * When a purchase of a product that maps to a special offer succeeds, GetActivityReward builds a
 * chest from the response's box list. It appends that chest to the economy's chests, stores the
 * economy as the latest response and opens the rewards menu. Finally it reports the reward and
 * asks for fresh activity data.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine.Purchasing;

public class SpecialOfferActivity : BaseActivity
{
    #region 属性
    private ActivityStatus _status;
    public ActivityStatus ActivityStatus { get { return _status; } }

    private int _specialOfferId;
    private SpecialOfferStatus _specialOfferStatus;

    public SpecialOfferStatus SpecialOfferStatus { get { return _specialOfferStatus; } }

    private long _closeTimeStamp;

    /// <summary>
    /// Counts down to the close timestamp fixed in Parse.
    /// </summary>
    public TimeSpan GetTimeSpan()
    {
        return (U2.TimeUtils.GetTimeSpan(_closeTimeStamp));
    }
    private SpecialOfferInfo _specialOfferInfo;

    public SpecialOfferInfo SpecialOfferInfo { get { return _specialOfferInfo; } }

    private int _currentCupPackId;

    /// <summary>
    /// True when the pack tied to the player's current rank matches this offer's info id; -1 stands
    /// for no pack.
    /// </summary>
    public bool IsMissSpecialOffer
    {
        get
        {
            if (_currentCupPackId != -1  && _specialOfferInfo != null && _currentCupPackId == _specialOfferInfo.id)
            {
                return true;
            }
            return false;
        }
    }

    private bool _rewardAnimation;

    public bool RewardAnimation { get { return _rewardAnimation; } set { _rewardAnimation = value; } }
    #endregion

    #region 共有方法

    protected override void SetActivityCacheInfo()
    {
        this.isNeedCache = false;
        this.cacheKey = ActivityUtils.Key_Activity_SpecialOffer;
        this.isRewardSate = false;
    }

    public override void Parse(JsonObject jsonObject)
    {
        this.type = ActivityType.SpecialOffer;
        id = jsonObject.GetInt("id", 0); ;
        _status = (ActivityStatus)jsonObject.GetInt("status", 0);
        _specialOfferId = jsonObject.GetInt("packId", 0);
        _specialOfferStatus = (SpecialOfferStatus)jsonObject.GetInt("packStatus", 0);

        var leftTime = jsonObject.GetLong("leftTime", 0);
        // leftTime is taken in milliseconds and turned into an absolute UTC timestamp at parse
        // time, so later countdowns do not depend on when the JSON arrived.
        _closeTimeStamp = U2.TimeUtils.GetUtcTimeStamp(DateTime.UtcNow.AddMilliseconds(leftTime));

        _specialOfferInfo = LocalDataManager.Instance.GetSpecialOfferInfoById(_specialOfferId);

        _currentCupPackId = LocalDataManager.Instance.GetSpecialOffIdByCup(PlayerHelper.GetRank);
        _rewardAnimation = false;
    }

    /// <summary>
    /// Failed purchases are ignored, and the check accepts any product that maps to some special
    /// offer info.
    /// </summary>
    public override void OnPurchaseWithResponse(Product product, bool success, JsonObject json)
    {
        if (!success)
        {
            return;
        }

        SpecialOfferInfo info = LocalDataManager.Instance.GetSpecialOfferInfoByProductId(product.definition.id);
        if (info != null)
        {
            GetActivityReward(json);
        }
    }


    public void GetActivityReward(JsonObject json)
    {
        var status = ActivityManager.Instance.GetActivityResult(json);
        var packId = ActivityManager.Instance.GetActivityPackID(json);
        // Status 0 shows a localized error popup and status 1 grants the reward; other values do
        // nothing.
        if (status == 0)
        {
            PopupController.Instance.ShowPlainText(I2.Loc.ScriptLocalization.Get("ERROR"), I2.Loc.ScriptLocalization.Get("PURCHASE_BONUS_STATUS0"));
        }
        else if (status == 1)
        {
            // RewardAnimation exposes this flag, and Parse clears it again.
            _rewardAnimation = true;

            var chestinfo = new chestinfo();
            chestinfo.init();
            chestinfo.claimed = false;
            chestinfo.placement = 0;
            chestinfo.isUpgraded = true;
            chestinfo.userUpgraded = false;
            chestinfo.coins = 0;
            chestinfo.diamonds = 0;
            chestinfo.source = ChestHelper.SpecialOfferChest;

            var parts = new List<PartsInfo>();
            var jsons = (json.GetJson("actdata").GetJson("reward").GetArray("box"));
            foreach (JsonObject jsons2 in jsons)
            {
                var chestpart = new chestpart();
                chestpart.partscar = jsons2.GetString("name");
                chestpart.partindex = jsons2.GetInt("part");
                chestpart.partscoins = jsons2.GetInt("coin");
                // A part that comes back with coins counts as a duplicate and is not marked as an
                // unlocked car part; zero coins means a new part.
                chestpart.partsisDuplicate = chestpart.partscoins > 0 ? true : false;
                chestpart.partscarUnlocked = !chestpart.partsisDuplicate;
                
                chestinfo.chests.Add(chestpart);
            }

            var economy = json.GetJson("economy");

            var chest = new JsonObject();
            chestinfo.writeToJson(chest);
            // Existing chests are copied first and the new chest is added last.
            var chestArray = new JsonArray();
            foreach (JsonObject jsons2 in economy.GetArray("chests"))
            {
                chestArray.Add(jsons2);
            }
            chestArray.Add(chest);

            // The old entry is removed first so that Add does not meet an existing "chests" key.
            economy.Remove("chests");
            economy.Add("chests", chestArray);


            EconomyHelper.LatestResponse = economy;
            
            // The open state is set before the rewards menu opens, with the economy response
            // already stored.
            RaceRewardsMenuController.openState = RewardState.SpecialOffer;
            MenuStateController.Instance.OpenMenu(MenuState.REWARDS);

            OnEventReward(id);
            ActivityManager.Instance.OnSendActivityDatasRequest(id);
        }
    }

    /// <summary>
    /// Only the offer info reference is dropped; the status fields keep their values.
    /// </summary>
    public override void Release()
    {
        _specialOfferInfo = null;
    } 

    #endregion

}
