// Stand-in for the Facebook SDK's login token: no one is logged in, so there is no current token
// unless a test sets one.
namespace Facebook.Unity
{
    public class AccessToken
    {
        /// <summary>
        /// The logged-in user's token; null unless a test sets one.
        /// </summary>
        public static AccessToken CurrentAccessToken { get; set; }

        public string UserId { get; set; }
    }
}
