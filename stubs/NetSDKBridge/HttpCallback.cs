// Stands in for the maker's native net library: the C# bridge's HTTP answer callback.

/// <summary>
/// Called on the game's thread from <see cref="NetSDKBridge.Update"/> when an HTTP task ends.
/// taskId is what PostHttpTask returned; statusCode is the HTTP status, or 0 when no answer came
/// (network error or timeout); content is the answer body, empty when there is none.
/// </summary>
public delegate void HttpCallback(string taskId, int statusCode, byte[] content);
