/*
 * Holds an application's identity and settings, and connects its service client, proxy discovery
 * and license manager. Callers must run InitializeSettings after the parameterless constructor and
 * before using other members, since every helper and path is created there. The object passes
 * itself as IDistributed to ServiceClient, ProxySettings and LicenseManager, which then read its
 * folders and identity back through the properties below. Proxy setup failures are logged to the
 * license folder and not thrown. License state is always read live from the LicenseManager.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;

namespace LorviVio.ServiceClient 
{
    [System.Runtime.InteropServices.Guid("CFE581FF-8118-4de6-A2DC-3AA58253B672")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    public class BaseApplication : IDistributed, LorviVio.Licensing.ILicensed
    {
        private ProxySettings proxy;
        private ServiceClient svcClient;
        private Form form;
        private string version;
        private string supportEmail;
        private string downloadDirectory;

        private Guid id;
        private LorviVio.Licensing.SignatureAuthority sigAuth;
        private LicenseManager licenseMgr;

        private string installDirectory;
        private string licenseDirectory;
        private string shortName;
        private string title;
        private string registrationUrl;

        public ProxySettings Proxy
        {
            get
            {
                return this.proxy;
            }
        }

        public string Version
        {
            get
            {
                return this.version;
            }
        }

        public string SupportEmail
        {
            get
            {
                return supportEmail;
            }
        }

        public string DownloadDirectory
        {
            get
            {
                return downloadDirectory;
            }
        }

        public ServiceClient ServiceMgr
        {
            get
            {
                return svcClient;
            }
        }

        public Form TopForm
        {
            get
            {
                return this.form;
            }
        }

        public Guid EntityId
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// True only when the manager holds a license and that license reports Valid; assignments
        /// to the setter are ignored.
        /// </summary>
        public bool Licensed
        {
            get
            {
                return this.licenseMgr.License != null && this.licenseMgr.License.Valid == true;
            }
            set { }
        }

        public string ShortName
        {
            get { return shortName; }
        }

        public LorviVio.Licensing.SignatureAuthority SignatureAuthority
        {
            get { return sigAuth; }
        }

        public string Title
        {
            get { return title; }
        }
		
        public string InstallDirectory
        {
            get { return installDirectory; }
        }

        public string LicenseDirectory
        {
            get { return licenseDirectory; }
        }

        public LorviVio.Licensing.ClientLicense License
        {
            get { return licenseMgr.License; }
        }

        /// <summary>
        /// Sends the registration URL stored by InitializeSettings to the service client.
        /// </summary>
        public void Register()
        {
            this.svcClient.Register(registrationUrl);
        }

        public bool Connected
        {
            get { return this.proxy.Connected; }
        }

        public BaseApplication()
        {
        }
        
        /// <summary>
        /// The plain fields are stored first, so they keep their values even if softwareId is not a
        /// valid GUID string and the Guid constructor throws before any folder or helper exists.
        /// licenseDirectory must be set before the proxy block, because logging and proxy
        /// connection tests use it. sigAuth is assigned before the LicenseManager is built and
        /// validated, so it is available through SignatureAuthority during that step.
        /// </summary>
        public void InitializeSettings(
            string companyName,
            string shortName,
            string softwareId,
            string version,
            string title,
            string installDirectory,
            string supportEmail,
            string registrationUrl,
            LorviVio.Licensing.SignatureAuthority signatureAuthority)
        {
            this.form = null;
            this.installDirectory = installDirectory;
            this.shortName = shortName;
            this.version = version;
            this.title = title;
            this.supportEmail = supportEmail;
            this.registrationUrl = registrationUrl;

            this.id = new Guid(softwareId);
            LorviVio.Licensing.SoftwareIdentification.Id = id;
            LorviVio.Licensing.SoftwareIdentification.Name = shortName;
            // Per-user folder under application data. For example, companyName "Co" and shortName
            // "App" give <AppData>\Co\App, with downloads in <AppData>\Co\App\downloads. The
            // download folder is created if it is missing.
            this.licenseDirectory = Path.Combine(
                Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), 
                Path.Combine(companyName, this.shortName));

            this.downloadDirectory = Path.Combine(licenseDirectory, "downloads");
            if (!Directory.Exists(downloadDirectory))
            {
                Directory.CreateDirectory(downloadDirectory);
            }

            // Relative to the current user's registry hive. CreateSubKey opens the key or creates
            // it, and ProxySettings keeps its own "ProxySettings" subkey beneath it.
            string softwareRegistryKey = "Software\\" + companyName + "\\" + shortName;

            this.svcClient = new ServiceClient((IDistributed)this);
            try
            {
                this.proxy = new ProxySettings((IDistributed)this, Microsoft.Win32.Registry.CurrentUser.CreateSubKey(softwareRegistryKey));
                // Runs proxy discovery and live connection tests, so startup waits on network
                // checks here.
                this.proxy.Initialize();
            }
            catch (Exception e)
            {
                ServiceClient.LogError("Failed to setup ProxySettings: " + e.Message, this.licenseDirectory);
            }
            this.sigAuth = signatureAuthority;
            this.licenseMgr = new LicenseManager((IDistributed)this);
            // The boolean result is discarded; callers observe it afterwards through Licensed.
            this.licenseMgr.ValidateLicense();
        }
		
        /// <summary>
        /// Requests a license for this software's GUID on behalf of the given email address.
        /// </summary>
        public void RequestLicense(string userEmail)
        {
             svcClient.RequestLicense(id, userEmail);
        }
	
        public bool ValidateLicense()
        {
            return this.licenseMgr.ValidateLicense();
        }
    }
}
