/*
 * Holds one chest's settings, read from a JSON object, and builds the chest's parts by drawing
 * from three parts pools in turn. Each pool id is paired with a draw count. Every pool is looked
 * up through LocalDataManager and adds up to that many parts to one shared list.
 */
using SimpleJson;
using System.Collections.Generic;

public class ChestInfo
{
    public int id;
    public int currentPartsPoolId;
    public int currentPartsRandomNum;
    public int incentivePartsPoolId;
    public int incentivePartsRandomNum;
    public int asPartsPoolId;
    public int asPartsRandomNum;

    public void Parse(JsonObject jsonObject)
    {
        id = jsonObject.GetInt("id");
        currentPartsPoolId = jsonObject.GetInt("currentPartsPoolId");
        currentPartsRandomNum = jsonObject.GetInt("currentPartsRandomNum");
        incentivePartsPoolId = jsonObject.GetInt("incentivePartsPoolId");
        incentivePartsRandomNum = jsonObject.GetInt("incentivePartsRandomNum");
        asPartsPoolId = jsonObject.GetInt("asPartsPoolId");
        asPartsRandomNum = jsonObject.GetInt("asPartsRandomNum");
    }

    /// <summary>
    /// A pool id with no PartsPoolInfo is only logged in red and adds nothing, while the list keeps
    /// what earlier pools put in.
    /// </summary>
    private void GetPartsInfosByPartsPool(int id, int num, ref List<PartsInfo> partsInfos)
    {
        PartsPoolInfo partsPoolInfo = LocalDataManager.Instance.GetPartsPoolInfoById(id);
        if (partsPoolInfo != null)
        {
            partsPoolInfo.GetPartsInfosByProb(num, partsInfos);
        }
        else
        {
            U2.Debugger.LogFormatColor("red", "宝箱数据错误,零件池id = {0}", id);
        }
    }

    /// <summary>
    /// The current pool draws first, then the incentive pool, then the as pool. A pool skips any
    /// part id already in the list, so the result holds no repeated ids.
    /// </summary>
    public List<PartsInfo> GetPartsInfosByPartsPool()
    {
        List<PartsInfo> partsInfos = new List<PartsInfo>();
        GetPartsInfosByPartsPool(currentPartsPoolId, currentPartsRandomNum, ref partsInfos);
        GetPartsInfosByPartsPool(incentivePartsPoolId, incentivePartsRandomNum, ref partsInfos);
        GetPartsInfosByPartsPool(asPartsPoolId, asPartsRandomNum, ref partsInfos);
        return partsInfos;
    }
}
