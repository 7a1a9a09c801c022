using System;
using SimpleJson;

/// <summary>
/// One leaderboard entry: who set it, the time, the car (the leaderboard's filter) and skin, and
/// the race data behind it (the ghost and the car's upgrades), fetched on demand.
/// </summary>
public class Highscore
{
    /// <summary>
    /// The ghost and upgrades recorded with a score.
    /// </summary>
    public class Metadata
    {
        public JsonObject ghost;
        public string upgrades;

        public Metadata(JsonObject json)
        {
            ghost = json.GetJson("ghost");
            upgrades = json.GetString("upgrades", null);
        }
    }

    public int id;
    public int rank;
    public string player;
    public float time;
    public string filterData;
    public string skin;
    public Metadata metadata;

    /// <summary>
    /// Reads an entry of a scores list; rank is its place on the list and player the name in its
    /// player object. Metadata comes with it only when the entry holds it.
    /// </summary>
    public Highscore(JsonObject entry, int rank)
    {
        this.rank = rank;
        id = entry.GetInt("id", 0);
        JsonObject playerJson = entry.GetJson("player");
        player = playerJson != null ? playerJson.GetString("username", string.Empty) : string.Empty;
        time = entry.GetFloat("score", 0f);
        filterData = entry.GetString("filter", string.Empty);
        skin = entry.GetString("skin", string.Empty);
        JsonObject meta = entry.GetJson("metadata");
        if (meta != null)
        {
            metadata = new Metadata(meta);
        }
    }

    /// <summary>
    /// Fetches this score's metadata from the server and keeps it; callback gets it on success.
    /// </summary>
    public void FetchMetadata(Action<Metadata> callback)
    {
        Backend.Instance.GetMetadata(id, response =>
        {
            if (response.success)
            {
                JsonObject json = response.json.GetJson("metadata");
                metadata = new Metadata(json != null ? json : new JsonObject());
                callback(metadata);
            }
        });
    }
}
