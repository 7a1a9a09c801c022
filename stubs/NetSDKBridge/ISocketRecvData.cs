// Stands in for the maker's native net library: the C# bridge's received-task interface.

/// <summary>
/// One received message as the game's listener built it in its _Split*RecieveData method. The
/// library only queues it and hands it back through On*RecieveData; the listener runs it.
/// </summary>
public interface ISocketRecvData
{
    /// <summary>Acts on the message (called by the game on its own thread).</summary>
    void Execute();
}
