/// <summary>
/// Players the server marks as testers: logging in as one turns on the developer options.
/// </summary>
public class WhiteList
{
    /// <summary>
    /// After a login, turns the developer options on when the server's player data flags the
    /// player as whitelisted. It never turns them off.
    /// </summary>
    public void OnLogin(bool success)
    {
        if (success && PlayerHelper.LatestResponse.GetBool("whiteList", false))
        {
            GameConfig.DevelopOption = true;
        }
    }
}
