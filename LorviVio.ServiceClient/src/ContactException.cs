using System;

namespace LorviVio.ServiceClient
{

	/// <summary>
	/// An exception that is thrown when the Discovery CL cannot contact the server
	/// </summary>
	public class ContactException : Exception
	{

		private string msg;
		private ProxySettings ps;

		/// <summary>
		/// The ProxySettings that were used to attempt the contact
		/// </summary>
		public ProxySettings ProxySettings
		{
			get { return ps; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="proxySettings">The available ProxySettings</param>
		public ContactException(ProxySettings proxySettings)
		{
			// msg always ends in CRLF, so the proxy list starts on its own line.
			msg = "\r\n";
			ps = proxySettings;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="proxySettings">The available ProxySettings</param>
		/// <param name="message">Additional information that could be included in the error Message</param>
		public ContactException(ProxySettings proxySettings, string message) : this (proxySettings)
		{
			msg = message + "\r\n";
		}

		/// <summary>
		/// The exception Message including the available ProxySettings used
		/// </summary>
		public override string Message
		{
			get
			{
				string psStr = "Available proxy servers: ";

				// ps must not be null; building the message dereferences it.
				if (ps.ManualUri != "")
					psStr += "Manually Entered URL = " + ps.ManualUri + ", ";
				if (ps.IEProxyUri != null)
					psStr += "IE Proxy Server URL = " + ps.IEProxyUri + ", ";
				if (ps.AutoProxyUri != null)
					psStr += "Auto-Proxy Server URL = " + ps.AutoProxyUri + ", ";
				if (ps.PacProxyUri != null)
					psStr += "PAC Proxy Server URL = " + ps.PacProxyUri + ", ";

				// Each listed proxy adds a trailing ", ", so a comma means at least one was found;
				// the last separator is trimmed, e.g. "A = x, B = y, " becomes "A = x, B = y".
				if (psStr.Contains(","))
					psStr = psStr.Substring(0, psStr.LastIndexOf(", "));
				else 
					psStr = "No proxy servers available.";

				return
					"Could not connect to server" + (psStr.Contains(",") ? "" : " (directly or through a proxy)") + ". " + msg + psStr;	
			}
		}
		
	}
}
