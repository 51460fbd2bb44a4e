/*
 * Shows one CRM module's records as a paged, filterable details list. Init must run first. It
 * builds the columns from the module's list fields, builds a LIKE filter from the filter text,
 * counts matching records through CrmWrapper, then fetches step rows starting at the 1-based
 * Offset held in numericUpDownOffset. The paging buttons and the up-down control only change
 * Offset, and a change reloads the page. Selecting a row raises SelectionChanged, and
 * GetSelectedItem returns that row's data.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

using log4net;

using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
#endregion

namespace VALRABEX.AddIn
{
	public class CrmListView : UserControl
	{
		private static ILog log=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	

		public delegate void SelectionChangedEvent(object sender);
		/// <summary> Required designer variable. </summary>
		private System.ComponentModel.Container components = null;

		private Panel    panelFilter;
		private ListView listView;
		private string   filterQuery="";
		private string   filterText="";
		CrmModuleDescriptor module=null;
		Button buttonApplyFilter;
		/// <summary>
		/// Page size: the number of rows fetched per LoadData and the amount the paging buttons
		/// move Offset.
		/// </summary>
		private int step=10;
		private Button buttonNext;
		private Button buttonPrev;
		private Button buttonFirst;
		private Label labelOf;
		private Button buttonLast;
		int totalCnt;
		private TextBox textBoxFilter;
		string[] fieldNames;
		string order_by;
		private NumericUpDown numericUpDownOffset;
		bool order_asc;
        /// <summary>
        /// Keeps module null so the Offset setter does not fetch before Init.
        /// </summary>
        public CrmListView()
        {
            module = null;
        	InitializeComponent();
        	Loc.Localize(this, this.GetType().Name);
        }
		/// <summary>
		/// Order matters: InitColumns fills fieldNames, and InitData sets the filter, ordering and
		/// totalCnt. LoadData needs all three.
		/// </summary>
		public void Init(CrmModuleDescriptor module)
		{
			this.module=module;
			InitColumns();
			InitData();
			LoadData();
		}
		void InitColumns()
		{
			listView.Columns.Clear();
			System.Collections.ArrayList flds=new System.Collections.ArrayList();
			// "id" is always requested first, even though no column shows it.
			flds.Add("id");
			foreach(CrmListField fld in module.listFields)
			{
				try
				{
					ColumnHeader chd=new ColumnHeader();
					chd.Text = module.FindLabel(fld.name);
					listView.Columns.Add(chd);
					flds.Add(fld.name);
					chd.Width = fld.width;
				}
				catch(Exception e)
				{
					log.Debug("List field not found:"+fld.name);
				}
			}
			// Holds "id" plus the name of each field that reached flds. A field whose label lookup
			// throws is skipped here.
			fieldNames=(string[])flds.ToArray(typeof(string));
		}
		void ApplyFilter()
		{
			filterQuery = "";
			if(filterText.Length>0)
			{
				// Quotes become &apos; before the text is embedded between single quotes.
				string filt=filterText.Replace("'","&apos;");
				foreach(String fld in module.filterFields)
				{
					if(filterQuery.Length>0)
					{
						filterQuery+=" OR ";
					}
					// Each filter field matches values that start with the text. For text ab on
					// fields name and city the result is roughly ( name like 'ab%' OR city like
					// 'ab%' ).
					filterQuery+=" "+fld+" like '"+filt+"%' ";
				}
				if(filterQuery.Length>0)
				{
					filterQuery=" ( "+filterQuery+" ) ";
				}
			}
		}
		void InitData()
		{
			textBoxFilter.Text=filterText;
			ApplyFilter();
			order_by=module.defaultOrderBy;
			order_asc=module.defaultSortAsc;
			try
			{
				// The count is computed only here. Applying a new filter later leaves totalCnt and
				// the offset range unchanged.
				totalCnt=module.ToolContext.CrmWrapper.GetItemsCount(module.name,DateTime.MinValue,false,filterQuery);
			}
			catch(Exception e)
			{
				log.Error("getItemsCount problem:",e);
				// Fallback count so paging still has a range when the count query fails.
				totalCnt=100;
			}
			numericUpDownOffset.Maximum=totalCnt;
			numericUpDownOffset.Minimum=1;
			Offset=1;
		}
		string getOrderBy()
		{
			if(order_by.Length>0)
			{
				// For example, order_by "name" with order_asc false gives "name DESC ".
				return order_by+(order_asc?" ASC ":" DESC ");
			}
			return "";
		}

        void LoadData()
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            listView.Items.Clear();

            // Offset is 1-based, and GetItems gets it as a zero-based start.
            List<DataItem> res = module.ToolContext.CrmWrapper.GetItems(module.name, fieldNames, Offset - 1, step, DateTime.MinValue, false, filterQuery, getOrderBy());
            foreach (DataItem di in res)
            {
                ListViewItem lvi = new ListViewItem();
                int fi = 0;
                foreach (CrmListField fld in module.listFields)
                {
                    // Cells follow module.listFields order; the first value becomes the item text
                    // and the rest become sub-items.
                    string val = ProcessField(fld, di[fld.name]);
                    if (fi == 0)
                        lvi.Text = val;
                    else
                        lvi.SubItems.Add(val);
                    fi++;

                }
                listView.Items.Add(lvi);
                // The row keeps its DataItem so GetSelectedItem can return it.
                lvi.Tag = di;
            }
            listView.Refresh();
            // For Offset 21, step 10 and totalCnt 25, to = min(30, 25) = 25.
            int to = Math.Min(Offset + step - 1, totalCnt);
            labelOf.Text = " -:- " + to + " of " + totalCnt;
        }

		string ProcessField(CrmListField fld,object value)
		{
			// Concatenation turns a null value into an empty string.
			return ""+value;
		}

		/// <summary> Clean up any resources being used. </summary>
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
		int Offset
		{
			get
			{
				return (int)numericUpDownOffset.Value;
			}
			set
			{
				// When the value actually changes, numericUpDownOffset_ValueChanged also calls
				// LoadData, so the page is fetched by both paths.
				numericUpDownOffset.Value=value;
				if(module!=null)
				{
					LoadData();
				}
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panelFilter = new System.Windows.Forms.Panel();
            this.buttonLast = new System.Windows.Forms.Button();
            this.labelOf = new System.Windows.Forms.Label();
            this.buttonNext = new System.Windows.Forms.Button();
            this.numericUpDownOffset = new System.Windows.Forms.NumericUpDown();
            this.buttonPrev = new System.Windows.Forms.Button();
            this.buttonFirst = new System.Windows.Forms.Button();
            this.buttonApplyFilter = new System.Windows.Forms.Button();
            this.textBoxFilter = new System.Windows.Forms.TextBox();
            this.listView = new System.Windows.Forms.ListView();
            this.panelFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // panelFilter
            // 
            this.panelFilter.Controls.Add(this.buttonLast);
            this.panelFilter.Controls.Add(this.labelOf);
            this.panelFilter.Controls.Add(this.buttonNext);
            this.panelFilter.Controls.Add(this.numericUpDownOffset);
            this.panelFilter.Controls.Add(this.buttonPrev);
            this.panelFilter.Controls.Add(this.buttonFirst);
            this.panelFilter.Controls.Add(this.buttonApplyFilter);
            this.panelFilter.Controls.Add(this.textBoxFilter);
            this.panelFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelFilter.Location = new System.Drawing.Point(0, 0);
            this.panelFilter.Name = "panelFilter";
            this.panelFilter.Size = new System.Drawing.Size(624, 64);
            this.panelFilter.TabIndex = 0;
            // 
            // buttonLast
            // 
            this.buttonLast.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.buttonLast.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonLast.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonLast.Location = new System.Drawing.Point(438, 40);
            this.buttonLast.Name = "buttonLast";
            this.buttonLast.Size = new System.Drawing.Size(32, 23);
            this.buttonLast.TabIndex = 9;
            this.buttonLast.Text = ">>|";
            this.buttonLast.Click += new System.EventHandler(this.buttonLast_Click);
            // 
            // labelOf
            // 
            this.labelOf.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.labelOf.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelOf.Location = new System.Drawing.Point(282, 43);
            this.labelOf.Name = "labelOf";
            this.labelOf.Size = new System.Drawing.Size(112, 16);
            this.labelOf.TabIndex = 8;
            this.labelOf.Text = "of";
            // 
            // buttonNext
            // 
            this.buttonNext.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonNext.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonNext.Location = new System.Drawing.Point(406, 40);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(24, 23);
            this.buttonNext.TabIndex = 7;
            this.buttonNext.Text = ">";
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            // 
            // numericUpDownOffset
            // 
            this.numericUpDownOffset.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.numericUpDownOffset.Location = new System.Drawing.Point(234, 41);
            this.numericUpDownOffset.Maximum = new decimal(new int[] {
            40000,
            0,
            0,
            0});
            this.numericUpDownOffset.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownOffset.Name = "numericUpDownOffset";
            this.numericUpDownOffset.Size = new System.Drawing.Size(48, 20);
            this.numericUpDownOffset.TabIndex = 6;
            this.numericUpDownOffset.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownOffset.ValueChanged += new System.EventHandler(this.numericUpDownOffset_ValueChanged);
            // 
            // buttonPrev
            // 
            this.buttonPrev.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.buttonPrev.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonPrev.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonPrev.Location = new System.Drawing.Point(194, 40);
            this.buttonPrev.Name = "buttonPrev";
            this.buttonPrev.Size = new System.Drawing.Size(24, 23);
            this.buttonPrev.TabIndex = 5;
            this.buttonPrev.Text = "<";
            this.buttonPrev.Click += new System.EventHandler(this.buttonPrev_Click);
            // 
            // buttonFirst
            // 
            this.buttonFirst.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.buttonFirst.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonFirst.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonFirst.Location = new System.Drawing.Point(154, 40);
            this.buttonFirst.Name = "buttonFirst";
            this.buttonFirst.Size = new System.Drawing.Size(32, 23);
            this.buttonFirst.TabIndex = 4;
            this.buttonFirst.Text = "|<<";
            this.buttonFirst.Click += new System.EventHandler(this.buttonFirst_Click);
            // 
            // buttonApplyFilter
            // 
            this.buttonApplyFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonApplyFilter.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonApplyFilter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonApplyFilter.Location = new System.Drawing.Point(544, 8);
            this.buttonApplyFilter.Name = "buttonApplyFilter";
            this.buttonApplyFilter.Size = new System.Drawing.Size(75, 23);
            this.buttonApplyFilter.TabIndex = 2;
            this.buttonApplyFilter.Text = "Filter";
            this.buttonApplyFilter.Click += new System.EventHandler(this.buttonApplyFilter_Click);
            // 
            // textBoxFilter
            // 
            this.textBoxFilter.Location = new System.Drawing.Point(8, 8);
            this.textBoxFilter.Name = "textBoxFilter";
            this.textBoxFilter.Size = new System.Drawing.Size(520, 20);
            this.textBoxFilter.TabIndex = 1;
            // 
            // listView
            // 
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.GridLines = true;
            this.listView.Location = new System.Drawing.Point(0, 64);
            this.listView.MultiSelect = false;
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(624, 320);
            this.listView.TabIndex = 2;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
            // 
            // CrmListView
            // 
            this.Controls.Add(this.listView);
            this.Controls.Add(this.panelFilter);
            this.Name = "CrmListView";
            this.Size = new System.Drawing.Size(624, 384);
            this.Load += new System.EventHandler(this.SugarListView_Load);
            this.panelFilter.ResumeLayout(false);
            this.panelFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOffset)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private void SugarListView_Load(object sender, EventArgs e)
		{

		}

		private void buttonFirst_Click(object sender, EventArgs e)
		{
			Offset=1;
		}

		private void buttonPrev_Click(object sender, EventArgs e)
		{
			Offset=Math.Max(Offset-step,1);
		}

		private void buttonNext_Click(object sender, EventArgs e)
		{
			// Stays put when the next page would start past totalCnt. For 25 records, Offset 21
			// stays 21.
			Offset=Math.Max(Offset+step>totalCnt?Offset:Offset+step,1);
		}

		private void buttonLast_Click(object sender, EventArgs e)
		{
			// Start of the last page: with 25 records, 25 - 24 % 10 = 21; with 0 records the
			// result is 1.
			Offset=Math.Max(totalCnt-(totalCnt-1)%step,1);
		}
		public Hashtable GetSelectedItem()
		{
			if(listView.SelectedItems.Count>0)
			{
				// Cast with as, so the result is null when nothing is selected or the Tag is not a
				// Hashtable.
				return listView.SelectedItems[0].Tag as Hashtable;
			}
			return null;
		}

		#region Event SelectionChanged
		private SelectionChangedEvent _selectionchanged;
		[Description("SelectionChanged"),Category("User Defined")]

		public event SelectionChangedEvent SelectionChanged
		{
			add
			{
				// Subscribers are added and removed under a lock on this control.
				lock(this)
				{
					_selectionchanged += value;
				}
			}
			remove
			{
				lock(this)
				{
					_selectionchanged -= value;
				}
			}
		}
		private void OnSelectionChanged()
		{
			log.Debug("OnSelectionChanged");
			if (_selectionchanged != null)
			{
				_selectionchanged(this);
			}
			log.Debug("OnSelectionChanged: done");
		}

		#endregion

		private void buttonApplyFilter_Click(object sender, EventArgs e)
		{
			filterText=textBoxFilter.Text;
			ApplyFilter();
			Offset=1;
		}
		private void numericUpDownOffset_ValueChanged(object sender, EventArgs e)
		{
			LoadData();
		}

		private void listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndexChanged fires on deselection too, so handlers should allow
			// GetSelectedItem to return null.
			OnSelectionChanged();
		}
	}
}
