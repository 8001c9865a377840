/*
 * Runs the Player's main window. The constructor sets up the folders, the registry key, the
 * service client, the license manager and the recent projects menu; once the window is shown,
 * Start sets up the proxy, checks the license, scans the installed modules and offers a startup
 * dialog. A module is opened through OpenContentModule, which first closes the open one through
 * CloseContentModule and then builds a ContentModule and a ContentBrowser. OpenProject then loads
 * a project into that module. The fields module, browser and projectFile, together with the static
 * state, record what is open, and both menu items and browser page requests lead to the same
 * handlers.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using MenuItem = System.Windows.Forms.MenuItem;

using LorviVio.Browser;
using LorviVio.ContentLoader;
using LorviVio.Gui;
using LorviVio.Licensing;
using LorviVio.ServiceClient;

namespace LorviVio.Player
{
	/// <summary>
	/// The main window. At its start it finds the web services, checks the Player's license, finds
	/// the installed content modules and asks how to begin; then it shows the open module's pages,
	/// with menus for the jobs of the module, its projects and the Player.
	/// </summary>
	internal class Player : System.Windows.Forms.Form, IContentManager, IHostGUI, IProjectLoader
	{
		/// <summary>
		/// Filter for the Open Project dialog, matching the .lvp files that the module's save
		/// dialog writes.
		/// </summary>
		private const string ProjectFilter = "LorviVio project (*.lvp)|*.lvp";

		/// <summary>
		/// Static, so State can be read without an instance. It moves from Starting to Ready, then
		/// to LoadingModule and ModuleOpen, back to Ready on a failed load or a close, and to
		/// Closing when the window is allowed to close.
		/// </summary>
		private static PlayerState state = PlayerState.Starting;

		private System.Windows.Forms.MainMenu mainMenu;
		private MenuItem fileMenu, newItem, openItem, saveItem, saveAsItem, printItem, exitItem;
		private MenuItem viewMenu, backItem, forwardItem, refreshItem, worksheetsItem, modifiedItem;
		private MenuItem contentMenu, browseItem, installedItem;
		private MenuItem toolsMenu, proxyItem, updatesItem, registerItem;
		private MenuItem helpMenu, moduleHelpItem, aboutItem;
		private RecentProjectMenu recentMenu;
		private System.Windows.Forms.Panel contentPanel;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private System.Windows.Forms.ToolStripProgressBar progressBar;

		/// <summary>
		/// Created with CreateSubKey in the constructor and handed to the license manager, the
		/// proxy settings and the recent projects menu.
		/// </summary>
		private RegistryKey playerKey;
		private ProxySettings proxy;
		private ServiceClient.ServiceClient svcClient;
		private PlayerLicenseMgr licenseMgr;
		private SignatureAuthority sigAuth;
		private string licenseDirectory;
		private string downloadDirectory;
		private string rootContentDirectory;
		private string registrationUrl;
		/// <summary>
		/// Read and written only through Licensed; Start passes its value to Content.ScanInstalled.
		/// </summary>
		private bool licensed;

		/// <summary>
		/// Set while a module is open; CloseContentModule sets both fields back to null.
		/// </summary>
		private ContentModule module;
		private ContentBrowser browser;
		/// <summary>
		/// The file the project was last opened from or saved to. Null makes Save ask for a name.
		/// </summary>
		private string projectFile;

		/// <summary>
		/// The Player's folders and registry key follow BaseApplication.InitializeSettings for the
		/// Player's identity: %APPDATA%\LorviVio\Player and HKCU\Software\LorviVio\Player. The content
		/// modules are in the key's ContentDirectory, by default "Content Modules" beside the program.
		/// </summary>
		public Player()
		{
			// This comes first, because the rest of the constructor inserts into fileMenu and sets
			// the enabled state of menu items that InitializeComponent creates.
			InitializeComponent();

			registrationUrl = ConfigurationManager.AppSettings["RegistrationUrl"];
			// The license folder is ApplicationData, then NameSpace, then Name. Downloads go
			// beneath it, and CreateDirectory makes every missing level at once.
			licenseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(PlayerId.NameSpace, PlayerId.Name));
			downloadDirectory = Path.Combine(licenseDirectory, "downloads");
			Directory.CreateDirectory(downloadDirectory);
			SoftwareIdentification.Id = PlayerId.Id;
			SoftwareIdentification.Name = PlayerId.Name;

			playerKey = Registry.CurrentUser.CreateSubKey(@"Software\" + PlayerId.NameSpace + @"\" + PlayerId.Name);
			// A ContentDirectory value in the key takes precedence; without one the folder beside
			// the program is used, and CreateDirectory makes sure it exists.
			rootContentDirectory = (string)playerKey.GetValue("ContentDirectory", Path.Combine(InstallDirectory, "Content Modules"));
			Directory.CreateDirectory(rootContentDirectory);

			sigAuth = new SignatureAuthority(PlayerId.KeyPair);
			svcClient = new ServiceClient.ServiceClient(this);
			licenseMgr = new PlayerLicenseMgr(playerKey, this);

			recentMenu = new RecentProjectMenu(this, playerKey);
			recentMenu.Text = "&Recent Projects";
			// Index 3 places Recent Projects after New, Open and the first separator, ahead of
			// Save.
			fileMenu.MenuItems.Add(3, recentMenu);
			EnableModuleItems(false);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Start runs here, after the window is shown, so its status messages, error dialogs
			// and startup dialog appear over the visible main window.
			Start();
		}

		/// <summary>
		/// The start: proxy settings, the Player's license (an unregistered Player is asked to
		/// register), the installed content modules, the recent projects, and the user's choice.
		/// </summary>
		internal void Start()
		{
			// Each start step has its own try block, so a failed step is reported and the next one
			// still runs. A proxy failure is only logged to the license folder.
			try
			{
				UpdateProgress("Contacting the LorviVio web services...");
				proxy = new ProxySettings(this, playerKey);
				proxy.Initialize();
			}
			catch (Exception e)
			{
				ServiceClient.ServiceClient.LogError("Failed to setup ProxySettings: " + e.Message, licenseDirectory);
			}

			try
			{
				UpdateProgress("Checking the license...");
				licenseMgr.CheckLicense(true);
			}
			catch (Exception e)
			{
				ShowError("Could not register the LorviVio Player", e);
			}

			try
			{
				UpdateProgress("Finding the installed content modules...");
				Content.ScanInstalled(this, Licensed);
			}
			catch (Exception e)
			{
				ShowError("An error occured gathering content module information", e);
			}
			// The recent projects are read even when the steps above failed.
			recentMenu.GetProjects();
			UpdateProgress("");
			state = PlayerState.Ready;

			using (StartupDialog start = new StartupDialog())
			{
				start.AllowBrowse = true;
				if (start.ShowDialog(this) == DialogResult.OK)
				{
					// New Project shows the installed modules to choose from, and any other OK
					// choice opens the browse dialog. Cancelling leaves the Player with no module
					// open.
					if (start.Action == StartActions.OpenProject)
						OnOpen(this, EventArgs.Empty);
					else if (start.Action == StartActions.NewProject)
						OnInstalled(this, EventArgs.Empty);
					else
						OnBrowse(this, EventArgs.Empty);
				}
			}
		}

		public static PlayerState State
		{
			get { return state; }
		}

		#region Content modules and projects
		/// <summary>
		/// Opens a licensed content module on its start page, after the open one is closed. With
		/// openProject false it starts a new project; otherwise the caller loads one into it.
		/// </summary>
		internal void OpenContentModule(Content c, bool openProject)
		{
			// An unlicensed module is refused before the open one is touched, so the current
			// module stays open.
			if (!c.Licensed)
			{
				MessageBox.Show(this, "There is no valid license for " + c.Title + " on this system.", "Content Module");
				return;
			}
			// False when the user cancels the save question; the current module is then left as it
			// is.
			if (!CloseContentModule())
				return;

			state = PlayerState.LoadingModule;
			Cursor = Cursors.WaitCursor;
			try
			{
				UpdateProgress("Loading " + c.Title + "...");
				// Load makes the new module the active one and sets the process's current folder
				// to the module's folder.
				module = new ContentModule(c.InstallDirectory);
				module.Load(c.ShortName);
				// This must be set before EnableModuleItems(true) below, which reads the HelpFile
				// of Content.ActiveContent.
				Content.ActiveContent = c;

				// The browser starts on about:blank, and the start page is loaded only after
				// module.Browser and the handlers below are set.
				browser = new ContentBrowser(module, this, "about:blank");
				module.Browser = browser;
				browser.ControlRequest += new ContentBrowser.ControlRequestEventHandler(OnControlRequest);
				// The Back and Forward menu items follow the browser's history through these two
				// events.
				browser.SetBrowseBack += delegate(bool enabled) { backItem.Enabled = enabled; };
				browser.SetBrowseForward += delegate(bool enabled) { forwardItem.Enabled = enabled; };
				browser.Navigate(module.StartPage);

				// An empty alias gives the default title with the module's title after it.
				Text = c.ApplicationAlias != "" ? c.ApplicationAlias : "LorviVio Player - " + c.Title;
				if (c.ApplicationIcon != null)
					Icon = c.ApplicationIcon;
				// Terse mode hides the status strip, and CloseContentModule shows it again.
				statusStrip.Visible = c.ViewMode == UIMode.Full;
				// OpenProject passes true and sets projectFile itself after LoadProject. A new
				// project drops the old file name, so the next Save asks for a name.
				if (!openProject)
					projectFile = null;
				EnableModuleItems(true);
				state = PlayerState.ModuleOpen;
			}
			catch (Exception e)
			{
				state = PlayerState.Ready;
				// The short name is passed so the error dialog can report which module was
				// loading.
				ShowError("Could not open the content module " + c.Title, e, c.ShortName);
			}
			finally
			{
				Cursor = Cursors.Default;
				// Runs whether or not the load worked, clearing the status text.
				UpdateProgress("");
			}
		}

		/// <summary>Closes the open module, asking first whether to save its changes; false when cancelled.</summary>
		private bool CloseContentModule()
		{
			if (module == null)
				return true;

			browser.Blur();
			if (ContentModule.Modified)
			{
				DialogResult save = MessageBox.Show(this, "Do you want to save the changes to the project?", Text, MessageBoxButtons.YesNoCancel);
				// Yes saves through SaveProject, so cancelling the Save As dialog cancels the
				// close as well.
				if (save == DialogResult.Cancel || (save == DialogResult.Yes && !SaveProject(false)))
					return false;
			}

			// After this, no module is open, and the next OpenContentModule builds everything
			// again.
			browser.Dispose();
			browser = null;
			module = null;
			Content.ActiveContent = null;
			Text = "LorviVio Player";
			statusStrip.Visible = true;
			EnableModuleItems(false);
			state = PlayerState.Ready;
			return true;
		}

		/// <summary>Opens the module that a project file names, and the project in it.</summary>
		public void OpenProject(string fileName)
		{
			try
			{
				XmlDocument project = new XmlDocument();
				// With a null XmlResolver, loading the file fetches no external resources that it
				// references.
				project.XmlResolver = null;
				project.Load(fileName);
				// Only the module attribute is read here; ContentModule.LoadProject reads the file
				// again for its cells and external data.
				Content c = Content.LookupContent(project.DocumentElement.GetAttribute("module"));
				if (c == null)
				{
					MessageBox.Show(this, "The content module of the project " + fileName + " is not installed.", "Open Project");
					return;
				}

				OpenContentModule(c, true);
				// OpenContentModule returns nothing, so the project is loaded only when
				// ActiveContent is now this module.
				if (Content.ActiveContent == c)
				{
					// LoadProject first re-reads the model through Initialize and then applies the
					// project's cells. The refresh then shows the loaded values on the page.
					module.LoadProject(fileName);
					projectFile = fileName;
					recentMenu.ReorderProjects(fileName);
					browser.Refresh();
				}
			}
			catch (Exception e)
			{
				ShowError("Could not open the project " + fileName, e);
			}
		}

		/// <summary>
		/// Returns true when the project was written and its file remembered, and false when the
		/// user cancelled the file dialog.
		/// </summary>
		private bool SaveProject(bool saveAs)
		{
			browser.Blur();
			string file = projectFile;
			// Save As, or a project with no file yet, asks for a name through the module.
			// SaveProjectAs returns null when that dialog is cancelled, and this method then
			// returns false.
			if (saveAs || file == null)
				file = module.SaveProjectAs();
			else
				module.SaveProject(file);

			if (file == null)
				return false;
			projectFile = file;
			recentMenu.ReorderProjects(file);
			return true;
		}

		private void EnableModuleItems(bool open)
		{
			saveItem.Enabled = saveAsItem.Enabled = printItem.Enabled = open;
			refreshItem.Enabled = worksheetsItem.Enabled = modifiedItem.Enabled = open;
			// Back and Forward start disabled in both cases; the browser's SetBrowseBack and
			// SetBrowseForward events enable them later.
			backItem.Enabled = forwardItem.Enabled = false;
			// The && prevents HelpFile from being read when open is false, as after
			// CloseContentModule has set Content.ActiveContent to null.
			moduleHelpItem.Enabled = open && Content.ActiveContent.HelpFile != null;
		}
		#endregion

		#region Menu and page requests
		/// <summary>
		/// Page requests from the browser go to the same handlers as the menu items. Demo only
		/// toggles the module's flag, and other request types are ignored.
		/// </summary>
		private void OnControlRequest(object sender, ControlRequestEventArgs e)
		{
			switch (e.RequestType)
			{
				case ContentBrowser.ControlEvents.New: OnInstalled(sender, e); break;
				case ContentBrowser.ControlEvents.Open: OnOpen(sender, e); break;
				case ContentBrowser.ControlEvents.Save: OnSave(sender, e); break;
				case ContentBrowser.ControlEvents.Print: OnPrint(sender, e); break;
				case ContentBrowser.ControlEvents.Demo: module.Demo = !module.Demo; break;
				case ContentBrowser.ControlEvents.ViewWorksheets: OnWorksheets(sender, e); break;
				case ContentBrowser.ControlEvents.ViewModifiedCells: OnModifiedCells(sender, e); break;
			}
		}

		private void OnOpen(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = ProjectFilter;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					OpenProject(dialog.FileName);
			}
		}

		private void OnSave(object sender, EventArgs e)
		{
			// Save does nothing when no module is open.
			if (module != null)
				SaveProject(false);
		}

		private void OnSaveAs(object sender, EventArgs e)
		{
			SaveProject(true);
		}

		private void OnPrint(object sender, EventArgs e)
		{
			browser.Print();
		}

		private void OnWorksheets(object sender, EventArgs e)
		{
			browser.Blur();
			using (WorksheetDialog dialog = new WorksheetDialog(module.Worksheets))
				dialog.ShowDialog(this);
			// Refreshing after the modal dialog closes lets the page show the cells as they are at
			// that point.
			browser.Refresh();
		}

		private void OnModifiedCells(object sender, EventArgs e)
		{
			browser.Blur();
			StringBuilder cells = new StringBuilder();
			// One line per modified cell, with its id and shown value. An empty builder means no
			// cell was modified.
			foreach (Cell c in module.ModifiedCells.Values)
				cells.AppendLine(c.Id + " = " + c.Data);
			MessageBox.Show(this, cells.Length == 0 ? "No cells have been modified." : cells.ToString(), "Modified Cells");
		}

		private void OnBrowse(object sender, EventArgs e)
		{
			using (BrowseContentDialog dialog = new BrowseContentDialog(this))
				dialog.ShowDialog(this);
		}

		/// <summary>
		/// Both New Project and the startup dialog's new choice lead to the installed modules list.
		/// </summary>
		private void OnInstalled(object sender, EventArgs e)
		{
			using (InstalledModulesDialog dialog = new InstalledModulesDialog(this))
				dialog.ShowDialog(this);
		}

		private void OnProxy(object sender, EventArgs e)
		{
			using (ProxyDialog dialog = new ProxyDialog(proxy))
				dialog.ShowDialog(this);
		}

		private void OnUpdates(object sender, EventArgs e)
		{
			try { svcClient.CheckForUpdates(); }
			catch (Exception ex) { ShowError("Could not check for updates", ex); }
		}

		private void OnRegister(object sender, EventArgs e)
		{
			try { Register(); }
			catch (Exception ex) { ShowError("Could not register the LorviVio Player", ex); }
		}

		private void OnModuleHelp(object sender, EventArgs e)
		{
			BrowseTo(Content.ActiveContent.HelpFile);
		}

		private void OnAbout(object sender, EventArgs e)
		{
			using (AboutDialog dialog = new AboutDialog())
				dialog.ShowDialog(this);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Closing the window goes through the same save question; a cancelled answer cancels
			// the close and leaves the state unchanged.
			e.Cancel = !CloseContentModule();
			if (!e.Cancel)
				state = PlayerState.Closing;
			base.OnClosing(e);
		}
		#endregion

		#region IContentManager, IDistributed and ILicensed
		public string RootContentDirectory { get { return rootContentDirectory; } }
		public Content ActiveContent { get { return Content.ActiveContent; } }
		public ProxySettings Proxy { get { return proxy; } }
		public string Version { get { return GetType().Assembly.GetName().Version.ToString(); } }
		public string SupportEmail { get { return "support@vendor.example"; } }
		public string DownloadDirectory { get { return downloadDirectory; } }
		public ServiceClient.ServiceClient ServiceMgr { get { return svcClient; } }
		public Form TopForm { get { return this; } }
		public Guid EntityId { get { return PlayerId.Id; } }
		public string ShortName { get { return PlayerId.Name; } }
		public SignatureAuthority SignatureAuthority { get { return sigAuth; } }
		/// <summary>
		/// The program's folder, which is the default parent of the content folder.
		/// </summary>
		public string InstallDirectory { get { return AppDomain.CurrentDomain.BaseDirectory; } }
		public string LicenseDirectory { get { return licenseDirectory; } }
		public ClientLicense License { get { return licenseMgr.License; } }
		public bool Licensed { get { return licensed; } set { licensed = value; } }
		public string Title { get { return "LorviVio Player"; } }

		public void Register()
		{
			svcClient.Register(registrationUrl);
		}

		public void UpdateProgress(int percentComplete)
		{
			// Clamped to the bar's default range of 0 to 100, because the setter throws for values
			// outside it. For example, 130 shows as 100 and -5 as 0.
			progressBar.Value = Math.Max(0, Math.Min(100, percentComplete));
		}

		public void UpdateProgress(string message)
		{
			statusLabel.Text = message;
			// Refresh repaints the strip at once, so messages set during long work on the UI
			// thread, such as Start and module loading, become visible.
			statusStrip.Refresh();
		}

		public void BrowseTo(string url)
		{
			Win32.LaunchIE(url);
		}
		#endregion

		#region IHostGUI
		public string Status { set { UpdateProgress(value); } }

		public Browser.Cursor CursorState
		{
			// Only Wait maps to the wait cursor; any other value gives the default cursor.
			set { Cursor = value == Browser.Cursor.Wait ? Cursors.WaitCursor : Cursors.Default; }
		}

		public Panel Panel { get { return contentPanel; } }

		public void ShowError(string message, Exception exception)
		{
			ShowError(message, exception, null);
		}

		/// <summary>
		/// Shows the ErrorDialog; where it can't show (it reports through Internet Explorer), a
		/// message box tells the error.
		/// </summary>
		private void ShowError(string message, Exception exception, string loadingModule)
		{
			// If the error dialog itself throws, a plain message box shows the same message.
			try
			{
				using (ErrorDialog dialog = new ErrorDialog(this, message, exception))
				{
					if (loadingModule != null)
						dialog.LoadingModule = loadingModule;
					dialog.ShowDialog(this);
				}
			}
			catch (Exception)
			{
				// The exception's message is added after a blank line when there is an exception.
				MessageBox.Show(this, message + (exception == null ? "" : ":\r\n\r\n" + exception.Message), "LorviVio Player");
			}
		}
		#endregion

		/// <summary>
		/// Each menu item is built with its handler and shortcut and then grouped into the five top
		/// menus. Back, Forward and Refresh call the browser field directly, and EnableModuleItems
		/// keeps them disabled while no module is open.
		/// </summary>
		private void InitializeComponent()
		{
			this.newItem = new MenuItem("&New Project...", new EventHandler(OnInstalled), Shortcut.CtrlN);
			this.openItem = new MenuItem("&Open Project...", new EventHandler(OnOpen), Shortcut.CtrlO);
			this.saveItem = new MenuItem("&Save", new EventHandler(OnSave), Shortcut.CtrlS);
			this.saveAsItem = new MenuItem("Save &As...", new EventHandler(OnSaveAs), Shortcut.None);
			this.printItem = new MenuItem("&Print", new EventHandler(OnPrint), Shortcut.CtrlP);
			this.exitItem = new MenuItem("E&xit", delegate { Close(); }, Shortcut.None);
			this.fileMenu = new MenuItem("&File", new MenuItem[] {
				newItem, openItem, new MenuItem("-"), saveItem, saveAsItem, printItem, new MenuItem("-"), exitItem });

			this.backItem = new MenuItem("&Back", delegate { browser.Back(); }, Shortcut.None);
			this.forwardItem = new MenuItem("&Forward", delegate { browser.Forward(); }, Shortcut.None);
			this.refreshItem = new MenuItem("&Refresh", delegate { browser.Refresh(); }, Shortcut.F5);
			this.worksheetsItem = new MenuItem("&Worksheets", new EventHandler(OnWorksheets), Shortcut.CtrlW);
			this.modifiedItem = new MenuItem("&Modified Cells", new EventHandler(OnModifiedCells), Shortcut.CtrlM);
			this.viewMenu = new MenuItem("&View", new MenuItem[] {
				backItem, forwardItem, refreshItem, new MenuItem("-"), worksheetsItem, modifiedItem });

			this.browseItem = new MenuItem("&Browse for New Content Modules...", new EventHandler(OnBrowse), Shortcut.None);
			this.installedItem = new MenuItem("&Installed Content Modules...", new EventHandler(OnInstalled), Shortcut.None);
			this.contentMenu = new MenuItem("&Content", new MenuItem[] { browseItem, installedItem });

			this.proxyItem = new MenuItem("&Proxy Settings...", new EventHandler(OnProxy), Shortcut.None);
			this.updatesItem = new MenuItem("Check for &Updates", new EventHandler(OnUpdates), Shortcut.None);
			this.registerItem = new MenuItem("&Register", new EventHandler(OnRegister), Shortcut.None);
			this.toolsMenu = new MenuItem("&Tools", new MenuItem[] { proxyItem, updatesItem, registerItem });

			this.moduleHelpItem = new MenuItem("&Content Module Help", new EventHandler(OnModuleHelp), Shortcut.F1);
			this.aboutItem = new MenuItem("&About", new EventHandler(OnAbout), Shortcut.None);
			this.helpMenu = new MenuItem("&Help", new MenuItem[] { moduleHelpItem, aboutItem });

			this.mainMenu = new System.Windows.Forms.MainMenu(new MenuItem[] { fileMenu, viewMenu, contentMenu, toolsMenu, helpMenu });

			this.contentPanel = new System.Windows.Forms.Panel();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.SuspendLayout();
			this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusLabel.Spring = true;
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.statusLabel, this.progressBar });
			this.ClientSize = new System.Drawing.Size(1000, 700);
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.statusStrip);
			this.Menu = this.mainMenu;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LorviVio Player";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
