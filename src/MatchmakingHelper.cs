using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The state of matchmaking for ranked online races: the match found, its players and game, and
/// the race server's UDP address.
/// </summary>
public class MatchmakingHelper
{
    /// <summary>
    /// The stages of a match reported to the server.
    /// </summary>
    public enum MatchStage
    {
        RaceStart
    }

    static MatchmakingHelper instance;

    public static MatchmakingHelper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MatchmakingHelper();
            }
            return instance;
        }
    }

    public MatchmakingHelper()
    {
        PlayerList = new List<JsonObject>();
    }

    public bool MatchFound { get; private set; }

    /// <summary>
    /// The players the match holds, as the server listed them.
    /// </summary>
    public List<JsonObject> PlayerList { get; private set; }

    /// <summary>
    /// The server's ID of the game being raced: the current room's.
    /// </summary>
    public string GameId
    {
        get { return GameRoom.CurrentRoom != null ? GameRoom.CurrentRoom.ID : string.Empty; }
    }

    /// <summary>
    /// The last room whose race was joined, sent with the next search so the server can avoid it.
    /// </summary>
    public string LastJoinedRoom { get; private set; }

    /// <summary>
    /// Seconds the last search took.
    /// </summary>
    public float SearchTime { get; private set; }

    /// <summary>
    /// Searches for a ranked match, asking the server again each second until it has one; then
    /// joins the match's race (its players, the host's bots and the race server) and loads its
    /// track.
    /// </summary>
    public void Search()
    {
        MatchFound = false;
        float start = Time.realtimeSinceStartup;
        Action<Backend.JsonResponse> answer = null;
        answer = response =>
        {
            JsonObject match = response.json.GetJson("match");
            if (match == null || match.GetString("state", string.Empty) != "found")
            {
                MultiplayerHelper.Instance.StartCoroutine(AskAgain(answer));
                return;
            }
            SearchTime = Time.realtimeSinceStartup - start;
            MatchFound = true;
            JsonArray players = match.GetArray("players");
            PlayerList = players.Cast<JsonObject>().ToList();
            MultiplayerHelper.Instance.InitMatchInfo(match.GetString("server", string.Empty), match.GetString("game_id", string.Empty), match.GetString("key", string.Empty), players, match.GetIntArray("pos"));
            GameRoom.CurrentRoom.MasterClient = GameRoom.CurrentRoom.Players.Find(player => player.PlayerIsMaster);
            setUdpServer(match.GetString("udpServer", string.Empty));
            MultiplayerHelper.CreateRacingLeagueBots(match.GetArray("bots"));
            GameManager.Multiplayer(GameManager.RaceType.RACINGLEAGUE, match.GetString("track", string.Empty));
        };
        Backend.Instance.Matchmaking(answer);
    }

    static IEnumerator AskAgain(Action<Backend.JsonResponse> answer)
    {
        yield return new WaitForSeconds(1f);
        Backend.Instance.Matchmaking(answer);
    }

    /// <summary>
    /// Called as a room's race starts: notes the room and connects the race's UDP link to the
    /// server given as "host:port".
    /// </summary>
    public void setUdpServer(string server)
    {
        LastJoinedRoom = GameId;
        int colon = server.LastIndexOf(':');
        if (colon < 0)
        {
            return;
        }
        NetHandler.Instance.connectUdp(server.Substring(0, colon), int.Parse(server.Substring(colon + 1)), "Skidstorm_Udp");
    }
}
