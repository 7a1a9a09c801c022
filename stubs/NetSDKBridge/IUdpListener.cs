// Stands in for the maker's native net library: the C# bridge's UDP listener interface.

/// <summary>
/// Receives the callbacks of a UDP task loop. Every method runs on the game's thread from
/// <see cref="NetSDKBridge.Update"/>, except <see cref="_SplitUdpRecieveData"/>, which runs on the
/// loop's receive thread as each datagram arrives.
/// </summary>
public interface IUdpListener
{
    /// <summary>The socket is bound to the host and port set by SetUdpUrl.</summary>
    void OnUdpOpend(string taskLoopName);

    /// <summary>QuitTaskLoop was called while the loop was running.</summary>
    void OnUdpClosedBySelf(string taskLoopName);

    /// <summary>The loop was stopped when the application paused (SetStopThreadOnPause true).</summary>
    void OnUdpClosedByPause(string taskLoopName);

    /// <summary>No datagram arrived within the timeout set by SetUdpTimeout.</summary>
    void OnUdpClosedByTimeout(string taskLoopName);

    /// <summary>The socket failed and no reconnect brought it back.</summary>
    void OnUdpClosedByElse(string taskLoopName, string reason);

    /// <summary>The host could not be resolved or bound, retries included.</summary>
    void OnUdpConnectError(string taskLoopName);

    /// <summary>The application stayed paused longer than the pause alive time.</summary>
    void OnUdpClosedByBackground(string taskLoopName);

    /// <summary>Asked before each reconnect attempt after a socket failure; false stops reconnecting.</summary>
    bool PreUdpTryReconnect(string taskLoopName, string reason, int reconnectCount);

    /// <summary>Hands over one received datagram, as built by _SplitUdpRecieveData.</summary>
    void OnUdpRecieveData(string taskLoopName, ISocketRecvData data);

    /// <summary>
    /// Builds the receive task for one datagram. Runs on the loop's receive thread; content holds
    /// exactly contentLen bytes and belongs to the listener from then on.
    /// </summary>
    ISocketRecvData _SplitUdpRecieveData(string taskLoopName, byte[] content, int contentLen);

    /// <summary>A reconnect after a socket failure succeeded.</summary>
    void OnUdpReconnect(string taskLoopName);
}
