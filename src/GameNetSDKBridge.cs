/// <summary>
/// The game's bridge to the net library, as NetHandler creates it.
/// </summary>
public class GameNetSDKBridge : NetSDKBridge
{
}
