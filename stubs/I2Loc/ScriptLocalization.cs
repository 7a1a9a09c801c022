// Stand-in for I2 Localization's script access to translations. No language source is shipped,
// so a term has no translation and is shown as the term itself.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string term) => term;
    }
}
