using System;
using System.Xml;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Management;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace LorviVio.Licensing
{
    #region ClientLicense Class Definition

    /// <summary>
    /// Provides a convenient method of determining if a valid software
    /// license has been applied.  Methods support packaging and unpackaging
    /// a license information packet.
    /// </summary>
    [Guid("119E704C-CCA6-43f1-B540-048C493EB8CA")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed class ClientLicense
    {
        private static DateTimeFormatInfo dateFmt;
        private static int archivedLicenseCount;

        // Members
        SignatureAuthority sigAuth;
        string license, licenseError;
        ErrorCodes errCode;
        Guid softwareId, packageId;
        string macAddress, emailAddress, softwareName;
        string company, name;
        DateTime expireDate;
        bool demo, signed, valid;
        Hashtable extendedAttributes;
        XmlDocument doc;

        /// <summary>
        /// Gets the short date time format supported by the license class.  Use this
        /// format when obtaining extended attribute values for dates, i.e.:
        /// <code>
        /// startDate = DateTime.Parse(license.GetExtended("startDate"), ClientLicense.DateFormat);
        /// </code>
        /// </summary>
        [ComVisible(false)]
        public static DateTimeFormatInfo DateFormat
        {
            get { return dateFmt; }
        }

        [ComVisible(false)]
        public static int ArchivedLicenseCount
        {
            get { return archivedLicenseCount; }
        }

        static ClientLicense()
        {
            dateFmt = new DateTimeFormatInfo();
            dateFmt.LongTimePattern = "HH:mm:ss";
            dateFmt.LongDatePattern = "yyyy-MM-dd";
        }

        [ComVisible(false)]
        public static bool PreValidate(ILicensed app, ref string email)
        {
            bool preValid = false;
            string errorMesg, licenseFile = Path.Combine(app.LicenseDirectory, app.ShortName + ".license.xml");

            errorMesg = "";

            if (File.Exists(licenseFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                try
                {
                    doc.Load(licenseFile);

                    XmlNodeList nodes = doc.GetElementsByTagName("Software");

                    if (nodes.Count == 1 && nodes[0].FirstChild.Value.ToLower() == app.ShortName.ToLower())
                    {
                        nodes = doc.GetElementsByTagName("Email");

                        if (nodes.Count == 1)
                        {
                            email = nodes[0].FirstChild.Value;
                            preValid = true;
                        }
                        else
                            errorMesg = "It is not a valid license file.";
                    }
                    else
                        errorMesg = "It is not issued for " + app.ShortName;
                }
                catch
                {
                    errorMesg = "It is not a valid license file.";
                }
            }

            if (!preValid)
            {
                // Write license log
                using (StreamWriter log = File.CreateText(Path.Combine(app.LicenseDirectory, "ClientLicense.log")))
                {
                    lock (log)
                    {
                        log.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                        log.WriteLine("License log for " + app.Title);
                        log.WriteLine("OS: " + SystemIdentification.OperatingSystem.ToString());
                        log.WriteLine("Working Directory: " + Directory.GetCurrentDirectory());
                        log.WriteLine("License File: " + licenseFile);
                        log.WriteLine("System ID: " + SystemIdentification.Id + "\r\n");
                        log.WriteLine(File.Exists(licenseFile) ? "The license file is not valid. " + errorMesg : "The license file does not exist");
                    }
                }
            }

            return preValid;
        }

        /// <summary>
        /// Uses the directive in the application to set the published
        /// variables of the Licensed property and determine if valid
        /// license in the application path specified in the LicenseDirectory
        /// contains a valid license.
        /// </summary>
        [ComVisible(false)]
        public static bool ValidateLicense(ILicensed app)
        {
            return ValidateLicense(app, true);
        }

        /// <summary>
        /// Checks for a valid license and establishes a FileSystemWatcher
        /// to look for license files being added to the license directory.
        /// </summary>
        /// <param name="app">The licensed application object.</param>
        /// <param name="useArchive">Whether or not to use license archive when searching.</param>
        [ComVisible(false)]
        public static bool ValidateLicense(ILicensed app, bool useArchive)
        {
            ClientLicense license = null;

            try { license = ClientLicense.Load(app.LicenseDirectory, app.ShortName, app.EntityId, app.SignatureAuthority, useArchive); }
            catch (Exception) {}

            return app.Licensed = (license != null && ValidateLicense(app, license));
        }

        /// <summary>
        /// To be called after a license has been loaded to set the valid property
        /// and to watch for a license if none is found.
        /// </summary>
        [ComVisible(false)]
        public static bool ValidateLicense(ILicensed app, ClientLicense license)
        {
            app.Licensed = (license != null && license.Valid);

            if (!app.Licensed)
                new LicenseWatch(app);

            return app.Licensed;
        }

        [ComVisible(false)]
        public static ClientLicense Load(ILicensed app)
        {
            ClientLicense license = Load(app.LicenseDirectory, app.ShortName, app.EntityId, app.SignatureAuthority);

            if (license == null)
                new LicenseWatch(app);

            return license;
        }

        [ComVisible(false)]
        public static ClientLicense Load(string path, string softwareName, Guid softwareId, SignatureAuthority sigAuthority)
        {
            return Load(path, softwareName, softwareId, sigAuthority, true);
        }

        [ComVisible(false)]
        public static ClientLicense Load(string path, string softwareName, Guid softwareId, SignatureAuthority sigAuthority, bool useArchive)
        {
            string[] archived = Directory.GetFiles(path, "*_" + softwareName + ".license.xml");
            ClientLicense.archivedLicenseCount = archived.Length;

            string licenseFile = Path.Combine(path, softwareName + ".license.xml");
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            ClientLicense currentLicense = null;

            // Write license log
            using (StreamWriter log = File.CreateText(Path.Combine(path, "ClientLicense.log")))
            {
                lock (log)
                {
                    log.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                    log.WriteLine("License log for " + softwareName);
                    log.WriteLine("OS: " + SystemIdentification.OperatingSystem.ToString());
                    log.WriteLine("Working Directory: " + Directory.GetCurrentDirectory());
                    log.WriteLine("License File: " + licenseFile);
                    log.WriteLine("System ID: " + SystemIdentification.Id + "\r\n");

                    if (File.Exists(licenseFile))
                    {
                        try
                        {
                            doc.Load(licenseFile);

                            currentLicense = new ClientLicense(sigAuthority, softwareId, doc.OuterXml);
                        }
                        catch (Exception ex)
                        {
                            log.WriteLine("Error loading license: " + ex.Message);
                        }
                    }
                    else
                        log.WriteLine("License file does not exist");

                    if (useArchive)
                    {
                        if (currentLicense == null || !currentLicense.Valid)
                        {
                            if (currentLicense != null)
                                log.WriteLine("License error(s): " + currentLicense.Error);

                            string[] files = Directory.GetFiles(path, "*" + softwareName + ".license*");

                            log.WriteLine("\r\n" + ClientLicense.ArchivedLicenseCount + " licenses in archive");

                            foreach (string licenseName in files)
                            {
                                ClientLicense license = null;

                                try
                                {
                                    doc.Load(licenseName);
                                    license = new ClientLicense(sigAuthority, softwareId, doc.OuterXml.Replace("><", ">\r\n<"));
                                }
                                catch (Exception ex)
                                {
                                    log.WriteLine("Error loading " + licenseName + ": " + ex.Message);
                                }

                                // The system may have multiple licenses for different software, use the valid license
                                // with the correct software.
                                if (license != null && license.Valid)
                                {
                                    log.WriteLine("Using " + licenseName);
                                    currentLicense = license;
                                    File.Delete(licenseFile);

                                    if (licenseName.IndexOf("_" + softwareName + ".license.xml") == -1)
                                        File.Move(licenseName, licenseFile);
                                    else
                                        File.Copy(licenseName, licenseFile);

                                    break;
                                }
                                else if (license != null)
                                    log.WriteLine("Error(s) with " + licenseName + ": " + license.Error);
                            }
                        }
                        else
                            ClientLicense.ArchiveLicense(licenseFile);
                    }

                    log.WriteLine("");

                    if (currentLicense != null)
                    {
                        log.WriteLine((currentLicense.Valid ? "Valid" : "Invalid") + " license found.");

                        if (!currentLicense.Valid)
                            log.WriteLine(currentLicense.Error);

                        log.WriteLine("\r\n" + currentLicense.doc.OuterXml);
                    }
                    else
                        log.WriteLine("No license found.");
                }
            }

            return currentLicense;
        }

        [ComVisible(false)]
        public static void ArchiveLicense(string licenseFile)
        {
            XmlDocument doc = new XmlDocument();
            XmlDocument doc2 = new XmlDocument();
            doc.XmlResolver = null;
            doc2.XmlResolver = null;

            doc.Load(licenseFile);

            for (int i = 0; true; i++)
            {
                string archiveName = Path.Combine(Path.GetDirectoryName(licenseFile), i.ToString() + "_" + Path.GetFileName(licenseFile));

                if (File.Exists(archiveName))
                {
                    try
                    {
                        doc2.Load(archiveName);

                        if (doc2.InnerXml == doc.InnerXml)
                            break;
                    }
                    catch {}
                }
                else
                {
                    File.Copy(licenseFile, archiveName);
                    break;
                }
            }

            ClientLicense.archivedLicenseCount++;
        }

        public class LicenseWatch : IDisposable
        {
            FileSystemWatcher fileWatch, desktopWatch;
            string licenseDir, shortName;
            Guid entityId;
            SignatureAuthority sigAuth;

            LicenseEventHandler licenseHandler;
            
            public event LicenseEventHandler LicenseFound
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { licenseHandler += value; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { licenseHandler -= value; }
            }

            /// <summary>
            /// Causes the license object to watch for files being added to the license directory.
            /// If the license directory is changed, the license watch must be destroyed and a new one
            /// created.
            /// </summary>
            public LicenseWatch(ILicensed application)
            {
                this.licenseDir = application.LicenseDirectory;
                this.shortName = application.ShortName;
                this.entityId = application.EntityId;
                this.sigAuth = application.SignatureAuthority;

                fileWatch = new FileSystemWatcher(application.LicenseDirectory);
                desktopWatch = new FileSystemWatcher(Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)).FullName);

                fileWatch.Filter = desktopWatch.Filter = application.ShortName + ".license.*";

                fileWatch.Changed += new FileSystemEventHandler(OnLicenseChanged);
                fileWatch.Created += new FileSystemEventHandler(OnLicenseChanged);

                desktopWatch.Changed += new FileSystemEventHandler(OnLicenseChanged);
                desktopWatch.Created += new FileSystemEventHandler(OnLicenseChanged);

                fileWatch.EnableRaisingEvents = desktopWatch.EnableRaisingEvents = true;
            }

            /// <summary>
            /// Closes FileSystemWatcher watching for license files.
            /// </summary>
            public void Dispose()
            {
               if (fileWatch != null)
                    fileWatch.Dispose();

                if (desktopWatch != null)
                    desktopWatch.Dispose();
            }

            /// <summary>
            /// Event raised by license FileSystemWatcher looking for a new license file.
            /// </summary>
            /// <param name="sender">The object that raised the event.</param>
            /// <param name="e">The file system event data.</param>
            private void OnLicenseChanged(object sender, FileSystemEventArgs e)
            {
                fileWatch.EnableRaisingEvents = desktopWatch.EnableRaisingEvents = false;

                // Pause to see if the file is still being created/copied.
                for (int i = 0; !File.Exists(e.FullPath) && i++ < 12; )
                    System.Threading.Thread.Sleep(500);

                if (File.Exists(e.FullPath))
                {
                    // If the license is being placed on the desktop
                    if (Path.GetDirectoryName(e.FullPath) == Environment.GetFolderPath(Environment.SpecialFolder.Desktop))
                    {
                        // Move it to the license directory.
                        File.Move(e.FullPath, Path.Combine(licenseDir, Path.GetFileNameWithoutExtension(e.FullPath) + ".xml"));
                    }

                    ClientLicense license = ClientLicense.Load(licenseDir, shortName, entityId, sigAuth, true);

                    // License was found or an invalid license was placed into the install directory or
                    // on the desktop.  Continue to watch the license directory and recreate the license object
                    // using the next file candidate.
                    fileWatch.EnableRaisingEvents = desktopWatch.EnableRaisingEvents = (license == null || !license.Valid);

                    if (license != null && license.Valid)
                    {
                        // Dispose and clear resources.
                        this.Dispose();
                        fileWatch = desktopWatch = null;

                        if (license != null && license.Valid && licenseHandler != null)
                            licenseHandler(this, new LicenseEventArgs(license));
                    }
                }
            }
        }

        public class LicenseEventArgs
        {
            private ClientLicense license;

            public ClientLicense License
            {
                get { return license; }
            }

            public LicenseEventArgs(ClientLicense license)
            {
                this.license = license;
            }
        }

        public delegate void LicenseEventHandler(object sender, LicenseEventArgs e);

        public enum ErrorCodes
        {
            Valid             = 0,
            Expired           = 1,
            WrongSoftware     = 2,
            WrongSystem       = 3,
            Unsigned          = 4
        }

        [ComVisible(false)]
        public static void PurgeArchivedLicenses(string path, string softwareName)
        {
            string[] archived = Directory.GetFiles(path, "*_" + softwareName + ".license*");

            foreach (string archivedName in archived)
                File.Delete(archivedName);

            ClientLicense.archivedLicenseCount = 0;
        }

        /// <summary>
        /// Gets status of the license.  Indicates if the software
        /// is currently licensed and valid for this instance.
        /// </summary>
        public bool Valid
        {
            get { return valid; }
        }

        /// <summary>
        /// Gets the expiration date of the license.
        /// </summary>
        public DateTime Expires
        {
            get { return expireDate; }
        }

        /// <summary>
        /// Gets the status error of the license, if any,
        /// indicates whether the license is valid and
        /// describes whatever errors are present with the
        /// license.
        /// </summary>
        public string Error
        {
            get { return licenseError; }
        }
        
        public ErrorCodes ErrorCode
        {
            get { return errCode; }
        }

        /// <summary>
        /// Returns true if the license was digitally signed with a 
        /// private key by the license generation authority.
        /// </summary>
        public bool Signed
        {
            get { return signed; }
        }
        /// <summary>
        /// Gets the license holder email
        /// address.
        /// </summary>
        public string Email
        {
            get { return emailAddress; }
        }
        /// <summary>
        /// Sets or gets a value that indicates whether the
        /// software is being run in Demo mode, currently
        /// the license class does not support this functionality.
        /// </summary>
        public bool Demo
        {
            get { return demo; }
            set { if(value) demo = true; }
        }
        /// <summary>
        /// Gets the MAC address of the
        /// network card that was used to
        /// create the license.
        /// </summary>
        public string Mac
        {
            get { return macAddress; }
        }
        /// <summary>
        /// Sets or gets the ID assigned to a
        /// software package.  The id must match
        /// the Id in the signed license for the
        /// license to be considered valid.
        /// </summary>
        public string SoftwareId
        {
            get { return softwareId.ToString(); }
            set { if(packageId==Guid.Empty) packageId = new Guid(value); }
        }
        
        /// <summary>
        /// Gets the Software name.
        /// </summary>
        public string SoftwareName
        {
            get { return softwareName; }
        }
        
        /// <summary>
        /// Gets the license owner's name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// Gets the company name of the
        /// license owner.
        /// </summary>
        public string Company
        {
            get { return company; }
        }
        /// <summary>
        /// Gets the names of the extended keys in
        /// the xml license.
        /// </summary>
        public ICollection ExtendedKeys
        {
            get { return extendedAttributes.Keys; }
        }
        /// <summary>
        /// Stores the public key used to decrypt a
        /// license packet and verify the digital signature
        /// of the license.
        /// </summary>
        public SignatureAuthority SigningAuthority
        {
            set { if(sigAuth==null) sigAuth = value; }
        }

        /// <summary>
        /// Constructor declares and initialized members.
        /// </summary>
        private ClientLicense(Guid swId, string signedLicense)
        {
            this.packageId = swId;
            this.license = signedLicense;
            this.macAddress = "";
            this.extendedAttributes = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            this.licenseError = "";
            this.errCode = ErrorCodes.Unsigned;
            this.valid = false;
        }

        /// <summary>
        /// Constructor just to declare/initialize members.
        /// </summary>
        public ClientLicense() : this(Guid.Empty, null)
        {
            this.licenseError = "No license loaded.";
        }

        /// <summary>
        /// Constructor creates and verifies and extracts license
        /// from a signed license xml file.  Requires a signature
        /// authority to decrypt the digital signature, the ID of
        /// the software package to verify this license for and
        /// the txt containing the signed license.
        /// </summary>
        public ClientLicense(SignatureAuthority sa, Guid swId, string signedLicense) : this(swId, signedLicense)
        {
            sigAuth = sa;
            Extract();
            Validate();
        }

        public ClientLicense(string rsaKeyXml, Guid swId, string signedLicense) : this(swId, signedLicense)
        {
            sigAuth = new SignatureAuthority(rsaKeyXml);
            Extract();
            Validate();
        }

        /// <summary>
        /// Loads the license file.  Parameters are the path where the license information can be found
        /// and the short name of the software for which the license is intended.
        /// </summary>
        public bool Load(string path, string shortName)
        {
            string[] archived = Directory.GetFiles(path, "*_" + shortName + ".license.xml");
            ClientLicense.archivedLicenseCount = archived.Length;

            string licenseFile = Path.Combine(path, shortName + ".license.xml");

            // Write license log
            using (StreamWriter log = File.CreateText(Path.Combine(path, "ClientLicense.log")))
            {
                lock (log)
                {
                    log.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                    log.WriteLine("License log for " + shortName);
                    log.WriteLine("OS: " + SystemIdentification.OperatingSystem.ToString());
                    log.WriteLine("Working Directory: " + Directory.GetCurrentDirectory());
                    log.WriteLine("License File: " + licenseFile);
                    log.WriteLine("System ID: " + SystemIdentification.Id + "\r\n");

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;

                    if (File.Exists(licenseFile))
                    {
                        try
                        {
                            doc.Load(licenseFile);

                            license = doc.OuterXml;
                            Extract();
                            Validate();

                            if (Valid)
                                ClientLicense.ArchiveLicense(licenseFile);
                        }
                        catch (Exception ex)
                        {
                            log.WriteLine("Error loading license: " + ex.Message);
                        }
                    }
                    else
                        log.WriteLine("License file does not exist");

                    log.WriteLine("");

                    if (license != null)
                    {
                        log.WriteLine((Valid ? "Valid" : "Invalid") + " license found.");

                        if (!Valid)
                            log.WriteLine(Error);

                        log.WriteLine("\r\n" + doc.OuterXml.Replace("><", ">\r\n<"));
                    }
                    else
                        log.WriteLine("No license found.");
                }
            }

            return valid;
        }

        /// <summary>
        /// Returns an extended attribute defined in the XML license, an empty string
        /// is returned if the attribute is not defined.
        /// </summary>
        public string GetExtended(string key)
        {
            if (!extendedAttributes.ContainsKey(key))
                return "";

            return ((string)extendedAttributes[key]).Trim();
        }

        /// <summary>
        /// Extracts license info from the certificate provided in the
        /// constructor.
        /// </summary>
        private void Extract()
        {
            XmlNodeList nodes;

            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(license);

                if (signed = sigAuth.VerifyXml(doc.DocumentElement))
                {
                    try
                    {
                        nodes = GetSignedObject(doc).GetElementsByTagName("License")[0].ChildNodes;

                        try
                        {
                            foreach (XmlNode node in nodes)
                            {
                                switch (node.Name)
                                {
                                    case "Software":
                                        softwareId = new Guid(node.Attributes["id"].Value);
                                        softwareName = node.FirstChild.Value.Trim();
                                        break;
                                    case "MAC":
                                        macAddress += node.FirstChild.Value.Trim() + '-';
                                        break;
                                    case "Expires":
                                        expireDate = DateTime.Parse(node.FirstChild.Value, dateFmt);
                                        break;
                                    case "Email":
                                        emailAddress = node.FirstChild.Value.Trim();
                                        break;
                                    case "Name":
                                        name = node.FirstChild.Value.Trim();
                                        break;
                                    case "Company":
                                        company = node.FirstChild.Value.Trim();
                                        break;
                                    case "Demo":
                                        demo = true;
                                        break;
                                    default:
                                        extendedAttributes.Add(node.Name, node.FirstChild.Value.Trim());
                                        break;
                                }
                            }
                        }
                        catch (Exception) { }

                        // Remove last dash character
                        macAddress = macAddress.Substring(0, macAddress.LastIndexOf('-'.ToString()));
                    }
                    catch (Exception) {}
                }
                else
                    licenseError = "The signature for the license is invalid.";
            }
            catch (Exception)
            {
                licenseError = "The license is corrupt of is not a valid license file.";
            }
        }

        /// <summary>
        /// Returns the signature object element that holds the signed license
        /// content, or null if it is missing, misplaced or not unique.
        /// </summary>
        private static XmlElement GetSignedObject(XmlDocument document)
        {
            const string objectId = "LorviVio.SignatureAuthority";
            XmlElement found = null;

            foreach (XmlNode node in document.SelectNodes("//*[@Id='" + objectId + "' or @id='" + objectId + "' or @ID='" + objectId + "']"))
            {
                if (found != null)
                    return null;

                found = node as XmlElement;
            }

            if (found == null || found.LocalName != "Object" || found.ParentNode != document.DocumentElement)
                return null;

            return found;
        }

        /// <summary>
        /// Determines whether the digital signature is valid, whether the
        /// MAC address in the license matches the system, whether the
        /// software is license for this software and whether the license
        /// is still valid.
        /// </summary>
        private void Validate()
        {
            if (signed)
            {
                licenseError = "";

                bool matchMac = SystemIdentification.CheckMacAddress(macAddress);
                bool matchSoftware = Comparer.Default.Compare(softwareId, packageId) == 0;
                bool notExpired = expireDate >= DateTime.Today;
                string message = "";

                valid = (!matchMac || !matchSoftware ? false : notExpired);

                if (!valid)
                {
                    if (!matchMac)
                        errCode = ErrorCodes.WrongSystem;
                    else if (!matchSoftware)
                        errCode = ErrorCodes.WrongSoftware;
                    else if (!notExpired)
                        errCode = ErrorCodes.Expired;

                    licenseError = "The license has the following problems: ";
                    
                    if (!matchMac)
                    {
                        licenseError += "not issued for this computer *, ";
                        message = "* Note: This can occur if the a network card on this system has been recently removed or disabled.";
                    }

                    if (!matchSoftware)
                        licenseError += "not valid for this software package, ";

                    if (!notExpired)
                        licenseError += "the license has expired, ";

                    licenseError = licenseError.Substring(0, licenseError.LastIndexOf(",")) + ".  " + message;
                }
                else
                    errCode = ErrorCodes.Valid;
            }
        }
    }
    #endregion
}
