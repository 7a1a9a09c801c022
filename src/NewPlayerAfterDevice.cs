public partial class NetCacheDataManager
{
    /// <summary>
    /// The device type from which players are not given the first guided race.
    /// </summary>
    public static class NewPlayerAfterDevice
    {
        public const Backend.DeviceType DATE_2017_DECEMBER = Backend.DeviceType.TEST_DEVICE;
    }
}
