/*
 * Holds one special offer row read from JSON: its arena, product id, discount, up to three item
 * rewards, and purchase and miss intervals. The cup range and miss interval arrive as text such as
 * "100_200". They are split on '_' into private bounds, which IsInCupRange and
 * GetMissIntervalByRandom then use.
 */
using System;
using SimpleJson;
using System.Text;

public class SpecialOfferInfo
{
    public int id;//条件的ID, 条件的ID 必须一一对应分层ID
    public int arenaLevel;
    private int _cupMin;
    private int _cupMax;
    public string arenaName;
    public string productId;
    public int bargain;//折扣百分比

    public ItemType itemType1;
    public int itemValue1;
    public ItemType itemType2;
    public int itemValue2;
    public ItemType itemType3;
    public int itemValue3;

    //购买间隔，连续购买(成功购买一次，再次购买要间隔几次)
    public int purchaseInterval;
    //连续未购买间隔（成功购买一次后，连续未购买（不需要达到10级别数），多少次后显示大礼包）
    private int _missIntervalMin;
    private int _missIntervalMax;

    public void Parse(JsonObject jsonObject)
    {
        id = jsonObject.GetInt("id");
        arenaLevel = jsonObject.GetInt("arenaLevel");
        var cupRange = jsonObject.GetString("cupRange", string.Empty);
        var cupRanges = cupRange.Split('_');
        // Text without '_', such as an empty string, gives one piece and leaves both bounds at 0,
        // so only cup 0 is then in range. A piece that is not a number makes Convert.ToInt32
        // throw.
        if (cupRanges != null && cupRanges.Length >= 2)
        {
            _cupMin = Convert.ToInt32(cupRanges[0]);
            _cupMax = Convert.ToInt32(cupRanges[1]);
        }
        arenaName = jsonObject.GetString("arenaName", string.Empty);
        productId = jsonObject.GetString("productId", string.Empty);
        bargain = jsonObject.GetInt("bargain");

        // A missing item field gives 0 for its type or value.
        itemType1 = (ItemType)jsonObject.GetInt("itemType1", 0);
        itemValue1 = jsonObject.GetInt("itemValue1", 0);
        itemType2 = (ItemType)jsonObject.GetInt("itemType2", 0);
        itemValue2 = jsonObject.GetInt("itemValue2", 0);
        itemType3 = (ItemType)jsonObject.GetInt("itemType3", 0);
        itemValue3 = jsonObject.GetInt("itemValue3", 0);

        purchaseInterval = jsonObject.GetInt("purchaseInterval");
        var missInterval = jsonObject.GetString("missInterval", string.Empty);
        var missIntervals = missInterval.Split('_');
        // As with the cup range, text without '_' leaves both bounds at 0.
        if (missIntervals != null && missIntervals.Length >= 2)
        {
            _missIntervalMin = Convert.ToInt32(missIntervals[0]);
            _missIntervalMax = Convert.ToInt32(missIntervals[1]);
        }
    }

    public bool IsInCupRange(int cup)
    {
        // Both bounds are inclusive: with the range "100_200", cups 100 and 200 both match.
        if (cup >= _cupMin && cup <= _cupMax)
            return true;

        return false;
    }

    public int GetMissIntervalByRandom()
    {
        // Int Random.Range excludes its upper bound, so "3_5" yields 3 or 4, and equal bounds
        // return that bound.
        return UnityEngine.Random.Range(_missIntervalMin, _missIntervalMax);
    }
}
