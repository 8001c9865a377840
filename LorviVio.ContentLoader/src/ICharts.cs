using System;
using System.Runtime.InteropServices;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// Data grouping determines whether when encountering a range of data to be charted, each row
	/// or column represents a series on chart.<br/>
	/// I.E. SeriesByRow on 2 X 4 Table of strings:<br/>
	/// "header" "a" "b" "c"<br/>
	/// "header" "d" "e" "f"<br/>
	/// Would produce a chart of four series, "a", "b", "c", and "d" each with two points. If<br/>
	/// SeriesByColumn were used instead, a chart of three series with four points; "header",
	/// "a", and "d", "b" and "e", and "c" and "f".
	/// </summary>
	public enum DataGrouping : int { SeriesByColumn, SeriesByRow }

	/// <summary>
	/// ICharts defines the interface for the LorviVio chart bean.
	/// </summary>
	[Guid("419C0BBE-6E11-445f-AB01-04BBC07C44F5")]
	public interface ICharts
	{
		/// <summary>
		/// Property to get/set the chart file directory path.
		/// </summary>
		string ChartDirectory {get; set;}

		/// <summary>
		/// GenerateChart2 line chart using a single point display.
		/// </summary>
		/// <param name="title">Title of single point line chart.</param>
		/// <param name="filename">Filename of chart to create without path.</param>
		/// <param name="type">Type of chart to create.</param>
		/// <param name="groupstr">Grouping of chart data.</param>
		/// <param name="startCell">The start of the data range.</param>
		/// <param name="endCell">The end of the data range.</param>
		/// <param name="plotToLeft">To plot the y axis on the left.</param>
		/// <param name="labels">String [] of labels for the data points.</param>
		void GenerateChart2(string title, string filename, string type, string groupstr, string startCell, string endCell, bool plotToLeft, 
		                    [MarshalAs(UnmanagedType.SafeArray)]object [] labels);

		/// <summary>
		/// GenerateChart as described by type and index referenced cell range.
		/// </summary>
		/// <param name="filename">Filename of chart to create without path.</param>
		/// <param name="type">Type of chart to create.</param>
		/// <param name="grouping">Grouping of chart data.<a href="DataGrouping"/></param>
		/// <param name="startcell">The cell id for the start of the chart range.</param>
		/// <param name="endcell">The cell id for the end of the chart range.</param>
		/// <param name="plotToLeft">To plot the y axis on the left.</param>
		/// <param name="labels">String [] of labels for the data points.</param>
		void GenerateChart(string filename, string type, string grouping, string startcell, string endcell, bool plotToLeft,
		                    [MarshalAs(UnmanagedType.SafeArray)]object [] labels);
	}
}
