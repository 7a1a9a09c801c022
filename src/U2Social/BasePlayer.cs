namespace U2Social
{
    /// <summary>
    /// A player in one of the social server's lists.
    /// </summary>
    public class BasePlayer
    {
        public int playerId;
    }
}
