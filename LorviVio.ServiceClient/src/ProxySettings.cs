/*
 * Chooses and stores the HTTP proxy that the application's service calls go through. The main
 * constructor opens or creates a writable "ProxySettings" registry subkey and loads the saved
 * override flag and manual server. Initialize first collects candidates from the user's Internet
 * Explorer settings and from WinHTTP WPAD and PAC lookups. It then tests them in priority order
 * with ServiceClient.Contact, makes the first working one WebRequest.DefaultWebProxy, and records
 * in preferredSetting which kind succeeded. The winning address is saved as "PreferredProxy" and
 * tried first on the next run. Proxy credentials are kept in the same registry key.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Win32;

namespace LorviVio.ServiceClient
{
    [System.Runtime.InteropServices.Guid("41B7E0E6-0D97-4f15-B4B3-2C48BD8E987C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDispatch)]
    public sealed class ProxySettings
    {
        private IDistributed application;
        /// <summary>
        /// Defaults to None until a connection test succeeds; Uri maps this value to the matching
        /// server string.
        /// </summary>
        private ProxyTypes preferredSetting;
        private string manualProxyServer;
        private string ieProxyServer;
        private string prefAutoProxyServer;
        private string prefPacServer;
        /// <summary>
        /// Value of the "PreferredProxy" registry entry, which holds the proxy that worked last
        /// time.
        /// </summary>
        private string lastProxy;
        /// <summary>
        /// Stays null until a WinHTTP PAC lookup returns a proxy list; entries come from splitting
        /// that list on ';'.
        /// </summary>
        private string[] pacServers;
        /// <summary>
        /// Stays null until a WPAD lookup returns a proxy list; split on ';' the same way as
        /// pacServers.
        /// </summary>
        private string[] autoProxyServers;
        private string pacUrl;
        private bool autoDetect;
        /// <summary>
        /// Mirrors the registry string "OverrideProxy". Discovery tries the manual server only
        /// while this is true.
        /// </summary>
        private bool overrideProxy;
        /// <summary>
        /// Result of the most recent connection test that decided a setting.
        /// </summary>
        private bool connected;
        private RegistryKey proxyKey;
        /// <summary>
        /// These three are zeroed by the main constructor and exposed as DefaultError,
        /// AutoDetectError and AutoConfigError.
        /// </summary>
        private int manualError;
        private int wpadError;
        private int autoConfigError;

        public bool AutoDetectSetting
        {
            get
            {
                return autoDetect;
            }
        }

        public string PacProxyUri
        {
            get
            {
                return prefPacServer;
            }
        }

        public string AutoProxyUri
        {
            get
            {
                return prefAutoProxyServer;
            }
        }

        public string IEProxyUri
        {
            get
            {
                return ieProxyServer;
            }
        }

        public string PacScriptUrl
        {
            get
            {
                return pacUrl;
            }
        }

        public int DefaultError
        {
            get
            {
                return manualError;
            }
        }

        public int AutoDetectError
        {
            get
            {
                return wpadError;
            }
        }

        public int AutoConfigError
        {
            get
            {
                return autoConfigError;
            }
        }

        /// <summary>
        /// Returns the server for whichever kind won; None gives null. Auto and Pac return only the
        /// single candidate that passed its test, not the whole list.
        /// </summary>
        public string Uri
        {
            get
            {
                string s = null;

                switch (preferredSetting)
                {
                    case ProxyTypes.Auto:
                        s = prefAutoProxyServer;
                        break;
                    case ProxyTypes.IE:
                        s = ieProxyServer;
                        break;
                    case ProxyTypes.Manual:
                        s = manualProxyServer;
                        break;
                    case ProxyTypes.None:
                        s = null;
                        break;
                    case ProxyTypes.Pac:
                        s = prefPacServer;
                        break;
                    case ProxyTypes.Last:
                        s = lastProxy;
                        break;
                    default:
                        break;
                }
                return s;
            }
        }

        public enum ProxyTypes
        {
            None = 0,
            Manual = 1,
            IE = 2,
            Auto = 3,
            Pac = 4,
            Last = 5
        }

        /// <summary>
        /// The getter returns "" rather than null. Setting null removes the stored server and turns
        /// the override flag off. Setting a value stores it but leaves overrideProxy unchanged, so
        /// discovery uses it only if the override is already on. Either way, the full discovery and
        /// its network tests run again.
        /// </summary>
        public string ManualUri
        {
            get
            {
                if (manualProxyServer != null)
                {
                    return manualProxyServer;
                }

                return "";
            }
            set
            {
                if (value == null)
                {
                    this.manualProxyServer = null;
                    this.proxyKey.DeleteValue("ProxyServer", false);
                    this.overrideProxy = false;
                    this.proxyKey.SetValue("OverrideProxy", "false");
                }
                else
                {
                    this.manualProxyServer = value;
                    if (this.proxyKey != null)
                    {
                        this.proxyKey.SetValue("ProxyServer", value);
                    }
                }

                this.DiscoverPreferredSetting();
            }
        }

        /// <summary>
        /// Stored as Base64 of the UTF-16 bytes, which is encoding only. For example, "ab" becomes
        /// bytes 61 00 62 00 and then "YQBiAA==". Null or "" deletes the entry, and the getter
        /// returns "" when the entry is absent.
        /// </summary>
        public string UserName
        {
            get
            {
                string userName = "";

                if (this.proxyKey.GetValue("ProxyUser") != null)
                {
                    string u = this.proxyKey.GetValue("ProxyUser").ToString();
                    userName = Encoding.Unicode.GetString(Convert.FromBase64String(u));
                    userName = userName == null ? "" : userName;
                }

                return userName;
            }
            set
            {
                if (value == null || value == "")
                {
                    this.proxyKey.DeleteValue("ProxyUser", false);
                    return;
                }

                byte[] b = Encoding.Unicode.GetBytes(value);
                string u = Convert.ToBase64String(b, 0, b.Length);
                this.proxyKey.SetValue("ProxyUser", u);
                return;
            }
        }

        /// <summary>
        /// Encrypted with DPAPI for the current Windows user, with no extra entropy, then
        /// Base64-encoded. Null or "" deletes the entry.
        /// </summary>
        public string Password
        {
            get
            {
                string password = "";

                if (this.proxyKey.GetValue("ProxyAuth") != null)
                {
                    string p = this.proxyKey.GetValue("ProxyAuth").ToString();
                    // Only this user can decrypt the stored password; one that can't be read back
                    // is taken as not set.
                    try { password = Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(p), null, DataProtectionScope.CurrentUser)); }
                    catch (CryptographicException) { }
                    password = password == null ? "" : password;
                }

                return password;
            }
            set
            {
                if (value == null || value == "")
                {
                    this.proxyKey.DeleteValue("ProxyAuth", false);
                    return;
                }

                // Encrypts the password for the current Windows user so only that account can read
                // it back.
                byte[] b = ProtectedData.Protect(Encoding.Unicode.GetBytes(value), null, DataProtectionScope.CurrentUser);
                string p = Convert.ToBase64String(b, 0, b.Length);
                this.proxyKey.SetValue("ProxyAuth", p);
                return;
            }
        }

        public bool Connected
        {
            get
            {
                return this.connected;
            }
        }

        /// <summary>
        /// Builds a new WebProxy on each read, with local addresses bypassed. It returns null when
        /// Uri is null, meaning a direct connection. Default credentials are used unless both
        /// UserName and Password are non-empty.
        /// </summary>
        public WebProxy Proxy
        {
            get
            {
                WebProxy w = null;
                ICredentials c = CredentialCache.DefaultCredentials;
                if (this.UserName != null && this.UserName != ""
                    && this.Password != null && this.Password != "")
                {
                    c = new NetworkCredential(this.UserName, this.Password);
                }

                if (this.Uri != null)
                {
                    w = new WebProxy(this.Uri, true, null, c);
                }

                return w;
            }
        }

        /// <summary>
        /// Read from the "StandardTimeout" registry entry, defaulting to 21000, and passed as the
        /// timeout to each connection test.
        /// </summary>
        public int StdTimeout
        {
            get
            {
                return System.Convert.ToInt32(
                    this.proxyKey.GetValue("StandardTimeout", 21000));
            }
        }

        /// <summary>
        /// The setter only takes effect while no application is set, so the first non-null
        /// assignment stays.
        /// </summary>
        public IDistributed Application
        {
            get
            {
                return this.application;
            }
            set
            {
                if (this.application == null)
                {
                    this.application = value;
                }
            }
        }

        /// <summary>
        /// Switches storage to a ProxySettings subkey under the named current-user key, creating
        /// keys as needed. The parent key is closed, but the writable child stays open. The saved
        /// override flag and manual server are not reloaded here.
        /// </summary>
        public string RegistryKey
        {
            set
            {
				RegistryKey app = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(value); 
                if(proxyKey != null) proxyKey.Close();
                this.proxyKey = app.OpenSubKey("ProxySettings", true);
                if(proxyKey == null)
                {
                    proxyKey = app.CreateSubKey("ProxySettings");
                }
                app.Close();
            }
        }

        //Minimum constructor just to get Web Services to work
        public ProxySettings()
        {
        }

        /// <summary>
        /// Falls back to a fixed key under the current user's Software hive.
        /// </summary>
        public ProxySettings(IDistributed app) : 
            this(app, Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\LorviVio"))
        {
        }

        /// <summary>
        /// Stores app first, because connection tests read its LicenseDirectory. The subkey is
        /// opened writable when present and created otherwise.
        /// </summary>
        public ProxySettings(IDistributed app, RegistryKey applicationKey)
        {
            this.application = app;
			
            if(applicationKey == null)
            {
                this.proxyKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\LorviVio\ProxySettings", true);
                if (proxyKey == null)
                {
                    this.proxyKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\LorviVio\ProxySettings");
                }
            }
            else
            {
                this.proxyKey = applicationKey.OpenSubKey(@"ProxySettings", true);
                        
                if (proxyKey == null)
                {
                    this.proxyKey = applicationKey.CreateSubKey(@"ProxySettings");
                }
            }
			
            // Only the exact string "true" turns the override on; any other stored value leaves it
            // off.
            this.overrideProxy = this.proxyKey.GetValue("OverrideProxy", "false").ToString() == "true";
            this.manualProxyServer = (string)this.proxyKey.GetValue("ProxyServer");
            this.manualError = 0;
            this.wpadError = 0;
            this.autoConfigError = 0;
        }
		
        /// <summary>
        /// Order matters: DiscoverProxySettings fills the IE, WPAD and PAC candidates that
        /// DiscoverPreferredSetting then tests.
        /// </summary>
        public void Initialize()
        {
            this.DiscoverProxySettings();
            this.DiscoverPreferredSetting();
        }

        /// <summary>
        /// A blank url clears the manual server and tests a direct connection, since w stays null.
        /// Otherwise the url, credentials and override flag are saved before the test, and they
        /// stay saved even if the test fails. Only connected and, on success, preferredSetting
        /// change here; DefaultWebProxy and "PreferredProxy" are left alone.
        /// </summary>
        public bool SetManualProxy(string url, string userName, string password)
        {
            WebProxy w = null;
            if (url == null || url.Trim() == "")
            {
                manualProxyServer = null;
                if (this.proxyKey != null)
                {
                    this.proxyKey.DeleteValue("ProxyServer", false);
                    this.proxyKey.SetValue("OverrideProxy", "false");
                }
            }
            else
            {
                manualProxyServer = url;
                if (this.proxyKey != null)
                {
                    this.proxyKey.SetValue("ProxyServer", url);
                }

                this.UserName = userName;
                this.Password = password;

                ICredentials c = CredentialCache.DefaultCredentials;
                // The values read back from the registry decide the credentials, so a null
                // argument counts the same as "".
                if (this.UserName != "" && this.Password != "")
                {
                    c = new NetworkCredential(this.UserName, this.Password);
                }
                w = new WebProxy(url, true, null, c);
                overrideProxy = true;
                this.proxyKey.SetValue("OverrideProxy", "true");
            }

            connected = TestProxySetting(w);
            if (connected)
            {
                if (w == null)
                {
                    preferredSetting = ProxySettings.ProxyTypes.None;
                }
                else
                {
                    preferredSetting = ProxySettings.ProxyTypes.Manual;
                }
            }

            return connected;
        }

        /// <summary>
        /// If the IE configuration call fails, autoDetect and pacUrl keep their previous values,
        /// which start as false and null.
        /// </summary>
        private void DiscoverProxySettings()
        {
            WinHttp.CURRENT_USER_IE_PROXY_CONFIG ieProxySettings =
                new WinHttp.CURRENT_USER_IE_PROXY_CONFIG();
			
            if (WinHttp.GetIEProxyConfigForCurrentUser(ref ieProxySettings))
            {
                autoDetect = ieProxySettings.autoDetect;
                string rawProxy = ieProxySettings.proxy;
                if (rawProxy != null && rawProxy.IndexOf("http=") != -1)
                {
                    int httpIndex = rawProxy.IndexOf("http=");
                    int semicolonIndex = rawProxy.IndexOf(";", httpIndex);
                    if (semicolonIndex == -1)
                    {
                        ieProxyServer = rawProxy.Substring(httpIndex).Replace("=", "://");
                    }
                    else
                    {
                        ieProxyServer = rawProxy.Substring(httpIndex, semicolonIndex - httpIndex).Replace("=", "://");
                    }
                }
                else
                {
                    ieProxyServer = rawProxy;
                }

                pacUrl = ieProxySettings.autoConfigUrl;
            }

            // The session is opened with no proxy so the lookups themselves go direct. A zero
            // handle means WinHTTP failed and both lookups are skipped. The handle is closed in
            // finally.
            uint sessionHandle = WinHttp.Open("LorviVio Player", WinHttp.ACCESS_TYPE_NO_PROXY, null, null, 0);
            if (sessionHandle != 0)
            {
                try
                {
                    WinHttp.AUTOPROXY_OPTIONS autoProxyOptions = new WinHttp.AUTOPROXY_OPTIONS();
                    WinHttp.PROXY_INFO proxyInfo = new WinHttp.PROXY_INFO();

                    // WPAD discovery by DHCP and DNS runs only when the user's IE settings have
                    // auto-detect enabled.
                    if (autoDetect)
                    {
                        //Find the PAC URL using WPAD
                        autoProxyOptions.pReserved = IntPtr.Zero;
                        autoProxyOptions.nReserved = 0;
                        autoProxyOptions.autoLogonIfChallenged = true;
                        autoProxyOptions.flags = WinHttp.WINHTTP_AUTOPROXY_AUTO_DETECT;
                        autoProxyOptions.autoDetectFlags =
                            WinHttp.WINHTTP_AUTO_DETECT_TYPE_DHCP | 
                            WinHttp.WINHTTP_AUTO_DETECT_TYPE_DNS_A;
                        autoProxyOptions.autoConfigUrl = null;
                        if (WinHttp.GetProxyForUrl(
                            sessionHandle, "http://www.player-home.example/index.aspx",
                            ref autoProxyOptions, out proxyInfo))
                        {
                            try
                            {
                                // If WinHTTP returns no proxy string, Split throws and the catch
                                // stores an empty array.
                                autoProxyServers = proxyInfo.proxy.Split(new char[]{';'});
                            }
                            catch
                            {
                                autoProxyServers = new string[0] { };
                            }
                        }
                    }		

                    // The same options struct is reused, so the auto-detect flags are cleared and
                    // the PAC script URL supplied instead.
                    if (pacUrl != null)
                    {
                        autoProxyOptions.pReserved = IntPtr.Zero;
                        autoProxyOptions.nReserved = 0;
                        autoProxyOptions.autoLogonIfChallenged = true;
                        autoProxyOptions.flags = WinHttp.WINHTTP_AUTOPROXY_CONFIG_URL;
                        autoProxyOptions.autoDetectFlags = 0;
                        autoProxyOptions.autoConfigUrl = pacUrl;
                        if (WinHttp.GetProxyForUrl(
                            sessionHandle, "http://www.player-home.example/index.aspx",
                            ref autoProxyOptions, out proxyInfo))
                        {
                            try
                            {
                                pacServers = proxyInfo.proxy.Split(new char[] { ';' });
                            }
                            catch
                            {
                                pacServers = new string[0] { };
                            }
                        }
                    }
                }
                finally
                {
                    WinHttp.CloseHandle(sessionHandle);
                }
            }	
        }

        private void DiscoverPreferredSetting()
        {
            ICredentials c = CredentialCache.DefaultCredentials;
            if (this.UserName != "" && this.Password != "")
            {
                c = new NetworkCredential(this.UserName, this.Password);
            }

            if (proxyKey != null)
            {
                lastProxy = (string)proxyKey.GetValue("PreferredProxy");
            }
            WebProxy w = null;

            if (lastProxy != null)
            {
                w = new WebProxy(lastProxy, true, null, c);
            }
            connected = TestProxySetting(w);
            // When no proxy was saved, the first test was already the direct one, so it is not
            // repeated.
            if (!connected && w != null)
            {
                w = null;
                connected = TestProxySetting(null);
            }

            if (connected)
            {
                if(w != null)
                {
                    this.preferredSetting = ProxySettings.ProxyTypes.Last;
                    System.Net.WebRequest.DefaultWebProxy = w;
                }
                else if (proxyKey != null)
                {
                    this.preferredSetting = ProxySettings.ProxyTypes.None;
                    proxyKey.DeleteValue("PreferredProxy", false);
                }
            }
            else
            {
            //if we haven't established our last proxy server, go through the 
            //prioritized list of possible proxy servers until we find one that works:
            //	1. User-set manual proxy server
            //	2. Internet Explorer's Manual Proxy Server
            //	3. Automatic Proxy Server
            //	4. Pac file

                if (overrideProxy && this.manualProxyServer != null)
                {

                    // A malformed manual or IE address counts as a failed candidate instead of
                    // stopping discovery.
                    try
                    {
                        w = new WebProxy(this.manualProxyServer, true, null, c);
                        connected = TestProxySetting(w);
                    }
                    catch (UriFormatException)
                    {
                    }
                }

                if (connected)
                {
                    preferredSetting = ProxySettings.ProxyTypes.Manual;
                    System.Net.WebRequest.DefaultWebProxy = w;
                }
                else
                {
                    if (ieProxyServer != null)
                    {
                        try
                        {
                            w = new WebProxy(ieProxyServer, true, null, c);
                            connected = TestProxySetting(w);
                        }
                        catch (UriFormatException)
                        {
                        }
                    }

                    if (connected)
                    {
                        preferredSetting = ProxySettings.ProxyTypes.IE;
                        System.Net.WebRequest.DefaultWebProxy = w;
                    }
                    else
                    {
                        if (autoProxyServers != null)
                        {
                            // Candidates are tried in the order WinHTTP returned them; the first
                            // that connects wins.
                            for (int i = 0; i < autoProxyServers.Length; i++)
                            {
                                w = new WebProxy(autoProxyServers[i], true, null, c);
                                connected = TestProxySetting(w);
                                if (connected)
                                {
                                    prefAutoProxyServer = autoProxyServers[i];
                                    preferredSetting = ProxySettings.ProxyTypes.Auto;
                                    System.Net.WebRequest.DefaultWebProxy = w;
                                    break;
                                }
                            }
                        }
                        // PAC candidates are tried only if every earlier source failed.
                        if (!connected && pacServers != null)
                        {
                            for (int i = 0; i < pacServers.Length; i++)
                            {
                                w = new WebProxy(pacServers[i], true, null, c);
                                connected = TestProxySetting(w);
                                if (connected)
                                {
                                    preferredSetting = ProxySettings.ProxyTypes.Pac;
                                    System.Net.WebRequest.DefaultWebProxy = w;
                                    prefPacServer = pacServers[i];
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (connected)
            {
                // Logs the working proxy; w is null when the connection is direct.
                ServiceClient.LogError("Connection established.", application.LicenseDirectory, w);
            }

            // When nothing connected, preferredSetting keeps its earlier value (None at first), so
            // this either saves that earlier choice or removes the entry.
            if (this.Uri != null)
            {
                proxyKey.SetValue("PreferredProxy", this.Uri);
            }
            else
            {
                proxyKey.DeleteValue("PreferredProxy", false);
            }
        }

        /// <summary>
        /// Null means a direct connection. Any exception from the contact attempt counts as a
        /// failure.
        /// </summary>
        private bool TestProxySetting(WebProxy wp)
        {
            bool response = false;

            try 
            {
                response = ServiceClient.Contact(wp, StdTimeout, application.LicenseDirectory);

            }
            catch(Exception)
            {
            }

            return response;
        }
    }
}
