using System;
using System.ComponentModel;
using System.Windows.Forms;

using LorviVio.Gui;
using LorviVio.Common;
using Microsoft.Win32;

namespace LorviVio.Gui
{
	/// <summary>
	/// Summary description for RecentProjectMenu.
	/// </summary>
	public class RecentProjectMenu : MenuItem
	{
        /// <summary>
        /// Container created by InitializeComponent and disposed with the menu.
        /// </summary>
        private System.ComponentModel.Container components;
        private IProjectLoader host;
        private RegistryKey projectKey;
        /// <summary>
        /// Maps a menu caption (the file name without its folder) to the full path; rebuilt on
        /// every GetProjects call.
        /// </summary>
        private System.Collections.Hashtable lookup;
        private int recentCount;

        /// <summary>
        /// Sets the Application Registry key. For example, if you were to pass HKEY_CURRENT_USER\Software\Company_Name\Application_Name
        /// a hive will be created on this path called RecentProjects to store recent project extensions values (format - MRU#)
        /// </summary>
        public RegistryKey ApplicationRegistryKey
        {
            set
            {
                Initialize(value);
            }
        }

        /// <summary>
        /// This constructor leaves projectKey unset, so ApplicationRegistryKey or Initialize must
        /// be called before GetProjects or ReorderProjects.
        /// </summary>
        public RecentProjectMenu(IProjectLoader hostForm)
        {
            this.host = hostForm;
            InitializeComponent();
            // The menu stays disabled until GetProjects finds at least one stored value.
            Enabled = false;
        }
        public RecentProjectMenu(IProjectLoader hostForm, RegistryKey applicationKey)
        {
            this.host = hostForm;
            InitializeComponent();
            Initialize(applicationKey);
            Enabled = false;
        }


        /// <summary>
        /// Must be called before loading project(s)
        /// </summary>
        /// <param name="applicationKey"></param>
        public void Initialize(RegistryKey applicationKey)
        {            
            // The default is to store only 6 recent projects
            this.recentCount = 6;

            // Create a projectkey to make sure there is a place to keep this in the registry. This is based on a
            // key that we will use for storing recently selected projects. We don't want to put this in the main section of the registry
            // because we don't know they used (or why) the dictionary and this creates its own recent register within their existing
            // registry location.
            lookup = new System.Collections.Hashtable();
            // Looks for an existing RecentProjects subkey so it can be opened writable instead of
            // created again.
            bool found = false;

            string[] keys = applicationKey.GetSubKeyNames();
            foreach (string str in keys)	
                if(str == "RecentProjects")
                {
                    found = true;
                    break;
                }

            // If we can't find it, create it...
            if(!found)
                projectKey = applicationKey.CreateSubKey("RecentProjects");
            else
                projectKey = applicationKey.OpenSubKey("RecentProjects", true);
        }


        /// <summary>
        /// The hostForm argument is not used; the host stays the one given to the constructor.
        /// </summary>
        public void Initialize(IProjectLoader hostForm, RegistryKey applicationKey, int recentProjectCount)
        {
            Initialize(applicationKey);
            // Set after Initialize, which always resets the count to 6.
            this.recentCount = recentProjectCount;
        }


        /// <summary>
        /// Retrievess the latest projects (recentCount) from the registry and puts the latest on top. 
        /// </summary>
        public void GetProjects()
        {	
            // With no host there is nothing to open, so the list is neither read nor written.
            if (host == null)
                return;

            // This my be called repeatdly. Be sure to clean up
            try
            {
                string[] values;

                values = projectKey.GetValueNames();
                if (values.Length > 0)
                    Enabled = true;

                // Per Microsoft bug # Q250467, memory leaks using ASP.NET MenuItem and ContextMenu
                // http://support.microsoft.com/kb/q250467/
                foreach(MenuItem item in this.MenuItems)
                    item.Click -= new System.EventHandler(this.OnSubItemClick);

                // Handlers were detached above first, so cleared items keep no reference to this
                // menu.
                this.MenuItems.Clear();
                lookup.Clear();

                // Shows at most recentCount entries, in the order GetValueNames returns them.
                for(int i = 0; i < recentCount && i < values.Length; i++)
                {
                    try
                    {
                        string file = projectKey.GetValue(values[i]).ToString();
                        // The value name and caption are the text after the last backslash; two
                        // paths with the same file name collide here.
                        string name = file.Substring(file.LastIndexOf("\\")+1);
                        // Files that no longer exist are skipped but left in the registry.
                        if(System.IO.File.Exists(file))
                        {
                            // A duplicate name makes Add throw; the inner catch skips only that
                            // entry.
                            lookup.Add(name, file); 
                            MenuItem projectItem = this.MenuItems.Add(name);
                            projectItem.Click += new EventHandler(this.OnSubItemClick);
                        }
                    }
                    catch(Exception){}
                }
            }
            catch(Exception){}
        }


        /// <summary>
        /// Puts the latest open projects at the top of the recent projects list. The values are saved as MRU# = x:\yyy.
        /// </summary>
        /// <param name="latest">string. X:\asdasd\asdasd</param>
        public void ReorderProjects(string latest)
        {
            if (host == null)
                return;

            try
            {
                try
                {
                    // Every value is deleted and then rewritten, so the latest path is written
                    // first.
                    string[] values = projectKey.GetValueNames();
                    object[] paths = new object[values.Length];
                    for(int i = 0; i < values.Length; i++)
                    {
                        paths[i] = projectKey.GetValue(values[i]);
                        projectKey.DeleteValue(values[i], false);   // Delete the existing keys
                    }

                    // Uses the same name-after-last-backslash rule as GetProjects so lookup keys
                    // match value names.
                    string key = latest.Substring(latest.LastIndexOf("\\")+1);
                    projectKey.SetValue(key, latest);

                    // Older entries are restored as they were read, shown in the menu or not.
                    for(int i = 0; i < values.Length; i++)
                        if(values[i] != key)
                            projectKey.SetValue(values[i], paths[i]);

                }
                catch(Exception){}
            }
            finally
            {
                // Runs even if rewriting failed, so the menu always reflects what is now in the
                // registry.
                GetProjects();
            }
        }


        private void OnSubItemClick(Object sender, System.EventArgs e)
        {
            // The caption is the key into lookup, set when GetProjects added the item.
            string name = (sender as MenuItem).Text;
            if (lookup[name] != null)
                host.OpenProject(lookup[name] as string);
        }


        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                // Closes the registry handle opened or created by Initialize.
                if (projectKey != null)
                    projectKey.Close();

                // Per Microsoft bug # Q250467, memory leaks using ASP.NET MenuItem and ContextMenu
                // http://support.microsoft.com/kb/q250467/
                foreach (MenuItem item in this.MenuItems)
                    if (item != null)
                        item.Click -= new System.EventHandler(this.OnSubItemClick);
                this.MenuItems.Clear();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
