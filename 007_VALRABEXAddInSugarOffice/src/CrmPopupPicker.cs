/*
 * Shows the records of one CRM module in a picker and returns the data of the picked record. DoDlg
 * builds the dialog, adds the module name to the caption, sets up the list from that module's
 * descriptor and shows it modally. OK starts disabled and follows the list's selection.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;

namespace VALRABEX.AddIn.Sugar.Office
{
    /// <summary>
    /// Lists the records of one CRM module (filter and paging by CrmListView) and returns the data
    /// of the record picked, or null when cancelled or nothing is picked.
    /// </summary>
    public class CrmPopupPicker : System.Windows.Forms.Form
    {
        private VALRABEX.AddIn.CrmListView crmListView;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public CrmPopupPicker()
        {
            InitializeComponent();
            Loc.Localize(this, this.GetType().Name);
        }

        public static Hashtable DoDlg(ToolContext tc, string moduleName)
        {
            CrmPopupPicker dlg = new CrmPopupPicker();
            // With the designer caption, module Accounts gives "Select: Accounts".
            dlg.Text = dlg.Text + moduleName;
            // The module's list columns, filter fields and default order come from its descriptor.
            dlg.crmListView.Init(CrmModuleDescriptor.Get(tc, moduleName));
            if (dlg.ShowDialog() != DialogResult.OK)
                return null;
            return dlg.crmListView.GetSelectedItem();
        }

        private void crmListView_SelectionChanged(object sender)
        {
            // Checked again on every change, so clearing the selection disables OK again.
            buttonOK.Enabled = crmListView.GetSelectedItem() != null;
        }

        private void InitializeComponent()
        {
            this.crmListView = new VALRABEX.AddIn.CrmListView();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // crmListView
            // 
            this.crmListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crmListView.Location = new System.Drawing.Point(0, 0);
            this.crmListView.Name = "crmListView";
            this.crmListView.Size = new System.Drawing.Size(624, 384);
            this.crmListView.TabIndex = 0;
            this.crmListView.SelectionChanged += new VALRABEX.AddIn.CrmListView.SelectionChangedEvent(this.crmListView_SelectionChanged);
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.buttonOK);
            this.panelBottom.Controls.Add(this.buttonCancel);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 384);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(624, 36);
            this.panelBottom.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(428, 6);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(92, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(524, 6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(92, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            // 
            // CrmPopupPicker
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(624, 420);
            this.Controls.Add(this.crmListView);
            this.Controls.Add(this.panelBottom);
            this.MinimizeBox = false;
            this.Name = "CrmPopupPicker";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select: ";
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
