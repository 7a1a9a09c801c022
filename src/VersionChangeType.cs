/// <summary>
/// The kind of a "what's new" entry (VersionChangeInfo.type).
/// </summary>
public enum VersionChangeType
{
}
