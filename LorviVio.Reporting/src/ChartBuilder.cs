/*
 * Builds charting-control Chart objects from a DataTable whose first column holds the X values and
 * whose other columns hold the Y values. Callers can pass a fixed ChartType, which CreateChart
 * maps to one of the Create*Chart methods and a label format. They can instead pass a ChartDef
 * that lists series, plot types, a threshold and error bounds. Every path starts with BuildChart
 * for the shared look, fills series through AddSeries or a percentage variant, then applies a
 * Format*Series method for the plot type. The size, legend, border and currency fields are read at
 * each build, so set them first; SaveChart and CreateThumb write the chart as a JPEG and read a
 * small preview back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Dundas.Charting.WinControl;
using LorviVio.Analysis;

namespace LorviVio.Reporting
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ChartBuilder
	{
		/// <summary>
		/// Label format strings; the currency variants prefix currencySymbol, e.g. "$" +
		/// FormatDecimal gives "$#,##0", which shows 1234.5 as "$1,235".
		/// </summary>
		public const string
			FormatCurrency = "C",
			FormatDecimal = "#,##0",
			FormatDecimal1 = "#,##0.0",
			FormatDecimal2 = "#,##0.00",
			FormatInteger = "0",
			FormatPercent = "P1";

		/// <summary>
		/// Shared by all instances and incremented on every BuildChart call, so charts get distinct
		/// names within the process: chart0/Chart0, then chart1/Chart1.
		/// </summary>
		private static int chartNumber = 0;

		protected string currencySymbol;
		/// <summary>
		/// AddSeries multiplies by this only for series whose format starts with currencySymbol; a
		/// rate of 1 plots values as stored.
		/// </summary>
		protected double exchangeRate;
		protected double maxAxisValue;
		/// <summary>
		/// The width picks the layout: under 700 pixels, BuildChart uses 8-point labels and drops
		/// the title, and column charts get narrower bars.
		/// </summary>
		protected Size chartSize;
		protected bool showLegend;
		protected bool hideBorder;

		/// <summary>
		/// Adds one chart area named "Default", which every other method looks up by that name. A
		/// legend, also named "Default", is added only when showLegend is set. A null yAxisFormat
		/// keeps the control's default label format.
		/// </summary>
		protected static Chart BuildChart(string chartTitle, string yAxisFormat, Size chartSize, bool showLegend, bool hideBorder)
		{
			// Setup date chart
			Chart chart = new Chart();
			chart.Name = "chart" + chartNumber;
			chart.Size = chartSize;
			chart.TabIndex = 0;
			chart.Text = "Chart" + (chartNumber++);
			chart.Palette = ChartColorPalette.Berries;
			chart.BackColor = Color.FromArgb(242, 239, 255);
			chart.BackGradientType = GradientType.TopBottom;
			chart.BorderColor = Color.Black;
			chart.BorderLineColor = Color.Black;
			chart.BorderLineStyle = ChartDashStyle.Solid;
			chart.BorderLineWidth = 1;
			chart.BorderSkin.PageColor = Color.White;
			chart.BorderSkin.SkinStyle = (hideBorder ? BorderSkinStyle.None : BorderSkinStyle.Emboss);
			chart.Margin = new Padding(1);

			// Setup chart area
			ChartArea chartArea = new ChartArea();
			chartArea.AxisX.Margin = false;
			chartArea.Name = "Default";
			chartArea.ShadowOffset = 3;
			// The default 650x450 size counts as small, so default charts get the 8-point labels
			// and no title.
			bool smallChart = chartSize.Width < 700;
			int fontSize = (smallChart ? 8 : 7);
			chartArea.AxisX.LabelStyle.Font = new Font("Verdana",fontSize,FontStyle.Regular ,GraphicsUnit.Point);
			chartArea.AxisY.LabelStyle.Font = new Font("Verdana",fontSize,FontStyle.Regular ,GraphicsUnit.Point);

			if (yAxisFormat != null)
				chartArea.AxisY.LabelStyle.Format = yAxisFormat;

			chart.ChartAreas.Add(chartArea);

			// Legend
			if (showLegend)
			{
				Legend legend = new Legend();
				legend.Name = "Default";
				chart.Legends.Add(legend);
				legend.Alignment = StringAlignment.Center;
				legend.Docking = LegendDocking.Bottom;
				legend.Font = new Font("Verdana",fontSize, FontStyle.Regular, GraphicsUnit.Point);
			}
			else
				chart.Legends.Clear();

			// Title
			if (chartTitle != null && !smallChart)
			{
				Title title = new Title();
				title.Name = "Title";
				title.Text = chartTitle;
				title.Font = new Font("Verdana", 11, FontStyle.Bold, GraphicsUnit.Point);
				chart.Titles.Add(title);
			}

			return chart;
		}

		/// <summary>
		/// Sets only the shared look and the label format; the chart type is left for a
		/// Format*Series method to set afterwards.
		/// </summary>
		protected static Series BuildSeries(string name, string format)
		{
			Series series = new Series();
			series.BorderColor = Color.FromArgb(64, 64, 64);
			series.Name = name;
			series.ShadowOffset = 1;
			series.LabelFormat = format;

			return series;
		}

		/// <summary>
		/// A null chart is ignored; anything else is always written as JPEG, whatever the file
		/// extension.
		/// </summary>
		public static void SaveChart(Chart chart, string filename)
		{
			if (chart != null)
				chart.SaveAsImage(filename, ChartImageFormat.Jpeg);
		}

		/// <summary>
		/// Returns a thumbnail 100 pixels wide, with the height kept in proportion, e.g. 400x300
		/// becomes 100x75. It is taken from a Bitmap copy, so the loaded image and the copy are
		/// both disposed before returning. A missing file gives null, and so does any exception,
		/// since all of them are caught.
		/// </summary>
		public static Image CreateThumb(string filename)
		{
			Image img = null;
			try
			{
				if (File.Exists(filename))
					using (Image image = Image.FromFile(filename))
						using (Bitmap bm = new Bitmap(image))
							img = bm.GetThumbnailImage(100, (100 * bm.Height) / bm.Width, null, IntPtr.Zero);
			}
			catch (Exception){}
			return img;
		}


		public double MaxAxisValue
		{
			get { return maxAxisValue; }
			set { maxAxisValue = value; }
		}

		public Size ChartSize
		{
			get { return chartSize; }
			set { chartSize = value; }
		}

		public bool ShowLegend
		{
			get { return showLegend; }
			set { showLegend = value; }
		}

		public bool HideBorder
		{
			get { return hideBorder; }
			set { hideBorder = value; }
		}


		/// <summary>
		/// Uses a "$" symbol and a rate of 1, so currency values are plotted unchanged.
		/// </summary>
		public ChartBuilder() :
			this("$", 1) { }

		public ChartBuilder(string currency, double exchange)
		{
			currencySymbol = currency;
			exchangeRate = exchange;
			maxAxisValue = 0.0d;
			chartSize = new Size(650,450);
		}


		/// <summary>
		/// A ChartType with no case here returns null. The currency types prefix currencySymbol to
		/// the format, and that prefix is also how AddSeries decides to apply exchangeRate.
		/// </summary>
		public Chart CreateChart(string title, ChartType type, DataTable table)
		{
			Chart chart = null;

			switch (type)
			{
				case ChartType.AreaChart:         chart = CreateAreaChart(title, table, FormatDecimal); break;
				case ChartType.PieChartPercent:   chart = CreatePieChart(title, table, FormatPercent); break;
				case ChartType.PieChartCurrency:  chart = CreatePieChart(title, table, currencySymbol + FormatDecimal); break;
				case ChartType.ColumnChart:       chart = CreateColumnChart(title, table, FormatDecimal); break;
				case ChartType.ColumnChartCurrency: chart = CreateColumnChart(title, table, currencySymbol + FormatDecimal); break;
				case ChartType.ColumnChartDecimal: chart = CreateColumnChart(title, table, "0.00"); break;
				case ChartType.LineChart:         chart = CreateLineChart(title, table, FormatDecimal); break;
				case ChartType.LineChartCurrency: chart = CreateLineChart(title, table, currencySymbol + FormatDecimal); break;
				case ChartType.LineChartDecimal: chart = CreateLineChart(title, table, "0.00"); break;
				case ChartType.LineChartPercent:  chart = CreateLineChart(title, table, "%"); break;
				case ChartType.LineColumnChart:   chart = CreateLineColumnChart(title, table, "0.00"); break;
				case ChartType.LineChartDualYAxis: chart = CreateLineDualYAxisChart(title, table, "0.00"); break;
			}
			return chart;
		}


		/// <summary>
		/// chartDef.DataSeries needs at least one entry, because the first entry's format becomes
		/// the Y-axis label format. An empty XAxisName hides the X labels, while a null one titles
		/// the axis with the first column's name, apostrophes removed.
		/// </summary>
		public virtual Chart CreateChart(ChartDef chartDef, DataTable table)
		{
			Chart chart = BuildChart(chartDef.ChartName, chartDef.DataSeries[0].Format, chartSize, showLegend, hideBorder);

			// X-axis Formatting
			if (chartDef.XAxisName != "")
			{
				chart.ChartAreas["Default"].AxisX.Title = (chartDef.XAxisName == null ? table.Columns[0].ColumnName.Replace("'", "") : chartDef.XAxisName);
				chart.ChartAreas["Default"].AxisX.TitleFont = new Font("Verdana", 8, FontStyle.Regular, GraphicsUnit.Point);
			}
			else
				chart.ChartAreas["Default"].AxisX.LabelStyle.Enabled = false;


			// Filled with one point per row at the fixed Threshold value while the first series is
			// handled. It is added only after all data series, so it is drawn and listed last.
			Series threshold = new Series();
			// Series without a ColumnName take data columns in order from column 1, while named
			// series are looked up by name and leave this counter alone. Once the counter reaches
			// the column count, every later series is skipped, named or not; e.g. with columns X,
			// A and B and three unnamed series, the third is dropped.
			int dataCol = 1;
			foreach (ChartDef.Series s in chartDef.DataSeries)
			{
				if (dataCol >= table.Columns.Count)
					continue;

				DataColumn col = (s.ColumnName == null ? table.Columns[dataCol++] : table.Columns[s.ColumnName]);
				Series series = BuildSeries(s.ColumnName == null ? col.ColumnName : s.ColumnName, s.Format);
				chart.Series.Add(series);

				// Add data points
				for (int i = 0; i < table.Rows.Count; ++i)
					series.Points.AddXY(table.Rows[i][0], Convert.ToDouble(table.Rows[i][col]));

				// Resolve Y-axis case of all zero values
				if (series.Points.FindMaxValue("Y1").YValues[0] == 0)
					chart.ChartAreas["Default"].AxisY.Maximum = 1;

				// Build series
				FormatSeries(series, s.PlotAs);
				// Replaced below with a "Nominal" prefix when the series has error bounds.
				series.LegendText = s.Title;

				// Build thresholds
				if (s == chartDef.DataSeries[0])
				{
					// This block runs only for the first series. Comparing by reference works
					// because each DataSeries call copies the same Series objects into a new
					// array.
					if (chartDef.ThresholdLabel != null)
						for (int i = 0; i < table.Rows.Count; ++i)
							threshold.Points.AddXY(table.Rows[i][0], chartDef.Threshold);
					// Only a null YAxisName falls back to the first series' title; a non-null name
					// is applied after the loop.
					if (chartDef.YAxisName == null)
						chart.ChartAreas["Default"].AxisY.Title = s.Title;
				}

				// Draw error bounds (can only bound one series)
				if (s.HasErrorBounds)
				{
					// Draw the nominal series even if there is only one series on the chart
					series.LegendText = "Nominal " + s.Title;
					List<double> values = new List<double>();
					foreach (DataPoint v in series.Points)
						values.Add(v.YValues[0]);
					// The bounds are computed from the Y values already plotted. They are read
					// back by row index, so the returned table must hold one row per data point,
					// with "Upper Bound" and "Lower Bound" columns.
					DataTable bounds = Stats.ErrorBounds(values.ToArray(), s.ProximityForErrorBounding, 3);

					// Upper bounds
					series = BuildSeries("UpperBounds", s.Format);
					chart.Series.Add(series);
					for (int i = 0; i < table.Rows.Count; ++i)
						series.Points.AddXY(table.Rows[i][0], Convert.ToDouble(bounds.Rows[i]["Upper Bound"]));
					FormatSeries(series, ChartDef.Series.PlotType.Line);
					// The title is cut before its first "(", so "Cost (USD)" gives "Cost  (Worst
					// Case)"; a title without "(" is used whole.
					series.LegendText = ((s.Title.IndexOf("(") == -1) ? s.Title : s.Title.Substring(0, s.Title.IndexOf("("))) + " (Worst Case)";
					// Dotted, one-pixel lines mark the bounds apart from the data series.
					series.BorderStyle = ChartDashStyle.Dot;
					series.BorderWidth = 1;

					// Lower bounds
					series = BuildSeries("LowerBounds", s.Format);
					chart.Series.Add(series);
					for (int i = 0; i < table.Rows.Count; ++i)
						series.Points.AddXY(table.Rows[i][0], Convert.ToDouble(bounds.Rows[i]["Lower Bound"]));
					FormatSeries(series, ChartDef.Series.PlotType.Line);
					series.LegendText = ((s.Title.IndexOf("(") == -1) ? s.Title : s.Title.Substring(0, s.Title.IndexOf("("))) + " (Best Case)";
					series.BorderStyle = ChartDashStyle.Dot;
					series.BorderWidth = 1;
				}
			}

			// Add threshold series if any
			if (chartDef.ThresholdLabel != null)
			{
				// The label becomes the series name, which the legend shows because no LegendText
				// is set.
				threshold.Name = chartDef.ThresholdLabel;
				FormatLineSeries(threshold);
				chart.Series.Add(threshold);
			}

			// Y-axis formatting
			chart.ChartAreas["Default"].AxisY.TitleFont = new Font("Verdana", 8, FontStyle.Regular, GraphicsUnit.Point);
			// Because this runs after the loop, an explicit YAxisName replaces any title taken
			// from the first series.
			if (chartDef.YAxisName != null)
				chart.ChartAreas["Default"].AxisY.Title = chartDef.YAxisName;

			return chart;
		}

		/// <summary>
		/// Every PlotType value maps to one Format method, and the stacked kinds pass stack = true.
		/// </summary>
		protected void FormatSeries(Series series, ChartDef.Series.PlotType plotType)
		{
			switch (plotType)
			{
				case ChartDef.Series.PlotType.Area: FormatAreaSeries(series); break;
				case ChartDef.Series.PlotType.AreaStacked: FormatAreaSeries(series, true); break;
				case ChartDef.Series.PlotType.Column: FormatColumnSeries(series); break;
				case ChartDef.Series.PlotType.ColumnStacked: FormatColumnSeries(series, true); break;
				case ChartDef.Series.PlotType.Line: FormatLineSeries(series); break;
				case ChartDef.Series.PlotType.Pie: FormatPieSeries(series); break;
			}
		}

		/// <summary>
		/// Draws a tilted 3D pie. A format containing "p" in either case, or "%", turns the first
		/// table row into one percentage series. Any other format adds one series per data column
		/// through AddSeries, with currency conversion where it applies.
		/// </summary>
		public Chart CreatePieChart(string title, DataTable table, string format)
		{
			Chart chart = BuildChart(title, format, chartSize, showLegend, hideBorder);

			chart.ChartAreas["Default"].Area3DStyle.Enable3D = true;
			chart.ChartAreas["Default"].Area3DStyle.Light = LightStyle.Realistic;
			chart.ChartAreas["Default"].Area3DStyle.WallWidth = 0;
			chart.ChartAreas["Default"].Area3DStyle.XAngle = 45;
			chart.ChartAreas["Default"].Area3DStyle.YAngle = 0;
			chart.ChartAreas["Default"].BorderColor = Color.Empty;

			if (format.ToLower().Contains("p") || format.Contains("%"))
				AddPieSeriesAsPercentage(chart, table);
			else
				AddSeries(chart, table, format);

			foreach (Series series in chart.Series)
				FormatPieSeries(series);

			return chart;
		}

		/// <summary>
		/// Labels sit outside the slices with arrow lines, and each legend entry shows the point's
		/// axis label, i.e. the X value or column name the point was added with.
		/// </summary>
		protected void FormatPieSeries(Series series)
		{
			series.ChartType = "Pie";
			series.Type = SeriesChartType.Pie;
			series["PieLabelStyle"] = "Outside";
			series["PieLineArrowType"] = "SharpTriangle";
			series["PieLineArrowSize"] = "1";
			series.ShadowOffset = 1;
			series.ShowLabelAsValue = true;
			series.LegendText = "#AXISLABEL";
		}

		public Chart CreateColumnChart(string title, DataTable table, string format)
		{
			Chart chart = BuildChart(title, format, chartSize, showLegend, hideBorder);
			if (showLegend)
				chart.Legends["Default"].Docking = LegendDocking.Bottom;

			AddSeries(chart, table, format);
			foreach (Series series in chart.Series)
			{
				FormatColumnSeries(series);
				// Replaces the fixed 160 from FormatColumnSeries: 300 pixels are split over the
				// rows on charts under 700 wide, otherwise 500, using integer division, e.g. 6
				// rows at the default width give "50". The table needs at least one row, because
				// the width is divided by the row count.
				series["PixelPointWidth"] = (chartSize.Width < 700 ? (300 / table.Rows.Count).ToString() : (500 / table.Rows.Count).ToString());
			}

			return chart;
		}

		protected void FormatColumnSeries(Series series)
		{
			FormatColumnSeries(series, false);
		}

		/// <summary>
		/// ChartDef charts keep this fixed 160-pixel bar width; CreateColumnChart replaces it based
		/// on the row count.
		/// </summary>
		protected void FormatColumnSeries(Series series, bool stack)
		{
			series.ChartType = "Column";
			series.Type = (stack ? SeriesChartType.StackedColumn : SeriesChartType.Column);
			series["DrawingStyle"] = "Emboss";
			series["PixelPointWidth"] = "160";
		}

		private Chart CreateAreaChart(string title, DataTable table, string format)
		{
			Chart chart = BuildChart(title, format, chartSize, showLegend, hideBorder);
			if (showLegend)
				chart.Legends["Default"].Docking = LegendDocking.Bottom;

			chart.ChartAreas["Default"].AxisX.Margin = false;

			AddSeries(chart, table, format);
			foreach (Series series in chart.Series)
				FormatAreaSeries(series);

			return chart;
		}

		protected void FormatAreaSeries(Series series)
		{
			FormatAreaSeries(series, false);
		}

		protected void FormatAreaSeries(Series series, bool stack)
		{
			series.ChartType = "Area";
			series.Type = stack ? SeriesChartType.StackedArea : SeriesChartType.Area;
			series.BorderWidth = 2;
			series.ShadowOffset = 1;
		}

		public Chart CreateLineChart(string title, DataTable table, string format)
		{
			Chart chart = BuildChart(title, format, chartSize, showLegend, hideBorder);
			if (showLegend)
				chart.Legends["Default"].Docking = LegendDocking.Bottom;

			chart.ChartAreas["Default"].AxisX.Margin = false;

			AddSeries(chart, table, format);
			foreach (Series series in chart.Series)
				FormatLineSeries(series);

			return chart;
		}

		protected void FormatLineSeries(Series series)
		{
			series.ChartType = "Line";
			series.Type = SeriesChartType.Line;
			series.BorderWidth = 2;
			series.ShadowOffset = 1;
		}

		/// <summary>
		/// Needs a data column named "Series1", because AddSeries names each series after its
		/// column. That series becomes a line on a secondary Y axis with "C" currency labels, while
		/// the other columns stay as columns.
		/// </summary>
		public Chart CreateLineColumnChart(string title, DataTable table, string format)
		{
			Chart chart = CreateColumnChart(title, table, format);

			chart.ChartAreas["Default"].AxisY2.LineColor = chart.ChartAreas["Default"].AxisY.LineColor;
			chart.ChartAreas["Default"].AxisY2.LabelStyle.Format = "C";
			chart.Series["Series1"].ChartType = "Line";
			chart.Series["Series1"].LabelFormat = "C";
			chart.Series["Series1"].YAxisType = AxisType.Secondary;

			return chart;
		}

		/// <summary>
		/// Plots every data column as a line under percent labels. The second series then moves to
		/// a secondary axis with "C" labels, so the table needs at least two data columns.
		/// </summary>
		public Chart CreateLineDualYAxisChart(string title, DataTable table, string primaryFormat)
		{
			Chart chart = CreateLineChart(title, table, FormatPercent);

			chart.ChartAreas["Default"].AxisY2.LineColor = chart.ChartAreas["Default"].AxisY.LineColor;
			chart.ChartAreas["Default"].AxisY2.LabelStyle.Format = "C";
			chart.Series[1].LabelFormat = "C";
			chart.Series[1].YAxisType = AxisType.Secondary;

			return chart;
		}

		/// <summary>
		/// Adds one series per column after the first, using the first column's text as the X
		/// values. When format starts with currencySymbol, each Y is multiplied by exchangeRate,
		/// e.g. 100 at a rate of 0.8 plots as 80.
		/// </summary>
		protected void AddSeries(Chart chart, DataTable table, string format)
		{
			// Check if this will be a currency series
			bool currencySeries = format.StartsWith(currencySymbol);

			// Starts at 0, so a table whose data is all zero or all negative also ends at 0 and
			// gets an axis top of 1 below.
			double maxY = 0;
			for (int j = 1; j < table.Columns.Count; j++)
			{
				DataColumn col = table.Columns[j];

				// Create a series
				Series series = BuildSeries(col.ColumnName, format);
				chart.Series.Add(series);

				// Add data points
				for (int i = 0; i < table.Rows.Count; i++)
					series.Points.AddXY(table.Rows[i][0].ToString(), Convert.ToDouble(table.Rows[i][col]) * (currencySeries ? exchangeRate : 1));

				maxY = Math.Max(maxY, series.Points.FindMaxValue("Y1").YValues[0]);
			}

			if (maxY == 0)
			{
				chart.ChartAreas["Default"].AxisY.Maximum = 1;
				return;
			}

			// Scale axis to 1.0 ranging to max * 0.5
			int intervalScale = 0;
			// Divides by 10 until the value is at most 1, counting the steps, then multiplies one
			// step back. The axis top is the whole part plus 0.5 or 1, scaled back up. For
			// example, 3700 gives a count of 3 and 3.7; the fraction 0.7 adds 1, so the top is 4 *
			// 1000 = 4000. Likewise, 3200 gives 3.5 * 1000 = 3500.
			while ((maxY = maxY / 10) > 1)
				intervalScale++;
			maxY *= 10;
			double scale = (maxY - Math.Truncate(maxY) < 0.5 ? 0.5 : 1);
			chart.ChartAreas["Default"].AxisY.Maximum = (Math.Truncate(maxY) + scale) * Math.Pow(10, intervalScale);
		}

		/// <summary>
		/// Each column becomes percentages of its own total of absolute values, and negatives keep
		/// their sign, e.g. 2, -6, 2 sum to 10 and plot as 20, -60, 20.
		/// </summary>
		protected void AddSeriesAsPercentage(Chart chart, DataTable table)
		{
			for (int j = 1; j < table.Columns.Count; j++)
			{
				DataColumn col = table.Columns[j];

				// Create a series
				Series series = BuildSeries(col.ColumnName, FormatPercent);
				chart.Series.Add(series);

				// Add data points
				double sum = 0;
				for (int i = 0; i < table.Rows.Count; i++)
					sum += Math.Abs(Convert.ToDouble(table.Rows[i][col]));
				for (int i = 0; i < table.Rows.Count; i++)
					series.Points.AddXY(table.Rows[i][0].ToString(), (Convert.ToDouble(table.Rows[i][col]) * 100) / sum);
			}
		}

		/// <summary>
		/// Reads only the first row. Each data column becomes one slice, named after the column and
		/// sized as its share of the row's absolute total, e.g. 30 and 10 give 75 and 25.
		/// </summary>
		protected void AddPieSeriesAsPercentage(Chart chart, DataTable table)
		{
			double sum = 0;
			for (int i = 1; i < table.Columns.Count; i++)
				sum += Math.Abs(Convert.ToDouble(table.Rows[0][table.Columns[i]]));

			// Create a series
			Series series = BuildSeries("", FormatPercent);
			chart.Series.Add(series);

			// Add data points
			for (int j = 1; j < table.Columns.Count; j++)
			{
				DataColumn col = table.Columns[j];
				series.Points.AddXY(col.ColumnName, (Convert.ToDouble(table.Rows[0][col]) * 100) / sum);
			}
		}
	}
}
