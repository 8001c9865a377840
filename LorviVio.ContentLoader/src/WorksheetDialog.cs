/*
 * Shows the cell matrices of a set of worksheets in a grid, one worksheet at a time, picked from a
 * combo box inside the status bar. Picking a sheet builds a DataTable from each cell's RawData,
 * marks formula failures and null cell references in place, and puts their counts in the window
 * title. A non-empty edit in the grid is written back through the active content module's Set, and
 * then the whole sheet is rebuilt. A right-click on a cell offers Restore and View Details for
 * that cell. The Cell[,] arrays are indexed [column,row], while the table and grid take row first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using LorviVio.Common;
namespace LorviVio.ContentLoader
{
	/// <summary>
	/// Description of WorksheetDialog.
	/// </summary>
	public class WorksheetDialog : Form, ITipHost
	{
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.ComboBox wsNameCombo;
		private System.Data.DataView dataView;
		private LorviVio.Common.DataGridWithTips dataGrid;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem restoreItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem viewDetailsItem;
        private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// wsLookup maps worksheet name to its Cell[,]; cells is the matrix now shown; selected is
		/// the cell last right-clicked, read by both menu handlers.
		/// </summary>
		System.Collections.Hashtable wsLookup = null;
		Cell[,] cells = null;
		Cell selected = null;
		
		public WorksheetDialog(System.Collections.Hashtable worksheets)
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

			this.Text = "Worksheet - " + ContentModule.ActiveModule.Title;
			
			// The grid is created here rather than in InitializeComponent so that this form, which
			// implements ITipHost, can be passed to it.
			dataGrid = new DataGridWithTips(this);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid
			// 
			this.dataGrid.DataMember = "";
			this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid.Location = new System.Drawing.Point(0, 0);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Size = new System.Drawing.Size(792, 551);
			this.dataGrid.TabIndex = 0;
			this.dataGrid.AlternatingBackColor = Color.LightGray;
			// InitializeComponent never adds the status bar to the form, so both controls are
			// added here.
			this.Controls.Clear();						
			this.Controls.Add(this.dataGrid);
			this.Controls.Add(this.statusBar);
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.ResumeLayout();
			
			foreach(string worksheet in worksheets.Keys)
			{
				wsNameCombo.Items.Add(worksheet);
			}
			wsLookup = worksheets;
			
			wsNameCombo.SelectedIndexChanged += new System.EventHandler(this.wsNameCombo_SelectedIndexChanged);
			this.dataGrid.MouseUp += new MouseEventHandler(dataGrid_MouseUp);
			restoreItem.Click += new EventHandler(restoreItem_Click);
			viewDetailsItem.Click += new EventHandler(viewDetailsItem_Click);
			// Editing is turned on here, overriding InitializeComponent; rows still cannot be
			// added or deleted.
			dataView.AllowEdit = true;
			dataView.AllowDelete = false;
			dataView.AllowNew = false;
		}

		private void wsNameCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(wsNameCombo.Text != string.Empty)
			{
				// cells is null when the name is not a key or its value is not a Cell[,], and then
				// the grid is left unchanged.
				cells = wsLookup[wsNameCombo.Text] as Cell[,];
				if(cells != null)
				{
					Cursor.Current = Cursors.WaitCursor;
					try
					{
						DataTable table = new DataTable(wsNameCombo.Text);
						
						// One table column per first index of cells; names come from
						// ContentModule.columnArray, and any index past its end is headed "...".
						for(int h = 0; h < cells.GetLength(0); h++)
						{
							table.Columns.Add(h < ContentModule.columnArray.Length ? ContentModule.columnArray[h].ToUpper() : "...");
						}
						int errors = 0;
						for(int w = 0; w < cells.GetLength(1); w++)
						{
							object[] rowValues = new object[cells.GetLength(0)];
							for(int h = 0; h < cells.GetLength(0); h++)
							{
								object value = string.Empty;
								if(cells[h,w] != null)
								{
									try
									{
										value = cells[h,w].RawData;
									}
									catch(Exception ex)
									{
										// IndexOf equals LastIndexOf when ".Formula" appears at
										// most once in the trace, so the failure is the cell's
										// own; two or more occurrences mean nested formula calls
										// and the value is shown as a derived error.
										if(ex.StackTrace.IndexOf(".Formula") == ex.StackTrace.LastIndexOf(".Formula"))
										{
											value = "Error: " + ex.Message;
										}
										else
										{
											value = "Derived Error: " + ex.Message;
										}
										errors++;
									}
								}
								rowValues[h] = value;
							}
							table.Rows.Add(rowValues);
						}
						// Null cell references that belong to this sheet and fall inside its
						// bounds overwrite the table value with the "NullCellReference" marker,
						// which GetTip recognises; those outside the bounds are collected for a
						// message box. p.X is the column, p.Y the row.
						int nullCellReferences = 0;
						string nullCellReferenceListed = "";
						foreach(string nullCellReference in ContentModule.NullCellReferences.Keys)
						{
							string worksheetName = ContentModule.GetWorksheetName(nullCellReference);
							if(worksheetName != null && worksheetName == wsNameCombo.Text)
							{
								Point p = ContentModule.GetCellPosition(nullCellReference);
								// References inside the sheet are marked in place; the others
								// are listed in the message.
								if(p.X <= cells.GetLength(0) -1 && p.Y <= cells.GetLength(1) - 1)
								{
									try
									{
										table.Rows[p.Y][p.X] = "NullCellReference";
										nullCellReferences++;
									}
									catch{}
								}
								else
								{
									nullCellReferenceListed += nullCellReference + "\r\n";
								}
							}
						}
						dataView.Table = table;
						
						dataGrid.DataSource = dataView;
						
						// A style is added only once per table name, so selecting a sheet again
						// reuses it; each column's MappingName matches its DataTable column name.
						if(!dataGrid.TableStyles.Contains(table.TableName))
						{
							DataGridTableStyle tableStyle = new DataGridTableStyle();
							
							tableStyle.MappingName = table.TableName;
							for(int h = 0; h < cells.GetLength(0); h++)
							{
								DataGridTextBoxColumn column = new DataGridErrorTextColumn();
								
								column.HeaderText = 
									column.MappingName = 
										(h < ContentModule.columnArray.Length ? ContentModule.columnArray[h].ToUpper() : "...");
								tableStyle.GridColumnStyles.Add(column);
							}
							dataGrid.TableStyles.Add(tableStyle);
						}
						
						// With 2 errors and 1 null reference the title ends " - Sheet (2 Errors, 1
						// Null Cell References)"; with neither, nothing follows the sheet name.
						this.Text = "Worksheet - " + 
									ContentModule.ActiveModule.Title + 
									" - " + 
									wsNameCombo.Text + 
									(errors + nullCellReferences > 0 ? 
										" (" + 
										 (errors > 0 ? errors.ToString() + " Errors" : "") + 
										 (errors > 0 && nullCellReferences > 0 ? ", "  : "")  + 
										 (nullCellReferences > 0 ? nullCellReferences.ToString() + " Null Cell References" : "") +
										")" : "");
						
						// The handler is attached only after every value and marker is in the
						// table, so building the table does not write anything back.
						table.ColumnChanged += new DataColumnChangeEventHandler(table_ColumnChanged);
						if(nullCellReferenceListed.Length > 0)
						{
							MessageBox.Show(this,
											"The worksheet has the following cells referenced outside its known space:\r\n\r\n" + nullCellReferenceListed);
						}
					}
					catch(Exception ex)
					{
						MessageBox.Show(this, "An error occured: " + ex.Message + "\r\n" + ex.StackTrace);
					}
				}
			}
			else
			{
				this.Text = "Worksheet - " + ContentModule.ActiveModule.Title;
			}
			// Runs on every path, including an empty selection and a failed build.
			Cursor.Current = Cursors.Default;
			dataGrid.Focus();
		}
		
		private void dataGrid_MouseUp(object sender, MouseEventArgs e)
		{
			if(cells != null)
			{
				if(e.Button == MouseButtons.Right)
				{
					Point p = new Point(e.X, e.Y);
					DataGrid.HitTestInfo hit = dataGrid.HitTest(p);
					if(hit.Type == DataGrid.HitTestType.Cell)
					{
						// HitTest gives row and column of the grid; cells takes them as
						// [column,row]. The menu only appears over a non-null cell, with Restore
						// enabled only if that cell is modified.
						selected = cells[hit.Column,hit.Row];
						if(selected != null)
						{
							restoreItem.Enabled = selected.Modified;
							contextMenu.Show(dataGrid, p);
						}
					}
				}
			}
		}
		
		private void restoreItem_Click(object sender, EventArgs e)
		{
			if(selected != null)
				selected.Restore();
		}
		
		private void viewDetailsItem_Click(object sender, EventArgs e)
		{
			if(selected != null)
			{
				CellDiagnosticDialog diag = new CellDiagnosticDialog(selected.Id);
				diag.Show(this);
			}
		}
		
		private void table_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			// x becomes the row index and y the column index of the changed value, found by
			// position in the table's collections.
			int x = 0;
			int y = 0;
			foreach(System.Data.DataRow row in dataView.Table.Rows)
			{
				if(row.Equals(e.Row)) break;
				x++;
			}
			foreach(DataColumn column in dataView.Table.Columns)
			{
				if(column.Equals(e.Column)) break;
				y++;
			}
			object newValue = null;
			try
			{
				// The DataGrid indexer takes row then column, whereas cells below takes column
				// then row.
				newValue = dataGrid[x, y];
				
				if(newValue != null && newValue.ToString() != string.Empty)
				{
					Cell[,] cells = wsLookup[wsNameCombo.Text] as Cell[,];
					if(cells != null)
					{
						Cell cell = cells[y, x];
						if(cell != null)
						{
							ContentModule.ActiveModule.Set(cell.Id, newValue.ToString());
							// The whole sheet is rebuilt so that formula cells depending on the
							// edited one show their new values.
							wsNameCombo_SelectedIndexChanged(null,null);
						}
						else
						{
							// A grid position with no cell behind it cannot hold a value, so the
							// entry is cleared.
							dataGrid[x,y] = string.Empty;
						}
					}
				}
			}
			catch(Exception)
			{
				// Do nothing
			}
		}
		#region ITipHost Members
		/// <summary>
		/// Builds a tooltip for the grid position: the cell's id and RawData; on failure the type,
		/// message and the stack trace cut just before this method's frame; for a marked null
		/// reference an id made from sheet name, column name and the 1-based row, so row index 4
		/// gives 5.
		/// </summary>
		public string GetTip(int row, int column)
		{
			string toolTipString = string.Empty;

			Cell[,] cells = wsLookup[wsNameCombo.Text] as Cell[,];

			Cell cell = cells[column, row];
			if(cell != null)
			{
				try
				{
					toolTipString = cell.Id + " = " + cell.RawData;
				}
				catch(Exception ex)
				{
					toolTipString = cell.Id + "\r\ntypeof " + cell.GetType().Name + "\r\nError: " + ex.Message + "\r\n" + ex.StackTrace.Substring(0,ex.StackTrace.IndexOf("at LorviVio.ContentLoader.WorksheetDialog.GetTip"));
				}
			}
			else if(dataGrid[row, column].ToString() == "NullCellReference")
			{
				toolTipString = wsNameCombo.Text + "_" + ContentModule.columnArray[column] + (row + 1).ToString() + "\r\nNull cell referenced in content module.";
			}
			return toolTipString; 
		}
		#endregion

		#region Windows Forms Designer generated code

		/// <summary>
		/// dataGrid is created in the constructor and is not in components, so it is disposed
		/// explicitly.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{	
				dataGrid.Dispose();
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorksheetDialog));
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.wsNameCombo = new System.Windows.Forms.ComboBox();
			this.dataView = new System.Data.DataView();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.restoreItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.viewDetailsItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusBar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataView)).BeginInit();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			//
			// statusBar
			//
			this.statusBar.Controls.Add(this.wsNameCombo);
			this.statusBar.Location = new System.Drawing.Point(0, 551);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(792, 24);
			this.statusBar.TabIndex = 1;
			//
			// wsNameCombo
			//
			this.wsNameCombo.Location = new System.Drawing.Point(4, 2);
			this.wsNameCombo.Name = "wsNameCombo";
			this.wsNameCombo.Size = new System.Drawing.Size(224, 21);
			this.wsNameCombo.Sorted = true;
			this.wsNameCombo.TabIndex = 2;
			//
			// dataView
			//
			this.dataView.AllowDelete = false;
			this.dataView.AllowEdit = false;
			this.dataView.AllowNew = false;
			//
			// contextMenu
			//
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						this.restoreItem,
						this.toolStripMenuItem1,
						this.viewDetailsItem});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(147, 54);
			//
			// restoreItem
			//
			this.restoreItem.Name = "restoreItem";
			this.restoreItem.Size = new System.Drawing.Size(146, 22);
			this.restoreItem.Text = "&Restore";
			//
			// toolStripMenuItem1
			//
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(143, 6);
			//
			// viewDetailsItem
			//
			this.viewDetailsItem.Name = "viewDetailsItem";
			this.viewDetailsItem.Size = new System.Drawing.Size(146, 22);
			this.viewDetailsItem.Text = "&View Details...";
			//
			// WorksheetDialog
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(1064, 742);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "WorksheetDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Worksheet";
			this.statusBar.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataView)).EndInit();
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}		
		#endregion
	}
}
