/*
 * Shows an error message with collapsible exception details. When the form loads, it opens a
 * browser on a support alert URL built from the exception, license, version, player state and
 * active content module. The constructor fills the message and detail boxes, collapses the form,
 * hides the report button and wires the handlers. LoadingModule must be set before the form is
 * shown, because Load reads it once. The report handler writes a text report to a log file in the
 * user's documents folder and opens a mail message holding it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using LorviVio.Licensing;
using LorviVio.ServiceClient;

// A dialog that sends an error report to LorviVio technical support.

namespace LorviVio.Player
{
	class ErrorDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label errorMessage;
		private System.Windows.Forms.Button moreButton;
		private System.Windows.Forms.Button reportButton;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.TextBox exceptionBox;
		private System.Windows.Forms.TextBox traceBox;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button faqButton;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Tracks whether the details are shown. Only moreButton_Click changes it, and it starts
		/// false to match the collapsed height set in the constructor.
		/// </summary>
		private bool expanded;
		private IContentManager application;
		private Exception error;
		/// <summary>
		/// Name of a module being loaded, set through LoadingModule. When non-null it replaces the
		/// active content in the alert sent on Load.
		/// </summary>
		private string loading;

		public string LoadingModule
		{
			set { loading = value; }
		}

		public ErrorDialog(IContentManager app, string msg, Exception e)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			application = app;
			error = e;

			// Set dialog text.
			errorMessage.Text = msg;

			// Set message boxes to exception information.
			exceptionBox.Text = (e == null) ? "" : e.Message;
			// A null exception leaves both boxes empty, and the load handler then sends nothing.
			traceBox.Text = (e == null) ? "" : e.StackTrace;

			// Hide exceptions box.
			this.Height = exceptionBox.Location.Y + 16;

			// Position dialog in middle of screen.
			CenterToScreen();

			// Hide the mail report button.
			this.reportButton.Visible = false;
			// The button is both hidden and disabled, so its Click handler, wired below, can't be
			// reached from the dialog as shown.
			this.reportButton.Enabled = false;
			// Add event handlers.
			moreButton.Click   += new EventHandler(this.moreButton_Click);
			reportButton.Click += new EventHandler(this.reportButton_Click);
			closeButton.Click  += new EventHandler(this.closeButton_Click);
			faqButton.Click    += new EventHandler(this.faqButton_Click);

			// Bind help tips to buttons.
			this.toolTip.SetToolTip(moreButton, "View more details");
			this.toolTip.SetToolTip(reportButton, "Email the error details to LorviVio");
			this.toolTip.SetToolTip(faqButton, "Our list of frequently asked questions contain many helpful tips that may help you to quickly remedy your issue.");

			// Load runs once, just before the form first appears, so each new dialog sends its own
			// alert.
			Load += new EventHandler(this.ErrorDialog_Load);
		}

		// Escape a value for use in a URL query.
		private static string Encode(string value)
		{
			// Null becomes an empty string, so a missing value gives an empty query parameter
			// rather than an exception.
			return (value == null) ? "" : Uri.EscapeDataString(value);
		}

		// Log an exception to LorviVio's web server.
		private void ErrorDialog_Load(object sender, EventArgs e)
		{
			ClientLicense license = null;

			// Get license.
			if (application != null)
				license = (application.License == null) ? ClientLicense.Load(application) : application.License;

			// Without a stack trace there is no frame to report, so no alert is sent.
			if (error == null || error.StackTrace == null)
				return;

			// Get the first relevant stack trace section.
			string[] parts = error.StackTrace.Split('\n');
			// A trace with more than two lines keeps the last frame that mentions LorviVio and the
			// frame before it. For example, matches at 1 and 3 give first=2, last=3. With no match
			// both stay 0 and only the top frame is used. A two-line trace uses both lines, and a
			// one-line trace uses only that line.
			int first = 0, last = 0;
			if (parts.Length > 2)
			{
				for (int i = 0; i < parts.Length; i++)
				{
					string line = parts[i];
					if (line.Contains("LorviVio"))
					{
						last = i;
						first = (i == 0) ? 0 : i - 1;
					}
				}
			}
			else if (parts.Length > 1)
			{
				last = 1;
			}
			// Substring(6) drops the "   at " prefix the runtime puts before each frame, and
			// Replace removes the carriage return left by splitting on '\n'. The second frame is
			// appended after " - " only when last is above zero.
			string exTrace = parts[first].Substring(6).Replace("\r","") + ((last > 0) ? " - " + parts[last].Substring(6).Replace("\r", "") : "");
			string version = (application == null) ? System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3) : application.Version;
			string user = (license == null) ? "Unregistered" : license.Email;
			string lic = (license == null) ? "No License" : ((license.Error == "") ? "Valid" : license.Error);
			// An absent or invalid license reports the identifier from SystemIdentification; a
			// valid one reports the license's Mac value.
			string sid = ((license == null) || !license.Valid) ? SystemIdentification.Id : license.Mac;
			string mod = (application != null && (application.ActiveContent != null)) ? application.ActiveContent.ShortName + " " + application.ActiveContent.Version : "None Loaded";
			if (loading != null) //When the application is loading a module, override whatever is set to be it to the one that was actually selected because it hasn't officially loaded yet.
			{
				mod = "Loading " + loading;
			}
			// Log error to LorviVio website.
			EnumConverter stateConverter = new EnumConverter(typeof(PlayerState));
			if (error != null)
			{
				// Where Internet Explorer can't be started the alert is not sent, and the dialog still shows.
				try
				{
					Win32.LaunchIE("http://www.vendor.example/PlayerAlert.aspx?ver=" + Encode(version) + "&msg=" +
						Encode(error.Message) + "&ex=" + Encode(error.GetType().Name) + "&trc=" + Encode(exTrace) + "&state=" +
						Encode(stateConverter.ConvertToString(Player.State)) + "&userId=" + Encode(user) + "&sysId=" + Encode(sid) +
						"&lic=" + Encode(lic) + "&mod=" + Encode(mod) + "&os=" + Encode(SystemIdentification.OperatingSystem.ToString()));
				}
				catch (Exception) { }
				// The one-second pause runs on the UI thread inside Load, so the dialog appears
				// only after it.
				System.Threading.Thread.Sleep(1000);
			}
		}

		private void moreButton_Click(object sender, EventArgs e)
		{
			// Expand / collapse dialog.
			if (this.expanded)
			{
				this.Height = exceptionBox.Location.Y + 16;
				this.moreButton.Text = "More >>";
				this.expanded = false;
				this.toolTip.SetToolTip(this.moreButton, "View error details");
			}
			else
			{
				// The expanded height reaches 32 pixels past the trace box's bottom: 184 + 128 +
				// 32 = 344 with the designer layout.
				this.Height = traceBox.Location.Y + traceBox.Size.Height + 32;
				this.moreButton.Text = "<< Less";
				this.expanded = true;
				this.toolTip.SetToolTip(this.moreButton, "Hide error details");
			}
		}

		private void reportButton_Click(object sender, EventArgs e)
		{
			string report;
			ClientLicense license;
			StreamWriter log;

			MessageBox.Show(this, "This will send a detailed report to LorviVio technical support. In some cases, due to particular email and web browser settings, the report may be truncated. If you notice that your email does not contain the full error report (you should be able to see the 'end report' tag), please attach the file, LorviVioPlayerError.log, (from your 'My Documents' folder) to the email. This will help LorviVio support to quickly remedy your issue.");

			// Build error report.
			report = "(begin report)\r\nError: " + errorMessage.Text + "\r\nVersion: " + application.Version;
			if (application.License != null)
			{
				license = application.License;
				report += "\r\nLicensee: " + ((license == null) ? "None" : license.Email) +
					"\r\nLic. Error: " + ((license == null) ? "No License" : ((license.Error == "") ? "None" : license.Error)) +
					"\r\nLic. Id: " + license.Mac;
				if (application != null)
				{
					report += "\r\nContent Module: " + ((application.ActiveContent == null) ? "None Loaded" : application.ActiveContent.Title + " " + application.ActiveContent.Version);
				}
			}
			else
				report += "\r\nNo License ";
			// The system, OS, browser version, proxy and both detail boxes are appended whether or
			// not a license exists. The report always ends with the end tag the message box tells
			// the user to look for.
			report += "\r\nSys. Id: " + SystemIdentification.Id +
				"\r\nOS: " + SystemIdentification.OperatingSystem.Name + " SP " + SystemIdentification.OperatingSystem.ServicePack +
				"\r\nIE: v" + SystemIdentification.IEVersion +
				"\r\nProxy: " + ((application.Proxy == null || application.Proxy.Uri == null) ? "None" : application.Proxy.Uri) +
				"\r\nException: " + exceptionBox.Text + "\r\n" + traceBox.Text +
				"\r\n(end report)";

			// Write to log.
			try
			{
				// CreateText replaces any earlier log, so only the latest report is kept in the
				// user's documents folder.
				log = File.CreateText(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\LorviVioPlayerError.log");
				try
				{
					log.WriteLine(report);
				}
				finally
				{
					log.Close();
				}

				// Create new mail message to LorviVio technical support.
				if (application != null)
					application.BrowseTo("mailto:support@vendor.example?subject=Player%20Error:%20" +
						errorMessage.Text.Replace(" ", "%20") + "&body=" + report.Replace("\r\n", "%0D%0A").Replace(" ", "%20"));
				else
					Win32.LaunchIE("mailto:support@vendor.example?subject=Player%20Error:%20" +
						errorMessage.Text.Replace(" ", "%20") + "&body=" + report.Replace("\r\n", "%0D%0A").Replace(" ", "%20"));
			}
			catch (Exception)
			{
				// Could not mail report.
			}
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			// Reports Cancel to the caller, the same result the Escape key gives through
			// CancelButton.
			DialogResult = DialogResult.Cancel;	// Close dialog.
			Close();
		}

		private void faqButton_Click(object sender, EventArgs e)
		{
			Win32.LaunchIE("http://www.vendor.example/index.aspx?id=SupportFAQ");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.errorMessage = new System.Windows.Forms.Label();
			this.moreButton = new System.Windows.Forms.Button();
			this.traceBox = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.exceptionBox = new System.Windows.Forms.TextBox();
			this.reportButton = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.faqButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// errorMessage
			// 
			this.errorMessage.Location = new System.Drawing.Point(8, 16);
			this.errorMessage.Name = "errorMessage";
			this.errorMessage.Size = new System.Drawing.Size(448, 40);
			this.errorMessage.TabIndex = 0;
			// 
			// moreButton
			// 
			this.moreButton.Location = new System.Drawing.Point(12, 66);
			this.moreButton.Name = "moreButton";
			this.moreButton.Size = new System.Drawing.Size(105, 23);
			this.moreButton.TabIndex = 0;
			this.moreButton.Text = "More >>";
			// 
			// traceBox
			// 
			this.traceBox.Location = new System.Drawing.Point(8, 184);
			this.traceBox.Multiline = true;
			this.traceBox.Name = "traceBox";
			this.traceBox.ReadOnly = true;
			this.traceBox.ScrollBars = ScrollBars.Both;
			this.traceBox.Size = new System.Drawing.Size(448, 128);
			this.traceBox.TabIndex = 2;
			this.traceBox.WordWrap = false;
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(351, 66);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(105, 23);
			this.closeButton.TabIndex = 3;
			this.closeButton.Text = "Close";
			// 
			// exceptionBox
			// 
			this.exceptionBox.Location = new System.Drawing.Point(8, 104);
			this.exceptionBox.Multiline = true;
			this.exceptionBox.Name = "exceptionBox";
			this.exceptionBox.ReadOnly = true;
			this.exceptionBox.ScrollBars = ScrollBars.Vertical;
			this.exceptionBox.Size = new System.Drawing.Size(448, 72);
			this.exceptionBox.TabIndex = 4;
			// 
			// reportButton
			// 
			this.reportButton.Location = new System.Drawing.Point(125, 66);
			this.reportButton.Name = "reportButton";
			this.reportButton.Size = new System.Drawing.Size(105, 23);
			this.reportButton.TabIndex = 1;
			this.reportButton.Text = "Send Report";
			// 
			// faqButton
			// 
			this.faqButton.Location = new System.Drawing.Point(238, 66);
			this.faqButton.Name = "faqButton";
			this.faqButton.Size = new System.Drawing.Size(105, 23);
			this.faqButton.TabIndex = 2;
			this.faqButton.Text = "View FAQ";
			// 
			// dialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(466, 319);
			this.Controls.Add(this.faqButton);
			this.Controls.Add(this.reportButton);
			this.Controls.Add(this.exceptionBox);
			this.Controls.Add(this.traceBox);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.moreButton);
			this.Controls.Add(this.errorMessage);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Error";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
