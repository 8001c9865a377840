using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace LorviVio.ServiceClient
{
    /// <summary>
    /// Structure defining software information.
    /// </summary>
    /// <example>
    /// <code>
    /// private void ProcessXmlResponse(ref XmlDocument responseXml, bool hadErrorInRequest)
    /// {
    ///     if (responseXml.DocumentElement.FirstChild.Name != "modules")
    ///     {
    ///         foreach (XmlNode node in responseXml.DocumentElement.FirstChild.ChildNodes)
    ///         {
    ///             if (node.Name == "error")
    ///                DisplayErrorMessage(node);
    ///         }
    ///     }
    ///     else
    ///     {
    ///         moduleInfo = new SoftwareInfo[responseXml.DocumentElement.FirstChild.ChildNodes.Count];
    /// 
    ///         for (int i = 0; i < moduleInfo.Length; ++i)
    ///             moduleInfo[i] = new SoftwareInfo(responseXml.DocumentElement.FirstChild.ChildNodes[i]);
    ///     }
    /// }
    /// </code>
    /// </example>
    [Guid("C5BBE150-13E4-4b0b-871B-5A8DAF71C8DE")]
    public struct SoftwareInfo
    {
        /// <summary>Globally unique Id assigned to software</summary>
        public readonly Guid Id;

        /// <summary>Software title for general use</summary>
        public readonly string Title;

        /// <summary>Software version string</summary>
        public readonly string Version;

        /// <summary>Category</summary>
        public readonly string Category;

        /// <summary>General software description</summary>
        public readonly string Description;

        /// <summary>Text of release notes for current version</summary>
        public readonly string Notes;

        /// <summary>Short name used for display in check boxes etc.</summary>
        public readonly string ShortName;

        /// <summary>Date of release for current version</summary>
        public readonly DateTime ReleaseDate;

        /// <summary>Date acquired - <c>DateTime.MinValue</c> if <c>Licensed</c> is <c>false</c></summary>
        public readonly DateTime LicenseAcquired;

        /// <summary>Expiration date - <c>DateTime.MinValue</c> if <c>Licensed</c> is <c>false</c></summary>
        public readonly DateTime LicenseExpires;

        /// <summary>Indicates if user is licensed for this product</summary>
        public readonly bool Licensed;

        /// <summary> Indicates if license is demo license</summary>
        public readonly bool Demo;

        /// <summary>Convenience property to use Null GUID</summary>
        public static Guid NullGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        /// <summary>Convient property to use NULL instance of SoftwareInfo</summary>
        public static SoftwareInfo NullInfo
        {
            get
            {
                // The string argument is ignored. It only selects the private overload, because a
                // struct cannot declare its own parameterless constructor.
                return new SoftwareInfo("");
            }
        }

        #region Internal Services
        /// <summary>
        /// Private constructor that initializes everything to NULL so I don't forget to initialize anything
        /// when modifying this in the future.
        /// </summary>
        private SoftwareInfo(string unUsed)
        {
            // The public constructor chains here, so every field has a defined value before it
            // parses. A struct constructor must assign all fields before it returns.
            this.Id = SoftwareInfo.NullGuid;
            this.Title = "";
            this.Version = "";
            this.Category = "";
            this.Description = "";
            this.Notes = "";
            this.ShortName = "Null";
            this.ReleaseDate = this.LicenseAcquired = this.LicenseExpires = DateTime.MinValue;
            this.Licensed = this.Demo = false;
        }
        #endregion

        /// <summary>
        /// Constructor to deserialize information fromm the service
        /// </summary>
        /// <param name="moduleNode">
        /// The XmlNode representing a moduleNode from the service response.
        /// </param>
        /// <example>
        /// <code>
        /// private void ProcessXmlResponse(ref XmlDocument responseXml, bool hadErrorInRequest)
        /// {
        ///     if (responseXml.DocumentElement.FirstChild.Name != "modules")
        ///     {
        ///         foreach (XmlNode node in responseXml.DocumentElement.FirstChild.ChildNodes)
        ///         {
        ///             if (node.Name == "error")
        ///                 DisplayErrorMessage(node);
        ///         }
        ///     }
        ///     else
        ///     {
        ///         moduleInfo = new SoftwareInfo[responseXml.DocumentElement.FirstChild.ChildNodes.Count];
        /// 
        ///         for (int i = 0; i < moduleInfo.Length; ++i)
        ///             moduleInfo[i] = new SoftwareInfo(responseXml.DocumentElement.FirstChild.ChildNodes[i]);
        ///     }
        /// }
        /// </code>
        /// </example>
        public SoftwareInfo(XmlNode moduleNode) : this("")
        {
            // Everything is at least in the module node
            this.Id = new Guid(moduleNode.Attributes["id"].Value);
            // Title, Version, ShortName and ReleaseDate need their element present with text
            // content. If either is missing, a NullReferenceException is thrown.
            this.Title = moduleNode["name"].FirstChild.Value;
            this.Version = moduleNode["version"].FirstChild.Value;
            // Category, Description and Notes accept an empty element and fall back to "". The
            // element itself must still exist.
            this.Category = moduleNode["category"].FirstChild == null ? "" : moduleNode["category"].FirstChild.Value;
            this.Description = moduleNode["description"].FirstChild == null ? "" : moduleNode["description"].FirstChild.Value;
            this.Notes = moduleNode["versionNotes"].FirstChild == null ? "" : moduleNode["versionNotes"].FirstChild.Value;
            this.ShortName = moduleNode["shortName"].FirstChild.Value;
            // The text is parsed with the provider in ServiceClient.DateFormat rather than the
            // machine's current culture.
            this.ReleaseDate = Convert.ToDateTime(moduleNode["releaseDate"].FirstChild.Value, ServiceClient.DateFormat);
            
            // If a license node is present we can extract those too.
            XmlNode license = moduleNode.SelectSingleNode("license");

            // Without a license node, Licensed and Demo stay false and both licence dates stay
            // DateTime.MinValue from the chained constructor.
            if (license != null)
            {
                this.Licensed = true;
                // Once a license node is present, issued, expires and demo must each have text.
                // Otherwise a NullReferenceException is thrown.
                this.LicenseAcquired = DateTime.Parse(license.SelectSingleNode("issued").FirstChild.Value, ServiceClient.DateFormat);
                this.LicenseExpires = DateTime.Parse(license.SelectSingleNode("expires").FirstChild.Value, ServiceClient.DateFormat);
                // This is an exact, case-sensitive match, so "t" or "true" gives false.
                this.Demo = (license.SelectSingleNode("demo").FirstChild.Value == "T");
            }
        }
        
        #region Overrides
        /// <summary>Returns <c>True</c> if object are equal.</summary>
        public override bool Equals(object obj)
        {
            // Only the Id is compared, so two modules that differ in version or licence state are
            // still equal. The type test makes null or another type return false instead of
            // throwing on the cast.
            return (obj is SoftwareInfo) && (this.Id == ((SoftwareInfo)obj).Id);
        }

        /// <summary>Gets hash code derived from the Id.</summary>
        public override int GetHashCode()
        {
            // The hash is taken from the Id alone so that it agrees with Equals when instances are
            // used as dictionary or set keys.
            return this.Id.GetHashCode();
        }
        #endregion
    }
}
