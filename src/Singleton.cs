/// <summary>
/// The game's scene names.
/// </summary>
public static class Singleton
{
    public const string mainmenuScene = "MainMenu";
}

/// <summary>
/// A plain-class singleton: the one instance is made on first use of Instance.
/// </summary>
public class Singleton<T> where T : class, new()
{
    static readonly object padlock = new object();
    static T instance;

    public static T Instance
    {
        get
        {
            lock (padlock)
            {
                if (instance == null)
                {
                    instance = new T();
                }
                return instance;
            }
        }
    }
}
