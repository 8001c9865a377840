/*
 * Shows the installed content modules in a list with title, version, release date and license
 * status, and lets the user remove one or open a new project from it. The constructor fills the
 * list from Content.InstalledContent and stores each Content in a lookup keyed by its title. The
 * selection, Remove and New Project handlers all find the selected module again through that
 * lookup, using the text of the item's first column. The two action buttons start disabled, and
 * only the selection handler turns them on.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using QUAMENIX.Windows.Forms;

namespace LorviVio.Player
{
	public class InstalledModulesDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.ListView moduleList;
		private System.Windows.Forms.ColumnHeader titleHeader;
		private System.Windows.Forms.ColumnHeader versionHeader;
		private System.Windows.Forms.ColumnHeader releaseHeader;
		private System.Windows.Forms.ColumnHeader licenseHeader;
		private System.Windows.Forms.Label descLabel;
		/// <summary>
		/// The four sorter types are passed in the same order as the four columns: Title, Version,
		/// Release Date, License.
		/// </summary>
		private ListViewSortManager listSort;

        private System.Windows.Forms.TextBox description;
        private System.Windows.Forms.Button newProjectButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Player player;

        /// <summary>
        /// Maps each title to its Content. Hashtable.Add throws on a duplicate or null key, so two
        /// installed modules with the same title make the constructor fail.
        /// </summary>
        private Hashtable modLookup;

		internal InstalledModulesDialog(Player p)
		{
			player = p;
            modLookup = new Hashtable();

			InitializeComponent();
			CenterToScreen();

			listSort = new ListViewSortManager(this.moduleList, new Type[]{
                                                                typeof(ListViewTextSort),
                                                                typeof(ListViewDoubleSort),
                                                                typeof(ListViewDateSort),
                                                                typeof(ListViewNullSort)});

            foreach(Content iContent in Content.InstalledContent)
            {
                this.modLookup.Add(iContent.Title, iContent);
                ListViewItem moduleItem = new ListViewItem(iContent.Title);
                // The version must contain a dot and have a numeric second part, or indexing or
                // Convert throws. The minor part is padded to two digits and any further parts are
                // dropped, so "2.5.1" shows as "2.05".
                string[] verArray = iContent.Version.Split('.');
                int minorVer = Convert.ToInt32(verArray[1]);
                moduleItem.SubItems.Add(verArray[0] + "." + minorVer.ToString("00"));
                // Keeps the text before the first space of the local time's default string, which
                // is the date when the current culture puts the date first. If the string has no
                // space, IndexOf returns -1 and Substring throws.
                moduleItem.SubItems.Add(iContent.ReleaseDate.ToLocalTime().ToString().Substring(0, iContent.ReleaseDate.ToLocalTime().ToString().IndexOf(" ")));
                
                // The selection handler compares against this exact text, so a change here must be
                // made there too.
                string license = "No valid license";
                if(iContent.License != null)
                {
                    // Ordering matters here. An expired license shows red. One expiring within 7
                    // days shows yellow with its date. Anything later falls to the final branch.
                    if (iContent.License.Expires < System.DateTime.Now)
                    {
                        license = "License Expired";
                        moduleItem.ForeColor = Color.Red;

                    }
                    else if (iContent.License.Expires < System.DateTime.Now.Add(new System.TimeSpan(7, 0, 0, 0)))
                    {
                        license = (iContent.License.Demo ? "Demo " : "") + "Expires on " + iContent.License.Expires.ToShortDateString();
                        moduleItem.ForeColor = Color.Yellow;
                    }
                    else
                    {
                        // Any expiry in the year of DateTime.MaxValue counts as non-expiring, not
                        // only MaxValue itself.
                        if (iContent.License.Expires.Year == DateTime.MaxValue.Year)
                        {
                            license = "Non-expiring";
                        }
                        else
                        {
                            license = (iContent.License.Demo ? "Demo " : "") + "Expires on " + iContent.License.Expires.ToShortDateString();
                        }
                    }
                }
                moduleItem.SubItems.Add(license);
                this.moduleList.Items.Add(moduleItem);
            }


			this.moduleList.SelectedIndexChanged += new EventHandler(moduleList_SelectedIndexChanged);

            this.closeButton.Click += new EventHandler(closeButton_Click);
            this.removeButton.Click += new EventHandler(removeButton_Click);
            this.newProjectButton.Click += new EventHandler(newProjectButton_Click);
            // The buttons stay off until the selection handler sees a single selected module.
            this.removeButton.Enabled = false;
            this.newProjectButton.Enabled = false;
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void removeButton_Click(object sender, System.EventArgs e)
		{
            DialogResult removeDecision = System.Windows.Forms.MessageBox.Show(this, "Are you sure you want to remove the selected content module from your system?", "Confirm", MessageBoxButtons.YesNo);
            if (removeDecision == DialogResult.Yes)
            {
                // SelectedItems[0] needs a selection, which the button's enabled state depends on.
                Content removeIt = (Content)this.modLookup[this.moduleList.SelectedItems[0].Text];
                if (removeIt != null)
                {
                    try
                    {
                        // The form is disabled and shows a wait cursor while Remove runs. The
                        // finally block restores both and closes the dialog whether Remove
                        // succeeded or its error was shown.
                        this.Enabled = false;
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        removeIt.Remove();
                    }
                    catch (Exception exRemove)
                    {
                        System.Windows.Forms.MessageBox.Show(this, exRemove.Message);
                    }
                    finally
                    {
                        this.Enabled = true;
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        this.Close();
                    }
                }
            }
		}
		private void newProjectButton_Click(object sender, System.EventArgs e)
		{
            Content createIt = (Content)this.modLookup[this.moduleList.SelectedItems[0].Text];
            if (createIt != null)
            {
                // The module opens only while it is still reported as installed. Otherwise a
                // message is shown, and the dialog closes in both cases.
                if (Content.InstalledContent.Count != 0  && Content.IsModuleInstalled(createIt.Title))
                {
                    this.player.OpenContentModule(createIt, false);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(this, "There are no content modules currently installed on this system.  Use the 'Content | Browse for New Content Modules' item from the menu to find tools to download.");
                }
                this.Close();
            }
		}

		private void moduleList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            // Exactly one selected item is needed before any button can be enabled. Any other
            // selection clears the description.
            if (this.moduleList.SelectedIndices.Count == 1 && this.moduleList.SelectedIndices[0] != -1)
            {
                Content descContent = (Content)this.modLookup[this.moduleList.SelectedItems[0].Text];
                // Column 3 holds the license text set in the constructor. A licensed module
                // enables both actions.
                if (descContent != null && this.moduleList.SelectedItems[0].SubItems[3].Text != "No valid license")
                {
                    this.newProjectButton.Enabled = true;
                    this.removeButton.Enabled = true;
                    this.description.Text = descContent.Description;
                }
                else
                {
                    this.newProjectButton.Enabled = false;
                    // The outer test already holds here, so this reduces to the license check. A
                    // module without a valid license can be removed but not opened.
                    this.removeButton.Enabled = this.moduleList.SelectedIndices.Count == 1 && this.moduleList.SelectedIndices[0] != -1 && this.moduleList.SelectedItems[0].SubItems[3].Text == "No valid license";
                    this.description.Text = (descContent.Description != null) ? descContent.Description : "";
                }                
            }
            else
            {
                this.newProjectButton.Enabled = false;
                this.removeButton.Enabled = false;
                this.description.Text = "";
            }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is disposed only on an explicit Dispose call, not when disposing is
			// false.
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.closeButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.moduleList = new System.Windows.Forms.ListView();
            this.titleHeader = new System.Windows.Forms.ColumnHeader();
            this.versionHeader = new System.Windows.Forms.ColumnHeader();
            this.releaseHeader = new System.Windows.Forms.ColumnHeader();
            this.licenseHeader = new System.Windows.Forms.ColumnHeader();
            this.descLabel = new System.Windows.Forms.Label();
            this.description = new System.Windows.Forms.TextBox();
            this.newProjectButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(226, 317);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(103, 23);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Close";
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point(336, 317);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(103, 23);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "Remove";
            // 
            // moduleList
            // 
            this.moduleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.titleHeader,
            this.versionHeader,
            this.releaseHeader,
            this.licenseHeader});
            this.moduleList.Location = new System.Drawing.Point(8, 16);
            this.moduleList.Name = "moduleList";
            this.moduleList.Size = new System.Drawing.Size(536, 152);
            this.moduleList.TabIndex = 3;
            this.moduleList.UseCompatibleStateImageBehavior = false;
            this.moduleList.View = System.Windows.Forms.View.Details;
            // 
            // titleHeader
            // 
            this.titleHeader.Text = "Title";
            this.titleHeader.Width = 220;
            // 
            // versionHeader
            // 
            this.versionHeader.Text = "Version";
            this.versionHeader.Width = 55;
            // 
            // releaseHeader
            // 
            this.releaseHeader.Text = "Release Date";
            this.releaseHeader.Width = 97;
            // 
            // licenseHeader
            // 
            this.licenseHeader.Text = "License";
            this.licenseHeader.Width = 144;
            // 
            // descLabel
            // 
            this.descLabel.Location = new System.Drawing.Point(8, 176);
            this.descLabel.Name = "descLabel";
            this.descLabel.Size = new System.Drawing.Size(104, 16);
            this.descLabel.TabIndex = 4;
            this.descLabel.Text = "Description:";
            // 
            // description
            // 
            this.description.BackColor = System.Drawing.SystemColors.Control;
            this.description.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.description.Location = new System.Drawing.Point(8, 192);
            this.description.Multiline = true;
            this.description.Name = "description";
            this.description.ReadOnly = true;
            this.description.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.description.Size = new System.Drawing.Size(536, 110);
            this.description.TabIndex = 12;
            this.description.TabStop = false;
            // 
            // newProjectButton
            // 
            this.newProjectButton.Location = new System.Drawing.Point(116, 317);
            this.newProjectButton.Name = "newProjectButton";
            this.newProjectButton.Size = new System.Drawing.Size(103, 23);
            this.newProjectButton.TabIndex = 13;
            this.newProjectButton.Text = "New Project";
            // 
            // InstalledModulesDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(554, 352);
            this.Controls.Add(this.newProjectButton);
            this.Controls.Add(this.description);
            this.Controls.Add(this.descLabel);
            this.Controls.Add(this.moduleList);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.closeButton);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InstalledModulesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Installed Content Modules";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
