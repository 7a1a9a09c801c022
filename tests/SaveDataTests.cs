/*
 * Checks two save-data paths against data parsed from inline JSON. An item row must resolve its
 * resource and split its item value into a car key and a skin. A chest must draw distinct parts
 * from its pools and credit them to the cached economy. The chest draw also runs on a worker task
 * under a timeout, so asking for more parts than a pool holds must still return.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Xunit;

public class SaveDataTests : EngineTest
{
    [Fact]
    public void ItemRowFindsItsResourceAndSkinValue()
    {
        var items = ScriptableObject.CreateInstance<ItemDataList>();
        items.ParseRawManual("{\"5\":{\"id\":5,\"resourcesId\":1,\"itemType\":4,\"itemValue\":\"2.Datsun#3\",\"nameId1\":\"A\",\"nameId2\":\"B\",\"nameId3\":\"C\",\"describe\":\"D\"}}");

        ItemData item = items.GetItemDataById(5);
        string car = null, skin = null;
        // GetItemValueByType fills both refs: the text before '#' becomes car and the text after
        // it becomes skin.
        item.GetItemValueByType(ref car, ref skin);

        Assert.Equal(1, item.ResourceData.id);
        Assert.Equal(("2.Datsun", "3"), (car, skin));
        Assert.True(item.IsEqualsItemValue(new List<string> { "2.Datsun", "3" }));
        // An id with no row gives null rather than throwing.
        Assert.Null(items.GetItemDataById(6));
    }

    [Fact]
    public void ChestDrawsDistinctPartsFromItsPoolsAndAddsThem()
    {
        var chest = new ChestInfo();
        chest.Parse((JsonObject)SimpleJson.SimpleJson.DeserializeObject(
            "{\"id\":1,\"currentPartsPoolId\":1,\"currentPartsRandomNum\":2,\"incentivePartsPoolId\":2,\"incentivePartsRandomNum\":1,\"asPartsPoolId\":9,\"asPartsRandomNum\":1}"));

        List<PartsInfo> parts = chest.GetPartsInfosByPartsPool();
        parts.ForEach(p => p.AddCarPart());
        // Adding the first part twice gives it a count of 2 and the other two parts 1 each, so the
        // sum is 4.
        parts[0].AddCarPart();

        Assert.Equal(new[] { 1, 2, 3 }, parts.Select(p => p.id).OrderBy(id => id));
        var counts = Singleton<NetCacheDataManager>.Instance.getEconomy().carParts["2.Datsun"];
        Assert.Equal(4, counts.Sum());
        Assert.Equal(2, counts[parts[0].carPartIndex]);

        // A pool of two parts asked for three gives its two.
        chest.currentPartsRandomNum = 3;
        // The draw runs on a task so that one that never ends fails the five-second wait instead
        // of hanging the run.
        var draw = System.Threading.Tasks.Task.Run(chest.GetPartsInfosByPartsPool);
        Assert.True(draw.Wait(5000));
        Assert.Equal(new[] { 1, 2, 3 }, draw.Result.Select(p => p.id).OrderBy(id => id));
    }
}
