using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Career race results whose report to the server failed, kept in PlayerPrefs for each player, so
/// their stars still count and the track's chest can send them again.
/// </summary>
public class LevelSaveMgr : Singleton<LevelSaveMgr>
{
    int playerId;

    string Key
    {
        get { return "level_saves_" + playerId; }
    }

    List<LevelTrackSave> Saves()
    {
        string text = PlayerPrefs.GetString(Key, string.Empty);
        return string.IsNullOrEmpty(text)
            ? new List<LevelTrackSave>()
            : SimpleJson.SimpleJson.DeserializeObject<List<LevelTrackSave>>(text);
    }

    void Write(List<LevelTrackSave> saves)
    {
        PlayerPrefs.SetString(Key, SimpleJson.SimpleJson.SerializeObject(saves));
    }

    /// <summary>
    /// Makes the given player's saved results the ones read and written.
    /// </summary>
    public void Load(int playerId)
    {
        this.playerId = playerId;
    }

    /// <summary>
    /// Keeps a result; a later result for the same track replaces the earlier one.
    /// </summary>
    public void SaveLevel(int showPos, int stars, int trackID)
    {
        List<LevelTrackSave> saves = Saves();
        saves.RemoveAll(s => s.trackID == trackID);
        saves.Add(new LevelTrackSave { showPos = showPos, stars = stars, trackID = trackID });
        Write(saves);
    }

    public void DeleteLevel(int trackID)
    {
        List<LevelTrackSave> saves = Saves();
        saves.RemoveAll(s => s.trackID == trackID);
        Write(saves);
    }

    /// <summary>
    /// The saved result of a track, or null.
    /// </summary>
    public LevelTrackSave GetTrackSave(int trackID)
    {
        return Saves().Find(s => s.trackID == trackID);
    }

    /// <summary>
    /// True while a result of the track waits to be sent.
    /// </summary>
    public bool IsNewRecord(int trackID)
    {
        return GetTrackSave(trackID) != null;
    }

    /// <summary>
    /// The saved value as the server keeps it: 0-3 stars, 4-6 adding crowns; 0 when none is saved.
    /// </summary>
    public int GetTrackLevel(int trackID)
    {
        LevelTrackSave save = GetTrackSave(trackID);
        return save != null ? save.stars : 0;
    }

    public int GetTrackStars(int trackID)
    {
        return Mathf.Clamp(GetTrackLevel(trackID), 0, 3);
    }

    public int GetTrackCrowns(int trackID)
    {
        return Mathf.Clamp(GetTrackLevel(trackID) - 3, 0, 3);
    }

    /// <summary>
    /// Sends a saved result again. The callback gets whether the server answered, and its error
    /// code: 0 when it took the result now, another code when it refused it (already claimed).
    /// </summary>
    public void FinishCareerRaceRepair(int showPos, int stars, int trackID, Action<bool, int> callback)
    {
        Backend.Instance.FinishCareerRace(showPos, stars, trackID, response =>
        {
            // The rewards menu shows the chest of the reply's economy.
            EconomyHelper.Apply(response, null);
            callback(response.success || response.errorCode != 0, response.errorCode);
        });
    }
}
