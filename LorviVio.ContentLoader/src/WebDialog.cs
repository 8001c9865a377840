using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using mshtml;

using LorviVio.Browser;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// Summary description for WebDialog.
	/// </summary>
	public class WebDialog : System.Windows.Forms.Form, IHostGUI
	{
		// required for custom borders
		const int CS_DROPSHADOW= 0x00020000;
		private System.Windows.Forms.Panel webPanel;
		private System.Windows.Forms.Panel bottomPanel;
		private System.Windows.Forms.Button okButton;

		private System.ComponentModel.Container components= null;

		ContentModule cm;
		ContentBrowser browser;

		/*
		*	The constructor for the form
		*/
		public WebDialog(ContentModule module, string url)
		{
			// The module is kept so OnOK can refresh its own browser after committing.
			cm= module;
			
			InitializeComponent();

			// create our content control
			browser= new ContentBrowser(module, this, url);
			// navigate to the url
			browser.Navigate(null);

			// update the title
			Text= "LorviVio Player - " + module.Title;

			// event handlers
			Resize+= new EventHandler(OnResize);
			okButton.Click+= new EventHandler(OnOK);
		}

		/// <summary>
		/// Overide form parameters to add a drop shadow
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp= base.CreateParams;
				// Adds the drop shadow at window-class level, since the form has no border.
				cp.ClassStyle |= CS_DROPSHADOW;
				return cp;
			}
		}

		/// <summary>
		/// Resets button alignment/visibility for resizing
		/// </summary>
		private void OnResize(object sender, System.EventArgs e)
		{

			// Enforces a minimum size of 450 by 350 by resizing again from within Resize.
			if (this.Width < 450)
				this.Width= 450;
			if (this.Height < 350)
				this.Height= 350;

			// update button
			okButton.Left= Size.Width / 2 - okButton.Width / 2;
		}

		/// <summary>
		/// Sends a message to the server to update all dependent cells
		/// Shows the result in a message box
		/// Updates the page with new result
		///	Closes the dialog
		/// </summary>
		private void OnOK(object sender, System.EventArgs e)
		{
			IHTMLDocument doc= browser.WebBrowser.Document as IHTMLDocument;
			IHTMLDocument2 doc2= browser.WebBrowser.Document as IHTMLDocument2;
			if (doc != null)
			{
				try
				{
					// get if element
					Type type= doc.Script.GetType();
					// The focused input may not have fired its change yet, so its value is pushed
					// with SetData before CommitChanges; checkboxes and radios are skipped.
					HTMLInputElementClass elem= doc2.activeElement as HTMLInputElementClass;
					// before commiting we have to make sure we save the cell value
					// get script module
					if (elem != null && elem.type != "checkbox" && elem.type != "radio")
					{
						object[] args= {elem.id, elem.value};
						type.InvokeMember("SetData", BindingFlags.InvokeMethod, null, doc.Script, args);
					}
					// update the external data
					type.InvokeMember("CommitChanges", BindingFlags.InvokeMethod, null, doc.Script, null);
				}
				catch (Exception x)
				{
					// Commit errors are reported; the refresh and close still run.
					MessageBox.Show(this, "Your changes could not be saved: " + x.Message, "Content Module");
				}
				finally
				{
					// update
					cm.Browser.Refresh();
				}
			}

			DialogResult= System.Windows.Forms.DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// dispose the browser control
				browser.Dispose();
				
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebDialog));
			this.webPanel = new System.Windows.Forms.Panel();
			this.bottomPanel = new System.Windows.Forms.Panel();
			this.okButton = new System.Windows.Forms.Button();
			this.bottomPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// webPanel
			// 
			this.webPanel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.webPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.webPanel.Location = new System.Drawing.Point(0, 0);
			this.webPanel.Name = "webPanel";
			this.webPanel.Size = new System.Drawing.Size(880, 588);
			this.webPanel.TabIndex = 0;
			// 
			// bottomPanel
			// 
			this.bottomPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bottomPanel.BackgroundImage")));
			this.bottomPanel.Controls.Add(this.okButton);
			this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomPanel.Location = new System.Drawing.Point(0, 586);
			this.bottomPanel.Name = "bottomPanel";
			this.bottomPanel.Size = new System.Drawing.Size(880, 34);
			this.bottomPanel.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(403, 8);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "Close";
			// 
			// WebDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(880, 620);
			this.Controls.Add(this.webPanel);
			this.Controls.Add(this.bottomPanel);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WebDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "LorviVio Player";
			this.bottomPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns the panel that contains the page
		/// </summary>
		public Panel Panel
		{
			get { return webPanel; }
		}

		/// <summary>
		/// Changes the default cursor
		/// </summary>
		public Browser.Cursor CursorState
		{
			set {
				if (value == Browser.Cursor.Ready)
					System.Windows.Forms.Cursor.Current= Cursors.Default;
				else if (value == Browser.Cursor.Wait)
					System.Windows.Forms.Cursor.Current= Cursors.WaitCursor;
			}
		}

		/// <summary>
		/// Exposes the form to the browser
		/// </summary>
		public Form TopForm
		{
			get { return this; }
		}

		/// <summary>
		/// Handles the displaying of "fatal" errors
		/// </summary>
		public void ShowError(string message, Exception exception)
		{
			// ShowError may be called from a worker thread, such as the DOM check, so it marshals
			// to the UI thread before showing the box.
			if (InvokeRequired) {
				Invoke(new Callback( delegate{this.ShowError(message, exception);} ));
				return;
			}
			MessageBox.Show(this, message);
		}

		/// <summary>
		/// Updates the browser label
		/// </summary>
		public string Status
		{
			// The dialog has no status label, so status text is discarded.
			set {}
		}
	}
}
