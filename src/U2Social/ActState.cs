namespace U2Social
{
    /// <summary>
    /// The activity states the social player reports to friends, as the ints SocialPlayer.ActState
    /// holds: in the menus (the splash sets 危险区) or in a casual room match.
    /// </summary>
    public static class ActState
    {
        public const int 危险区 = 6000;
        public const int 休闲对战 = 6001;
    }
}
