/*
 * Converts chart labels to the ChartType enum and back, and grouping labels to DataGrouping and
 * back. GetType first tries the text as an enum member name through EnumConverter. If that fails,
 * it matches the text against the label constants, after cutting off any "(Snapshot)" suffix that
 * the two-argument GetTypeString adds. GetTypeString maps each value back to its label, so every
 * chart label declared here gives the same text after label → enum → label. The grouping pair
 * works the same way and defaults to SeriesByColumn.
 */
namespace LorviVio.ContentLoader {
	using System;
	using System.ComponentModel;
	using System.Drawing.Drawing2D;
	using LorviVio.Browser;
	using LorviVio.Reporting;

	[System.Runtime.InteropServices.ComVisible(false)]
	public class ChartUtils {
		public const string BarCur = "Bar Chart (currency)";
		public const string BarDec = "Bar Chart (decimal)";
		public const string BarChart = "Bar Chart";

		public const string PieCur = "Pie Chart (currency)";
		public const string PiePct = "Pie Chart (percent)";

		public const string LineCur = "Line Chart (currency)";
		public const string LineDec = "Line Chart (decimal)";
		public const string LinePct = "Line Chart (percent)";
		public const string LineChart = "Line Chart";
		public const string LineBar = "Line-Bar Chart";
		public const string LineDualY = "Line Chart (Dual Y-axis)";

		public const string ByColumn = "SeriesByColumn";
		public const string ByRow = "SeriesByRow";

		public static LorviVio.Reporting.ChartType GetType(string typeString) {
			// Everything from the first "(Snapshot)" onward is dropped, so "Pie Chart
			// (currency)(Snapshot)" is looked up as "Pie Chart (currency)". A null typeString
			// throws here, because IndexOf is called on it.
			if(typeString.IndexOf("(Snapshot)") > -1) {
				typeString = typeString.Substring(0,typeString.IndexOf("(Snapshot)"));
			}
			EnumConverter ec = new EnumConverter(typeof(LorviVio.Reporting.ChartType));
			// Unknown strings that are neither an enum name nor a label fall back to ColumnChartDecimal.
			LorviVio.Reporting.ChartType retVal = LorviVio.Reporting.ChartType.ColumnChartDecimal;

			// The labels contain spaces and parentheses, so they are not enum member names and
			// make the converter throw; they are handled in the catch instead.
			try {
				retVal = (LorviVio.Reporting.ChartType) ec.ConvertFromString(typeString);
			} catch {
				// Any exception from the converter leads here, and a string that matches none of
				// the cases keeps the ColumnChartDecimal default.
				switch(typeString) {
					// The plain "Bar Chart" label maps to AreaChart, and GetTypeString maps AreaChart back
					// to it, so the round trip holds.
					case BarChart:
					retVal = LorviVio.Reporting.ChartType.AreaChart;
					break;

					case BarCur:
					retVal = LorviVio.Reporting.ChartType.ColumnChartCurrency;
					break;

					case BarDec:
					retVal = LorviVio.Reporting.ChartType.ColumnChartDecimal;
					break;

					case PieCur:
					retVal = LorviVio.Reporting.ChartType.PieChartCurrency;
					break;

					case PiePct:
					retVal = LorviVio.Reporting.ChartType.PieChartPercent;
					break;

					case LineCur:
					retVal = LorviVio.Reporting.ChartType.LineChartCurrency;
					break;

					case LineDec:
					retVal = LorviVio.Reporting.ChartType.LineChartDecimal;
					break;

					case LinePct:
					retVal = LorviVio.Reporting.ChartType.LineChartPercent;
					break;

					case LineChart:
					retVal = LorviVio.Reporting.ChartType.LineChart;
					break;

					case LineBar:
					retVal = LorviVio.Reporting.ChartType.LineColumnChart;
					break;

					case LineDualY:
					retVal = LorviVio.Reporting.ChartType.LineChartDualYAxis;
					break;
				}
			}

			return retVal;
		}

		public static string GetTypeString(LorviVio.Reporting.ChartType ctype) {
			// Enum values with no case below fall back to the BarDec label, which GetType turns
			// into ColumnChartDecimal.
			string retVal = BarDec;
			switch(ctype) {
				case ChartType.AreaChart:
				retVal = BarChart;
				break;

				case ChartType.ColumnChartCurrency:
				retVal = BarCur;
				break;

				case ChartType.ColumnChartDecimal:
				retVal = BarDec;
				break;

				case ChartType.PieChartCurrency:
				retVal = PieCur;
				break;

				case ChartType.PieChartPercent:
				retVal = PiePct;
				break;

				case ChartType.LineChartCurrency:
				retVal = LineCur;
				break;

				case ChartType.LineChartPercent:
				retVal = LinePct;
				break;

				case ChartType.LineChartDecimal:
                retVal = LineDec;
				break;

				case ChartType.LineChart:
				retVal = LineChart;
				break;

				case ChartType.LineColumnChart:
				retVal = LineBar;
				break;

				case ChartType.LineChartDualYAxis:
				retVal = LineDualY;
				break;
			}

			return retVal;
		}

		public static string GetTypeString(LorviVio.Reporting.ChartType ctype, OutputType oType) {
			// The suffix has no leading space, for example "Line Chart(Snapshot)". GetType strips
			// it again, so only the chart type comes back from such a string, not the output type.
			return GetTypeString(ctype) + (oType == OutputType.Snapshot ? "(Snapshot)" : "");
		}
		public static DataGrouping GetGrouping(string groupingString) {
			// A null or unknown string has no matching case and yields SeriesByColumn.
			DataGrouping retVal = DataGrouping.SeriesByColumn;
			
			switch(groupingString) {
				case ByColumn:
				retVal = DataGrouping.SeriesByColumn;
				break;
					
				case ByRow:
				retVal = DataGrouping.SeriesByRow;
				break;
			}
			
			return retVal;
		}

		public static string GetGroupingString(DataGrouping dgroup) {
			// Any DataGrouping value other than the two listed gives "SeriesByColumn".
			string retVal = ByColumn;
			switch(dgroup) {
				case DataGrouping.SeriesByColumn:
				retVal = ByColumn;
				break;

				case DataGrouping.SeriesByRow:
				retVal = ByRow;
				break;
			}
			return retVal;
		}
	}
}
