/*
 * Lists the CRM's stored documents and templates and lets the user act on the selected one.
 * FillDocList replaces the rows with the results of CrmWrapperDocuments.GetDocuments, both on load
 * and after the connection settings dialog. Each row keeps its DocumentInfo in Tag. Selecting a
 * row enables Preview and Proceed. Preview and a double click pass the document to the add-in's
 * OpenDocument, while Proceed fetches it as a file and opens TemplateContacts on it.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Locale;
using VALRABEX.B.Office;
using VALRABEX.AddIn.Sugar;
using VALRABEX.AddIn.Sugar.Office;
using log4net;
using System.Reflection;

namespace VALRABEX.AddIn.DTP
{
	/// <summary>
	/// Displays the list of saved documents.
	/// </summary>
	public class Documents : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listViewDocuments;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.ImageList imageListDocuments;
		private System.Windows.Forms.StatusBar statusBarBtm;
		private System.Windows.Forms.Button buttonOpen;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonShow;
		private System.Windows.Forms.ColumnHeader columnHeaderCategory;
		private System.Windows.Forms.ColumnHeader columnHeaderSubcategory;
		private System.Windows.Forms.ColumnHeader columnHeaderTemplate;
		private System.Windows.Forms.Button buttonSettings;
		private System.Windows.Forms.Panel panelBottom;

		/// <summary>
		/// Compares rows by the clicked column; listViewDocuments_ColumnClick sets its column and
		/// direction before calling Sort.
		/// </summary>
		private ListViewColumnSorter lvwColumnSorter;

		public ToolContext ToolContext
		{ 
			get
			{
				return AddInUtils.AddInImpl.ToolContext;
			}
		}

		public Documents()
		{
			InitializeComponent();

			Loc.Localize(this, this.GetType().Name);

			this.lvwColumnSorter = new ListViewColumnSorter();
			this.listViewDocuments.ListViewItemSorter = this.lvwColumnSorter;
		}

		 /// <summary>
		 /// Clean up any resources being used.
		 /// </summary>
		 protected override void Dispose( bool disposing )
		 {
			 if( disposing && (components != null) )
			 {
				 components.Dispose();
			 }
			 base.Dispose( disposing );
		 }

		 /// <summary>
		 /// The list fills panelBottom, whose 40-pixel bottom padding keeps a strip for the
		 /// buttons: a 401-high panel leaves the list 361, and buttons at y 368 with height 23 end
		 /// at 391 inside the strip.
		 /// </summary>
		 private void InitializeComponent()
		 {
			 this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Documents));
			this.listViewDocuments = new System.Windows.Forms.ListView();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderCategory = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSubcategory = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderTemplate = new System.Windows.Forms.ColumnHeader();
			this.imageListDocuments = new System.Windows.Forms.ImageList(this.components);
			this.statusBarBtm = new System.Windows.Forms.StatusBar();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.buttonSettings = new System.Windows.Forms.Button();
			this.buttonShow = new System.Windows.Forms.Button();
			this.buttonOpen = new System.Windows.Forms.Button();
			this.panelBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// listViewDocuments
			// 
			this.listViewDocuments.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								 this.columnHeaderName,
																								 this.columnHeaderCategory,
																								 this.columnHeaderSubcategory,
																								 this.columnHeaderTemplate});
			this.listViewDocuments.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewDocuments.FullRowSelect = true;
			this.listViewDocuments.HideSelection = false;
			this.listViewDocuments.Location = new System.Drawing.Point(0, 0);
			this.listViewDocuments.MultiSelect = false;
			this.listViewDocuments.Name = "listViewDocuments";
			this.listViewDocuments.Size = new System.Drawing.Size(592, 361);
			this.listViewDocuments.SmallImageList = this.imageListDocuments;
			this.listViewDocuments.TabIndex = 0;
			this.listViewDocuments.UseCompatibleStateImageBehavior = false;
			this.listViewDocuments.View = System.Windows.Forms.View.Details;
			this.listViewDocuments.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewDocuments_ColumnClick);
			this.listViewDocuments.SelectedIndexChanged += new System.EventHandler(this.listViewDocuments_SelectedIndexChanged);
			this.listViewDocuments.DoubleClick += new System.EventHandler(this.listViewDocuments_DoubleClick);
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 269;
			// 
			// columnHeaderCategory
			// 
			this.columnHeaderCategory.Text = "Category";
			this.columnHeaderCategory.Width = 106;
			// 
			// columnHeaderSubcategory
			// 
			this.columnHeaderSubcategory.Text = "Subcategory";
			this.columnHeaderSubcategory.Width = 107;
			// 
			// columnHeaderTemplate
			// 
			this.columnHeaderTemplate.Text = "Template?";
			this.columnHeaderTemplate.Width = 71;
			// 
			// imageListDocuments
			// 
			this.imageListDocuments.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListDocuments.ImageStream")));
			this.imageListDocuments.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListDocuments.Images.SetKeyName(0, "");
			// 
			// statusBarBtm
			// 
			this.statusBarBtm.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.statusBarBtm.Location = new System.Drawing.Point(0, 401);
			this.statusBarBtm.Name = "statusBarBtm";
			this.statusBarBtm.Size = new System.Drawing.Size(592, 22);
			this.statusBarBtm.TabIndex = 3;
			this.statusBarBtm.Text = "Select Document or Template from the SugarCRM";
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.buttonSettings);
			this.panelBottom.Controls.Add(this.buttonShow);
			this.panelBottom.Controls.Add(this.buttonOpen);
			this.panelBottom.Controls.Add(this.listViewDocuments);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelBottom.Location = new System.Drawing.Point(0, 0);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Padding = new System.Windows.Forms.Padding(0, 0, 0, 40);
			this.panelBottom.Size = new System.Drawing.Size(592, 401);
			this.panelBottom.TabIndex = 4;
			// 
			// buttonSettings
			// 
			this.buttonSettings.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.buttonSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSettings.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonSettings.Location = new System.Drawing.Point(272, 368);
			this.buttonSettings.Name = "buttonSettings";
			this.buttonSettings.Size = new System.Drawing.Size(40, 23);
			this.buttonSettings.TabIndex = 4;
			this.buttonSettings.Text = "...";
			this.buttonSettings.Click += new System.EventHandler(this.buttonSettings_Click);
			// 
			// buttonShow
			// 
			this.buttonShow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonShow.Enabled = false;
			this.buttonShow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonShow.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonShow.Location = new System.Drawing.Point(8, 368);
			this.buttonShow.Name = "buttonShow";
			this.buttonShow.Size = new System.Drawing.Size(176, 23);
			this.buttonShow.TabIndex = 3;
			this.buttonShow.Text = "Preview...";
			this.buttonShow.Click += new System.EventHandler(this.buttonShow_Click);
			// 
			// buttonOpen
			// 
			this.buttonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOpen.Enabled = false;
			this.buttonOpen.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOpen.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOpen.Location = new System.Drawing.Point(408, 368);
			this.buttonOpen.Name = "buttonOpen";
			this.buttonOpen.Size = new System.Drawing.Size(176, 23);
			this.buttonOpen.TabIndex = 2;
			this.buttonOpen.Text = "Proceed>>";
			this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
			// 
			// Documents
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(592, 423);
			this.Controls.Add(this.panelBottom);
			this.Controls.Add(this.statusBarBtm);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Documents";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SugarCRM Documents and Templates";
			this.Load += new System.EventHandler(this.Documents_Load);
			this.panelBottom.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// The form runs only if InitConnections(false) reports success; otherwise Main returns
		/// without showing a window.
		/// </summary>
		[STAThread]
		public static void Main(string[] args) 
		{
			ResMgr.SetCulture();
			SugarOfficeContext ctx = new SugarOfficeContext();
			ctx.Init();
			AddInUtils.EnableVisualStyles(ctx);
			if (ctx.InitConnections(false))
				Application.Run(new Documents());
		}

		private void FillDocList()
		{
			Cursor.Current = Cursors.WaitCursor;
			// Clearing first lets the settings handler call this again without duplicating rows.
			this.listViewDocuments.Items.Clear();

			List<DocumentInfo> docs = AddInUtils.AddInImpl.CrmWrapperDocuments.GetDocuments();

			for (int i = 0; i < docs.Count; i++)
			{
				DocumentInfo doc = docs[i];
				
				// Cells follow the header order; the last cell is "+" for templates and empty
				// otherwise. Every row uses image 0, and Tag carries the DocumentInfo that
				// SelectedDocument reads back.
				ListViewItem item = new ListViewItem(
					new string[] {
						doc.name,
						doc.category,
						doc.subcategory,
						doc.is_template ? "+" : ""
					},
					0
					);
				item.Tag = doc;

				this.listViewDocuments.Items.Add(item);
			}
		}

		/// <summary>
		/// Load the form, fill the list.
		/// </summary>
		private void Documents_Load(object sender, System.EventArgs e)
		{
			FillDocList();
		}

		/// <summary>
		/// Return the document currently selected.
		/// </summary>
		/// <returns>The document currently selected</returns>
		private DocumentInfo SelectedDocument() 
		{
			// MultiSelect is off, so index 0 is the only selected row. Returns null when nothing
			// is selected or the Tag is not a DocumentInfo.
			if (this.listViewDocuments.SelectedItems.Count > 0)
				return this.listViewDocuments.SelectedItems[0].Tag as DocumentInfo;
			return null;
		}
		
		/// <summary>
		/// Fill the selected item.
		/// </summary>
		private void fillItem()
		{
			Cursor.Current = Cursors.WaitCursor;
			DocumentInfo item = SelectedDocument();
			if (null != item)
			{
				// GetDocumentAsFile supplies the local path the dialog works on, and is_template
				// decides whether it offers filling or sending. The dialog is modal and disposed
				// once closed.
				TemplateContacts f = new
					TemplateContacts(
						AddInUtils.AddInImpl.CrmWrapperDocuments.GetDocumentAsFile(item, item.is_template), 
						new CrmItemInfo[] { }, 
						item.is_template
						);
				f.ShowDialog(this);
				f.Dispose();
			}
		}
		
		/// <summary>
		/// Open the selected item.
		/// </summary>
		private void showItem()
		{
			Cursor.Current = Cursors.WaitCursor;
			DocumentInfo item = SelectedDocument();
			// OpenDocument receives the inverse of is_template: true for plain documents, false
			// for templates.
			if (null != item)
			{
				((SugarOfficeAddIn)AddInUtils.AddInImpl).OpenDocument(item, !item.is_template);
			}
		}
		
		/// <summary>
		/// Proceed with the selected item.
		/// </summary>
		private void openItem()
		{
			fillItem();
		}

		/// <summary>
		/// Event handler: fires when an item is double clicked.
		/// </summary>
		private void listViewDocuments_DoubleClick(object sender, System.EventArgs e)
		{
			showItem();
		}

		/// <summary>
		/// Event handler: fires when the open button is clicked.
		/// </summary>
		private void buttonOpen_Click(object sender, System.EventArgs e)
		{
			openItem();
		}

		/// <summary>
		/// Event handler: fires when the selection in the file list has changed.
		/// </summary>
		private void listViewDocuments_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Both buttons follow the selection, so their handlers run only while a row is
			// selected.
			if (this.listViewDocuments.SelectedIndices.Count > 0)
			{
				this.buttonOpen.Enabled = true;
				this.buttonShow.Enabled = true;
			}
			else
			{
				this.buttonOpen.Enabled = false;
				this.buttonShow.Enabled = false;				
			}
		}

		/// <summary>
		/// Example: if Category is not the sort column, clicking it sorts ascending, a second click
		/// sorts descending, and then clicking Name sorts Name ascending.
		/// </summary>
		private void listViewDocuments_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Determine if clicked column is already the column that is being sorted.
			if ( e.Column == lvwColumnSorter.SortColumn )
			{
				// Reverse the current sort direction for this column.
				if (lvwColumnSorter.Order == SortOrder.Ascending)
				{
					lvwColumnSorter.Order = SortOrder.Descending;
				}
				else
				{
					lvwColumnSorter.Order = SortOrder.Ascending;
				}
			}
			else
			{
				// Set the column number that is to be sorted; default to ascending.
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = SortOrder.Ascending;
			}
			// Perform the sort with these new sort options.
			this.listViewDocuments.Sort();
		}

		private void buttonShow_Click(object sender, System.EventArgs e)
		{
			showItem();
		}

		private void buttonSettings_Click(object sender, System.EventArgs e)
		{
			log.Debug( "buttonSettings_Click");
			AddInUtils.AddInImpl.ShowConnectionSettings(null);
			// Reloading after the dialog closes makes the list reflect the connection settings
			// then in effect.
			FillDocList();
			log.Debug( "buttonSettings_Click done");
		}
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
