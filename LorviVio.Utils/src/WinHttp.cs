/*
 * Declares P/Invoke entry points into winhttp.dll that read the current user's proxy settings and
 * resolve the proxy for a URL, along with the structures and flag values they pass. A caller opens
 * a session with Open, passes that handle and AUTOPROXY_OPTIONS to GetProxyForUrl, and releases
 * the handle with CloseHandle. GetIEProxyConfigForCurrentUser needs no session.
 */
using System;
using System.Runtime.InteropServices;

namespace LorviVio
{
    /// <summary>
    /// winhttp.dll: the current user's Internet Explorer proxy settings and automatic proxy
    /// discovery (WPAD and PAC scripts). Every call sets the last Win32 error on failure.
    /// </summary>
    public class WinHttp
    {
        /// <summary>
        /// Passed to Open as the access type so the session used for detection connects directly.
        /// GetProxyForUrl also puts this value in PROXY_INFO.accessType when a URL needs no proxy.
        /// </summary>
        public const int ACCESS_TYPE_NO_PROXY = 1;
        /// <summary>
        /// Bits for AUTOPROXY_OPTIONS.flags that may be combined: auto-detect finds a PAC script
        /// through WPAD, and config URL loads the script named in autoConfigUrl.
        /// </summary>
        public const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
        public const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;
        /// <summary>
        /// Bits for autoDetectFlags, which are read only when flags includes
        /// WINHTTP_AUTOPROXY_AUTO_DETECT.
        /// </summary>
        public const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
        public const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CURRENT_USER_IE_PROXY_CONFIG
        {
            public bool autoDetect;
            public string autoConfigUrl;
            public string proxy;
            public string proxyBypass;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AUTOPROXY_OPTIONS
        {
            public int flags;
            public int autoDetectFlags;
            public string autoConfigUrl;
            public IntPtr pReserved;
            public int nReserved;
            public bool autoLogonIfChallenged;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PROXY_INFO
        {
            public int accessType;
            public string proxy;
            public string proxyBypass;
        }

        [DllImport("winhttp.dll", EntryPoint = "WinHttpOpen", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint Open(string userAgent, int accessType, string proxyName, string proxyBypass, int flags);

        [DllImport("winhttp.dll", EntryPoint = "WinHttpGetIEProxyConfigForCurrentUser", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetIEProxyConfigForCurrentUser(ref CURRENT_USER_IE_PROXY_CONFIG config);

        [DllImport("winhttp.dll", EntryPoint = "WinHttpGetProxyForUrl", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetProxyForUrl(uint session, string url, ref AUTOPROXY_OPTIONS options, out PROXY_INFO proxyInfo);

        [DllImport("winhttp.dll", EntryPoint = "WinHttpCloseHandle", SetLastError = true)]
        public static extern bool CloseHandle(uint handle);
    }
}
