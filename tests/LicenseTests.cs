/*
 * Activating with the code "ABC-123" must fail, leave IsLicensed false, and write no license.lic.
 * The file is deleted first, and File.Delete does not throw when it is already absent, so its
 * absence afterwards comes from this call.
 */
using BeldeRa;
using System.IO;
using Xunit;

namespace Logger.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void ActivatingACodeFailsAndWritesNoLicenceFile()
        {
            var file = Path.Combine(Support.DataFolder, "license.lic");
            File.Delete(file);

            var manager = new LicenseManager { LicenseCode = "ABC-123" };
            Assert.False(manager.ActivateLicense());
            Assert.False(manager.IsLicensed);

            Assert.False(File.Exists(file));
        }
    }
}
