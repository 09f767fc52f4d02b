// Stand-in for the maker's licence server, which can't be had here: it refuses every key, so the
// program always runs as a trial.
namespace BookletCreator.LicenseLib
{
    static class LicenseServer
    {
        public static bool CheckKey(string key)
        {
            return false;
        }
    }
}
