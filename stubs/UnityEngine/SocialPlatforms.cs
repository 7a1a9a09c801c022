// Stand-in for the engine's platform sign-in (Social, UnityEngine.SocialPlatforms): no user is
// ever signed in.
namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.Impl.LocalUser();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
        bool authenticated { get; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    /// <summary>
    /// The platform's local user, never signed in: its id is the engine's "0" for no user.
    /// </summary>
    public class LocalUser : ILocalUser
    {
        public string id => "0";
        public bool authenticated => false;
    }
}
