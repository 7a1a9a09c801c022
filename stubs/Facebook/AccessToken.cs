// Stand-in for the Facebook SDK's login token: no one is ever logged in, so there is no current
// token.
namespace Facebook.Unity
{
    public class AccessToken
    {
        /// <summary>
        /// The logged-in user's token; always null.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string UserId { get; private set; }
    }
}
