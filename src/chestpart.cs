using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// A chest as the economy answer lists it under "chests": where it came from, its coins and
/// diamonds, and the car parts inside. (Kept in chestpart.cs: a file chestinfo.cs would clash
/// with ChestInfo.cs where names ignore case.)
/// </summary>
public class chestinfo
{
    public bool claimed;
    public int placement;
    public bool isUpgraded;
    public bool userUpgraded;
    public int coins;
    public int diamonds;
    public string source;
    public List<chestpart> chests;

    /// <summary>
    /// Starts an empty chest.
    /// </summary>
    public void init()
    {
        chests = new List<chestpart>();
    }

    /// <summary>
    /// Writes the chest's fields under their own names, the parts as an array of objects.
    /// </summary>
    public void writeToJson(JsonObject json)
    {
        json["claimed"] = claimed;
        json["placement"] = placement;
        json["isUpgraded"] = isUpgraded;
        json["userUpgraded"] = userUpgraded;
        json["coins"] = coins;
        json["diamonds"] = diamonds;
        json["source"] = source;
        var parts = new JsonArray();
        foreach (chestpart part in chests)
        {
            var partJson = new JsonObject();
            partJson["partscar"] = part.partscar;
            partJson["partindex"] = part.partindex;
            partJson["partscoins"] = part.partscoins;
            partJson["partsisDuplicate"] = part.partsisDuplicate;
            partJson["partscarUnlocked"] = part.partscarUnlocked;
            parts.Add(partJson);
        }
        json["chests"] = parts;
    }
}

/// <summary>
/// A car part in a chest: the car, the part's index and, for a part already owned, the coins
/// given instead.
/// </summary>
public class chestpart
{
    public string partscar;
    public int partindex;
    public int partscoins;
    public bool partsisDuplicate;
    public bool partscarUnlocked;
}
