/*
 * Builds a read-only text report of one cell of the active module. The report gives the cell's id,
 * type, worksheet, upper-case column letters, 1-based row and modified flag, followed by its raw
 * and shown value, or by the error and stack trace that reading the value throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// Shows one cell of the active module: where it is, and its value or the error its formula
	/// gives.
	/// </summary>
	public class CellDiagnosticDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox detailsBox;

		public CellDiagnosticDialog(string cellId)
		{
			InitializeComponent();
			this.Text = "Cell Details - " + cellId;
			detailsBox.Text = Describe(cellId);
		}

		private static string Describe(string cellId)
		{
			Cell cell;
			// An unknown id makes FindCell throw, and its message becomes the whole report.
			try { cell = ContentModule.ActiveModule.FindCell(cellId); }
			catch (Exception ex) { return ex.Message; }

			string details = "Cell: " + cell.Id + "\r\nType: " + cell.GetType().Name +
				"\r\nWorksheet: " + cell.Worksheet + ", column " + ContentModule.columnArray[cell.X].ToUpper() + ", row " + (cell.Y + 1) +
				"\r\nModified: " + cell.Modified + "\r\n";
			// Reading RawData or Data can throw, so the location lines built above are kept and
			// the error follows them.
			try
			{
				return details + "Value: " + cell.RawData + "\r\nShown as: " + cell.Data;
			}
			catch (Exception ex)
			{
				return details + "Error: " + ex.Message + "\r\n" + ex.StackTrace;
			}
		}

		private void InitializeComponent()
		{
			this.detailsBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.detailsBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.detailsBox.Font = new System.Drawing.Font(FontFamily.GenericMonospace, 9F);
			this.detailsBox.Multiline = true;
			this.detailsBox.ReadOnly = true;
			this.detailsBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.detailsBox.WordWrap = false;
			this.ClientSize = new System.Drawing.Size(560, 300);
			this.Controls.Add(this.detailsBox);
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Cell Details";
			this.ResumeLayout(false);
		}
	}
}
