// Stands in for the maker's native net library: the exported entry points of its native core.

/// <summary>
/// Static entry points of the native core. The core itself (loops, queues) is
/// <see cref="NetCore"/>, shared by the whole process as a native library would be.
/// </summary>
public static class NetDllWrapper
{
    /// <summary>
    /// Received tasks of the loop still waiting for NetSDKBridge.Update to hand them over; 0 for
    /// an unknown loop.
    /// </summary>
    public static int u2_getRecvTaskCount(string taskLoopName)
    {
        TaskLoop loop = NetCore.Find<TaskLoop>(taskLoopName);
        return loop == null ? 0 : loop.RecvCount;
    }
}
