using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.IO;

namespace LorviVio.ContentLoader
{
    /// <summary>
    /// DataGridDialog class implements a data dialog based on the <see cref="System.Windows.Forms.DataGrid"/> object
    /// </summary>
	public class DataGridDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGrid dataGrid;
		private System.Data.DataView dataView;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button exportButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		DataSet dataSet;
		bool modified;
		bool readOnly;
		string xpath;
		string fileName;
		string[] columnNames;
		XmlDocument doc;
		XmlDocument results;
		XmlNodeList queryResults;
		XmlNode parentNode;
		ContentModule cm;
        DataGridTableStyle style = null;
		
		public bool AllowEdits
		{
			get { return dataView.AllowEdit;  }
			// Turning edits off also turns off deletions.
			set	{ dataView.AllowEdit = dataView.AllowDelete = value; }
		}

		public bool AllowInserts
		{
			get { return dataView.AllowNew; }
			set	{ dataView.AllowNew = value; }
		}

        public DataGridDialog(ContentModule contentModule, string gridId, bool exportable)
        {
            Initialize();

            //enable export button if exportable
            exportButton.Enabled = exportable;
            exportButton.Click += new EventHandler(OnExport);

            //update title
            this.Text = "LorviVio Player - '" + contentModule.Title + "'";

            this.cm = contentModule;
            // A gridId of "scores" yields "/external/scores", which selects every such element
            // under the root.
            this.xpath = "/external/" + gridId;
            this.doc = contentModule.ExternalData;

            Fill(true);
        }

        public DataGridDialog(string xmlFileName, string baseXpath)
        {
            Initialize();

            exportButton.Enabled = true;
            exportButton.Text = "Save";
            // Save stays disabled until the grid reports an edit or a deletion.
            exportButton.Enabled = false;
            exportButton.Click += new EventHandler(OnSave);
            cancelButton.Visible = false;
            okButton.Text = "Close";

            //update title
            this.Text = "LorviVio Player - '" + xmlFileName + "'";

            this.fileName = xmlFileName;
            this.xpath = baseXpath;
            this.doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlFileName);

            Fill(false);

            // In file mode, Save replaces every child of the root with the edited records. So if
            // the query selects only some of those children, editing and saving are turned off.
            if (queryResults.Count != doc.DocumentElement.SelectNodes("*").Count)
            {
                readOnly = true;
                AllowEdits = AllowInserts = false;
            }
        }

        /// <summary>
        /// Adds column style definition to the datagrid.  Note that the per default
        /// style for the grid is intially established on the first call to the
        /// <see cref="ShowDialog()"/> method and calling the
        /// <see cref="SetStyle()"/> method after a call to 
        /// the <see cref="AddColumn"/> method will remove this custom definition.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="mappingName"></param>
        /// <param name="width"></param>
        public void AddColumn(string displayName, string mappingName, int width)
        {
            if (style == null)
            {
                // add a table style
                style = new DataGridTableStyle();
                style.MappingName = dataView.Table==null ? xpath.Substring(xpath.LastIndexOf("/")+1) : dataView.Table.TableName;
                style.AlternatingBackColor = Color.LightGray;
                dataGrid.TableStyles.Add(style);
            }

            try
            {
                // create a column style
                DataGridColumnStyle col = new DataGridTextBoxColumn();
                col.HeaderText = displayName;
                col.MappingName = mappingName;
                col.Width = width;
                // Adding a mapping name that is already present throws, and the catch then updates
                // that column's header and width instead.
                style.GridColumnStyles.Add(col);
            }
            catch(Exception)
            {
                //try again to edit the definition
                style.GridColumnStyles[mappingName].HeaderText = displayName;
                style.GridColumnStyles[mappingName].Width = width;
            }
        }

        /// <summary>
        /// This hides, rather than overrides, Form.ShowDialog. A call through a Form reference
        /// skips the default style.
        /// </summary>
        new public DialogResult ShowDialog(IWin32Window owner)
        {
            if (style == null)
            {
                //add the per default definition
                SetStyle();
            }

            return base.ShowDialog(owner);
        }

        new public DialogResult ShowDialog()
        {
            if (style == null)
            {
                //add the per default definition
                SetStyle();
            }

            return base.ShowDialog();
        }
		
		/// <summary>
		/// Initializes the dialog object
		/// </summary>
		private void Initialize()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			dataSet = new DataSet();
			// This replaces the view made by the designer, so its AllowNew default of true applies
			// here. Fill binds the grid to this view.
			dataView = new DataView();
			
			dataView.ListChanged += new ListChangedEventHandler(dataView_ListChanged);
			dataView.AllowDelete = true;
			dataView.AllowEdit = true;
			okButton.Click += new EventHandler(OnOk);
			cancelButton.Click += new EventHandler(OnCancel);
		}

        /// <summary>
        /// Fills the dialog with the queried data
        /// </summary>
		private void Fill(bool modify)
		{
			//execute query
			queryResults = doc.SelectNodes(xpath);

			// An empty match throws, and the constructors let it propagate.
			if( queryResults == null || queryResults.Count == 0)
				throw new Exception("There is no data definition available. (Query = '" + xpath + "')");

			//get parent node
			parentNode = queryResults[0].ParentNode;

			//transfer to temporary xml document
			results = new XmlDocument();
			// Matches are copied under one "results" root, so ReadXml infers a single record table
			// named after the matched element.
			results.LoadXml("<results></results>");
			foreach (XmlNode aNode in queryResults)
			{
				XmlNode newNode = results.CreateElement(aNode.Name);
				newNode.InnerXml = aNode.InnerXml;
				foreach (XmlAttribute anAttr in aNode.Attributes)
				{
					XmlAttribute newAttr = results.CreateAttribute(anAttr.Name);
					newAttr.Value = anAttr.Value;
					newNode.Attributes.Append(newAttr);
				}
				results.DocumentElement.AppendChild(newNode);
			}

			//read xml part into dataset
			try 
			{
				StringReader stream = new StringReader(results.InnerXml);
				XmlTextReader reader = new XmlTextReader(stream);
				dataSet.ReadXml(reader);
				if(dataSet.Tables.Count > 0)
				{
					dataView.Table = dataSet.Tables[0];
				}

				//bind datagrid to tableview
				dataGrid.DataSource = dataView;
			} 
			catch(Exception e)
			{
				// Read errors are shown to the user instead of being thrown to the caller.
				MessageBox.Show("The XML data could not be read: " + e.Message);
			}
				
		}

        /// <summary>
        /// Sets the style of the datagrid.
        /// </summary>
		protected void SetStyle()
		{
			// add a table style
			style = new DataGridTableStyle();
			// This requires Fill to have bound a table to the view.
			style.MappingName = dataView.Table.TableName;
			style.AlternatingBackColor = Color.LightGray;

			//Read column names from XSD definition inside the dataset
			XmlDocument schemaDoc = new XmlDocument();
			schemaDoc.LoadXml(dataSet.GetXmlSchema());

			string prefix = "";
			XmlNamespaceManager nm = new XmlNamespaceManager(schemaDoc.NameTable);
			// Each xmlns declaration on the schema root is registered, so the "xs" prefix in the
			// queries below resolves. The default namespace gets the empty prefix.
			foreach (XmlAttribute a in schemaDoc.DocumentElement.Attributes)
			{
				if(a.Name.IndexOf("xmlns") != -1)
				{
					prefix = "";
					if(a.Name.IndexOf(":") != -1)
						prefix = a.Name.Substring(a.Name.IndexOf(":")+1);
					nm.AddNamespace(prefix, a.Value);
					nm.PushScope();
				}
			}
			
			//we know that root element in the xml document is always 'results'
			XmlNode mainNode = schemaDoc.SelectSingleNode("//xs:element[@name='" + xpath.Substring(xpath.LastIndexOf("/")+1) + "']", nm);
			
			// Nested element and attribute declarations of the record become the columns, in schema
			// order. For example, xpath "/external/item" looks up the declaration named "item".
			XmlNodeList hdrNodes = mainNode.SelectNodes(".//xs:element|.//xs:attribute", nm);
			columnNames = new string[hdrNodes.Count];
			
			//create column header styles
			int i=0;
			foreach(XmlNode aNode in hdrNodes)
			{
				columnNames[i] = aNode.Attributes["name"].Value;
				var col = new DataGridTextBoxColumn();
				col.MappingName = col.HeaderText = columnNames[i];
				col.Width = 100;
				style.GridColumnStyles.Add(col);
				++i;
			}
			dataGrid.TableStyles.Add(style);
			// Rows sort by the first column ascending. An empty column list throws here.
			dataView.Sort = columnNames[0] + " ASC";

		}

        private void dataView_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged || e.ListChangedType == ListChangedType.ItemDeleted)
            {
                // Only edits and deletions count as changes. In read-only mode the flag and the
                // button always stay false; in module mode the button is Export and keeps its state.
                modified = !readOnly;
                if (fileName != null) exportButton.Enabled = modified;
            }
        }

        /// <summary>
        /// Handles the 'OK' button click event.
        /// </summary>
		private void OnOk(object sender, EventArgs e)
		{
			// The button reads "OK" only in module mode. In file mode it reads "Close" and
			// discards nothing, because changes are written only through Save.
			if (okButton.Text == "OK")
			{
				//write back to the original document
				results.InnerXml = dataSet.GetXml();
				// Replaces the queried nodes with the edited rows; other children of their parent stay.
				foreach (XmlNode aNode in queryResults)
					parentNode.RemoveChild(aNode);
				XmlDocumentFragment rows = doc.CreateDocumentFragment();
				rows.InnerXml = results.DocumentElement.InnerXml;
				parentNode.AppendChild(rows);

				if (cm != null) ContentModule.Modified = true;

			}

			//indicate ok
			DialogResult = DialogResult.OK;

			//close the dialog
			this.Close();
		}

        /// <summary>
        /// Handles the 'Cancel' button click event.
        /// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			//indicate cancellation
			DialogResult = DialogResult.Cancel;

			//close the dialog
			this.Close();
		}

        /// <summary>
        /// Handles the 'Export' button click event.
        /// </summary>
		private void OnExport(object sender, EventArgs e)
		{
			//create save file as dialog
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "XML file (*.xml)|*.xml";

			//show dialog
			if(saveFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				results.InnerXml = dataSet.GetXml();

				//create new xml document for file
				doc = new XmlDocument();
                // The title is escaped so that quotes or angle brackets cannot break the attribute
                // markup.
                doc.LoadXml("<ProjectData module=\""+ System.Security.SecurityElement.Escape(ContentModule.ActiveModule.Title) + "\"></ProjectData>");
				doc.InsertBefore(doc.CreateXmlDeclaration("1.0", "UTF-8", null), doc.DocumentElement);
				doc.DocumentElement.InnerXml = results.DocumentElement.InnerXml;

				doc.Save(saveFileDialog.FileName);
			}
		}

        /// <summary>
        /// Handles the 'Save' button click event.
        /// </summary>
        private void OnSave(object sender, EventArgs e)
        {
            // Writes only in file mode, after a change, when the data is editable.
            if (fileName != null && modified && !readOnly)
            {
                try
                {
                    results.InnerXml = dataSet.GetXml();
                    doc.DocumentElement.InnerXml = results.DocumentElement.InnerXml;
                    doc.Save(fileName);

                    // The flag is reset only after a successful save. On failure it stays set, so
                    // Save can be retried.
                    exportButton.Enabled = modified = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Error saving data: " + ex.Message);
                }
            }
        }
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataGridDialog));
			this.dataView = new System.Data.DataView();
			this.dataGrid = new System.Windows.Forms.DataGrid();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.exportButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.statusBar.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataView
			// 
			this.dataView.AllowNew = false;
			// 
			// dataGrid
			// 
			this.dataGrid.DataMember = "";
			this.dataGrid.DataSource = this.dataView;
			this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGrid.HeaderForeColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid.LinkColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid.Location = new System.Drawing.Point(0, 0);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Size = new System.Drawing.Size(536, 309);
			this.dataGrid.TabIndex = 0;
			// 
			// statusBar
			// 
			this.statusBar.Controls.Add(this.okButton);
			this.statusBar.Controls.Add(this.cancelButton);
			this.statusBar.Controls.Add(this.exportButton);
			this.statusBar.Location = new System.Drawing.Point(0, 309);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(536, 40);
			this.statusBar.TabIndex = 1;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(48, 8);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(144, 8);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// exportButton
			// 
			this.exportButton.Location = new System.Drawing.Point(408, 8);
			this.exportButton.Name = "exportButton";
			this.exportButton.Size = new System.Drawing.Size(75, 23);
			this.exportButton.TabIndex = 2;
			this.exportButton.Text = "Export";
			// 
			// DataGridDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(536, 349);
			this.Controls.Add(this.dataGrid);
			this.Controls.Add(this.statusBar);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.Name = "DataGridDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Data View";
			((System.ComponentModel.ISupportInitialize)(this.dataView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.statusBar.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


	}
}
