using System;
using System.Runtime.InteropServices;

namespace LorviVio.Licensing
{
    /// <summary>
    /// Any object that subclasses this will work with the 
    /// licensing system
    /// </summary>
    [GuidAttribute("C0BF7ACB-4F6F-4944-A9E2-B6D0248525EF")]
    public interface ILicensed
    {
        /// <summary>
        /// Unique identifier for the object.
        /// </summary>
        Guid EntityId { get; }

        /// <summary>
        /// Short name of the licensed object (ie GIS Simulation)
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// The CA that is used to authorize the license.
        /// </summary>
        SignatureAuthority SignatureAuthority { get; }

        /// <summary>
        /// Installation directory for licensed object
        /// </summary>
        string InstallDirectory { get; }

        /// <summary>
        /// The directory to store license files
        /// </summary>
        string LicenseDirectory { get; }

        /// <summary>
        /// The license file 
        /// </summary>
        ClientLicense License { get; }

        /// <summary>
        /// Flag to indidcate whether the OBJECT is licensed
        /// </summary>
        bool Licensed { get; set; }

        /// <summary>
        /// Long name of the licensed object
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Method to register the object in the registry.
        /// </summary>
        void Register();
    }
}
