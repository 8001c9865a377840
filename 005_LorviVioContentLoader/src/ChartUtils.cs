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

		/// <summary>
		/// Accepts enum names first and falls back to the display labels; any "(Snapshot)" suffix
		/// and the text after it are removed first.
		/// </summary>
		public static LorviVio.Reporting.ChartType GetType(string typeString) {
			if(typeString.IndexOf("(Snapshot)") > -1) {
				typeString = typeString.Substring(0,typeString.IndexOf("(Snapshot)"));
			}
			EnumConverter ec = new EnumConverter(typeof(LorviVio.Reporting.ChartType));
			// Unknown strings that are neither an enum name nor a label fall back to Bar.
			LorviVio.Reporting.ChartType retVal = LorviVio.Reporting.ChartType.Bar;

			try {
				retVal = (LorviVio.Reporting.ChartType) ec.ConvertFromString(typeString);
			} catch {
				switch(typeString) {
					// The plain "Bar Chart" label maps to Area, and GetTypeString maps Area back
					// to it, so the round trip holds.
					case BarChart:
					retVal = LorviVio.Reporting.ChartType.Area;
					break;

					case BarCur:
					retVal = LorviVio.Reporting.ChartType.BarCurrency;
					break;

					case BarDec:
					retVal = LorviVio.Reporting.ChartType.Bar;
					break;

					case PieCur:
					retVal = LorviVio.Reporting.ChartType.PieCurrency;
					break;

					case PiePct:
					retVal = LorviVio.Reporting.ChartType.PiePercent;
					break;

					case LineCur:
					retVal = LorviVio.Reporting.ChartType.CumulativeCurrency;
					break;

					case LineDec:
					retVal = LorviVio.Reporting.ChartType.Cumulative;
					break;

					case LinePct:
					retVal = LorviVio.Reporting.ChartType.CumulativePercent;
					break;

					case LineChart:
					retVal = LorviVio.Reporting.ChartType.Line;
					break;

					case LineBar:
					retVal = LorviVio.Reporting.ChartType.LineBar;
					break;

					case LineDualY:
					retVal = LorviVio.Reporting.ChartType.LineDual;
					break;
				}
			}

			return retVal;
		}

		public static string GetTypeString(LorviVio.Reporting.ChartType ctype) {
			// Enum values with no case here map to the Bar Chart (decimal) label.
			string retVal = BarDec;
			switch(ctype) {
				case ChartType.Area:
				retVal = BarChart;
				break;

				case ChartType.BarCurrency:
				retVal = BarCur;
				break;

				case ChartType.Bar:
				retVal = BarDec;
				break;

				case ChartType.PieCurrency:
				retVal = PieCur;
				break;

				case ChartType.PiePercent:
				retVal = PiePct;
				break;

				case ChartType.CumulativeCurrency:
				retVal = LineCur;
				break;

				case ChartType.CumulativePercent:
				retVal = LinePct;
				break;

				case ChartType.Cumulative:
                retVal = LineDec;
				break;

				case ChartType.Line:
				retVal = LineChart;
				break;

				case ChartType.LineBar:
				retVal = LineBar;
				break;

				case ChartType.LineDual:
				retVal = LineDualY;
				break;
			}

			return retVal;
		}

		public static string GetTypeString(LorviVio.Reporting.ChartType ctype, OutputType oType) {
			// Appends the suffix with no space; GetType removes it to recover the chart type.
			return GetTypeString(ctype) + (oType == OutputType.Snapshot ? "(Snapshot)" : "");
		}
		public static DataGrouping GetGrouping(string groupingString) {
			// Null or unknown strings give SeriesByColumn.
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
