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

            foreach (var code in new[] { "ABC-123", "" })
            {
                var manager = new LicenseManager { LicenseCode = code };
                Assert.False(manager.ActivateLicense());
                Assert.False(manager.IsLicensed);
            }

            Assert.False(File.Exists(file));
            Assert.False(string.IsNullOrWhiteSpace(new LicenseManager().ComputerCode));
            Assert.Equal(new LicenseManager().ComputerCode, new LicenseManager().ComputerCode);
        }
    }
}
