// Stands in for the maker's native net library: the C# bridge's HTTP request kind.

/// <summary>
/// The kind of an HTTP task. Headers are kept per loop and kind; every task is sent as a POST.
/// </summary>
public enum EHttpType
{
    Post = 0,
}
