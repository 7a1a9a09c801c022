/// <summary>
/// InviteInfo carries an inviter's player, room and rank details. ISocialMsg declares offset
/// parsing plus a platform and version filter.
/// </summary>
public struct InviteInfo
{
    public int playerId;
    public string fb;
    public string sc;
    public string name;
    public string region;
    public string roomid;
    public int lv;
    public int rank;
    public string password;
}

public interface ISocialMsg
{
    void Parse(byte[] bytes, int idx);
    bool IsFilter(short platform, string appVer, string multiVer);
}
