using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The game's data tables, read from the Resources folder when first used: resources, car parts,
/// part pools and special offers. Also keeps two device values in PlayerPrefs: the last level
/// that could be chosen in any lobby, and whether offline data has been synced.
/// </summary>
public class LocalDataManager : Singleton<LocalDataManager>
{
    readonly List<ResourceData> resourceDatas;
    readonly List<PartsInfo> partsInfos = new List<PartsInfo>();
    readonly List<PartsPoolInfo> partsPoolInfos = new List<PartsPoolInfo>();
    readonly List<SpecialOfferInfo> specialOfferInfos = new List<SpecialOfferInfo>();

    public LocalDataManager()
    {
        AssetData<ResourceData> resources = ScriptableObject.CreateInstance<AssetData<ResourceData>>();
        string text = Text("ResourceData");
        resources.ParseRawManual(text != null ? text : "{}");
        resourceDatas = resources.dataList;

        foreach (JsonObject row in Rows("PartsInfo"))
        {
            var info = new PartsInfo();
            info.Parse(row);
            partsInfos.Add(info);
        }
        foreach (JsonObject row in Rows("PartsPoolInfo"))
        {
            var info = new PartsPoolInfo();
            info.Parse(row);
            partsPoolInfos.Add(info);
        }
        foreach (JsonObject row in Rows("SpecialOfferInfo"))
        {
            var info = new SpecialOfferInfo();
            info.Parse(row);
            specialOfferInfos.Add(info);
        }
    }

    /// <summary>
    /// The text of a table under Resources/DataTables; null, with an error logged, when missing.
    /// </summary>
    static string Text(string table)
    {
        TextAsset asset = Resources.Load<TextAsset>("DataTables/" + table);
        if (asset == null)
        {
            Debug.LogError("Data table " + table + " is missing");
            return null;
        }
        return asset.text;
    }

    /// <summary>
    /// The rows of a table kept as a JSON array of objects.
    /// </summary>
    static JsonArray Rows(string table)
    {
        string text = Text(table);
        return text != null ? (JsonArray)SimpleJson.SimpleJson.DeserializeObject(text) : new JsonArray();
    }

    public ResourceData GetResourceDataById(int id)
    {
        return resourceDatas.Find(r => r.id == id);
    }

    public PartsInfo GetPartsInfoById(int id)
    {
        return partsInfos.Find(p => p.id == id);
    }

    public PartsPoolInfo GetPartsPoolInfoById(int id)
    {
        return partsPoolInfos.Find(p => p.id == id);
    }

    /// <summary>
    /// The special offers, each sold as its store product.
    /// </summary>
    public List<SpecialOfferInfo> SpecialOfferInfos
    {
        get { return specialOfferInfos; }
    }

    public SpecialOfferInfo GetSpecialOfferInfoById(int id)
    {
        return specialOfferInfos.Find(s => s.id == id);
    }

    public SpecialOfferInfo GetSpecialOfferInfoByProductId(string productId)
    {
        return specialOfferInfos.Find(s => s.productId == productId);
    }

    /// <summary>
    /// The id of the first offer whose cup range holds the given cups; -1 when none does.
    /// </summary>
    public int GetSpecialOffIdByCup(int cup)
    {
        SpecialOfferInfo info = specialOfferInfos.Find(s => s.IsInCupRange(cup));
        return info != null ? info.id : -1;
    }

    /// <summary>
    /// Index of the last selected level that was neither disabled nor personal.
    /// </summary>
    public int PreValidLevel
    {
        get { return PlayerPrefs.GetInt("pre_valid_level", 0); }
        set { PlayerPrefs.SetInt("pre_valid_level", value); }
    }

    /// <summary>
    /// Marks whether the data played offline has been synced with the server.
    /// </summary>
    public void SetSyncedOffline(bool synced)
    {
        PlayerPrefs.SetInt("synced_offline", synced ? 1 : 0);
    }
}
