/*
 * Holds one weighted entry of a parts pool and the slice of [0,1) that it owns for weighted draws.
 * Parse must run on every entry first to build the total weight. CalculateProbability then runs on
 * each entry in order, passing along the running bound so the slices sit end to end.
 */
using SimpleJson;

using UnityEngine;

public class PartsProbInfo
{
    public int id;
    public int probValue;
    private float _probability;
    private float _probabilityMin;
    private float _probabilityMax;
    private float _randomProbability;

    public void Parse(JsonObject jsonObject, int index, ref int totalProbValue)
    {
        id = jsonObject.GetInt(string.Format("part{0}", index));
        probValue = jsonObject.GetInt(string.Format("part{0}_prob", index));
        totalProbValue += probValue;
    }

    public void CalculateProbability(float totalProbValue, ref float probabilityMin)
    {
        // totalProbValue is a float, so this is not integer division: weight 1 of 4 gives 0.25.
        _probability = probValue / totalProbValue;
        _probabilityMin = probabilityMin;
        _probabilityMax = _probabilityMin + _probability;

        probabilityMin = _probabilityMax;
    }

    public bool IsInProbability(float randomProbability)
    {
        // The last draw is kept only so Log can print it.
        _randomProbability = randomProbability;
        // The lower bound is inclusive and the upper bound exclusive, so a draw on a shared edge
        // belongs to exactly one slice.
        if (randomProbability >= _probabilityMin && randomProbability < _probabilityMax)
        {
            return true;
        }
        return false;
    }

    public void Log()
    {
        U2.Debugger.LogFormatColor("yellow", "零件ID:{0},权重是：{1}, 随机数是:{2},概率最小值:{3},概率最大值:{4},时间：{5}",
                                    id, probValue, _randomProbability, _probabilityMin,
                                    _probabilityMax, Time.realtimeSinceStartup);
    }
}
