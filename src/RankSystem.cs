using System;
using System.Collections.Generic;

/// <summary>
/// The rank (trophies) won and lost in ranked online races, and player reports. A ranked race's
/// result comes from the server when the player finishes; until then leaving the race costs rank.
/// </summary>
public class RankSystem
{
    static RankSystem instance;

    public static RankSystem Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RankSystem();
            }
            return instance;
        }
    }

    /// <summary>
    /// Raised with the rank change when a ranked race's result arrives.
    /// </summary>
    public static event Action<int> OnRankUpdate;

    /// <summary>
    /// Raised when the race's final result has arrived.
    /// </summary>
    public static event Action OnGetResult;

    /// <summary>
    /// Whether the race set up last is a ranked online race (a racing league match).
    /// </summary>
    public bool IsRankedGame
    {
        get { return GameManager.GlobalSettings.IsMultiplayer && GameManager.GlobalSettings.raceType == GameManager.RaceType.RACINGLEAGUE; }
    }

    /// <summary>
    /// Whether the current race's result has arrived; cleared when a race scene starts.
    /// </summary>
    public bool RankReceived { get; set; }

    /// <summary>
    /// Reports a player of the current race with the ticked reasons.
    /// </summary>
    public void AddComplaint(int id, string carName, List<int> reasons)
    {
        var complaint = new Complaint { id = id, CarName = carName, reason = reasons };
        string roomId = GameRoom.CurrentRoom != null ? GameRoom.CurrentRoom.ID : null;
        Backend.Instance.PostComplaint(1, roomId, new List<Complaint> { complaint });
    }

    /// <summary>
    /// Takes the server's answer to a finished ranked race: the new rank goes to the profile and
    /// the player, then the rank change and the result are announced.
    /// </summary>
    public void OnGameEnded(Backend.JsonResponse response)
    {
        if (!response.success)
        {
            return;
        }
        Profile profile = Profile.GetProfile();
        int oldRank = profile.root.GetInt("rank", 0);
        int rank = response.json.GetInt("rank", oldRank);
        profile.root["rank"] = rank;
        MyPlayer.Me.Rank = rank;
        RankReceived = true;
        if (OnRankUpdate != null)
        {
            OnRankUpdate(rank - oldRank);
        }
        if (OnGetResult != null)
        {
            OnGetResult();
        }
    }
}
