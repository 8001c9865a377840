/*
 * Keeps a static catalog of content modules installed under the application's root content
 * directory. The catalog is a list plus a short-name lookup, rebuilt by ScanInstalled and Add from
 * each module folder's properties XML and updated by Install and Remove after they run msiexec or
 * a setup exe and poll until it exits. A Content can also be built from an entry in the discovery
 * service's module list or from a SoftwareInfo. A per-user registry key, with one subkey per
 * module id, holds install registration and recent load times. Licenses are found in license
 * files, searched for more widely, or fetched from the service. Making a module active marks it as
 * preloaded, which shortens its reported load time and stops further load times being recorded.
 */
#region Using directives

using LorviVio.Common;
using LorviVio.Licensing;
using LorviVio.ServiceClient;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

#endregion

namespace LorviVio.Player
{
	internal sealed class Content
	{
		/// <summary>
		/// Shared by all instances: every instance constructor sets its short date pattern to
		/// month/day/year, and the XML constructors parse dates with it.
		/// </summary>
		private static DateTimeFormatInfo dateFmt;
		/// <summary>
		/// Rebuilt by ScanInstalled; Add appends even when the short name repeats, while Install
		/// replaces the entry with the same short name.
		/// </summary>
		private static List<Content> installedContent;
		private static Content activeContent;
		/// <summary>
		/// Keys are id strings of modules that have ever been made active; only the keys are read.
		/// </summary>
		private static Hashtable preloaded;
		/// <summary>
		/// Short name to Content; Add keeps the first entry for a repeated short name, while
		/// Install overwrites it.
		/// </summary>
		private static Dictionary<string,Content> contentLookup;
		/// <summary>
		/// Subkeys are named by module id and hold title, shortName and the comma-separated
		/// LoadTimes list.
		/// </summary>
		private static RegistryKey contentModulesKey;

		private IContentManager application;
		private Guid id;
		private bool licensed;
		private bool demo;
		private DateTime releaseDate;
		private DateTime licenseAcquired;
		private DateTime licenseExpires;
		private string title;
		private string shortName;
		private string description;
		private string region;
		private string startPage;
		private string category;
		private string workingDirectory;
		private string version;
		private string alias;
		private string helpFile;
		private string installDirectory;
		private UIMode mode;
		private Icon icon;
		private ClientLicense license;

		static Content()
		{
			dateFmt = new DateTimeFormatInfo();
			installedContent = new List<Content>();
			preloaded = new Hashtable(5);
			contentLookup = new Dictionary<string,Content>();
			// CreateSubKey opens the key when it already exists, so this both creates and reuses
			// the per-user root.
			contentModulesKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\LorviVio\Player\Content Modules");
		}

		public static DateTimeFormatInfo DateFormat { get{ return dateFmt; } }
		public static List<Content> InstalledContent { get { return installedContent; } }

		public static Content ActiveContent
		{
			get { return activeContent; }
			// Records the id in preloaded only once; setting null leaves earlier entries in place.
			set
			{
				activeContent = value;

				if(activeContent != null && !preloaded.ContainsKey(activeContent.id.ToString()))
					preloaded.Add(activeContent.id.ToString(), "");
			}
		}

		public string Title { get { return title; } set { title = value; } }
		public string ShortName { get { return shortName; } set { shortName = value; } }
		public DateTime ReleaseDate { get { return releaseDate; } set { releaseDate = value; } }
		/// <summary>
		/// A loaded license's demo flag wins over the one parsed from module XML or a SoftwareInfo.
		/// </summary>
		public bool IsDemoLicense { get{ return (license!=null) ? license.Demo : this.demo; } }
		public string Version { get { return version; } set { version = value; } }
		public string Description { get { return description; } set { description = value; } }
		public string Category { get { return category; } set { category = value; } }
		public string Region { get { return region; } set { region = value; } }
		public string StartPage { get { return startPage; } set { startPage = value; } }
		public string WorkingDirectory { get { return workingDirectory; } set { workingDirectory = value; } }
		public ClientLicense License { get { return license; } set { license = value; } }
		public Guid Id { get { return id; } set { id = value; } }
		public UIMode ViewMode { get { return mode; } }
		public string ApplicationAlias { get { return alias; } }
		public string HelpFile { get { return helpFile; } }
		public Icon ApplicationIcon { get { return icon; } }

		/// <summary>
		/// Averages the stored load times with integer division and divides by four for a preloaded
		/// module; with no subkey or no LoadTimes value it returns zero.
		/// </summary>
		public TimeSpan LoadTime
		{
			get
			{
				TimeSpan average = new TimeSpan(0, 0, 0);
				RegistryKey modKey = contentModulesKey.OpenSubKey(id.ToString());
				if(modKey != null)
				{
					string[] times = modKey.GetValue("LoadTimes") == null ? new string[0] : modKey.GetValue("LoadTimes").ToString().Split(new char[] { ',' });
					modKey.Close();

					if(times.Length > 0)
					{
						int total = 0;
						foreach(string t in times)
							total += Convert.ToInt32(t);

						// For "10,20,31" the total is 61 and 61 / 3 gives 20 seconds, or 20 / 4 =
						// 5 seconds when preloaded.
						int seconds = total / times.Length;
						if(preloaded.ContainsKey(id.ToString()))
							average = new TimeSpan(0, 0, seconds / 4);
						else
							average = new TimeSpan(0, 0, seconds);
					}
				}

				return average;
			}
			// Recording is skipped for preloaded modules, so only cold loads feed the average.
			set
			{
				if(!preloaded.ContainsKey(id.ToString()))
				{
					RegistryKey modKey = contentModulesKey.OpenSubKey(id.ToString(), true);
					if(modKey == null)
						modKey = contentModulesKey.CreateSubKey(id.ToString());

					string times = modKey.GetValue("LoadTimes") == null ? "" : modKey.GetValue("LoadTimes").ToString();
					// When the list already has more than 10 entries, the oldest is dropped before
					// appending, so it settles at 11 entries.
					if(times.Split(new char[] { ',' }).Length > 10)
						times = times.Substring(times.IndexOf(",") + 1);

					// Adding 0.5 before Convert.ToInt32 pushes values up, so 12.3 seconds becomes
					// 12.8 and is stored as 13.
					times = times + (times.Length > 0 ? "," : "") + Convert.ToInt32(value.TotalSeconds + 0.5).ToString();
					modKey.SetValue("LoadTimes", times);
					modKey.Close();
				}
			}
		}

		/// <summary>
		/// A loaded license's validity wins; otherwise the flag parsed from expiry or a
		/// SoftwareInfo is used.
		/// </summary>
		public bool Licensed { get { return (license != null) ? license.Valid : licensed; } }
		/// <summary>
		/// Recomputed from the root and short name, not taken from the installDirectory field that
		/// the constructors set and Remove uses.
		/// </summary>
		public string InstallDirectory { get { return Path.Combine(application.RootContentDirectory, shortName); } }

		public static bool IsModuleInstalled(string titleOrShortName)
		{
			bool exists = false;
			foreach(Content c in Content.installedContent)
			{
				// Exact, case-sensitive match against either the title or the short name.
				if(c.Title == titleOrShortName || c.ShortName == titleOrShortName)
				{
					exists = true;
					break;
				}
			}

			return exists;
		}

		public static Content LookupContent(string shortName)
		{
			return (!contentLookup.ContainsKey(shortName)) ? null : contentLookup[shortName];
		}

		/// <summary>
		/// Any failure fetching the list is swallowed, so a service error and an unknown short name
		/// both return null.
		/// </summary>
		public static Content GetDetails(IContentManager app, string shortName, ClientLicense l)
		{
			Content c = null;
			XmlDocument allTools = null;

			try { allTools = GetAllTools(app); }
			catch(Exception) { }

			if(allTools != null && allTools.InnerXml != "")
			{
				// Selects the module element whose shortName child equals the given text.
				XmlNode module = allTools.SelectSingleNode("modules/module[shortName = '" + shortName + "']");
				if(module != null)
					c = new Content(app, module);
			}

			return c;
		}

		/// <summary>
		/// Calls the discovery service once and retries once on WebException; an error thrown by
		/// the retry leaves this method as it is, because sibling catch clauses do not handle it.
		/// </summary>
		public static XmlDocument GetAllTools(IDistributed app)
		{
			XmlDocument d = new XmlDocument();
			string detailsList = "";

			try
			{
				detailsList = ServiceClient.ServiceClient.DiscoverySvc(app.Proxy.StdTimeout, app.Proxy.Proxy).GetAllTools(app.License.Email, app.License.Mac);
				if(detailsList != null)
					d.LoadXml(detailsList);
				else
					throw new Exception("No data returned from web service.");
			}
			catch(WebException)
			{
				detailsList = ServiceClient.ServiceClient.DiscoverySvc(app.Proxy.StdTimeout, app.Proxy.Proxy).GetAllTools(app.License.Email, app.License.Mac);
				if(detailsList != null)
					d.LoadXml(detailsList);
				else
					throw new Exception("No data returned from web service.");
			}
			catch(ArgumentException ae)
			{
				// Rewraps the argument error with an explanation about the email address, keeping
				// the original parameter name and inner exception.
				throw new ArgumentException("The LorviVio Player was blocked from sending your email address to our database server. This can happen when running personal firewalls or 'privacy tools' such as Norton Personal Firewall. The LorviVio Player uses your email address to identify you and issue proper entitlements for content modules. If you do not let the LorviVio Player use your email address, it cannot display or install available Content Modules.", ae.ParamName, ae);
			}
			catch(Exception e)
			{
				// Also reached when the first call returns null, because that throw happens inside
				// the try.
				throw new ContactException(app.Proxy, "Could not retrieve the list of available Content Modules: " + e.Message);
			}

			return d;
		}

		/// <summary>
		/// Returns false without downloading when the module is not in the service's list.
		/// </summary>
		public static bool Install(IContentManager app, string shortName, ClientLicense l)
		{
			bool success = false;
			Content c = GetDetails(app, shortName, l);
			if(c != null)
				success = Content.Install(app, c.Id, c.Title, c.ShortName);

			return success;
		}

		/// <summary>
		/// Download throws when the service has no URL, so this overload never installs from a null
		/// file name.
		/// </summary>
		public static bool Install(IContentManager app, Guid modId, string modTitle, string modShortName)
		{
			return Install(app, Content.Download(app, modId), modId, modTitle, modShortName);
		}

		/// <summary>
		/// Runs the installer, waits for it to finish, asks the service for a license, then treats
		/// the module as installed only if its properties file exists.
		/// </summary>
		public static bool Install(IContentManager app, string filename, Guid modId, string modTitle, string modShortName)
		{
			bool success = false;

			// Any null argument returns false and does nothing.
			if(filename != null && modTitle != null && modShortName != null)
			{				
				RegistryKey installKey;
				try
				{
					// Registry errors are ignored so that registration does not block
					// installation.
					installKey = Content.contentModulesKey.CreateSubKey(modId.ToString());
					installKey.SetValue("title", modTitle);
					installKey.SetValue("shortName", modShortName);
					installKey.Close();
				}
				catch (Exception) { }

				string contentOutput = Path.Combine(app.RootContentDirectory, modShortName);
				if(!Directory.Exists(contentOutput))
					Directory.CreateDirectory(contentOutput);

				// Set up and run installer
				uint processId = 0;
				// The extension check is case-sensitive, so ".EXE" goes down the msiexec path.
				if(Path.GetExtension(filename) == ".exe")
				{
					// The text after /v is quoted as one argument with its inner quotes
					// backslash-escaped, carrying quiet mode, a verbose log in the module folder
					// and CMDIR set to the root directory.
					processId = Win32.CreateProcess(filename, 
						"/s " +
						"/v\"" +
						"/qn " +
						"/l*vx \\\"" + contentOutput + "\\\\" + modShortName + ".log\\\" " + 
						"ALLUSERS=1 " +
						"CMDIR=\\\"" + app.RootContentDirectory + "\"\"", null);
				}
				else
				{
					processId = Win32.CreateProcess(Environment.SystemDirectory + "\\msiexec.exe", 
						"/i \"" + filename + "\" " +
						"/qn " +
						"/log \"" + Path.Combine(contentOutput, "install.log") + "\" " + 
						"TARGETDIR=\"" + contentOutput + "\" " + 
						"ALLUSERS=1" , null);
				}
	
				// A zero process id means the launch failed and leads to the exception below;
				// otherwise the loop polls each second while pumping UI messages so the window
				// stays responsive.
				if(processId != 0)
				{
					while(Content.IsProcessRunning((int)processId))
					{
						Thread.Sleep(1000);
						Application.DoEvents();
					}

					Thread.Sleep(1000);
					
					try
					{
						// A license failure is only shown to the user and does not change the
						// result.
						ServiceClient.ServiceClient c = new ServiceClient.ServiceClient(app);
						c.GetLicense(modId, modShortName, app.License.Email);
					}
					catch(Exception e) { MessageBox.Show(e.Message); }

					// The installer's exit is not checked; success rests solely on this file being
					// present.
					string propertiesFilename = Path.Combine(contentOutput, "properties." + modShortName + ".xml");
					if(File.Exists(propertiesFilename))
					{
						Content obj = new Content(app, propertiesFilename, modShortName);								
						// List.Remove uses Equals, which compares ids, so the old entry for this
						// short name is dropped before the new one is added.
						if(contentLookup.ContainsKey(obj.ShortName))
							Content.InstalledContent.Remove(contentLookup[obj.ShortName]);
						Content.InstalledContent.Add(obj);
						contentLookup[obj.ShortName] = obj;

						success = true;
					}
				}
				else
					throw new Exception(modTitle + " could not be installed. An error occurred trying to launch " + filename);
			}

			return success;
		}

		/// <summary>
		/// GetProcessById throws ArgumentException when no process has that id, which is read as
		/// not running.
		/// </summary>
		private static bool IsProcessRunning(int processId)
		{
			bool isRunning = false;
			try
			{
				Process p = Process.GetProcessById(processId);
				isRunning = !p.HasExited;
			}
			catch(ArgumentException) {}

			return isRunning;
		}

		/// <summary>
		/// Moves XML*.xml files from the install directory's old data model folder into the root
		/// content directory's DataModel folder, skipping the move when both paths are equal
		/// ignoring case.
		/// </summary>
		private static void MoveDataModels(IContentManager app)
		{
			string oldDir = Path.Combine(app.InstallDirectory, @"Content Modules\DataModel");
			string newDir = Path.Combine(app.RootContentDirectory, "DataModel");

			if(Directory.Exists(oldDir) && CaseInsensitiveComparer.Default.Compare(oldDir, newDir) != 0)
			{
				string[] fnames = Directory.GetFiles(oldDir, "XML*.xml");
				foreach(string f in fnames)
					File.Move(f, Path.Combine(newDir, Path.GetFileName(f)));
			}

			Directory.Delete(oldDir);
		}

		/// <summary>
		/// Asks the service for the module's URL and saves the file under the download directory,
		/// using the text after the last '/' as the file name.
		/// </summary>
		public static string Download(IContentManager app, Guid id)
		{
			string filename = null;
			string url = null;
			
			url = ServiceClient.ServiceClient.DiscoverySvc(app.Proxy.StdTimeout, app.Proxy.Proxy).GetTool(id.ToString());
			if(url != null)
			{
				// A URL ending "/mods/abc.msi" yields DownloadDirectory\abc.msi.
				filename = Path.Combine(app.DownloadDirectory, url.Substring(url.LastIndexOf(@"/")+1));
				// A name such as "..\a.msi", or a rooted name that Path.Combine would take as is,
				// resolves outside the folder and is rejected before downloading.
				if(!IsInsideDirectory(app.DownloadDirectory, filename))
					throw new Exception("Invalid file name in download URL for module with id, " + id.ToString());

				ServiceClient.ServiceClient.DownloadFile(url, filename, app.Proxy);
			}
			else
			{
				throw new Exception("Could not find URL for module with id, " + id.ToString());
			}

			return filename;
		}

		private static bool IsInsideDirectory(string directory, string path)
		{
			// The trimmed directory plus one separator stops a sibling such as "dl2" matching base
			// "dl"; an empty directory means the current one, and the comparison ignores case.
			string baseDir = Path.GetFullPath(directory.Length == 0 ? "." : directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Clears the catalog first, so when the app is unlicensed and updates are requested it
		/// stays empty.
		/// </summary>
		public static void ScanInstalled(IContentManager app, bool checkForUpdates)
		{
			installedContent.Clear();
			contentLookup.Clear();

			try
			{
				if(app.Licensed || !checkForUpdates)
				{
					string[] directories = Directory.GetDirectories(app.RootContentDirectory);
					
					int len = directories.Length;
					for(int i=0; i<len; i++)
					{
						// Relies on each returned path being the root followed by one separator,
						// so the rest is the folder name.
						string modShortName = directories[i].Substring(app.RootContentDirectory.Length+1);
						if(modShortName != "temp" && modShortName != "DataModel")
							Add(app, modShortName, checkForUpdates);

						// With 3 folders, progress goes 33, 66, 100; the finally resets it to 0.
						app.UpdateProgress((i+1)*100/len);
					}
				}
			}
			catch(Exception e)
			{
				ErrorDialog d = new ErrorDialog(app, "An error occured gathering content module information", e);
				d.ShowDialog(app.TopForm);
			}
			finally { app.UpdateProgress(0); }
		}

		/// <summary>
		/// Returns null when the folder has no properties file; an exception from the constructor
		/// propagates, and ScanInstalled's catch then ends the whole scan.
		/// </summary>
		public static Content Add(IContentManager app, string shortName, bool checkForUpdates)
		{
			Content c = null;

			string propertiesFilename = Path.Combine(Path.Combine(app.RootContentDirectory, shortName), "properties." + shortName + ".xml");
			if(File.Exists(propertiesFilename))
			{
				c = new Content(app, propertiesFilename, shortName);
				Content.InstalledContent.Add(c);
				if(!contentLookup.ContainsKey(c.ShortName))
					contentLookup.Add(c.ShortName, c);

				try
				{
					// Only unexpired licensed modules are checked for updates, and update errors
					// are swallowed.
					if(c.License != null && c.License.ErrorCode != ClientLicense.ErrorCodes.Expired)
					{
						if(checkForUpdates)
							c.Update();
					}
				}
				catch(Exception) { }
			}

			return c;
		}

		/// <summary>
		/// Compares id strings ignoring case and returns the first match, or null.
		/// </summary>
		public static Content GetInstalled(Guid id)
		{
			Content retval = null;
			foreach(Content c in installedContent)
			{
				if(CaseInsensitiveComparer.Default.Compare(c.Id.ToString(), id.ToString()) == 0)
				{
					retval = c;
					break;
				}
			}
			return retval;
		}

		public override string ToString()
		{
			return title;
		}

		/// <summary>
		/// Identity is the module id, which is what List.Remove relies on in Install and Remove.
		/// </summary>
		public override bool Equals(object obj)
		{
			return (obj != null && obj is Content) ? ((Content)obj).id == id : false;
		}

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		/// <summary>
		/// Looks first for &lt;shortName&gt;.license.xml, then for any file in the license
		/// directory whose name contains the short name and "license", then for the same pattern in
		/// the application install directory, and finally asks the service.
		/// </summary>
		private void ReadLicense()
		{
			string licenseFile = Path.Combine(application.LicenseDirectory, shortName + ".license.xml");
			license = null;

			XmlDocument d = new XmlDocument();

			// Check for license file of module
			if(File.Exists(licenseFile))
			{
				d.Load(licenseFile);
				ClientLicense cl = new ClientLicense(application.SignatureAuthority, id, d.OuterXml);
				if(cl != null && cl.Valid)
					license = cl;
			}

			// No valid license - look elsewhere
			if(license == null)
			{
				ClientLicense snatch = null;
				// The first valid file found is moved onto the expected name, replacing any
				// existing file there, so the next read finds it directly.
				foreach(string f in Directory.GetFiles(application.LicenseDirectory, "*" + this.shortName + "*license*"))
				{
					d.Load(f);
					snatch = new ClientLicense(application.SignatureAuthority, id, d.OuterXml);
					if(snatch.Valid)
					{
						if(File.Exists(licenseFile))
							File.Delete(licenseFile);

						File.Move(f, licenseFile);
						break;
					}
				}

				// No valid license - look everywhere
				if(snatch == null || !snatch.Valid)
				{
					foreach(string f in Directory.GetFiles(application.InstallDirectory, "*" + this.shortName + "*license*"))
					{
						d.Load(f);
						snatch = new ClientLicense(application.SignatureAuthority, id, d.OuterXml);
						// Try to rescue valid license files for the module
						if(snatch.Valid)
						{
							if(File.Exists(licenseFile))
								File.Delete(licenseFile);

							File.Move(f, licenseFile);
							break;
						}
					}
				}

				if(snatch != null && snatch.Valid)
					license = snatch;
			}

			// Reached only when no valid file was found locally.
			if(license == null)
				GetLicense();
		}

		/// <summary>
		/// Returns the URL the service gives for a purchase code, with the same single retry on
		/// WebException as GetAllTools.
		/// </summary>
		public string GetProjectForPurchaseCode(string purchaseCode)
		{
			string url = "";
			try
			{
				url = ServiceClient.ServiceClient.DiscoverySvc(application.Proxy.StdTimeout, application.Proxy.Proxy).GetProject(purchaseCode, application.License.Email);
			}
			catch(WebException)
			{
				url = ServiceClient.ServiceClient.DiscoverySvc(application.Proxy.StdTimeout, application.Proxy.Proxy).GetProject(purchaseCode, application.License.Email);
			}
			catch(Exception e)
			{
				throw new ContactException(application.Proxy, "Could not retrieve Project URL: " + e.Message);
			}
			return url;
		}

		public Content(IContentManager app)
		{
			this.application = app;
			// This changes the shared format, so it affects every later date parse in the class.
			dateFmt.ShortDatePattern = "MM/dd/yyyy";
			licensed = demo = false;
		}

		/// <summary>
		/// Built from a module-list entry: id, name, shortName, version and releaseDate are
		/// required, and a missing one raises NullReferenceException.
		/// </summary>
		public Content(IContentManager app, XmlNode n) : this(app)
		{
			id = new Guid(n.Attributes["id"].Value);
			title = n.SelectSingleNode("name").FirstChild.Value;
			shortName = n.SelectSingleNode("shortName").FirstChild.Value;
			version = n.SelectSingleNode("version").FirstChild.Value;
			releaseDate = DateTime.Parse(n.SelectSingleNode("releaseDate").FirstChild.Value, Content.dateFmt);
			installDirectory = Path.Combine(app.RootContentDirectory, shortName);

			description = "";
			XmlNode desc = n.SelectSingleNode("description");
			if(desc != null && desc.FirstChild != null)
				description = desc.FirstChild.Value;
		
			category = "";
			desc = n.SelectSingleNode("category");
			if(desc != null && desc.FirstChild != null) 
			{
				category = desc.FirstChild.Value;

				// The literal text "Null" is treated as no category.
				if(category == "Null") category = "";
			}

			alias = "";
			mode = UIMode.Full;

			// Attempt to read the license
			XmlNode license = n.SelectSingleNode("license");
			if(license != null)
			{
				licenseAcquired = DateTime.Parse(license.SelectSingleNode("issued").FirstChild.Value, Content.dateFmt);
				licenseExpires = DateTime.Parse(license.SelectSingleNode("expires").FirstChild.Value, Content.dateFmt);
				// Only "T" marks a demo; the module counts as licensed while the expiry lies in
				// the future.
				demo = license.SelectSingleNode("demo").FirstChild.Value == "T";
				licensed = licenseExpires > DateTime.Now;
			}
		}

		/// <summary>
		/// Reads the properties file, whose root must be contentModule, takes the short name from
		/// the argument rather than the file, and ends by loading the license.
		/// </summary>
		public Content(IContentManager app, string filename, string modShortName) : this(app)
		{
			XmlDocument d = new XmlDocument();
			d.Load(filename);

			installDirectory = Path.GetDirectoryName(filename);

			XmlNode prop = d.SelectSingleNode("contentModule");
			XmlNode ver = prop.SelectSingleNode("version");
			
			id = new Guid(prop.Attributes["id"].Value);
			title = prop.SelectSingleNode("title").FirstChild.Value;
			shortName = modShortName;
			// Attributes major="2" and minor="1" give "2.1".
			version = ver.Attributes["major"].Value + "." + ver.Attributes["minor"].Value;
			description = prop.SelectSingleNode("description").FirstChild.Value;
			releaseDate = DateTime.Parse(prop.SelectSingleNode("releaseDate").FirstChild.Value, Content.dateFmt);
			startPage = prop.SelectSingleNode("startUrl").FirstChild.Value;
			workingDirectory = Path.GetDirectoryName(filename);
			// Defaults to "US" when there is no region element.
			region = prop.SelectSingleNode("region") == null ? "US" : prop.SelectSingleNode("region").InnerText;
					
			XmlNode modeNode = prop.SelectSingleNode("mode");
			// Only the exact text "terse" selects Terse; anything else is Full.
			mode = modeNode == null ? UIMode.Full : (modeNode.FirstChild.Value == "terse" ? UIMode.Terse : UIMode.Full);

			XmlNode x = prop.SelectSingleNode("alias");
			alias = x == null ? "" : x.FirstChild.Value;

			string[] helps = Directory.GetFiles(Path.GetDirectoryName(filename), "help." + this.shortName + ".html");
			helpFile = helps.Length > 0 ? helps[0] : null;

			// Uses the first .ico file returned from the module folder.
			string[] icons = Directory.GetFiles(Path.GetDirectoryName(filename), "*.ico");
			if(icons.Length > 0)
				icon = new Icon(icons[0]);

			// May contact the service, so constructing from a file can do network work.
			ReadLicense();
		}

		/// <summary>
		/// Copies metadata only; no directory, start page or license is set.
		/// </summary>
		public Content(IContentManager app, SoftwareInfo si) : this(app)
		{
			id = si.Id;
			title = si.Title;
			shortName = si.ShortName;
			version = si.Version;
			releaseDate = si.ReleaseDate;
			description = si.Description;
			category = si.Category;
			licensed = si.Licensed;

			demo = si.Demo;
			licenseAcquired = si.LicenseAcquired;
			licenseExpires = si.LicenseExpires;
		}

		/// <summary>
		/// Asks the user only when the module is licensed and the service reports a newer version;
		/// on success the catalog entry for this short name is replaced by a new Content read from
		/// the updated properties file.
		/// </summary>
		public bool Update()
		{
			bool updated = false;

			if(Licensed && application.ServiceMgr.CheckForUpdates(id, version) && 
				MessageBox.Show(application.TopForm,
						"A new version of " + this.title + " is available. Would you like to download and install this now?",
						"Get New Version", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				try
				{
					application.UpdateProgress("Installing Update...");
					updated = Content.Install(application, Download(), this.Id, this.Title, this.ShortName);

					if(updated)
						MessageBox.Show(application.TopForm, title + " has been updated successfully");
				}
				catch(Exception e)
				{
					ErrorDialog ed = new ErrorDialog(application, "Could not install updated content module", e);
					ed.ShowDialog(application.TopForm);
				}
				finally { application.UpdateProgress(""); }
			}

			return updated;
		}

		public bool Install()
		{
			return Content.Install(application, Download(), this.Id, this.Title, this.ShortName);
		}

		private string Download()
		{
			return Download(application, id);
		}

		/// <summary>
		/// Refuses the active module, runs the matching uninstaller and reports success only if the
		/// properties file is gone afterwards.
		/// </summary>
		public bool Remove()
		{
			bool retval = false;
			if(Content.ActiveContent != null && this.id == Content.ActiveContent.Id)
				throw new Exception("You cannot uninstall the active content module. Please close your project before uninstalling.");

			RegistryKey uninstall = null;

			try
			{
				uninstall = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true);
				string[] keys = uninstall.GetSubKeyNames();

				uint processId = 0;
				foreach(String k in keys)
				{
					RegistryKey kn = uninstall.OpenSubKey(k);

					try
					{
						// Matches when DisplayName contains the title or equals the short name; a
						// key with no DisplayName throws NullReferenceException, which moves on to
						// the next key.
						if(kn.GetValue("DisplayName").ToString().Contains(this.title) || kn.GetValue("DisplayName").ToString() == this.shortName)
						{
							// The subkey's own name, taken after the last backslash, is passed to
							// msiexec /x.
							processId = Win32.CreateProcess(Environment.SystemDirectory + "\\msiexec.exe", "/x " + kn.Name.Substring(kn.Name.LastIndexOf("\\")+1) + " /qb", null);
							break;
						}
					}
					catch(NullReferenceException) { } // if there's no Display Name, just go to next key
					finally { kn.Close(); }
				}

				if(processId != 0)
				{
					while(Content.IsProcessRunning((int)processId))
					{
						Thread.Sleep(1000);
						Application.DoEvents();
					}

					// Only a confirmed removal deletes the module's per-user registry subkey.
					retval = !File.Exists(Path.Combine(installDirectory, "properties." + shortName + ".xml"));
					if(retval)
						contentModulesKey.DeleteSubKey(this.id.ToString(), false); 
				}
				else
					throw new Exception("Could not launch the uninstaller for " + this.title + ". Please contact LorviVio technical support at support@vendor.example.");
			}
			finally
			{
				if(uninstall != null) uninstall.Close();
			}

			// Reached whenever the uninstaller ran, so the catalog drops the module even when the
			// properties file remains.
			installedContent.Remove(this);
			contentLookup.Remove(this.ShortName);

			return retval;
		}

		/// <summary>
		/// Fetches a license only when the service reports an entitlement; otherwise license is set
		/// to null.
		/// </summary>
		private bool GetLicense()
		{
			string licenseFile = Path.Combine(application.LicenseDirectory, shortName + ".license.xml");

			ClientLicense cLicense = null;

			// Check for entitlement before attempting to fetch license from database server
			if(this.application.ServiceMgr.DoesUserHaveLicense(this.id))
			{
				application.UpdateProgress("Retrieving license...");
				// If license file exists, read it
				if(this.application.ServiceMgr.GetLicense(this.id, this.shortName, application.License.Email) != null && File.Exists(licenseFile))
				{
					XmlDocument d = new XmlDocument();
					d.Load(licenseFile);
					cLicense = new ClientLicense(application.SignatureAuthority, this.id, d.OuterXml);
				
					// Keeps a valid or an expired license whose software id matches this module
					// ignoring case.
					if(cLicense != null && (cLicense.Valid || cLicense.ErrorCode == ClientLicense.ErrorCodes.Expired) && cLicense.SoftwareId.ToLower() == this.id.ToString().ToLower())
						license = cLicense;
				}
			}
			else
				license = cLicense;

			// True only for a kept license that is valid; an expired license is stored but returns
			// false.
			return license != null && cLicense.Valid;
		}
	}
}
