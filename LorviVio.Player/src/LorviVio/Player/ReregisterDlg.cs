/*
 * Shows a fixed-size dialog naming the Player and any license error; Register or Enter closes it
 * with OK, Cancel or Escape with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorviVio.Licensing;

namespace LorviVio.Player
{
	/// <summary>
	/// Tells a registered user that the Player's license is not valid, and why; OK registers again.
	/// </summary>
	class ReregisterDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public ReregisterDlg(ClientLicense license, Player player)
		{
			InitializeComponent();
			// A null player uses the fixed name; a null license or empty Error ends the sentence
			// with a period.
			messageLabel.Text = "The license of the " + (player == null ? "LorviVio Player" : player.Title) + " on this system is not valid" +
				(license == null || license.Error == "" ? "." : ": " + license.Error) +
				"\r\n\r\nWould you like to register again to receive a new license?";
		}

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Size = new System.Drawing.Size(376, 80);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(212, 100);
			this.okButton.Size = new System.Drawing.Size(84, 23);
			this.okButton.Text = "Register";
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(304, 100);
			this.cancelButton.Size = new System.Drawing.Size(84, 23);
			this.cancelButton.Text = "Cancel";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(400, 135);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.messageLabel, this.okButton, this.cancelButton });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Register Again";
			this.ResumeLayout(false);
		}
	}
}
