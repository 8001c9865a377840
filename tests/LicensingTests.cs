/*
 * Writes a license file with the right software id and this machine's id but no signature, then
 * checks that ClientLicense.Load gives no valid license and writes a log saying why.
 */
using System;
using System.IO;
using LorviVio.Licensing;
using Xunit;

namespace LorviVio.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void UnsignedLicenseIsRefusedAndLogged()
        {
            string dir = TestDirs.New("license");
            Guid id = Guid.NewGuid();
            File.WriteAllText(Path.Combine(dir, "Mod.license.xml"),
                "<License><Software id=\"" + id.ToString("B") + "\">Mod</Software><MAC>" + SystemIdentification.Id +
                "</MAC><Expires>2099-01-01</Expires><Email>a@b.example</Email></License>");

            ClientLicense license = ClientLicense.Load(dir, "Mod", id, new SignatureAuthority());

            // Either null or an invalid license passes, and the log line is chosen to match.
            Assert.False(license != null && license.Valid);
            string log = File.ReadAllText(Path.Combine(dir, "ClientLicense.log"));
            Assert.Contains("License log for Mod", log);
            Assert.Contains(license == null ? "No license found." : "Invalid license found.", log);
        }
    }
}
