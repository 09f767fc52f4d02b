using System;
using System.IO;

namespace BookletCreator.LicenseLib
{
    /// <summary>
    /// Reads and registers the licence key. A key counts only when the licence server accepts it,
    /// and registration saves only an accepted key.
    /// </summary>
    public static class LicenseUtil
    {
        static string KeyFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Booklet Creator", "license.key");

        public static License ReadAndCheckLicense()
        {
            bool accepted = File.Exists(KeyFile) && LicenseServer.CheckKey(File.ReadAllText(KeyFile));
            return new License(!accepted);
        }

        /// <summary>
        /// Has the key checked by the licence server and saves it when accepted; returns whether it
        /// was.
        /// </summary>
        public static bool RegisterKey(string key)
        {
            if (!LicenseServer.CheckKey(key))
            {
                return false;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(KeyFile)!);
            File.WriteAllText(KeyFile, key);
            return true;
        }
    }
}
