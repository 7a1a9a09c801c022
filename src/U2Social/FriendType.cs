namespace U2Social
{
    /// <summary>
    /// The lists of players the social server keeps for the player.
    /// </summary>
    public enum FriendType
    {
        Friends
    }
}
