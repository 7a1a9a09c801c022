/*
 * Checks game data rows read from JSON. Part weights become consecutive slices of a draw between 0
 * and 1, and an offer row reads its underscore-separated ranges. A whole asset table is filled by
 * field name or FieldAlias, and page dots are recoloured as the page changes.
 */
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataTests : EngineTest
{
    public class CarRow
    {
        public int id;
        public float speed;
        public string[] tags;
        [FieldAlias("car_name")]
        public string carName;
    }

    class CarTable : AssetData<CarRow>
    {
    }

    static JsonObject Json(string text) => (JsonObject)SimpleJson.SimpleJson.DeserializeObject(text);

    [Fact]
    public void PartWeightsTileTheDraw()
    {
        // Weights 1 and 3 give a total of 4, so part 7 takes draws below 0.25 and part 9 takes
        // 0.25 up to 1. The pool has no part3 key.
        JsonObject pool = Json("{\"part1\":7,\"part1_prob\":1,\"part2\":9,\"part2_prob\":3}");
        var parts = new List<PartsProbInfo>();
        int total = 0;
        for (int i = 1; i <= 3; i++)
        {
            var part = new PartsProbInfo();
            part.Parse(pool, i, ref total);
            parts.Add(part);
        }
        float min = 0f;
        // The same min is passed by reference to every part in list order. The asserts show part
        // 9's slice starting where part 7's ends.
        parts.ForEach(p => p.CalculateProbability(total, ref min));

        Assert.Equal(new[] { 7, 9, 0 }, parts.ConvertAll(p => p.id));
        Assert.True(parts[0].IsInProbability(0.2f) && !parts[1].IsInProbability(0.2f));
        Assert.True(parts[1].IsInProbability(0.25f) && parts[1].IsInProbability(0.99f));
        // The third row, with no part3 key, keeps id 0 and matches no draw, not even 0.99.
        Assert.False(parts[2].IsInProbability(0.99f));
    }

    [Fact]
    public void OfferRowReadsItsRanges()
    {
        var offer = new SpecialOfferInfo();
        offer.Parse(Json("{\"id\":4,\"cupRange\":\"100_200\",\"productId\":\"pack_4\",\"itemType1\":2,\"itemValue1\":500,\"missInterval\":\"3_3\"}"));

        Assert.Equal(4, offer.id);
        Assert.Equal("pack_4", offer.productId);
        Assert.Equal((ItemType)2, offer.itemType1);
        Assert.Equal(500, offer.itemValue1);
        // Both ends of "100_200" count as inside the range.
        Assert.True(offer.IsInCupRange(100) && offer.IsInCupRange(200));
        Assert.False(offer.IsInCupRange(99) || offer.IsInCupRange(201));
        // With "3_3" the random pick can only be 3.
        Assert.Equal(3, offer.GetMissIntervalByRandom());

        var bare = new SpecialOfferInfo();
        bare.Parse(Json("{\"id\":5}"));
        // A row with no cupRange holds only 0 in its range.
        Assert.True(bare.IsInCupRange(0) && !bare.IsInCupRange(1));
    }

    [Fact]
    public void AssetDataFillsRowsFromJson()
    {
        var table = ScriptableObject.CreateInstance<CarTable>();
        // The key "unknown" is skipped without failing. Row 1 has no car_name, so its carName
        // stays null.
        table.ParseRawManual("{\"2\":{\"id\":2,\"speed\":1.5,\"car_name\":\"Beetle\",\"tags\":[\"old\",\"slow\"]},\"1\":{\"id\":1,\"speed\":3,\"unknown\":0}}");

        // Rows follow the order of the JSON keys, "2" before "1", not the order of the ids.
        Assert.Equal(new[] { 2, 1 }, table.dataList.ConvertAll(r => r.id));
        Assert.Equal(1.5f, table.dataList[0].speed);
        Assert.Equal("Beetle", table.dataList[0].carName);
        Assert.Equal(new[] { "old", "slow" }, table.dataList[0].tags);
        Assert.Null(table.dataList[1].carName);
    }

    [Fact]
    public void PageDotsFollowThePage()
    {
        var dot = new GameObject("Dot");
        dot.AddComponent<Image>();
        var indicator = new GameObject("Pages").AddComponent<PageIndicator>();
        indicator.refImage = dot;
        indicator.UpdateImages(3);
        Frames(1);
        Image[] dots = indicator.GetComponentsInChildren<Image>();
        // After a frame, the dot of page 0 is white and the others black.
        Assert.Equal(new[] { Color.white, Color.black, Color.black }, new[] { dots[0].color, dots[1].color, dots[2].color });

        indicator.OnPageChanged(1);
        Assert.Equal(new[] { Color.black, Color.white, Color.black }, new[] { dots[0].color, dots[1].color, dots[2].color });

        // Rebuilt while the old dots are still there: the new dots follow the pages.
        indicator.UpdateImages(2);
        indicator.OnPageChanged(1);
        Frames(1);
        dots = indicator.GetComponentsInChildren<Image>();
        Assert.Equal(new[] { Color.black, Color.white }, new[] { dots[0].color, dots[1].color });
    }
}
