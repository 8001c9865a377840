/*
 * Reads the current user's proxy configuration through WinHttp when an instance is constructed. It
 * reports three sources separately: the manual setting, the auto-detect (WPAD) result and the PAC
 * script result, each with its own proxy, bypass list and Win32 error code. UseWinHttp first reads
 * the per-user settings, then opens a no-proxy session and resolves a fixed URL once per enabled
 * automatic method. The order matters, because the second stage runs only when autoDetect or
 * pacUrl was filled by the first.
 */
using System;
using System.Runtime.InteropServices;

namespace LorviVio
{
    public class HttpProxySettings
    {
        private string manualProxyUrl; //Proxy set explicitly
        private string wpadProxyUrl; //Proxy set through auto-detect
        private string autoConfigProxyUrl; //Proxy set through PAC
        /// <summary>
        /// The bypass lists stay null until the matching lookup succeeds; the getters below turn
        /// null into an empty string.
        /// </summary>
        private string manualBypassList;
        private string wpadBypassList;
        private string autoConfigBypassList;
        private string pacUrl;
        private bool autoDetect;
        /// <summary>
        /// Each error field stays 0 unless its lookup failed, in which case it holds that call's
        /// GetLastWin32Error value.
        /// </summary>
        private int manualError = 0;
        private int wpadError = 0;
        private int autoConfigError = 0;

        //This property fetches the URL from manualProxyUrl, which will either be a straight URL or contain Server and Port info
        //The entire result set should never be returned as such.
        public string DefaultUri
        {
            get
            {
                // Stays null when manualProxyUrl is null, because the IndexOf call below then
                // throws into the empty catch.
                string retVal = null;
                try
                {
                    if (manualProxyUrl.IndexOf("http=") != -1)
                    {
                        int startIndex = manualProxyUrl.IndexOf("http=");
                        int endIndex = manualProxyUrl.IndexOf(";", startIndex);
                        // No ";" after the entry means it is the last one in the list, so the
                        // substring runs to the end of the string.
                        if (endIndex == -1)
                        {
                            endIndex = manualProxyUrl.Length;
                        }
                        retVal = manualProxyUrl.Substring(startIndex, endIndex - startIndex).Replace("=", "://");
                    }
                    else {
                        // A value without "http=", such as "host:port", is returned unchanged.
                        retVal = manualProxyUrl;
                    }
                }
                catch (NullReferenceException nre)
                {
                    //Expected when HTTP_PROXY is blank
                }
                return retVal;
            }
        }

        public string AutoDetectUri
        {
            get { return wpadProxyUrl; }
        }

        public string AutoConfigUri
        {
            get { return autoConfigProxyUrl; }
        }

        public bool AutoDetectSetting
        {
            get { return autoDetect; }
        }

        public string DefaultBypassList
        {
            get
            {
                // Callers get "" rather than null when nothing was read.
                if (manualBypassList != null)
                {
                    return manualBypassList;
                }
                else
                {
                    return "";
                }
            }
        }

        public string AutoDetectBypassList
        {
            get
            {
                if (wpadBypassList != null)
                {
                    return wpadBypassList;
                }
                else
                {
                    return "";
                }
            }
        }

        public string AutoConfigBypassList
        {
            get
            {
                if (autoConfigBypassList != null)
                {
                    return autoConfigBypassList;
                }
                else
                {
                    return "";
                }
            }
        }

        public string PacUrl
        {
            get { return pacUrl; }
        }

        public int DefaultError
        {
            get { return manualError; }
        }

        public int AutoDetectError
        {
            get { return wpadError; }
        }

        public int AutoConfigError
        {
            get { return autoConfigError; }
        }

		public HttpProxySettings()
		{
			// The agent name is passed to WinHttp.Open as the session's user agent.
			UseWinHttp("LorviVio Contact Diagnostics");
		}

        private void UseWinHttp(string agentName)
        {
            //Get manually set proxy (if any)
            WinHttp.CURRENT_USER_IE_PROXY_CONFIG proxyInfo = new WinHttp.CURRENT_USER_IE_PROXY_CONFIG();
            // On failure autoDetect stays false and pacUrl stays null, so both automatic lookups
            // below are skipped.
            if (WinHttp.GetIEProxyConfigForCurrentUser(ref proxyInfo))
            {
                autoDetect = proxyInfo.autoDetect;
                manualProxyUrl = proxyInfo.proxy;
                manualBypassList = proxyInfo.proxyBypass;
                pacUrl = proxyInfo.autoConfigUrl;
            }
            else
            {
                manualError = Marshal.GetLastWin32Error();
            }

            //Get autodetect/PAC info
            uint hConnect = 0;
            // If the session cannot be opened, both automatic lookups are skipped and no error
            // code is recorded for them.
            uint hSession = WinHttp.Open(agentName, WinHttp.ACCESS_TYPE_NO_PROXY, null, null, 0);
            if (hSession != 0)
            {

                WinHttp.AUTOPROXY_OPTIONS options = new WinHttp.AUTOPROXY_OPTIONS();
                WinHttp.PROXY_INFO proxy = new WinHttp.PROXY_INFO();

                if (autoDetect)
                {
                    options.pReserved = IntPtr.Zero;
                    options.nReserved = 0;
                    options.autoLogonIfChallenged = true;
                    options.flags = WinHttp.WINHTTP_AUTOPROXY_AUTO_DETECT;
                    options.autoDetectFlags = WinHttp.WINHTTP_AUTO_DETECT_TYPE_DHCP | WinHttp.WINHTTP_AUTO_DETECT_TYPE_DNS_A; //Both are used if available
                    options.autoConfigUrl = null;
                    try
                    {
                        // The URL is only the target whose proxy is resolved. On success the
                        // returned proxy and bypass strings are stored as the WPAD result.
                        if (WinHttp.GetProxyForUrl(hSession, "http://www.proxycheck.example/index.aspx", ref options, out proxy))
                        {
                            wpadProxyUrl = proxy.proxy;
                            wpadBypassList = proxy.proxyBypass;
                        }
                        else
                        {
                            wpadError = Marshal.GetLastWin32Error();
                        }
                    }
                    catch (Exception ex)
                    {
                        //We tried.
                    }
                }

                // Runs whether or not auto-detect ran. It reuses the same options struct, so every
                // field is set again.
                if (pacUrl != null)
                {
                    options.pReserved = IntPtr.Zero;
                    options.nReserved = 0;
                    options.autoLogonIfChallenged = true;
                    options.flags = WinHttp.WINHTTP_AUTOPROXY_CONFIG_URL;
                    // Clears the DHCP/DNS flags left over from the auto-detect step, so only the
                    // config URL is used.
                    options.autoDetectFlags = 0;
                    options.autoConfigUrl = pacUrl;
                    try
                    {
                        if (WinHttp.GetProxyForUrl(hSession, "http://www.proxycheck.example/index.aspx", ref options, out proxy))
                        {
                            autoConfigProxyUrl = proxy.proxy;
                            autoConfigBypassList = proxy.proxyBypass;
                        }
                        else
                        {
                            autoConfigError = Marshal.GetLastWin32Error();
                            try
                            {
                                if (pacUrl.IndexOf("/", pacUrl.LastIndexOf(":") + 1) == -1 || pacUrl.IndexOf("/", pacUrl.LastIndexOf(":") + 1) == pacUrl.Length - 1)
                                {
                                    autoConfigProxyUrl = pacUrl;
                                }
                            }
                            catch (IndexOutOfRangeException ioore)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        //We tried.
                    }
                }
            }

            if (hConnect != 0)
            {
                WinHttp.CloseHandle(hConnect);
            }

            // The session is closed only after both lookups have used it.
            if (hSession != 0)
            {
                WinHttp.CloseHandle(hSession);
            }
        }
    }

}
