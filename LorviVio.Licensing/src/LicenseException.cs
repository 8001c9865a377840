using System;

namespace LorviVio.Licensing
{
    /// <summary>
    /// Exception that carries the license that caused the error.
    /// </summary>
    public class LicenseException : Exception
    {
        private ClientLicense license;

        /// <summary>
        /// Returns the license given to the constructor, which may be null; it is never reassigned
        /// afterwards.
        /// </summary>
        public ClientLicense License
        {
            get { return license; }
        }

        public LicenseException(string msg, ClientLicense licenseWithError) : base(msg)
        {
            license = licenseWithError;
        }
    }
}
