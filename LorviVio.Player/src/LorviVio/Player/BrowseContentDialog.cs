/*
 * Fills a list from the module nodes that Content.GetAllTools returns, with one row per module:
 * title, version, category, release date and an installed mark, and the Content kept in the row's
 * Tag. Selecting a single row enables Install and shows that module's description. Install passes
 * the application's license to Content.Install and marks the row when it succeeds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace LorviVio.Player
{
	/// <summary>
	/// Lists the content modules that the discovery service offers, and installs the one chosen.
	/// </summary>
	class BrowseContentDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView moduleList;
		private System.Windows.Forms.TextBox description;
		private System.Windows.Forms.Button installButton;
		private System.Windows.Forms.Button closeButton;

		private IContentManager application;

		public BrowseContentDialog(IContentManager app)
		{
			application = app;
			InitializeComponent();

			// If reading the offered modules fails, the list keeps the rows added so far and the
			// description box shows the message.
			try
			{
				foreach (XmlNode n in Content.GetAllTools(app).SelectNodes("modules/module"))
				{
					Content c = new Content(app, n);
					ListViewItem item = new ListViewItem(new string[] { c.Title, c.Version, c.Category, c.ReleaseDate.ToShortDateString(),
						Content.IsModuleInstalled(c.ShortName) ? "Installed" : "" });
					item.Tag = c;
					moduleList.Items.Add(item);
				}
			}
			catch (Exception e)
			{
				description.Text = e.Message;
			}

			moduleList.SelectedIndexChanged += new EventHandler(moduleList_SelectedIndexChanged);
			installButton.Click += new EventHandler(installButton_Click);
		}

		private Content Selected
		{
			// MultiSelect is off, so null means that no row is selected.
			get { return moduleList.SelectedItems.Count == 1 ? (Content)moduleList.SelectedItems[0].Tag : null; }
		}

		private void moduleList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Install is enabled only with a selection, so installButton_Click always finds a
			// Content.
			installButton.Enabled = Selected != null;
			description.Text = Selected == null ? "" : Selected.Description;
		}

		private void installButton_Click(object sender, EventArgs e)
		{
			Content c = Selected;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				if (Content.Install(application, c.ShortName, application.License))
				{
					// Index 4 is the untitled status column, and the selected row is the one just
					// installed.
					moduleList.SelectedItems[0].SubItems[4].Text = "Installed";
					MessageBox.Show(this, c.Title + " has been installed.", "Install");
				}
				else
					MessageBox.Show(this, c.Title + " could not be installed.", "Install");
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Install");
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void InitializeComponent()
		{
			this.moduleList = new System.Windows.Forms.ListView();
			this.description = new System.Windows.Forms.TextBox();
			this.installButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.moduleList.Columns.Add("Title", 220);
			this.moduleList.Columns.Add("Version", 60);
			this.moduleList.Columns.Add("Category", 90);
			this.moduleList.Columns.Add("Released", 80);
			this.moduleList.Columns.Add("", 70);
			this.moduleList.FullRowSelect = true;
			this.moduleList.HideSelection = false;
			this.moduleList.Location = new System.Drawing.Point(8, 8);
			this.moduleList.MultiSelect = false;
			this.moduleList.Size = new System.Drawing.Size(536, 160);
			this.moduleList.View = System.Windows.Forms.View.Details;
			this.description.Location = new System.Drawing.Point(8, 176);
			this.description.Multiline = true;
			this.description.ReadOnly = true;
			this.description.Size = new System.Drawing.Size(536, 80);
			this.installButton.Enabled = false;
			this.installButton.Location = new System.Drawing.Point(330, 264);
			this.installButton.Size = new System.Drawing.Size(103, 23);
			this.installButton.Text = "Install";
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(441, 264);
			this.closeButton.Size = new System.Drawing.Size(103, 23);
			this.closeButton.Text = "Close";
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(552, 296);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.moduleList, this.description, this.installButton, this.closeButton });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Browse for New Content Modules";
			this.ResumeLayout(false);
		}
	}
}
