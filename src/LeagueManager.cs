using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's league, from their rank. League n+1 starts at the rank in position n of the
/// shared "leagueLimits" list; positions 1 to 3 default to 200, 500 and 1000, as the analytics
/// read them. League 1, below the first limit, is the beginner league.
/// </summary>
public class LeagueManager
{
    public class League
    {
        public int leagueNumber;
    }

    public static readonly LeagueManager Instance = new LeagueManager();

    public static readonly int[] DefaultLimits = { 0, 200, 500, 1000 };

    public League GetCurrentLeague()
    {
        List<ObscuredInt> limits = CloudPlayerPrefs.SharedInstance.GetIntList("leagueLimits");
        int rank = MyPlayer.Me.Rank;
        League league = new League { leagueNumber = 1 };
        for (int i = 1; i < Math.Max(limits.Count, DefaultLimits.Length); i++)
        {
            int limit = CloudPlayerPrefs.SharedInstance.GetIntFromList("leagueLimits", i, i < DefaultLimits.Length ? DefaultLimits[i] : int.MaxValue);
            if (rank >= limit)
            {
                league.leagueNumber = i + 1;
            }
        }
        return league;
    }

    public bool IsBeginnerLeague()
    {
        return GetCurrentLeague().leagueNumber == 1;
    }
}
