/*
 * Declares a GUID-tagged interface extending ILicensed that exposes proxy, version, support,
 * download, service client and form details, plus a two-value web service result code.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LorviVio.Licensing;

namespace LorviVio.ServiceClient
{
	[Guid("1DF41F3F-2BE2-471e-93FB-92044215674D")]
	public interface IDistributed : ILicensed
	{
		ProxySettings Proxy { get; }
		string Version { get; }
		string SupportEmail { get; }
		string DownloadDirectory { get; }
		ServiceClient ServiceMgr { get; }
		Form TopForm { get; }
	}

	/// <summary>
	/// Definitions of Web Service result codes.
	/// </summary>
	public enum WebServiceState
	{
		OK=0, 
		Fault=1
	}
}
