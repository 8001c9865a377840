/*
 * Shows a single chart filling a dialog window, either a chart handed in or one a ChartBuilder
 * creates from a ChartDef and a DataTable. Both public constructors first run the private one,
 * which builds a placeholder chart and the builder. ShowChart then swaps the placeholder for the
 * real chart.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using LorviVio.Analysis;

namespace LorviVio.Reporting
{
	internal class ChartDialog : Form
	{
		private IContainer components;

		private ChartBuilder builder;

		private Chart chart;

		private ChartDialog()
		{
			this.InitializeComponent();
			this.builder = new ChartBuilder();
		}

		public ChartDialog(Chart c)
			: this()
		{
			this.ShowChart(c);
		}

		public ChartDialog(ChartDef cDef, DataTable table)
			: this()
		{
			// The builder used here is created in the private constructor, which runs before this
			// body.
			this.ShowChart(this.builder.CreateChart(cDef, table));
		}

		private void ShowChart(Chart c)
		{
			// A null chart, or the one already shown, leaves the controls unchanged.
			if (c != null && c != this.chart)
			{
				// Drops and releases the placeholder chart built in InitializeComponent, so only the
				// new chart fills the window.
				this.Controls.Remove(this.chart);
				this.chart.Dispose();
				c.Dock = DockStyle.Fill;
				this.Controls.Add(c);
			}
			this.chart = c;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ChartArea chartArea = new ChartArea();
			Legend legend = new Legend();
			Series series = new Series();
			Series series2 = new Series();
			this.chart = new Chart();
			this.chart.BeginInit();
			this.SuspendLayout();
			chartArea.Name = "Default";
			this.chart.ChartAreas.Add(chartArea);
			this.chart.Dock = DockStyle.Fill;
			legend.Alignment = StringAlignment.Center;
			legend.Docking = LegendDocking.Bottom;
			legend.Name = "Default";
			this.chart.Legends.Add(legend);
			this.chart.Location = new Point(0, 0);
			this.chart.Name = "chart";
			this.chart.Palette = ChartColorPalette.BrightPastel;
			series.BorderColor = Color.FromArgb(64, 64, 64);
			series.Name = "Series1";
			series.ShadowOffset = 1;
			series2.BorderColor = Color.FromArgb(64, 64, 64);
			series2.Name = "Series2";
			series2.ShadowOffset = 1;
			this.chart.Series.Add(series);
			this.chart.Series.Add(series2);
			this.chart.Size = new Size(632, 406);
			this.chart.TabIndex = 0;
			this.chart.Text = "Chart";
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(632, 406);
			this.Controls.Add(this.chart);
			this.DoubleBuffered = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChartDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Chart";
			this.chart.EndInit();
			this.ResumeLayout(false);
		}
	}
}
