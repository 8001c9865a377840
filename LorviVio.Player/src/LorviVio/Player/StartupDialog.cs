/*
 * Asks the user at startup whether to open a project, start a new one or browse for content
 * modules, and exposes the choice through Action once the dialog closes. With no installed
 * content, only browsing is enabled and preselected; otherwise opening a project is the default.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorviVio.Player
{
	class StartupDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox actionGroupBox;
		private System.Windows.Forms.RadioButton openProjectRadio;
		private System.Windows.Forms.RadioButton newProjectRadio;
		private System.Windows.Forms.RadioButton browseRadio;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.PictureBox pictureBox;

		/// <summary>
		/// Holds the constructor's default until OK is pressed, so after Cancel it still reads
		/// OpenProject or BrowseContent. Callers should check DialogResult before using it.
		/// </summary>
		private StartActions action;

		public StartActions Action
		{
			get { return action; }
		}

		/// <summary>
		/// Enables or disables only the browse option; it does not change which radio is checked or
		/// the default action.
		/// </summary>
		public bool AllowBrowse
		{
			get { return this.browseRadio.Enabled; }
			set { this.browseRadio.Enabled = value; }
		}

		public StartupDialog()
		{
			InitializeComponent();
			CenterToScreen();

			this.okButton.Click += new EventHandler(this.okButton_Click);
			this.closeButton.Click += new EventHandler(this.closeButton_Click);

			//If there are no installed modules, make the user browse for them.
			if (Content.InstalledContent.Count == 0)
			{
				this.openProjectRadio.Enabled = false;
				this.newProjectRadio.Enabled = false;
				this.browseRadio.Checked = true;
				action = StartActions.BrowseContent;
			}
			else
			{
				//Otherwise, default action is to open existing project.
				this.openProjectRadio.Checked = true;
				action = StartActions.OpenProject;
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// If no radio is checked, the action keeps its constructor default.
			if (this.openProjectRadio.Checked)
				action = StartActions.OpenProject;
			else if (this.newProjectRadio.Checked)
				action = StartActions.NewProject;
			else if (this.browseRadio.Checked)
				action = StartActions.BrowseContent;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupDialog));
			this.actionGroupBox = new System.Windows.Forms.GroupBox();
			this.browseRadio = new System.Windows.Forms.RadioButton();
			this.newProjectRadio = new System.Windows.Forms.RadioButton();
			this.openProjectRadio = new System.Windows.Forms.RadioButton();
			this.okButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.actionGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// actionGroupBox
			// 
			this.actionGroupBox.Controls.Add(this.browseRadio);
			this.actionGroupBox.Controls.Add(this.newProjectRadio);
			this.actionGroupBox.Controls.Add(this.openProjectRadio);
			this.actionGroupBox.Location = new System.Drawing.Point(112, 8);
			this.actionGroupBox.Name = "actionGroupBox";
			this.actionGroupBox.Size = new System.Drawing.Size(268, 96);
			this.actionGroupBox.TabIndex = 0;
			this.actionGroupBox.TabStop = false;
			this.actionGroupBox.Text = "Select an Action";
			// 
			// browseRadio
			// 
			this.browseRadio.Location = new System.Drawing.Point(16, 64);
			this.browseRadio.Name = "browseRadio";
			this.browseRadio.Size = new System.Drawing.Size(246, 24);
			this.browseRadio.TabIndex = 2;
			this.browseRadio.Text = "Browse for Available Content Modules";
			// 
			// newProjectRadio
			// 
			this.newProjectRadio.Location = new System.Drawing.Point(16, 40);
			this.newProjectRadio.Name = "newProjectRadio";
			this.newProjectRadio.Size = new System.Drawing.Size(246, 24);
			this.newProjectRadio.TabIndex = 1;
			this.newProjectRadio.Text = "Start a New Project";
			// 
			// openProjectRadio
			// 
			this.openProjectRadio.Location = new System.Drawing.Point(16, 16);
			this.openProjectRadio.Name = "openProjectRadio";
			this.openProjectRadio.Size = new System.Drawing.Size(246, 24);
			this.openProjectRadio.TabIndex = 0;
			this.openProjectRadio.Text = "Open an Existing Project";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(103, 120);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(215, 120);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			// 
			// pictureBox
			// 
			this.pictureBox.Image = ((System.Drawing.Image) (resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(8, 16);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(96, 72);
			this.pictureBox.TabIndex = 3;
			this.pictureBox.TabStop = false;
			// 
			// dialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(392, 151);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.actionGroupBox);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StartupDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "LorviVio Player";
			this.actionGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

	}
}
