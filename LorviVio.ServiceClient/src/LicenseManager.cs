using System;
using LorviVio.Licensing;

namespace LorviVio.ServiceClient
{
    /// <summary>
    /// Loads and validates the license of a distributed application from its license directory.
    /// An application without a valid license is watched for one being added (ClientLicense).
    /// </summary>
    public class LicenseManager
    {
        protected IDistributed application;
        protected ClientLicense license;

        public ClientLicense License
        {
            get { return license; }
        }

        public LicenseManager(IDistributed app)
        {
            this.application = app;
        }

        public virtual bool ValidateLicense()
        {
            license = null;
            try { license = ClientLicense.Load(application.LicenseDirectory, application.ShortName, application.EntityId, application.SignatureAuthority); }
            catch (Exception) { }

            return ClientLicense.ValidateLicense(application, license);
        }

        public virtual bool CheckLicense(bool prompt)
        {
            return ValidateLicense();
        }
    }
}
