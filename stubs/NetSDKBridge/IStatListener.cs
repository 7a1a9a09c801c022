// Stands in for the maker's native net library: the C# bridge's statistics listener interface.

/// <summary>
/// Receives the library's statistics rows on the game's thread, from
/// <see cref="NetSDKBridge.Update"/>. One row is reported each time a WebSocket or UDP link ends:
/// table "ws_link" or "udp_link", content a JSON object with loop, address, openSeconds,
/// sentMsgs, sentBytes, recvMsgs, recvBytes and end.
/// </summary>
public interface IStatListener
{
    void OnStatRecieveData(string table, string content);
}
