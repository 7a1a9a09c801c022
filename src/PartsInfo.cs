/*
 * Holds one car part entry read from JSON, made of a car name (empty if missing) and a part index;
 * AddCarPart passes both to NetCacheDataManager.
 */
using SimpleJson;
using System.Text;

public class PartsInfo
{
    public int id;
    public string carName;
    public int carPartIndex;

    public void Parse(JsonObject jsonObject)
    {
        id = jsonObject.GetInt("id");
        carName = jsonObject.GetString("carName", string.Empty);
        carPartIndex = jsonObject.GetInt("carPartIndex");
    }

    /// <summary>
    /// 增加零件数量
    /// </summary>
    public void AddCarPart()
    {
        Singleton<NetCacheDataManager>.Instance.addCarPart(carName, carPartIndex);
    }
}
