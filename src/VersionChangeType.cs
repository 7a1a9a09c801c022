/// <summary>
/// The kind of a "what's new" entry (VersionChangeInfo.type); no kind is named by the game's files
/// yet.
/// </summary>
public enum VersionChangeType
{
}
