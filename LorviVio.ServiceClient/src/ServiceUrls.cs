using System.Configuration;

namespace LorviVio.ServiceClient
{
    /// <summary>
    /// The web-service addresses, from the program's configuration file (appSettings). Both are
    /// read together before the first proxy is built: under Mono, building a web-service proxy in
    /// a secondary AppDomain switches that domain to the ASP.NET configuration, which lacks them.
    /// </summary>
    internal static class ServiceUrls
    {
        internal static readonly string Discovery = ConfigurationManager.AppSettings["DiscoveryServiceUrl"];
        internal static readonly string PlayerLicense = ConfigurationManager.AppSettings["PlayerLicenseServiceUrl"];
    }
}
