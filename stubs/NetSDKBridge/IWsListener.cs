// Stands in for the maker's native net library: the C# bridge's WebSocket listener interface.

/// <summary>
/// Receives the callbacks of a WebSocket task loop. Every method runs on the game's thread from
/// <see cref="NetSDKBridge.Update"/>, except <see cref="_SplitWsRecieveData"/>, which runs on the
/// loop's receive thread as each message arrives.
/// </summary>
public interface IWsListener
{
    /// <summary>The first connect of a run succeeded.</summary>
    void OnWsOpend(string taskLoopName);

    /// <summary>The link ended in order: QuitTaskLoop on an open link, or the peer's close frame.</summary>
    void OnWsClosedBySelf(string taskLoopName);

    /// <summary>The link was stopped when the application paused (SetStopThreadOnPause true).</summary>
    void OnWsClosedByPause(string taskLoopName);

    /// <summary>Nothing arrived within the idle timeout and no reconnect brought the link back.</summary>
    void OnWsClosedByTimeout(string taskLoopName);

    /// <summary>The link broke (socket error, peer gone without a close frame) and no reconnect brought it back.</summary>
    void OnWsClosedByElse(string taskLoopName, string reason);

    /// <summary>The application stayed paused longer than the pause alive time.</summary>
    void OnWsClosedByBackground(string taskLoopName);

    /// <summary>The backlog of received tasks reached the rise threshold.</summary>
    void OnWsOverstockRise(string taskLoopName);

    /// <summary>After a rise, the backlog fell to the drop threshold.</summary>
    void OnWsOverstockDrop(string taskLoopName);

    /// <summary>The backlog of received tasks reached the max threshold.</summary>
    void OnWsOverstockMax(string taskLoopName);

    /// <summary>The first connect and all its retries failed.</summary>
    void OnWsConnectError(string taskLoopName);

    /// <summary>QuitTaskLoop was called while connecting or reconnecting.</summary>
    void OnWsConnectCancel(string taskLoopName);

    /// <summary>
    /// Asked before each reconnect attempt after an open link broke; false stops reconnecting.
    /// reconnectCount counts the attempts from 1.
    /// </summary>
    bool PreWsTryReconnect(string taskLoopName, string reason, int reconnectCount);

    /// <summary>Hands over one received message, as built by _SplitWsRecieveData.</summary>
    void OnWsRecieveData(string taskLoopName, ISocketRecvData data);

    /// <summary>
    /// Builds the receive task for one whole message. Runs on the loop's receive thread; content
    /// holds exactly contentLen bytes and belongs to the listener from then on.
    /// </summary>
    ISocketRecvData _SplitWsRecieveData(string taskLoopName, byte[] content, int contentLen);

    /// <summary>A reconnect after a break succeeded.</summary>
    void OnWsReconnect(string taskLoopName);
}
