/// <summary>
/// How a player's profile shows to others.
/// </summary>
public static class ProfileData
{
    /// <summary>
    /// The name with the clan tag in front, as "[TAG] Name"; the bare name when there is no tag.
    /// </summary>
    public static string GetShowName(string name, string clanTag)
    {
        return string.IsNullOrEmpty(clanTag) ? name : "[" + clanTag + "] " + name;
    }
}
