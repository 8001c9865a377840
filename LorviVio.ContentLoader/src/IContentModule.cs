using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// IContentModule defines the interface for access to the LorviVio Content Module Bean.
	/// </summary>
	[Guid("FB757ABB-AC9E-48b8-9D7B-6BD595D9A90F")]
	public interface IContentModule
	{
        /// <summary>
        /// Property to get/set if the content module is demo only for static html reports.
        /// </summary>
        bool Demo { get; set;}

		/// <summary>
		/// Property to get/set the project name of the project within the content module.
		/// </summary>
		string ProjectName {get; set;}

		/// <summary>
		/// Property to get the ccontent module icon.
		/// </summary>
		System.Drawing.Icon ModuleIcon {get;}

		/// <summary>
		/// Gets the cell value for the given cell ID.
		/// </summary>
		/// <param name="cellId">Cell identifier ["ccvected_10year"] in model.csv.</param>
		/// <returns>Data for specified cell ID as object.</returns>
		/// <remarks>Content module exception if cell ID is invalid.</remarks>
		object Get(string cellId);

		/// <summary>
		/// Gets the cell value for the given range  ID.
		/// </summary>
		/// <param name="rangeSource">Cell range identifier ["sp500_year.2000-2005"].</param>
		/// <returns>Data for specified cell range ID as object[] potentially containing multi-dimensional arrays and type embedded dates and numbers.</returns>
		/// <remarks>Content module exception if cell ID range source is invalid.</remarks>
		object[] GetRange(string rangeSource);
		
		/// <summary>
		/// GetTable takes two cell IDs as range id syntax:
		/// [A1_R1C1] and returns matrix of cells in between range.
		/// </summary>
		/// <param name="start">First cell in range.</param>
		/// <param name="end">Last cell in range.</param>
		/// <returns>a matrix of cells in between range specified by two 
		/// cell IDs.</returns>
		Cell[,] GetTable(Cell start, Cell end);
		
		/// <summary>
		/// Sets the value of the given cell ID to the given string value.
		/// </summary>
		/// <param name="cellId">Cell identifier ["ccvected_10year"] in model.csv.</param>
		/// <param name="cellValue">Data to use for cell.</param>
		void Set(string cellId, string cellValue);

		/// <summary>
		/// Sets the value of the given cell ID to the given int32 value.
		/// </summary>
		/// <param name="cellId">Cell identifier ["ccvected_10year"] in model.csv.</param>
		/// <param name="cellValue">Data to use for cell.</param>
		void Set(string cellId, int cellValue);

		/// <summary>
		/// Sets the value of the given cell ID to the given double value.
		/// </summary>
		/// <param name="cellId">Cell identifier ["ccvected_10year"] in model.csv.</param>
		/// <param name="cellValue">Data to use for cell.</param>
		void Set(string cellId, double cellValue);

		/// <summary>
		/// Restores the default data for the given cell.
		/// </summary>
		/// <param name="cellId">Cell identifier ["ccvected_10year"] in model.csv.</param>
		void Restore(string cellId);
		
		/// <summary>
		/// Determens if the cell has been modified. Primarily to determine if
		/// if workbook has been modified or not.
		/// </summary>
		/// <param name="cellId">Cell identifier ["ccvected_10year"] in project.csv.</param>
		/// <returns><code>true</code>if modified, <code>false</code> otherwise.</returns>
		bool IsModified(string cellId);
		
		/// <summary>
		/// Get and set arbitrary objects by id, apart from cell values.
		/// </summary>
		object GetObject(string id);
		void SetObject(string id, object value);
		
		/// <summary>
		/// LockCache and UnLockCache come as a pair; each lock should be matched by an unlock.
		/// </summary>
		void LockCache();
        void UnLockCache();
		/// <summary>
		/// LoadProject and SaveProject take a file name; SaveProjectAs returns the name chosen.
		/// </summary>
		void LoadProject(string filename);
		void SaveProject(string filename);
		string SaveProjectAs();
		void Initialize();
        void ShowPopup(string url);
		void ShowGridFromProject(string gridId, bool exportable);
        void ShowGridFromFile(string filename, string baseXPath);
		/// <summary>
		/// x and y are screen positions for the menu, and element is the page element it was opened
		/// on.
		/// </summary>
		void ShowContextMenu(int x, int y, mshtml.IHTMLElement element);
		void Trace(string msg);	
        /// <summary>
        /// Processes a cm file to get the model, view and xslt.
        /// </summary>
		void Load(string cmShortName);

		/// <summary>
		/// GetTableJson takes the name of the project table
		/// and returns the data as Json. The actually table
		/// name is case sensitive. The returned Json data 
		/// will contain the column headers and digit found
		/// between R and C plus one in RxCx, i.e. 
		/// RC1 and RC2 and RC3 can be accessed by their 
		/// corresponding header name for RC1 in the Json data.
		/// The returned data will not contain and empty rows or 
		/// columns.
		/// Content module exception if table could not be located.
		/// </summary>
		/// <param name="tableName">The table name.</param>
		/// <returns>Json for matrix of cells.</returns>
		string GetTableJson(string tableName);
	}
}
