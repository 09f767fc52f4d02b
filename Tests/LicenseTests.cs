/*
 * Checks that a refused key changes nothing: the licence reads as a trial, registration returns
 * false, the redirected application-data folder stays empty and the licence still reads as a trial
 * afterwards.
 */
using BookletCreator.LicenseLib;
using Xunit;

namespace BookletCreator.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void RefusedKeyIsNotSavedAndTheLicenceStaysATrial()
        {
            // The key is kept in the application-data folder, which XDG_CONFIG_HOME moves here.
            string appData = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);

            Assert.True(LicenseUtil.ReadAndCheckLicense().IsTrial);
            Assert.False(LicenseUtil.RegisterKey("ABCD-EFGH-1234-5678"));
            Assert.Empty(Directory.GetFileSystemEntries(appData));
            Assert.True(LicenseUtil.ReadAndCheckLicense().IsTrial);
        }
    }
}
