/*
 * A modal dialog that shows the active proxy from a ProxySettings object and lets the user enter a
 * manual proxy URL and optional credentials. The constructor copies the settings into the controls
 * and enables the fields to match. The OK handler trims the input and calls ps.SetManualProxy only
 * when a manual URL is given. It writes accepted values back into the same object the caller
 * passed in, which SystemProxySettings returns. Errors show a message box; choosing Cancel there
 * keeps the dialog open, while other answers close it with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;

namespace LorviVio.ServiceClient
{
	public class ProxyDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.GroupBox authorizationBox;
		private System.Windows.Forms.TextBox urlEdit;
		private System.Windows.Forms.TextBox usernameEdit;
		private System.Windows.Forms.TextBox passwordEdit;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.CheckBox authenticationCheck;
		private System.Windows.Forms.Label activeProxyLabel;
		private System.Windows.Forms.TextBox activeProxyEdit;
		private System.Windows.Forms.CheckBox manualProxyCheck;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The caller's settings object, changed in place by okButton_Click rather than copied, so
		/// the caller sees edits even without reading SystemProxySettings.
		/// </summary>
		ProxySettings ps;


		public ProxySettings SystemProxySettings
		{
			get
			{
				return ps;
			}
		}

		public ProxyDialog(ProxySettings proxySettings)
		{
			ps = proxySettings;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			CenterToScreen();


			okButton.Click      += new EventHandler(okButton_Click);
			cancelButton.Click  += new EventHandler(cancelButton_Click);
			authenticationCheck.Click += new EventHandler(authenticationCheck_Click);
			manualProxyCheck.Click += new EventHandler(manualProxyCheck_Click);
	
			activeProxyEdit.Text = ps.Uri;
			urlEdit.Text         = ps.ManualUri;
			usernameEdit.Text    = ps.UserName;
			passwordEdit.Text    = ps.Password;
			// Chained assignment: the manual box is checked and the URL field enabled only when a
			// non-empty ManualUri was loaded, e.g. ManualUri "" leaves both off.
			manualProxyCheck.Checked = urlEdit.Enabled = urlEdit.Text != "";
			
			// Credentials count as in use only when a user name is stored; a stored password with
			// an empty user name leaves the box unchecked and the fields disabled.
			if(usernameEdit.Text != "")
			{
				authenticationCheck.Checked = true;
				authorizationBox.Enabled = true;
				usernameEdit.Enabled     = true;
				passwordEdit.Enabled     = true;
			}

		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			
		    string username = null;
		    string password = null;


			// When authentication is off, username and password stay null, and the stored
			// credentials are cleared before the proxy test, so they remain cleared even if the
			// test fails.
			if (authenticationCheck.Checked)
			{
				username = usernameEdit.Text.Trim();
				password = passwordEdit.Text.Trim();
			}
			else
			{
				//user does not use authentication in their proxy
				ps.UserName = null;
				ps.Password = null;
			}
			
			bool cancelled = false;
			Cursor.Current = Cursors.WaitCursor;

			// SetManualProxy runs only when the box is checked and the trimmed URL is non-empty;
			// otherwise the else branch saves directly, storing any leftover URL text as ManualUri
			// even with the box unchecked.
			try
			{
				//if there was a URL entered, try updating the proxy setting with it using the username and password given
				if (manualProxyCheck.Checked && urlEdit.Text.Trim().Length > 0 && !ps.SetManualProxy(urlEdit.Text.Trim(), username, password))
				{
					// cancelled is true only when the user picks Cancel, which keeps the dialog
					// open for corrections; in this branch the new credentials and URL are not
					// assigned to ps here.
					cancelled = MessageBox.Show(this,
						"The information you have entered for the proxy server does " +
						"not seem to be valid. A connection to the internet cannot " +
						"be made using this information, therefore these settings will " +
						"not be used at the present time. However, your settings have been " +
						"saved and will be tried on future startups. If you wish, press "+
						"'Cancel' to go back and change these settings now.", 
						"Internet Connection Error", MessageBoxButtons.OKCancel) == DialogResult.Cancel;
				}
				else
				{
					//this all is correct, so let's save the settings.
					ps.UserName = authenticationCheck.Checked ? username : null;
					ps.Password = authenticationCheck.Checked ? password : null;
					ps.ManualUri = urlEdit.Text.Trim() == "" ? null : urlEdit.Text.Trim();
				}
				Cursor.Current = Cursors.Default;
			}
			catch(System.UriFormatException )
			{
				cancelled = MessageBox.Show(this,
					"The URL you have entered for the proxy server is not valid and will not " +
					"be saved. If you wish, press 'Cancel' to go back and change these " +
					"settings now.", "Invalid Proxy URL", MessageBoxButtons.OKCancel) == DialogResult.Cancel;
			}
			catch(ContactException ce)
			{
				cancelled = MessageBox.Show(this,
					ce.Message + " Please check your proxy settings." +
					"If you wish, press 'Cancel' to go back and change these " +
					"settings now.", "Internet Connection Error", MessageBoxButtons.OKCancel) == DialogResult.Cancel;
			}
			catch (System.Exception ex)
			{
				// Unexpected errors only show a message; cancelled stays false, so the dialog
				// still closes with DialogResult.OK.
				MessageBox.Show(this,"An error occured try to save your proxy settings: " + ex.Message);
			}
    		
			if (!cancelled)
			{				    
				//the settings have already been saved, set the result and close this form
				DialogResult = DialogResult.OK;
				Close();
			}      
		}

		/// <summary>
		/// Leaves ps untouched; the form's CancelButton also routes the Escape key through this
		/// button.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			//user has cancelled making any changes, close this form without doing anything
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void manualProxyCheck_Click(object sender, System.EventArgs e)
		{
			// urlEdit starts enabled only when a manual URL was loaded; this handler follows the box.
			urlEdit.Enabled = manualProxyCheck.Checked;
		}

		private void authenticationCheck_Click(object sender, System.EventArgs e)
		{
			//proxy requires user name and password, so we enable the edit boxes to allow the user to enter
			//this information
			authorizationBox.Enabled = authenticationCheck.Checked;
			usernameEdit.Enabled     = authenticationCheck.Checked;
			passwordEdit.Enabled     = authenticationCheck.Checked;
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose, not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			this.authenticationCheck = new System.Windows.Forms.CheckBox();
			this.urlEdit = new System.Windows.Forms.TextBox();
			this.authorizationBox = new System.Windows.Forms.GroupBox();
			this.passwordEdit = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameEdit = new System.Windows.Forms.TextBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.activeProxyLabel = new System.Windows.Forms.Label();
			this.activeProxyEdit = new System.Windows.Forms.TextBox();
			this.manualProxyCheck = new System.Windows.Forms.CheckBox();
			this.authorizationBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// authenticationCheck
			// 
			this.authenticationCheck.Location = new System.Drawing.Point(12, 139);
			this.authenticationCheck.Name = "authenticationCheck";
			this.authenticationCheck.Size = new System.Drawing.Size(350, 24);
			this.authenticationCheck.TabIndex = 2;
			this.authenticationCheck.Text = "My Proxy Server Requires a User Name and Password";
			// 
			// urlEdit
			// 
			this.urlEdit.Enabled = false;
			this.urlEdit.Location = new System.Drawing.Point(12, 101);
			this.urlEdit.Name = "urlEdit";
			this.urlEdit.Size = new System.Drawing.Size(350, 21);
			this.urlEdit.TabIndex = 3;
			// 
			// authorizationBox
			// 
			this.authorizationBox.Controls.Add(this.passwordEdit);
			this.authorizationBox.Controls.Add(this.passwordLabel);
			this.authorizationBox.Controls.Add(this.usernameEdit);
			this.authorizationBox.Controls.Add(this.usernameLabel);
			this.authorizationBox.Enabled = false;
			this.authorizationBox.Location = new System.Drawing.Point(12, 167);
			this.authorizationBox.Name = "authorizationBox";
			this.authorizationBox.Size = new System.Drawing.Size(350, 88);
			this.authorizationBox.TabIndex = 5;
			this.authorizationBox.TabStop = false;
			this.authorizationBox.Text = "Authorization";
			// 
			// passwordEdit
			// 
			this.passwordEdit.Location = new System.Drawing.Point(94, 56);
			this.passwordEdit.Name = "passwordEdit";
			this.passwordEdit.PasswordChar = '*';
			this.passwordEdit.Size = new System.Drawing.Size(250, 21);
			this.passwordEdit.TabIndex = 3;
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(6, 59);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(82, 16);
			this.passwordLabel.TabIndex = 2;
			this.passwordLabel.Text = "Password:";
			// 
			// usernameEdit
			// 
			this.usernameEdit.Location = new System.Drawing.Point(94, 24);
			this.usernameEdit.Name = "usernameEdit";
			this.usernameEdit.Size = new System.Drawing.Size(250, 21);
			this.usernameEdit.TabIndex = 1;
			// 
			// usernameLabel
			// 
			this.usernameLabel.Location = new System.Drawing.Point(6, 27);
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size(82, 16);
			this.usernameLabel.TabIndex = 0;
			this.usernameLabel.Text = "User Name:";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(102, 277);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(198, 277);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			// 
			// activeProxyLabel
			// 
			this.activeProxyLabel.Location = new System.Drawing.Point(12, 10);
			this.activeProxyLabel.Name = "activeProxyLabel";
			this.activeProxyLabel.Size = new System.Drawing.Size(280, 16);
			this.activeProxyLabel.TabIndex = 8;
			this.activeProxyLabel.Text = "Active Proxy Server";
			// 
			// activeProxyEdit
			// 
			this.activeProxyEdit.Location = new System.Drawing.Point(12, 28);
			this.activeProxyEdit.Name = "activeProxyEdit";
			this.activeProxyEdit.ReadOnly = true;
			this.activeProxyEdit.Size = new System.Drawing.Size(350, 21);
			this.activeProxyEdit.TabIndex = 9;
			// 
			// manualProxyCheck
			// 
			this.manualProxyCheck.Location = new System.Drawing.Point(12, 58);
			this.manualProxyCheck.Name = "manualProxyCheck";
			this.manualProxyCheck.Size = new System.Drawing.Size(350, 40);
			this.manualProxyCheck.TabIndex = 10;
			this.manualProxyCheck.Text = "Manually Specify a Proxy Server URL (ie. http://my.proxy.server:port_no):";
			// 
			// ProxyDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(374, 312);
			this.Controls.Add(this.manualProxyCheck);
			this.Controls.Add(this.activeProxyEdit);
			this.Controls.Add(this.activeProxyLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.authorizationBox);
			this.Controls.Add(this.urlEdit);
			this.Controls.Add(this.authenticationCheck);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProxyDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Internet Proxy Settings";
			this.authorizationBox.ResumeLayout(false);
			this.authorizationBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
