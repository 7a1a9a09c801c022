namespace U2Social
{
    /// <summary>
    /// Rooms reached through social links: a room shared by a friend is joined as a custom race
    /// room of the region it was made in.
    /// </summary>
    public class SocialRoomExNew : Singleton<SocialRoomExNew>
    {
        public void JoinRoom(string region, string roomId, string password)
        {
            MultiplayerHelper.CurrentRegion = region;
            MultiplayerHelper.JoinCustomRoom(roomId, password);
        }
    }
}
