using SimpleJson;

/// <summary>
/// The logged-in player's details, read from the player object of the latest login reply.
/// Before any login they read as an unnamed player with ID 0 and rank 0.
/// </summary>
public static class PlayerHelper
{
    /// <summary>
    /// The player object of the latest /login reply (its economy part taken out).
    /// </summary>
    public static JsonObject LatestResponse { get; set; }

    public static int GetID
    {
        get { return LatestResponse.GetInt("id", 0); }
    }

    public static int GetRank
    {
        get { return LatestResponse.GetInt("rank", 0); }
    }

    public static string Name
    {
        get { return LatestResponse.GetString("username", string.Empty); }
    }

    public static string ClanTag
    {
        get { return LatestResponse.GetString("clanTag", string.Empty); }
    }
}
