/// <summary>
/// The state of one of NetHandler's loops; a new loop is not started and disconnected.
/// </summary>
public class NetStateClass
{
    public bool isStart;
    public NETState netState = NETState.NET_DisConnet;
}
