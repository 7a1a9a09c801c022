/*
 * Holds a sign-in activity: a list of daily rewards, the current day index and whether a reward
 * can be claimed now. The values are read from server JSON, or from built-in sample values when
 * Parse gets null.
 */
using UnityEngine;
using SimpleJson;
using System.Collections.Generic;

public class SignInActivity : BaseActivity
{
    public bool canReward;

    public List<RewardData> dayRewardList = new List<RewardData>();

    public int currentDayIndex = -1;

    public float cellReward = 1;

    #region 共有方法

    protected override void SetActivityCacheInfo()
    {
        this.isNeedCache = false;
        this.cacheKey = string.Empty;
        this.isRewardSate = false;
    }

    /// <summary>
    /// Each call clears the reward list and resets cellReward before filling them again, so
    /// repeated parses never accumulate entries.
    /// </summary>
    public override void Parse(JsonObject jsonObject = null)
    {
        dayRewardList.Clear();
        cellReward = 1;
        this.type = ActivityType.SignIn;
        if (jsonObject != null)
        {
            id = jsonObject.GetInt("id", 0);
            var datas = jsonObject.GetArray("reward");
            foreach (JsonObject jsons in datas)
            {
                RewardData rd = new RewardData();
                rd.Parse(jsons);
                dayRewardList.Add(rd);
            }

            currentDayIndex = jsonObject.GetInt("index", 0);
            canReward = jsonObject.GetInt("canReaward", 0) == 1 ? true : false;
            // When no reward can be claimed, the index steps back one, so a server index of 3
            // becomes 2, and an index of 0 becomes -1.
            if (!canReward)
            {
                currentDayIndex--;
            }
        }
        else
        {
            id = 2;
            // The sample list has five rewards, alternating Diamond and Gold, with amounts 0, 100,
            // 200, 300 and 400.
            for (int i = 0; i < 5; i++)
            {
                RewardData rd = new RewardData();
                rd.itemType = (i % 2 == 0) ? ItemType.Diamond : ItemType.Gold;
                rd.itemNum = i * 100;
                dayRewardList.Add(rd);
            }

            currentDayIndex = 3;
            canReward = true;
            if (!canReward)
            {
                currentDayIndex--;
            }
        }
    }

    public override void Release()
    {
        // The list is set to null after clearing.
        dayRewardList.Clear();
        dayRewardList = null;
    }

    #endregion
}
