/*
 * Describes one chart for ChartBuilder.CreateChart(ChartDef, DataTable): its title, axis titles,
 * an optional threshold line and an ordered list of data series. It is built either in code,
 * through AddSeries and SetThreshold, or from a "chart" XML element. Each nested Series holds a
 * legend title, a label format, a plot type, and optionally a source column and an error-bound
 * proximity. The order of the series decides which table columns the unnamed ones take.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LorviVio.Analysis;
using System.Xml;

namespace LorviVio.Reporting
{
	public class ChartDef
	{
		private string chartName;
		private string thresholdLabel;
		private string xName;
		private string yName;
		private double threshold;

		/// <summary>
		/// Kept in insertion order; the first entry supplies the chart's Y format, gets the
		/// threshold, and gives the default Y-axis title.
		/// </summary>
		private List<Series> series;


		public string ChartName
		{
			set { this.chartName = value; }
			get { return this.chartName; }
		}

		public string XAxisName
		{
			set { this.xName = value; }
			get { return this.xName; }
		}

		public string YAxisName
		{
			set { this.yName = value; }
			get { return this.yName; }
		}

		public string ThresholdLabel
		{
			get { return this.thresholdLabel; }
		}

		public double Threshold
		{
			get { return this.threshold; }
		}

		public Series[] DataSeries
		{
			get { return this.series.ToArray(); }
		}

		/// <summary>
		/// Returns the first series whose ColumnName matches, or null for a null name or no match;
		/// series without a ColumnName never match.
		/// </summary>
		public Series this[string columnName]
		{
			get
			{
				Series s = null;
				if (columnName != null)
					foreach (Series x in series)
						if (x.ColumnName == columnName)
						{
							s = x;
							break;
						}
				return s;
			}
		}

		public ChartDef(string name, string xAxisName, string thresholdName, double thresholdValue)
		{
			chartName = name;
			xName = xAxisName;
			thresholdLabel = thresholdName;
			threshold = thresholdValue;
			series = new List<Series>();
		}

		public ChartDef(string chartName, string xAxisName) :
			this(chartName, xAxisName, null, 0)
		{
		}

		public ChartDef(string chartName) :
			this(chartName, null, null, 0)
		{
		}

		/// <summary>
		/// Only a "chart" element is read; any other name leaves every field at its default. Each
		/// series element's yaxis attribute becomes its title, format falls back to FormatDecimal,
		/// and type is parsed by enum name, such as "ColumnStacked". XML series have no ColumnName,
		/// so they take table columns by position.
		/// </summary>
		public ChartDef(XmlNode chartNode)
		{
			if (chartNode.Name == "chart")
			{
				chartName = chartNode.SelectSingleNode("name").FirstChild.Value;
				xName = chartNode.SelectSingleNode("xaxis").FirstChild.Value;
				yName = chartNode.SelectSingleNode("yaxis").FirstChild.Value;
				thresholdLabel = null;
				threshold = 0;

				// Series
				XmlNodeList seriesNodes = chartNode.SelectNodes("series");
				EnumConverter converter = new EnumConverter(typeof(ChartDef.Series.PlotType));
				foreach (XmlNode node in seriesNodes)
					this.AddSeries(new Series(node.Attributes["yaxis"].Value, (node.Attributes["format"] == null ? ChartBuilder.FormatDecimal : node.Attributes["format"].Value),  (ChartDef.Series.PlotType)converter.ConvertFromString(node.Attributes["type"].Value)));
			}
		}


		public void AddSeries(Series s)
		{
			series.Add(s);
		}

		public void SetThreshold(string thresholdName, double value)
		{
			thresholdLabel = thresholdName;
			threshold = value;
		}

		public class Series
		{
			public enum PlotType
			{
				Area,
				AreaStacked,
				Line,
				Column,
				ColumnStacked,
				Pie
			}

			public readonly string Title;
			/// <summary>
			/// Null unless the four-argument constructor sets it; when set, ChartBuilder picks this
			/// column by name instead of the next one by position.
			/// </summary>
			public readonly string ColumnName;
			public readonly string Format;
			public readonly PlotType PlotAs;
			public readonly bool HasErrorBounds;
			public readonly int ProximityForErrorBounding;

			public Series(string title, string format, PlotType plotType)
			{
				this.Title = title;
				this.Format = format;
				this.PlotAs = plotType;
				this.HasErrorBounds = false;
				this.ProximityForErrorBounding = 0;
			}

			public Series(string title, PlotType plotType) :
				this(title, ChartBuilder.FormatDecimal, plotType)
			{
			}

			/// <summary>
			/// Uses FormatDecimal and no column name, and the proximity is passed on to
			/// Stats.ErrorBounds.
			/// </summary>
			public Series(string title, PlotType plotType, int proximityForErrorBounds) :
				this(title, ChartBuilder.FormatDecimal, plotType)
			{
				this.HasErrorBounds = true;
				this.ProximityForErrorBounding = proximityForErrorBounds;
			}

			public Series(string title, string format, PlotType plotType, string columnName) :
				this(title, format, plotType)
			{
				this.ColumnName = columnName;
			}
		}
	}
}
