// Stand-in for the Facebook SDK's MiniJSON: the game's files import its namespace but call nothing
// in it.
namespace Facebook.MiniJSON
{
    public static class Json
    {
    }
}
