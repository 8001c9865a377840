using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml;

using LorviVio.Reporting;
using LorviVio.Xml;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// The content module engine: the model of a module's .cm file (worksheets of cells and named
	/// ranges), its start page and its report templates. One module is active at a time, and its
	/// pages reach it as window.external.
	/// </summary>
	[Guid("5C0F3E7A-2B64-4D1E-9A8C-7E21B0D4F6A3")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class ContentModule : IContentModule, ICharts
	{
		/// <summary>
		/// Lower-case column letters by column index: "a" to "z", then "aa" to "iv".
		/// </summary>
		public static string[] columnArray;

		static ContentModule activeModule;
		static bool modified;
		static Hashtable nullCellReferences = new Hashtable();
		// A cell reference is the worksheet name, "_", the column letters and the 1-based row.
		static Regex reCellReference = new Regex(@"^(?<sheet>.+)_(?<col>[A-Za-z]{1,2})(?<row>\d+)$");

		string shortName, title, workingDirectory, startPage, projectName, chartDirectory;
		bool demo;
		CultureInfo culture, defaultCulture;
		Hashtable cells, worksheets, ranges, cache, objects, modifiedCells;
		int cacheLocks;
		XmlDocument externalData;
		List<ReportTemplate> reportTemplates;

		static ContentModule()
		{
			columnArray = new string[256];
			for (int i = 0; i < columnArray.Length; i++)
				columnArray[i] = (i < 26 ? "" : ((char)('a' + i / 26 - 1)).ToString()) + (char)('a' + i % 26);
		}

		/// <summary>
		/// A module whose files (the .cm file, pages, model assembly, data models) are in the given
		/// folder.
		/// </summary>
		public ContentModule(string workingDirectory)
		{
			this.workingDirectory = workingDirectory;
		}

		#region Statics
		public static ContentModule ActiveModule { get { return activeModule; } }

		/// <summary>Set when the active module's data changes, cleared when a project is saved or loaded.</summary>
		public static bool Modified { get { return modified; } set { modified = value; } }

		/// <summary>References to cells the model lacks, met while the model was read.</summary>
		public static IDictionary NullCellReferences { get { return nullCellReferences; } }

		/// <summary>"Sheet_B5" gives "Sheet"; a text that is no cell reference gives null.</summary>
		public static string GetWorksheetName(string cellReference)
		{
			Match m = reCellReference.Match(cellReference);
			return m.Success ? m.Groups["sheet"].Value : null;
		}

		/// <summary>"Sheet_B5" gives column 1, row 4 (both counted from 0).</summary>
		public static Point GetCellPosition(string cellReference)
		{
			Match m = reCellReference.Match(cellReference);
			if (!m.Success)
				return new Point(-1, -1);
			return new Point(Array.IndexOf(columnArray, m.Groups["col"].Value.ToLower()), int.Parse(m.Groups["row"].Value) - 1);
		}

		public static object GetRawData(string cellId)
		{
			return activeModule.FindCell(cellId).RawData;
		}

		public static object GetData(string cellId)
		{
			return activeModule.FindCell(cellId).Data;
		}

		/// <summary>The cells of a named range of the active module.</summary>
		public static Cell[] GetRangeById(string rangeId)
		{
			string[] range = activeModule.ranges[rangeId] as string[];
			if (range == null)
				throw new ArgumentException("Content module '" + activeModule.title + "' has no range '" + rangeId + "'.", "rangeId");
			return activeModule.CellsBetween(range[0], range[1]);
		}

		/// <summary>The cells laid out as [column, row], from the top left cell of the range.</summary>
		public static Cell[,] GetTable(Cell[] range)
		{
			if (range.Length == 0)
				return new Cell[0, 0];
			int left = int.MaxValue, top = int.MaxValue, right = 0, bottom = 0;
			foreach (Cell c in range)
			{
				left = Math.Min(left, c.X); top = Math.Min(top, c.Y);
				right = Math.Max(right, c.X); bottom = Math.Max(bottom, c.Y);
			}
			Cell[,] table = new Cell[right - left + 1, bottom - top + 1];
			foreach (Cell c in range)
				table[c.X - left, c.Y - top] = c;
			return table;
		}
		#endregion

		#region Properties
		public string Title { get { return title; } }
		public string ShortName { get { return shortName; } }
		public string WorkingDirectory { get { return workingDirectory; } }
		/// <summary>The URL of the module's start page.</summary>
		public string StartPage { get { return startPage; } }
		public CultureInfo Culture { get { return culture; } }
		/// <summary>The culture the model's own values are written in.</summary>
		public CultureInfo DefaultCulture { get { return defaultCulture; } }
		/// <summary>Modified cells by id.</summary>
		public Hashtable ModifiedCells { get { return modifiedCells; } }
		/// <summary>The worksheets by name, each a Cell[column, row].</summary>
		public Hashtable Worksheets { get { return worksheets; } }
		/// <summary>The project's own data, under the root element "external".</summary>
		public XmlDocument ExternalData { get { return externalData; } }
		public ReportTemplate[] ReportTemplates { get { return reportTemplates.ToArray(); } }
		/// <summary>The browser that shows the module's pages.</summary>
		public ContentBrowser Browser { get; set; }
		public bool Demo { get { return demo; } set { demo = value; } }
		public string ProjectName { get { return projectName; } set { projectName = value; } }
		public string ChartDirectory { get { return chartDirectory; } set { chartDirectory = value; } }

		/// <summary>The first icon in the module's folder, or null.</summary>
		public Icon ModuleIcon
		{
			get
			{
				string[] icons = Directory.GetFiles(workingDirectory, "*.ico");
				return icons.Length == 0 ? null : new Icon(icons[0]);
			}
		}
		#endregion

		#region Model
		/// <summary>
		/// Reads the module's .cm file (plain or base64 XML) from its folder: the model, the view and
		/// the report templates. The module becomes the active one, and the process works in its
		/// folder, where the formulas find their data files.
		/// </summary>
		public void Load(string cmShortName)
		{
			NameMngXmlDocument cm = new NameMngXmlDocument();
			cm.Load(Path.Combine(workingDirectory, cmShortName + ".cm"));
			XmlElement root = cm.DocumentElement;

			shortName = cmShortName;
			title = root.GetAttribute("title");
			culture = root.HasAttribute("region") ? new CultureInfo(root.GetAttribute("region")) : CultureInfo.CurrentCulture;
			defaultCulture = CultureInfo.InvariantCulture;
			startPage = ResolveUrl(root.SelectSingleNode("view/@start").Value);
			chartDirectory = workingDirectory;

			activeModule = this;
			Directory.SetCurrentDirectory(workingDirectory);
			modified = false;
			nullCellReferences.Clear();
			cells = new Hashtable();
			worksheets = new Hashtable();
			ranges = new Hashtable();
			cache = new Hashtable();
			objects = new Hashtable();
			modifiedCells = new Hashtable();

			XmlElement model = root["model"];
			Assembly formulas = model.HasAttribute("assembly") ? Assembly.LoadFrom(Path.Combine(workingDirectory, model.GetAttribute("assembly"))) : null;
			Dictionary<string, Size> sheetSizes = new Dictionary<string, Size>();
			foreach (XmlElement e in model.SelectNodes("worksheet/cell"))
			{
				Cell c = NewCell(e, formulas);
				cells[c.Id] = c;
				Size size;
				sheetSizes.TryGetValue(c.Worksheet, out size);
				sheetSizes[c.Worksheet] = new Size(Math.Max(size.Width, c.X + 1), Math.Max(size.Height, c.Y + 1));
			}
			foreach (KeyValuePair<string, Size> sheet in sheetSizes)
				worksheets[sheet.Key] = new Cell[sheet.Value.Width, sheet.Value.Height];
			foreach (Cell c in cells.Values)
				((Cell[,])worksheets[c.Worksheet])[c.X, c.Y] = c;
			foreach (XmlElement e in model.SelectNodes("range"))
				ranges[e.GetAttribute("id")] = new string[] { e.GetAttribute("start"), e.GetAttribute("end") };

			externalData = new XmlDocument();
			externalData.LoadXml("<external/>");
			reportTemplates = new List<ReportTemplate>();
			foreach (XmlNode n in root.SelectNodes("xslt/*"))
				reportTemplates.Add(new ReportTemplate(n));
		}

		/// <summary>
		/// A cell of the model: type "number" or text, a format or a custom numberFormat, and its
		/// value; a formula cell names its class in the model assembly instead of a value.
		/// </summary>
		private Cell NewCell(XmlElement e, Assembly formulas)
		{
			string id = e.GetAttribute("id");
			Point p = GetCellPosition(id);
			bool number = e.GetAttribute("type") == "number", formula = e.HasAttribute("formula");
			Cell.DataFormat format = (Cell.DataFormat)Enum.Parse(typeof(Cell.DataFormat), e.HasAttribute("format") ? e.GetAttribute("format") : "Number");

			List<object> args = new List<object>();
			args.Add(id);
			if (!formula)
				args.Add(!number ? (object)e.InnerText : format == Cell.DataFormat.DateTime ? DateTime.Parse(e.InnerText, defaultCulture).Ticks
					: double.Parse(e.InnerText, defaultCulture));
			args.AddRange(new object[] { GetWorksheetName(id), p.X, p.Y });
			if (number && e.HasAttribute("numberFormat"))
				args.Add(e.GetAttribute("numberFormat"));
			else if (number)
				args.AddRange(new object[] { format, e.HasAttribute("precision") ? int.Parse(e.GetAttribute("precision")) : 0 });

			Type type = formula ? formulas.GetType(e.GetAttribute("formula"), true) : number ? typeof(DoubleCell) : typeof(StringCell);
			return (Cell)Activator.CreateInstance(type, args.ToArray());
		}

		/// <summary>The cell with this id; a missing one is noted as a null cell reference.</summary>
		internal Cell FindCell(string cellId)
		{
			Cell c = cells[cellId] as Cell;
			if (c == null)
			{
				nullCellReferences[cellId] = cellId;
				throw new ArgumentException("Content module '" + title + "' has no cell '" + cellId + "'.", "cellId");
			}
			return c;
		}

		/// <summary>The cells of the start cell's worksheet from the start cell to the end cell.</summary>
		private Cell[] CellsBetween(string startCellId, string endCellId)
		{
			Cell start = FindCell(startCellId), end = FindCell(endCellId);
			List<Cell> range = new List<Cell>();
			foreach (Cell c in (Cell[,])worksheets[start.Worksheet])
				if (c != null && c.X >= start.X && c.X <= end.X && c.Y >= start.Y && c.Y <= end.Y)
					range.Add(c);
			return range.ToArray();
		}

		private string ResolveUrl(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri) ? url : new Uri(Path.Combine(workingDirectory, url)).AbsoluteUri;
		}

		/// <summary>Reads the model again, as the .cm file gives it.</summary>
		public void Initialize()
		{
			Load(shortName);
		}
		#endregion

		#region Cells
		public object Get(string cellId)
		{
			return FindCell(cellId).Data;
		}

		public object[] GetRange(string rangeSource)
		{
			Cell[,] table = GetTable(GetRangeById(rangeSource));
			object[] rows = new object[table.GetLength(1)];
			for (int y = 0; y < rows.Length; y++)
			{
				object[] row = new object[table.GetLength(0)];
				for (int x = 0; x < row.Length; x++)
					row[x] = table[x, y] == null ? null : table[x, y].RawData;
				rows[y] = row;
			}
			return rows;
		}

		public Cell[,] GetTable(Cell start, Cell end)
		{
			return GetTable(CellsBetween(start.Id, end.Id));
		}

		/// <summary>
		/// The named table as a JSON list of its rows, each an object whose members are named by the
		/// table's first row; empty rows and cells are left out.
		/// </summary>
		public string GetTableJson(string tableName)
		{
			Cell[,] table = GetTable(GetRangeById(tableName));
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			for (int y = 1; y < table.GetLength(1); y++)
			{
				Dictionary<string, object> row = new Dictionary<string, object>();
				for (int x = 0; x < table.GetLength(0); x++)
				{
					object value = table[x, y] == null ? null : table[x, y].RawData;
					if (table[x, 0] != null && value != null && value.ToString() != "")
						row[table[x, 0].Data.ToString()] = value;
				}
				if (row.Count > 0)
					rows.Add(row);
			}
			return new JavaScriptSerializer().Serialize(rows);
		}

		public void Set(string cellId, string cellValue) { SetValue(cellId, cellValue); }
		public void Set(string cellId, int cellValue) { SetValue(cellId, cellValue); }
		public void Set(string cellId, double cellValue) { SetValue(cellId, cellValue); }

		private void SetValue(string cellId, object value)
		{
			Cell c = FindCell(cellId);
			c.Data = c is StringCell ? value.ToString() : value;
			ClearCache();
		}

		public void Restore(string cellId)
		{
			FindCell(cellId).Restore();
			ClearCache();
		}

		public bool IsModified(string cellId)
		{
			return FindCell(cellId).Modified;
		}

		public bool IsNumeric(string cellId)
		{
			return FindCell(cellId) is DoubleCell;
		}

		public object GetObject(string id) { return objects[id]; }
		public void SetObject(string id, object value) { objects[id] = value; }

		public object GetCached(string cellId) { return cache[cellId]; }
		public void Cache(string cellId, object value) { cache[cellId] = value; }

		/// <summary>While locked, changes keep the cached formula results; the last unlock clears them.</summary>
		public void LockCache() { cacheLocks++; }

		public void UnLockCache()
		{
			cacheLocks = Math.Max(cacheLocks - 1, 0);
			ClearCache();
		}

		private void ClearCache()
		{
			if (cacheLocks == 0)
				cache.Clear();
		}
		#endregion

		#region Projects
		/// <summary>
		/// A project file holds the module's short name, the project name, the modified cells with
		/// their raw values and the project's external data.
		/// </summary>
		public void SaveProject(string filename)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement project = doc.CreateElement("project");
			doc.AppendChild(project);
			project.SetAttribute("module", shortName);
			project.SetAttribute("name", projectName ?? "");
			foreach (Cell c in modifiedCells.Values)
			{
				XmlElement e = doc.CreateElement("cell");
				e.SetAttribute("id", c.Id);
				e.InnerText = c is DoubleCell ? ((double)c.RawData).ToString("R", defaultCulture) : c.RawData.ToString();
				project.AppendChild(e);
			}
			project.AppendChild(doc.ImportNode(externalData.DocumentElement, true));
			doc.Save(filename);
			modified = false;
		}

		public void LoadProject(string filename)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(filename);

			Initialize();
			projectName = doc.DocumentElement.GetAttribute("name");
			foreach (XmlElement e in doc.SelectNodes("/project/cell"))
			{
				Cell c = FindCell(e.GetAttribute("id"));
				if (!(c is DoubleCell))
					c.Data = e.InnerText;
				else
				{
					// The Data setter takes what a user types: a date, or an amount in the shown currency.
					DoubleCell d = (DoubleCell)c;
					double raw = double.Parse(e.InnerText, defaultCulture);
					d.Data = d.NumberFormat == Cell.DataFormat.DateTime ? (object)new DateTime((long)raw).ToString("o")
						: d.NumberFormat == Cell.DataFormat.Currency ? raw * Cell.ExchangeRate : raw;
				}
			}
			externalData.LoadXml(doc.SelectSingleNode("/project/external").OuterXml);
			ClearCache();
			modified = false;
		}

		/// <summary>Asks for a file name and saves the project there; gives the name, or null when cancelled.</summary>
		public string SaveProjectAs()
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "LorviVio project (*.lvp)|*.lvp";
				dialog.FileName = projectName;
				if (dialog.ShowDialog() != DialogResult.OK)
					return null;
				SaveProject(dialog.FileName);
				return dialog.FileName;
			}
		}
		#endregion

		#region Page calls
		public void ShowPopup(string url)
		{
			using (WebDialog dialog = new WebDialog(this, ResolveUrl(url)))
				dialog.ShowDialog();
		}

		public void ShowGridFromProject(string gridId, bool exportable)
		{
			using (DataGridDialog dialog = new DataGridDialog(this, gridId, exportable))
				dialog.ShowDialog();
		}

		public void ShowGridFromFile(string filename, string baseXPath)
		{
			using (DataGridDialog dialog = new DataGridDialog(Path.Combine(workingDirectory, filename), baseXPath))
				dialog.ShowDialog();
		}

		/// <summary>x and y are screen positions; the browser's menu takes them on its host window.</summary>
		public void ShowContextMenu(int x, int y, mshtml.IHTMLElement element)
		{
			Browser.ShowContextMenu(Browser.Host.TopForm.PointToClient(new Point(x, y)), element);
		}

		public void Trace(string msg)
		{
			Cell.LogException(null, msg);
		}
		#endregion

		#region Charts
		public void GenerateChart(string filename, string type, string grouping, string startcell, string endcell, bool plotToLeft, object[] labels)
		{
			GenerateChart2(null, filename, type, grouping, startcell, endcell, plotToLeft, labels);
		}

		/// <summary>
		/// Charts the cells from startCell to endCell into ChartDirectory: each column of the range is
		/// a series (each row, for SeriesByRow), and labels name the points.
		/// </summary>
		public void GenerateChart2(string title, string filename, string type, string groupstr, string startCell, string endCell, bool plotToLeft, object[] labels)
		{
			Cell[,] range = GetTable(CellsBetween(startCell, endCell));
			bool byRow = ChartUtils.GetGrouping(groupstr) == DataGrouping.SeriesByRow;
			int series = range.GetLength(byRow ? 1 : 0), points = range.GetLength(byRow ? 0 : 1);

			DataTable table = new DataTable();
			table.Columns.Add("Label", typeof(string));
			for (int s = 0; s < series; s++)
				table.Columns.Add("Series" + (s + 1), typeof(double));
			for (int p = 0; p < points; p++)
			{
				DataRow row = table.NewRow();
				row[0] = labels != null && p < labels.Length ? Convert.ToString(labels[p]) : (p + 1).ToString();
				for (int s = 0; s < series; s++)
				{
					Cell c = byRow ? range[p, s] : range[s, p];
					row[s + 1] = c == null ? 0 : Convert.ToDouble(c.RawData);
				}
				table.Rows.Add(row);
			}

			ChartBuilder builder = new ChartBuilder(Cell.CurrencySymbol, Cell.ExchangeRate);
			ChartBuilder.SaveChart(builder.CreateChart(title, ChartUtils.GetType(type), table), Path.Combine(chartDirectory, filename));
		}
		#endregion
	}
}
