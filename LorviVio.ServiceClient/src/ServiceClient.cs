/*
 * Client for the discovery and license web services, exposed to COM through its fixed Guid and
 * AutoDispatch interface. Static helpers build a fresh service proxy with a given timeout and
 * WebProxy, probe connectivity, stream downloads to disk and append failures to Contact.log under
 * a shared lock. Instance methods need an IDistributed application, set by the constructor or the
 * write-once property, and read its proxy settings, entity id, version and directories from it.
 * The update path runs CheckForUpdates, then Download, then launches the installer and exits the
 * application. Most instance methods log exceptions to the license directory and return a default
 * instead of throwing.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Net;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;
using System.Threading;

using LorviVio.ServiceClient.DiscoveryProxy;
using LorviVio.ServiceClient.LicenseProxy;
using LorviVio.Licensing;
using System.Xml;
using System.Web;

namespace LorviVio.ServiceClient
{
	[Guid("618f4790-0c38-473d-b3e3-63ceb27729e7")]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public sealed class ServiceClient
	{
		/// <summary>
		/// Shared by every caller; its short date pattern is fixed to month/day/year in the static
		/// constructor.
		/// </summary>
		private static DateTimeFormatInfo dateFormat;
		/// <summary>
		/// Static, so it holds the outcome of the most recent Contact call made from any instance
		/// or thread.
		/// </summary>
		private static string contactError;

		/// <summary>
		/// Must be set before any instance method runs, since they dereference it directly.
		/// </summary>
		IDistributed application;

		/// <summary>
		/// Turning off Expect100Continue process-wide makes requests send their body at once
		/// instead of waiting for a 100-continue reply. logSynch is created here, so it exists
		/// before any LogError call.
		/// </summary>
		static ServiceClient()
		{
			bypass = new string[] { @".*\.lorvivio\.com$" };
			ServicePointManager.Expect100Continue = false;

			dateFormat = new DateTimeFormatInfo();
			dateFormat.ShortDatePattern = "MM/dd/yyyy";

			logSynch = new object();
		}

		[ComVisible(false)]
		public static DateTimeFormatInfo DateFormat
		{
			get{ return dateFormat; }
		}
		
		/// <summary>
		/// Builds a new proxy on every call; the timeout and WebProxy apply only to that instance.
		/// </summary>
		[ComVisible(false)]
		public static DiscoveryProxy.DiscoveryProxy DiscoverySvc(int timeout, WebProxy wp)
		{
			DiscoveryProxy.DiscoveryProxy svc = new DiscoveryProxy.DiscoveryProxy();
			svc.Timeout = timeout;
			svc.Proxy = wp;
			return svc;
		}

		[ComVisible(false)]
		public static PlayerLicenseProxy LicenseSvc(int timeout, WebProxy wp)
		{
			PlayerLicenseProxy svc = new PlayerLicenseProxy();
			svc.Timeout = timeout;
			svc.Proxy = wp;
			return svc;
		}

 		/// <summary>
 		/// Uses the standard timeout held in the proxy settings.
 		/// </summary>
 		[ComVisible(false)]
		public static bool Contact(ProxySettings ps, string logDirectory)
		{
			return Contact(ps.Proxy, ps.StdTimeout, logDirectory);
		}

		[ComVisible(false)]
		public static bool Contact(ProxySettings ps, int timeout, string logDirectory)
		{
			return Contact(ps.Proxy, timeout, logDirectory);
		}

		/// <summary>
		/// Returns true only when the service's Contact call returns true. Any exception yields
		/// false and leaves a description in contactError.
		/// </summary>
		[ComVisible(false)]
		public static bool Contact(WebProxy wp, int timeout, string logDirectory)
		{
			DiscoveryProxy.DiscoveryProxy svc = DiscoverySvc(timeout, wp);

			bool ret = false;
			// Reset so a successful probe leaves it null and LogError writes nothing.
			contactError = null;
			ServicePointManager.Expect100Continue = false;

			try
			{
				ret = svc.Contact();
			}
			catch(WebException e)
			{
				HttpWebResponse response = null;
				// The innermost exception, whose message is appended after the switch.
				Exception inner = e.GetBaseException();
				switch(e.Status)
				{
					case WebExceptionStatus.ConnectFailure:
						contactError = "WebException (Connection Failure - Could not contact at transport level)";
						break;
					case WebExceptionStatus.ConnectionClosed:
						contactError = "WebException (Connection Closed)";
						break;
					case WebExceptionStatus.KeepAliveFailure:
						contactError = "WebException (Keep Alive Failure)";
						break;
					case WebExceptionStatus.MessageLengthLimitExceeded:
						contactError = "WebException (Message length limit exceeded)";
						break;
					case WebExceptionStatus.NameResolutionFailure:
						contactError = "WebException (Could not resolve host name)";
						break;
					case WebExceptionStatus.Pending:
						contactError = "WebException (Asynchronous request is pending)";
						break;
					case WebExceptionStatus.PipelineFailure:
						contactError = "WebException (Pipeline Failure)";
						break;
					// Reads the HTTP status code and description from the response attached to the
					// exception.
					case WebExceptionStatus.ProtocolError:
						contactError = "WebException (Protocol Error - ";
						response = (HttpWebResponse) e.Response;
						contactError = contactError + response.StatusCode + " " + response.StatusDescription + ")";
						break;
					case WebExceptionStatus.ProxyNameResolutionFailure:
						// Reports which proxy URI the WebProxy chose for the service URL.
						contactError = "WebException (Could not resolve proxy server, " + svc.Proxy.GetProxy(new Uri(svc.Url)).AbsoluteUri + ")";
						break;
					case WebExceptionStatus.ReceiveFailure:
						contactError = "WebException (Complete response not received)";
						break;
					case WebExceptionStatus.RequestCanceled:
						contactError = "WebException (Request aborted or unknown error)";
						break;
					case WebExceptionStatus.SendFailure:
						contactError = "WebException (Send failed)";
						break;
					case WebExceptionStatus.ServerProtocolViolation:
						contactError = "WebException (Server Protocol Violalation - ";
						response = (HttpWebResponse) e.Response;
						contactError = contactError + (response == null ? "" : response.StatusCode + " " + response.StatusDescription) + ")";
						break;
					case WebExceptionStatus.Success:
						contactError = "WebException (Success? - ";
						response = (HttpWebResponse) e.Response;
						contactError = contactError + response.StatusCode + " " + response.StatusDescription + ")";
						break;
					case WebExceptionStatus.Timeout:
						contactError = "WebException (Timeout)";
						break;
					case WebExceptionStatus.UnknownError:
						contactError = "WebException (Unknown Error)";
						break;
				}
				// A timeout, for example, gives "WebException (Timeout) - <message> (from <inner
				// message>)". For a status not listed above, contactError is still null here, so
				// the text starts with " - ".
				contactError = contactError + " - " + e.Message + (inner == null ? "" : " (from " + inner.Message + ")");

			}
			catch(Exception e)
			{
				contactError = e.Message;
			}
			finally
			{
				// Runs on success as well; a null contactError writes no log line.
				LogError(contactError, logDirectory, wp);
			}

			return ret;
		}

		/// <summary>
		/// Copies the response to the file in 64 KiB chunks and returns the total bytes written.
		/// File.Create replaces any existing file. Failures are rethrown with the URL, the file
		/// name and the original exception as inner.
		/// </summary>
		[ComVisible(false)]
		public static int DownloadFile(string url, string filename, ProxySettings ps)
		{
			int bytesWritten = 0;
			try
			{
				HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
				if (request != null)
				{
					// The request keeps its default proxy unless the settings supply one.
					if (ps != null && ps.Proxy != null)
						request.Proxy = ps.Proxy;
						
					using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
					{
						using (Stream responseStream = response.GetResponseStream())
						{
							using (Stream writeStream = File.Create(filename))
							{
								byte[] buffer = new byte[65536];
								int bytesRead;

								while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
								{
									writeStream.Write(buffer, 0, bytesRead);
									bytesWritten += bytesRead;
								}
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				throw new Exception("Error downloading '" + url + "' to '" + filename + "': " + e.Message, e);
			}

			return bytesWritten;
		}

		/// <summary>
		/// Hands the work to a DownloadDialog and returns what its Download reports.
		/// </summary>
		[ComVisible(false)]
		internal static int DownloadFileWithDialog(string url, string filename, ProxySettings ps)
		{
			DownloadDialog download = new DownloadDialog();
			return download.Download(url, filename, ps);
		}

		[ComVisible(false)]
		public static void LogError(string message, string logDirectory)
		{
			LogError(message, logDirectory, null);
		}

		/// <summary>
		/// Appends one line "date time: (proxy = address)message" to Contact.log in logDirectory;
		/// FileMode.Append creates the file if it is missing. A null message is ignored. The lock
		/// serializes writers inside this process.
		/// </summary>
		[ComVisible(false)]
		public static void LogError(string message, string logDirectory, WebProxy wp)
		{
			if (message != null)
			{
				lock(logSynch)
                {
					using(FileStream fs = File.Open(Path.Combine(logDirectory, @"Contact.log"), FileMode.Append, FileAccess.Write))
					{
						using(StreamWriter sw = new StreamWriter(fs))
						{
							sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + ": " + ((wp == null) ? "" : "(proxy = " + wp.Address + ")") + message);
						}
					}
                }
			}
		}

		/// <summary>Retrieves the application object that defines core application properties.</summary>
		public IDistributed Application
		{
			get { return application; }
			// Write-once: once the application is non-null, further assignments are ignored.
			set { if(application == null) application = value; }
		}

		public ServiceClient()
		{
		}

		public ServiceClient(IDistributed app)
		{
			this.application = app;
		}

		[ComVisible(false)]
		public void CheckForUpdates()
		{
			CheckForUpdates(true);
		}

		/// <summary>
		/// Only when connected and the service reports a newer version does it ask the user,
		/// download without a dialog, and run the result.
		/// </summary>
		[ComVisible(false)]
		public void CheckForUpdates(bool installForAllUsers)
		{
			if(application.Proxy.Connected)
			{
				// Appended to the msiexec command so the package installs per machine.
				string args = ((installForAllUsers) ? " ALLUSERS=1" : "");
				if(CheckForUpdates(this.application.EntityId, this.application.Version))
				{
					if(MessageBox.Show(string.Format("A new version of the {0} is available. Would you like to download and install this now?", application.Title), "Get New Version", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						try
						{
							string s = Download(application.EntityId, application.DownloadDirectory, true);
							string ext = Path.GetExtension(s);
							// Only .msi and .exe downloads can be launched; any other file is left
							// in the download directory.
							if(ext == ".msi" || ext == ".exe")
							{	
								MessageBox.Show(application.TopForm, string.Format("In order to install the update, the {0} will close.", application.Title));

								if(ext == ".msi")
								{
									// For example, /i "C:\dl\setup.msi" /qb TARGETDIR="<install
									// dir>"  ALLUSERS=1, giving a basic-UI install into the
									// current install directory.
									string swArgs = @"/i """ + s + @""" /qb TARGETDIR=""" + application.InstallDirectory + @""" " + args;
									Win32.CreateProcess(Environment.SystemDirectory + @"\msiexec.exe", swArgs, null);
								}
								else if(ext == ".exe")
								{
									Win32.CreateProcess(s, "", null);
								}

								// Exits after starting the installer so the running application
								// does not hold its files.
								System.Windows.Forms.Application.Exit();
							}
							else
							{
								MessageBox.Show(application.TopForm, string.Format("The update has been downloaded to {0} but cannot be run automatically. Please close the application and consult your user documentation on upgrading to the newest version.", s));
							}
						}
						catch(Exception e)
						{
							MessageBox.Show("Could not complete the software update: " + e.Message);
						}
					}
				}
			}
		}

		public bool CheckForUpdatesNoPrompt()
		{
			return CheckForUpdates(this.application.EntityId, this.application.Version);
		}

		/// <summary>
		/// Uses a fixed 10-second timeout. Any exception is logged and false is returned.
		/// </summary>
		public bool CheckForUpdates(Guid entityId, string version)
		{
			bool ret = false;
			try
			{
				if(application.Proxy.Connected)
				{
					ret = DiscoverySvc(10000, application.Proxy == null ? null : application.Proxy.Proxy).CheckForUpdates(entityId.ToString(), version);
				}
			}
			catch(Exception e)
			{
				LogError(e);
			}
			
			return ret;
		}

		/// <summary>
		/// Returns false without a call when no license is loaded, since the license's email
		/// identifies the user. It also returns false when disconnected or when the call fails.
		/// </summary>
		[ComVisible(false)]
		public bool DoesUserHaveLicense(Guid entityId)
		{
			bool ret = false;
			try
			{
				if(application.License != null)
				{
					if(application.Proxy.Connected)
					{
						// Falls back to a 21000 ms timeout and no WebProxy when the application
						// has no proxy settings.
						ret = LicenseSvc(application.Proxy == null ? 21000 : application.Proxy.StdTimeout, application.Proxy == null ? null : application.Proxy.Proxy).DoesUserHaveLicense(entityId.ToString(), application.License.Email);
					}
				}
			}
			catch(Exception e)
			{
				LogError(e);
			}

			return ret;
		}

		[ComVisible(false)]
		public string GetLicense(string email)
		{
			return GetLicense(this.application.EntityId, this.application.ShortName, email);
		}

		/// <summary>
		/// Asks the license service for this machine's license XML and saves it as
		/// "&lt;shortName&gt;.license.xml" in the license directory, returning that path. It
		/// returns null when nothing was received.
		/// </summary>
		[ComVisible(false)]
		public string GetLicense(Guid entityId, string shortName, string email)
		{
			string ret = null;
			string xml = null;
			try
			{
				// Service failures are only logged, leaving xml null so nothing is saved.
				try
				{
					if(application.Proxy.Connected)
					{
						xml = LicenseSvc(application.Proxy == null ? 21000 : application.Proxy.StdTimeout, application.Proxy == null ? null : application.Proxy.Proxy).GetModuleLicense(email, SystemIdentification.Id, entityId.ToString());
					}
				}
				catch(Exception e)
				{
					LogError(e);
				}

				if(!string.IsNullOrEmpty(xml))
				{
					XmlDocument licenseDoc=new XmlDocument();
					licenseDoc.LoadXml(xml);
					ret = Path.Combine(this.application.LicenseDirectory, shortName + ".license.xml");
					licenseDoc.Save(ret);
				}
			}
			catch
			{
				// If parsing or saving the XML fails, it asks the service to send the license
				// instead and still returns null.
				RequestLicense(entityId, email);
			}

			return ret;
		}

		/// <summary>
		/// Sends the drive letter and the driveless folder path with forward slashes. For example,
		/// "C:\Apps\Lic" gives "C" and "/Apps/Lic". Without a colon, IndexOf gives -1 and the whole
		/// path is kept.
		/// </summary>
		public void RequestLicense(Guid entityId, string email)
		{
			DirectoryInfo info = new DirectoryInfo(application.LicenseDirectory);

			try
			{
				if(application.Proxy.Connected)
				{
				    string dir = application.LicenseDirectory.Substring(application.LicenseDirectory.IndexOf(":")+1);
				    dir = dir.Replace("\\", "/");
					LicenseSvc(application.Proxy == null ? 21000 : application.Proxy.StdTimeout, application.Proxy == null ? null : application.Proxy.Proxy).SendModuleLicense(email, SystemIdentification.Id, entityId.ToString(), info.FullName.Substring(0,1), dir);

				}
			}
			catch(ArgumentException e)
			{
				LogError(e);
				// Rethrown with a message for the user, keeping the parameter name; other
				// exceptions are only logged.
				throw new ArgumentException("The application was blocked from sending your email address to our database server. This can happen when running personal firewalls or 'privacy tools' such as Norton Personal Firewall. This application uses your email address to identify you and issue proper license entitlements. Please consult the documentation for your privacy software on how to unblock an application.", e.ParamName);
			}
			catch(Exception e)
			{
				LogError(e);
			}
		}

		/// <summary>
		/// Returns SoftwareInfo.NullInfo when disconnected or after a logged failure. On success it
		/// builds the result from the "module" child of the reply's root element.
		/// </summary>
		public SoftwareInfo GetToolDetails(Guid entityId, string email)
		{
			SoftwareInfo info = SoftwareInfo.NullInfo;
			try
			{
				if(application.Proxy.Connected)
				{
					string xml = DiscoverySvc(application.Proxy == null ? 21000 : application.Proxy.StdTimeout, application.Proxy == null ? null : application.Proxy.Proxy).GetToolDetails(entityId.ToString(), email);
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xml);
					info = new SoftwareInfo(doc.DocumentElement["module"]);
				}
			}
			catch(ArgumentException e)
			{
				LogError(e);
				throw new ArgumentException("The application was blocked from sending your email address to our database server. This can happen when running personal firewalls or 'privacy tools' such as Norton Personal Firewall. This application uses your email address to identify you and issue proper license entitlements. Please consult the documentation for your privacy software on how to unblock an application.", e.ParamName);
			}
			catch(Exception e)
			{
				LogError(e);
			}

			return info;
		}

		public string Download(bool useDialog)
		{
			return Download(application.EntityId, application.DownloadDirectory, useDialog);
		}

		public string Download(Guid entityId, string downloadDirectory, bool useDialog)
		{
			string url = null;
			try
			{
				if(application.Proxy.Connected)
				{
					url = DiscoverySvc(application.Proxy == null ? 21000 : application.Proxy.StdTimeout, application.Proxy == null ? null : application.Proxy.Proxy).GetTool(entityId.ToString());
				}
			}
			catch(Exception e)
			{
				LogError(e);
			}

			string download = null;
			if(url != null)
			{
				download = Path.Combine(downloadDirectory, url.Substring(url.LastIndexOf("/")+1));
				if(useDialog)
				{
					DownloadFileWithDialog(url, download, application.Proxy);
				}
				else
				{
					DownloadFile(url, download, application.Proxy);
				}
			}
			else
			{
				// Also reached when disconnected or when the lookup failed and was logged.
				throw new Exception("Could not find URL.");
			}

			return download;
		}

		public void Register(string registrationUrl)
		{
			Register(registrationUrl, null);
		}

		/// <summary>
		/// Opens a browser on the registration URL with a query string of software and machine
		/// identification. Free-text values are URL-encoded; ids, version, memory and drive letter
		/// are inserted as-is.
		/// </summary>
		public void Register(string registrationUrl, string toolName)
		{
		   DirectoryInfo info=new DirectoryInfo(this.application.LicenseDirectory);
		   string driveLetter=info.FullName.Substring(0, 1);
      
			string dir = this.application.LicenseDirectory.Substring(this.application.LicenseDirectory.IndexOf(":")+1);
			dir = dir.Replace("\\", "/");

	      Win32.LaunchIE(registrationUrl + @"?sid=" + SoftwareIdentification.Id 
				+ @"&ver=" + application.Version 
				+ ((toolName == null) ? "" : @"&tool=" + HttpUtility.UrlEncode(toolName)) 
				+ @"&mac=" + SystemIdentification.Id 
				+ @"&os=" + HttpUtility.UrlEncode(SystemIdentification.OperatingSystem.Name) 
				+ @"&sp=" + HttpUtility.UrlEncode(SystemIdentification.OperatingSystem.ServicePack) 
				+ @"&ie=" + SystemIdentification.IEVersion
				+ @"&mem=" + SystemIdentification.Memory
				+ @"&proc=" + HttpUtility.UrlEncode(SystemIdentification.Processor.Trim())
				+ @"&drv=" + driveLetter 
				+ @"&folder=" + HttpUtility.UrlEncode(dir));
		}

		/// <summary>
		/// Passes the application's ProxySettings, so the overload taking ProxySettings and a
		/// timeout handles it, and failures are logged in the license directory.
		/// </summary>
		public bool Contact(int timeout)
		{
			return Contact(application.Proxy, timeout, application.LicenseDirectory);
		}

		/// <summary>
		/// Writes only the exception message, with the application's WebProxy address when there is
		/// one.
		/// </summary>
		private void LogError(Exception ex)
		{
			LogError(ex.Message, application.LicenseDirectory, application.Proxy == null ? null : application.Proxy.Proxy);
		}
       
		/// <summary>
		/// Holds one regular expression for host names ending in lorvivio.com, assigned in the
		/// static constructor.
		/// </summary>
		static string[] bypass;
		/// <summary>
		/// The lock shared by every LogError call in the process.
		/// </summary>
		static object logSynch;
	}
}
