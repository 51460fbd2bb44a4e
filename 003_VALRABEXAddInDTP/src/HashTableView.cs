/*
 * Lists a Hashtable's entries as name and value rows, filled once in the constructor: keys are
 * turned into text and sorted, and Close is the cancel button, so Esc also closes the form.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using VALRABEX.Common.Locale;

namespace VALRABEX.AddIn.DTP
{
	/// <summary>
	/// Shows the keys and values of a Hashtable, sorted by key, e.g. the template data of a record.
	/// </summary>
	public class HashTableView : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listViewData;
		private System.Windows.Forms.ColumnHeader columnHeaderKey;
		private System.Windows.Forms.ColumnHeader columnHeaderValue;
		private System.Windows.Forms.Button buttonClose;

		public HashTableView(Hashtable data)
		{
			InitializeComponent();
			Loc.Localize(this, this.GetType().Name);

			ArrayList keys = new ArrayList();
			foreach (object key in data.Keys)
				keys.Add("" + key);
			// Keys sort as text, so keys 10, 9 and 100 are listed as 10, 100, 9.
			keys.Sort();
			foreach (string key in keys)
				listViewData.Items.Add(new ListViewItem(new string[] { key, "" + data[key] }));
		}

		private void InitializeComponent()
		{
			this.listViewData = new System.Windows.Forms.ListView();
			this.columnHeaderKey = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listViewData
			// 
			this.listViewData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeaderKey, this.columnHeaderValue });
			this.listViewData.FullRowSelect = true;
			this.listViewData.GridLines = true;
			this.listViewData.Location = new System.Drawing.Point(8, 8);
			this.listViewData.Name = "listViewData";
			this.listViewData.Size = new System.Drawing.Size(476, 320);
			this.listViewData.TabIndex = 0;
			this.listViewData.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderKey
			// 
			this.columnHeaderKey.Text = "Name";
			this.columnHeaderKey.Width = 180;
			// 
			// columnHeaderValue
			// 
			this.columnHeaderValue.Text = "Value";
			this.columnHeaderValue.Width = 270;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(392, 336);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(92, 23);
			this.buttonClose.TabIndex = 1;
			this.buttonClose.Text = "Close";
			// 
			// HashTableView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(492, 367);
			this.Controls.Add(this.listViewData);
			this.Controls.Add(this.buttonClose);
			this.MinimizeBox = false;
			this.Name = "HashTableView";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Template Data";
			this.ResumeLayout(false);
		}
	}
}
