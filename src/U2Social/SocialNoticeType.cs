namespace U2Social
{
    /// <summary>
    /// What the social notice sub-menu is opened for.
    /// </summary>
    public enum SocialNoticeType
    {
        AddFriend
    }
}
