/*
 * Runs a WebClient file download inside a modal dialog, feeding its progress to the bar and
 * closing the form when it completes. Download waits in ShowDialog until the download finishes,
 * then rethrows any error and returns the file's size.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace LorviVio.ServiceClient
{
    /// <summary>
    /// Downloads a file while showing its progress.
    /// </summary>
    public class DownloadDialog : Form
    {
        private ProgressBar progressBar;
        private Label fileLabel;

        public DownloadDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Downloads url to filename through the proxy settings, and returns the bytes written.
        /// </summary>
        public int Download(string url, string filename, ProxySettings ps)
        {
            Exception error = null;
            WebClient client = new WebClient();
            if (ps != null && ps.Proxy != null)
                client.Proxy = ps.Proxy;

            fileLabel.Text = "Downloading " + Path.GetFileName(filename) + "...";
            client.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e) { progressBar.Value = e.ProgressPercentage; };
            // The error is kept for after ShowDialog returns, and Close ends the modal loop so
            // Download can go on.
            client.DownloadFileCompleted += delegate(object sender, AsyncCompletedEventArgs e) { error = e.Error; Close(); };
            // Starting in Shown means the form exists before any progress or completion event
            // tries to update or close it.
            Shown += delegate { client.DownloadFileAsync(new Uri(url), filename); };
            ShowDialog();

            if (error != null)
                throw new Exception("Error downloading '" + url + "' to '" + filename + "': " + error.Message, error);

            return (int)new FileInfo(filename).Length;
        }

        private void InitializeComponent()
        {
            this.progressBar = new ProgressBar();
            this.fileLabel = new Label();
            this.SuspendLayout();
            this.fileLabel.Location = new System.Drawing.Point(12, 12);
            this.fileLabel.Size = new System.Drawing.Size(360, 20);
            this.progressBar.Location = new System.Drawing.Point(12, 36);
            this.progressBar.Size = new System.Drawing.Size(360, 20);
            this.ClientSize = new System.Drawing.Size(384, 70);
            this.Controls.Add(this.fileLabel);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Download";
            this.ResumeLayout(false);
        }
    }
}
