using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's data cached on the device for play without the server: the player, the economy
/// (career stars and car parts) and the daily challenge, each kept as JSON in PlayerPrefs.
/// </summary>
public partial class NetCacheDataManager
{
    const string PlayerKey = "net_cache_player";
    const string EconomyKey = "net_cache_economy";
    const string DailyChallengeKey = "net_cache_daily_challenge";

    [Serializable]
    public class PlayerInfo
    {
        /// <summary>
        /// The server's id of the cached player; 0 when none is cached.
        /// </summary>
        public int _id;
    }

    [Serializable]
    public class EconomyInfo
    {
        /// <summary>
        /// Career stars by track id, as the server keeps them; null when none are cached.
        /// </summary>
        public List<int> careerLevelInfo;
        /// <summary>
        /// Part counts by car name, indexed by part.
        /// </summary>
        public Dictionary<string, List<int>> carParts = new Dictionary<string, List<int>>();
    }

    static T Read<T>(string key) where T : new()
    {
        string text = PlayerPrefs.GetString(key, string.Empty);
        return string.IsNullOrEmpty(text) ? new T() : SimpleJson.SimpleJson.DeserializeObject<T>(text);
    }

    static void Write(string key, object value)
    {
        PlayerPrefs.SetString(key, SimpleJson.SimpleJson.SerializeObject(value));
    }

    public PlayerInfo playerInfo
    {
        get { return Read<PlayerInfo>(PlayerKey); }
    }

    public EconomyInfo getEconomy()
    {
        return Read<EconomyInfo>(EconomyKey);
    }

    /// <summary>
    /// Keeps the logged-in player and the career stars the server holds for it.
    /// </summary>
    public void setPlayer(int id, List<int> careerLevelInfo)
    {
        Write(PlayerKey, new PlayerInfo { _id = id });
        EconomyInfo economy = getEconomy();
        economy.careerLevelInfo = careerLevelInfo;
        Write(EconomyKey, economy);
    }

    /// <summary>
    /// True while the cached player has not raced: none is cached, or it has no career star.
    /// </summary>
    public bool isNewPlayer()
    {
        List<int> stars = getEconomy().careerLevelInfo;
        return stars == null || stars.TrueForAll(s => s == 0);
    }

    /// <summary>
    /// Adds one part of the car at the part index.
    /// </summary>
    public void addCarPart(string carName, int partIndex)
    {
        EconomyInfo economy = getEconomy();
        List<int> parts;
        if (!economy.carParts.TryGetValue(carName, out parts))
        {
            economy.carParts[carName] = parts = new List<int>();
        }
        while (parts.Count <= partIndex)
        {
            parts.Add(0);
        }
        parts[partIndex]++;
        Write(EconomyKey, economy);
    }

    /// <summary>
    /// The saved daily challenge as JSON; empty when none is saved.
    /// </summary>
    public string getDailyChallengeInfo()
    {
        return PlayerPrefs.GetString(DailyChallengeKey, string.Empty);
    }

    public void setDailyChallengeInfo(string json)
    {
        PlayerPrefs.SetString(DailyChallengeKey, json);
    }
}
