using System.Collections.Generic;
using SimpleJson;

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
        get { return instance ?? (instance = new MatchmakingHelper()); }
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
