using SimpleJson;

/// <summary>
/// One reward: an amount of one kind of item.
/// </summary>
public class RewardData
{
    public ItemType itemType;
    public int itemNum;

    /// <summary>
    /// Reads {"itemType": number, "itemNum": number}.
    /// </summary>
    public void Parse(JsonObject json)
    {
        itemType = (ItemType)json.GetInt("itemType", 0);
        itemNum = json.GetInt("itemNum", 0);
    }
}
