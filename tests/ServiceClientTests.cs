/*
 * Tests for the service client, licensing and proxy settings against locally run web services.
 * Each test builds a BaseApplication under a new company name, so its settings, license folder and
 * logs are separate from other runs. The tests cover connecting, checking for updates, tool
 * details, a package download compared byte by byte with the served file, and refusing an unsigned
 * license while leaving it on disk. They also check that the proxy password is kept encoded in the
 * registry, that a refused connection is logged with its reason, and that proxy settings are read
 * from environment variables.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using LorviVio.Licensing;
using LorviVio.ServiceClient;
using Microsoft.Win32;
using Xunit;

namespace LorviVio.Tests
{
    /// <summary>Runs against the web-service stand-ins (stubs/WebServices), which .ci/run starts.</summary>
    public class ServiceClientTests
    {
        /// <summary>
        /// A fixed application id, shared by the update, details, download and license calls; it is
        /// internal so other test classes can use it too.
        /// </summary>
        internal static readonly Guid SampleId = new Guid("6a1f3c52-7d0e-4b8a-9c21-5e4f8d2b7a10");

        /// <summary>A new application of its own company, which starts with the given license file (if any).</summary>
        static BaseApplication NewApplication(string license)
        {
            // A unique company name gives each application its own AppData folder and settings.
            string company = "LorviVioTests" + Guid.NewGuid().ToString("N");
            if (license != null)
            {
                // The license file must exist before InitializeSettings, because the application
                // looks for it when it starts.
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company, "Sample");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "Sample.license.xml"), license);
            }
            BaseApplication app = new BaseApplication();
            app.InitializeSettings(company, "Sample", SampleId.ToString(), "1.0", "Sample",
                TestDirs.New("install"), "support@vendor.example", null, new SignatureAuthority());
            return app;
        }

        [Fact]
        public void ApplicationConnectsAndFindsUpdatesDetailsAndPackage()
        {
            BaseApplication app = NewApplication(null);
            // With no proxy configured, the connection is made directly, so Proxy.Uri stays null.
            Assert.True(app.Connected);
            Assert.Null(app.Proxy.Uri);
            Assert.Contains("Connection established.", File.ReadAllText(Path.Combine(app.LicenseDirectory, "Contact.log")));

            Assert.True(app.ServiceMgr.CheckForUpdatesNoPrompt());
            // The service offers version 1.1, so asking with 1.1 finds nothing newer, while the
            // installed 1.0 does find an update.
            Assert.False(app.ServiceMgr.CheckForUpdates(SampleId, "1.1"));

            SoftwareInfo info = app.ServiceMgr.GetToolDetails(SampleId, "user@vendor.example");
            Assert.Equal("Sample", info.ShortName);
            Assert.Equal("1.1", info.Version);
            Assert.Equal(new DateTime(2026, 6, 1), info.ReleaseDate);

            string file = app.ServiceMgr.Download(true);
            Assert.Equal(Path.Combine(app.DownloadDirectory, "Sample.msi"), file);
            // The download must match the package file in the checkout's stubs folder exactly.
            Assert.Equal(File.ReadAllBytes(Path.Combine(TestDirs.Root, "stubs", "WebServices", "packages", "Sample.msi")), File.ReadAllBytes(file));

            // An unknown application id makes Download throw.
            Assert.Throws<Exception>(() => app.ServiceMgr.Download(Guid.NewGuid(), app.DownloadDirectory, false));
        }

        [Fact]
        public void LicenseIsRefusedAndNothingIsSaved()
        {
            // An unsigned license is loaded but not valid, and the service is asked for another.
            string license = "<License><Software id=\"" + SampleId.ToString("B") + "\">Sample</Software></License>";
            BaseApplication app = NewApplication(license);
            // Validation fails, yet the parsed license stays available through License.
            Assert.False(app.ValidateLicense());
            Assert.False(app.Licensed);
            Assert.NotNull(app.License);
            Assert.Contains("Invalid license found.", File.ReadAllText(Path.Combine(app.LicenseDirectory, "ClientLicense.log")));

            Assert.False(app.ServiceMgr.DoesUserHaveLicense(SampleId));
            Assert.Null(app.ServiceMgr.GetLicense("user@vendor.example"));
            // The refused license is still on disk, unchanged and not replaced.
            Assert.Equal(license, File.ReadAllText(Path.Combine(app.LicenseDirectory, "Sample.license.xml")));
        }

        [Fact]
        public void ProxySettingsCreateTheirKeyAndEncryptThePassword()
        {
            string keyName = @"Software\LorviVioTests\" + Guid.NewGuid().ToString("N");
            ProxySettings settings = new ProxySettings();
            settings.RegistryKey = keyName;   // not there yet
            // Setting Password writes a ProxySettings subkey under RegistryKey, creating it if
            // needed, and the getter still returns the plain text.
            settings.Password = "pa55word";
            Assert.Equal("pa55word", settings.Password);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName + @"\ProxySettings"))
                Assert.DoesNotContain("pa55word", Encoding.Unicode.GetString(Convert.FromBase64String((string)key.GetValue("ProxyAuth"))));
            // Removes the whole test key tree, so nothing is left in the user's registry.
            Registry.CurrentUser.DeleteSubKeyTree(keyName);
        }

        /// <summary>A proxy that a request to this machine goes through too: WebProxy never proxies a loopback address.</summary>
        class UnbypassedProxy : WebProxy, IWebProxy
        {
            public UnbypassedProxy(string address) : base(address) { }
            /// <summary>
            /// Because the class lists IWebProxy again, calls made through the interface reach
            /// these hiding methods instead of WebProxy's.
            /// </summary>
            public new Uri GetProxy(Uri destination) { return Address; }
            public new bool IsBypassed(Uri host) { return false; }
        }

        [Fact]
        public void UnreachableServiceIsLoggedWithTheReason()
        {
            string dir = TestDirs.New("contact");
            // A proxy on a local port where nothing listens: the connection is refused, however fast the machine.
            Assert.False(ServiceClient.ServiceClient.Contact(new UnbypassedProxy("http://127.0.0.1:9"), 21000, dir));
            Assert.Contains("WebException (Connection Failure", File.ReadAllText(Path.Combine(dir, "Contact.log")));
        }

        [Fact]
        public void HttpProxySettingsReadsThisMachinesProxy()
        {
            // Separate http and https entries; only the http one becomes DefaultUri, with its
            // scheme added.
            Environment.SetEnvironmentVariable("http_proxy", "http=127.0.0.1:3128;https=127.0.0.1:3129");
            Environment.SetEnvironmentVariable("no_proxy", "localhost");
            try
            {
                HttpProxySettings settings = new HttpProxySettings();
                Assert.Equal("http://127.0.0.1:3128", settings.DefaultUri);
                Assert.Equal("localhost", settings.DefaultBypassList);
                Assert.False(settings.AutoDetectSetting);
                Assert.Null(settings.AutoDetectUri);
                Assert.Equal(0, settings.DefaultError);
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", null);
                Environment.SetEnvironmentVariable("no_proxy", null);
            }
            // With the variables cleared, no proxy is found on this machine.
            Assert.Null(new HttpProxySettings().DefaultUri);
        }
    }
}
