using Microsoft.Win32;
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace LorviVio.Licensing
{
    /// <summary>
    /// The identification data is read once by the static constructor below, so every instance and
    /// the static properties report the same values for the life of the process.
    /// </summary>
    [
    Guid("6E50B506-B4CB-4059-A15A-6A96DCA2D450"),
    ClassInterface(ClassInterfaceType.AutoDispatch)
    ]
    public sealed class SystemIdentification
    {
        /// <summary>
        /// Separator character used to delimit the mac addresses in the
        /// SystemIdentification.ID property.
        /// </summary>
        public const char Separator = '-';

        /// <summary>
        /// A regex used to check the validity of the MAC address
        /// Must be 12 hexadecimal digits.
        /// </summary>
        static Regex reValidMac = new Regex(
            @"^[0-9,a-f,A-F]{12}$", RegexOptions.Compiled);

        /// <summary>
        /// Unique system ID comprised of the mac addresses of the network adapters
        /// </summary>
        static string id = "";

        /// <summary>
        /// Processor type
        /// </summary>
        static string processor = "";

        /// <summary>
        /// Version of IE installed
        /// </summary>
        static string ieVersion = "";

        /// <summary>
        /// Operating system information
        /// </summary>
        static OperatingSystemInfo osInfo = new OperatingSystemInfo();

        /// <summary>
        /// System memory
        /// </summary>
        static long memory = 0;

        //Read system information
        static SystemIdentification()
        {
            /// NetworkAdapterConfiguration
            /// 
            try
            {
                // Only IP-enabled adapters are queried, so adapters without an IP binding never
                // add to the system ID.
                SelectQuery query = new System.Management.SelectQuery(
                    "select MacAddress, Description " +
                    "from Win32_NetworkAdapterConfiguration " +
                    "where ipenabled=true");

                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher(query);

                // Each adapter has its own try block, so one bad record skips only that adapter
                // and not the rest.
                foreach (ManagementObject mo in searcher.Get())
                {
                    try
                    {
                        // the MAC address
                        string mac = mo["MacAddress"].ToString();

                        // the description of the network adapter
                        string desc = mo["Description"].ToString().ToLower();

                        // Remove the ":" or "-" in the MAC address if present.
                        if (mac != null)
                        {
                            // Colons and dashes are removed and the result is lower-cased, so
                            // "00:1A:2B:3C:4D:5E" becomes "001a2b3c4d5e" before the 12-hex-digit
                            // check.
                            mac = mac.ToString().Replace(":", "").Replace("-", "").ToLower();
                        }

                        // Check that the record contains a valid mac address
                        // then check to see if it is the loop back. (much faster to do the string
                        // comparison (IndexOf) that is in ()s last).
                        if (reValidMac.Match(mac).Success &&
                            !mac.Contains("00000000000") && !desc.Contains("wide area network") &&
                            !desc.Contains("virtual") && !desc.Contains("isatap") && id.IndexOf(mac) < 0)
                        {
                            // The ID is built as "mac-mac-" with a trailing separator that is
                            // trimmed later. The IndexOf test above keeps a duplicate address from
                            // being added twice.
                            id += (mac + SystemIdentification.Separator);
                        }
                    }
                    catch (NullReferenceException)// Vista with SP2 fails here... so just continue
                    {
                        // eat any null pointer exceptions, 
                        // missing a single Mac is not an issue as we just use them 
                        // as a unique identifier
                    }
                }

                // Just in case this fails on a given box...
                if (id == "")
                {
                    // This fallback runs only when no adapter passed the filters above.
                    string[] macAddresses = LorviVio.Licensing.NetworkIdentification.MACAddresses.ToArray();

                    foreach (string mac in macAddresses)
                    {
                        id += mac + SystemIdentification.Separator;
                    }
                }
                // Remove trailing separator
                if (id != "")
                {
                    // Trim removes separators at both ends, so "001a2b3c4d5e-" becomes
                    // "001a2b3c4d5e".
                    id = id.Trim(SystemIdentification.Separator);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // The log file is written to the current working directory, and each failure
                    // replaces the previous file's contents.
                    using (StreamWriter log = new StreamWriter("SystemID.log"))
                    {
                        log.WriteLine("An error occured while trying to read the system ID: " + ex.Message);
                    }

                    // After a WMI failure the ID is rebuilt from the alternate source. Any partial
                    // ID already built is kept, and these addresses are appended to it.
                    string[] macAddresses = LorviVio.Licensing.NetworkIdentification.MACAddresses.ToArray();

                    foreach (string mac in macAddresses)
                    {
                        id += mac.ToLower() + SystemIdentification.Separator;
                    }

                    // Remove trailing separator
                    if (id != "")
                    {
                        // If no address was found, id stays empty, and CheckMacAddress then always
                        // returns false.
                        id = id.Trim(SystemIdentification.Separator);
                    }
                }
                catch
                {
                    // could not log?  
                }
            }

            /// OS info
            /// 
            try
            {
                ManagementClass osClass = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection osInstances = osClass.GetInstances();
                foreach (ManagementObject osInstance in osInstances)
                {
                    // Only the first instance is read, because of the break below.
                    string tempName = osInstance["name"].ToString();
                    // Only the text before the first "|" is kept. If the name has no "|", IndexOf
                    // returns -1, Substring throws, and the catch below sets the Unknown values.
                    osInfo.Name = tempName.Substring(0, tempName.IndexOf("|"));
                    osInfo.Version = osInstance["version"].ToString();
                    // The result has the form major.minor, for example "1.0".
                    osInfo.ServicePack = osInstance["ServicePackMajorVersion"].ToString() + "." + osInstance["ServicePackMinorVersion"].ToString();
                    break;
                }
            }
            catch (Exception)
            {
                osInfo.Name = "Unknown (WMI not installed)";
                osInfo.Version = "Unknown";
                osInfo.ServicePack = "Unknown";
            }

            /// Memory
            /// 
            try
            {
                ManagementClass memoryClass = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection memoryInstances = memoryClass.GetInstances();
                foreach (ManagementObject memoryInstance in memoryInstances)
                {
                    // The byte count is divided by 1000, not 1024. For example, 8589934592 bytes
                    // gives 8589934. If this read fails, memory stays 0.
                    memory = Convert.ToInt64(memoryInstance["TotalPhysicalMemory"].ToString()) / 1000;
                    break;
                }
            }
            catch (Exception)
            {
            }

            /// Processor
            /// 
            try
            {
                ManagementClass processorClass = new ManagementClass("Win32_processor");
                ManagementObjectCollection processorInstances = processorClass.GetInstances();
                foreach (ManagementObject processorInstance in processorInstances)
                {
                    // On machines with several processors only the first one's name is recorded.
                    processor = processorInstance["Name"].ToString();
                    break;
                }
            }
            catch (Exception)
            {
            }

            /// IE Version
            /// 
            try
            {
                RegistryKey ie = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
                // If the key or value is missing, the resulting exception is swallowed and
                // ieVersion stays empty.
                ieVersion = ie.GetValue("Version").ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check a given system mac address to see if it is this
        /// machine.  Allows for multiple ethernet adapters.
        /// I.e mac = 00123455, 00123465; checks all the parts of
        /// the mac against the value of Id split at the field 
        /// separator
        /// </summary>
        /// <param name="mac">System mac address to look for on this box
        /// must be "-" delimited if there are more than one.</param>
        /// <returns>true if a matching mac address is found, false otherwise</returns>
        public static bool CheckMacAddress(string mac)
        {
            // the return flag
            bool ret = false;

            // parse the provided string
            if (mac != null && Id != "")
            {
                // The input is split only on '-', so colons may remain inside each address. For
                // example, "00:1A:2B:3C:4D:5E-AABBCCDDEEFF" gives two candidates.
                string[] ma = mac.Split(SystemIdentification.Separator);

                // parse our internal string
                string[] mb = SystemIdentification.Id.Split(SystemIdentification.Separator);

                // do a double loop through the arrays
                foreach (string macb in mb)
                {
                    try
                    {
                        foreach (string maca in ma)
                        {
                            // Both sides are lower-cased, so matching ignores case. Id parts
                            // already have no separators.
                            if (maca.Replace(":", "").Replace("-", "").ToLower() == macb.ToLower())
                            {
                                ret = true;
                                // This break leaves only the inner loop. The outer loop keeps
                                // going, but ret never goes back to false, so one match anywhere
                                // is enough.
                                break;
                            }
                        }
                    }
                    catch (NullReferenceException)
                    {
                        // eat any null pointer exceptions, 
                        // missing a single Mac is not an issue as we just use them 
                        // as a unique identifier
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get the local system group membership as a string array
        /// </summary>
        /// <returns></returns>
        [ComVisible(false)]
        public static string[] GetGroups()
        {
            // create the return array
            ArrayList groups = new ArrayList();

            try
            {
                // Only groups local to this machine are listed. Domain groups are excluded.
                SelectQuery query = new SelectQuery("select Name from Win32_Group where LocalAccount=TRUE");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                foreach (ManagementObject mo in searcher.Get())
                {
                    groups.Add(mo["Name"]);
                }
            }
            catch
            {
            }

            // If the WMI query fails, the list collected so far is returned, and it may be empty.
            return groups.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Unique system ID comprised of the mac addresses of the network adapters
        /// 
        /// Delimited on the Seperator property of this class
        /// </summary>
        public string SystemId
        {
            // The instance properties return the same static values as the static ones, so COM
            // clients can read them through an instance.
            get { return id; }
        }

        /// <summary>
        /// Operating system information
        /// </summary>
        public OperatingSystemInfo SystemOS
        {
            get { return osInfo; }
        }

        /// <summary>
        /// System memory
        /// </summary>
        public string SystemMemory
        {
            // The value is in thousands of bytes, as computed in the constructor, and is "0" if
            // the read failed.
            get { return memory.ToString(); }
        }

        /// <summary>
        /// Processor type
        /// </summary>
        public string SystemProcessor
        {
            get { return processor; }
        }

        /// <summary>
        /// Version of IE installed
        /// </summary>
        public string SystemIEVersion
        {
            get { return ieVersion; }
        }

        /// <summary>
        /// Unique system ID comprised of the mac addresses of the network adapters
        /// </summary>
        [ComVisible(false)]
        public static string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Operating system information
        /// </summary>
        [ComVisible(false)]
        public static OperatingSystemInfo OperatingSystem
        {
            get { return osInfo; }
        }

        /// <summary>
        /// System memory
        /// </summary>
        [ComVisible(false)]
        public static string Memory
        {
            get { return memory.ToString(); }
        }

        /// <summary>
        /// Processor type
        /// </summary>
        [ComVisible(false)]
        public static string Processor
        {
            get { return processor; }
        }

        /// <summary>
        /// Version of IE installed
        /// </summary>
        [ComVisible(false)]
        public static string IEVersion
        {
            get { return ieVersion; }
        }

        /// <summary>
        /// Operating system information.
        /// </summary>
        [Guid("04E7BD37-E65E-4dc8-BB43-A9C810FD0645")]
        public struct OperatingSystemInfo
        {
            private string name;
            private string version;
            private string servicePack;

            /// <summary>
            /// Operating system name
            /// </summary>
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            /// <summary>
            /// OS version
            /// </summary>
            public string Version
            {
                get { return version; }
                set { version = value; }
            }

            /// <summary>
            /// Service pack version
            /// </summary>
            public string ServicePack
            {
                get { return servicePack; }
                set { servicePack = value; }
            }

            public override string ToString()
            {
                // This gives a string such as "Name v6.1.7601 SP1.0". Any field left unset shows
                // as empty text.
                return name + " v" + version + " SP" + servicePack;
            }
        }
    }
}
