/// <summary>
/// The server domain groups the backend's /dns/{id} call asks for.
/// </summary>
public enum DomainName
{
    LOCAL
}
