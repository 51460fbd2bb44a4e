/*
 * Shows a modal dialog that relates a list of synchronized items to one or more SugarCRM items
 * picked in a multi-select CrmItemSelector. DoArchiveSynchronizedItems builds the dialog, puts the
 * item count in the title and the status text in the read-only log, shows it and disposes it. The
 * Relate button is enabled once anything is selected. It tries every pairing of a synchronized
 * item with a selected CRM item and counts the items whose relations all succeeded. It reports the
 * totals in a message box and closes with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
using System.Reflection;

namespace VALRABEX.AddIn
{
    public class SynchronizedItemArchiver : Form
    {
        private System.ComponentModel.IContainer components;
        private CrmItemSelector sugarItemSelector;
        private System.Windows.Forms.Button archive;
        private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.RichTextBox richTextBoxLog;

        public ToolContext ToolContext { get { return AddInUtils.AddInImpl.ToolContext; } }
        /// <summary>
        /// DoArchiveSynchronizedItems replaces this with the caller's list before the dialog is
        /// shown.
        /// </summary>
        private SynchronizedActivityInfoList items = new SynchronizedActivityInfoList();

        public SynchronizedItemArchiver()
        {
            InitializeComponent();
            Loc.Localize(this, this.GetType().Name);
        }

        private void SynchronizedItemArchiver_Load(object sender, EventArgs e)
        {
        }

        public static void DoArchiveSynchronizedItems(string status, SynchronizedActivityInfoList items)
        {
            SynchronizedItemArchiver dlg = new SynchronizedItemArchiver();
            dlg.items = items;
            // For 5 items the title reads "5 Items Synchronized".
            dlg.Text = items.Count + @" Items Synchronized";
            dlg.richTextBoxLog.Text = status;
            dlg.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            dlg.Dispose();
        }

        private void sugarItemSelector_SelectionChanged(object sender, bool removing)
        {
            archive.Enabled = sugarItemSelector.SelectedCount > 0;
        }

        private void archive_Click(object sender, EventArgs e)
        {
            log.Debug("Archiving: " + items.Count + " synchronized items");
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            CrmItemInfo[] pinfs = sugarItemSelector.SelectedItems;
            AddInUtils.AddInImpl.SetLastSelectedItems(pinfs);
            AddInUtils.AddInImpl.SaveSettings();
            string message = "";

            int archivedNo = 0;
            int errors = 0;
            foreach (SynchronizedActivityInfo item in items)
            {
                log.Debug(@"Item: " + item.SugarId + @"/" + item.OutlookId + "\n" + item.SugarItemType + @"/" + item.OutlookItem);
                bool archived = true;
                foreach (CrmItemInfo pinf in sugarItemSelector.SelectedItems)
                {
                    string errormsg = null;
                    // Relates the selected CRM item to the synchronized item; a result of "-2"
                    // triggers a second try in the reverse direction, with the synchronized item
                    // first.
                    string retVal = ToolContext.CrmWrapper.RelateTo(pinf.itemType, pinf.id, item.SugarItemType, item.SugarId, out errormsg);
                    if ("-2" == retVal)
                    {
                        retVal = ToolContext.CrmWrapper.RelateTo(item.SugarItemType, item.SugarId, pinf.itemType, pinf.id, out errormsg);
                    }
                    log.Debug(@"RelateTo result: " + retVal);

                    // Results "-1" and "0" count as success. Any other value appends the target
                    // name and error text and marks the whole item failed, even if its other
                    // targets succeeded.
                    if ("-1" != retVal && "0" != retVal)
                    {
                        message = message + @"Error archiving to:" + pinf.name + @", " + errormsg;
                        archived = false;
                    }
                }
                // For 3 items and 2 targets, where one relation of the second item fails, the
                // totals are archivedNo 2 and errors 1.
                if (archived)
                {
                    archivedNo++;
                }
                else
                {
                    errors++;
                }
            }

            if (0 == errors)
            {
                MessageBox.Show(null, @"Archived: " + archivedNo + @" items", VALRABEX.Common.Locale.ml.ml_string("LorroRiaSynchronizer", "LorroRia Synchronizer"),
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                message = "Archived: " + archivedNo + " items with " + errors + "errors: \n" + message;
                log.Debug(message);
                // A 1500-character message becomes its first 1024 characters plus "...", or 1027
                // in all.
                if (message.Length > 1024) // message box restricts length at 1024
                    message = message.Substring(0, 1024) + "...";
                MessageBox.Show(null, message, VALRABEX.Common.Locale.ml.ml_string("LorroRiaSynchronizer", "LorroRia Synchronizer"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Restores the wait cursor set at the start.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            // This button is labelled "OK" but closes with DialogResult.Cancel, so nothing is
            // related.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SynchronizedItemArchiver));
            this.archive = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.sugarItemSelector = new VALRABEX.AddIn.CrmItemSelector();
            this.richTextBoxLog = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // archive
            // 
            this.archive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.archive.Enabled = false;
            this.archive.Location = new System.Drawing.Point(134, 536);
            this.archive.Name = "archive";
            this.archive.Size = new System.Drawing.Size(162, 23);
            this.archive.TabIndex = 1;
            this.archive.Text = "Relate";
            this.archive.UseVisualStyleBackColor = true;
            this.archive.Click += new System.EventHandler(this.archive_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(134, 76);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(162, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Text = "OK";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // sugarItemSelector
            // 
            this.sugarItemSelector.AllowContactsOnly = false;
            this.sugarItemSelector.AllowDocuments = false;
            this.sugarItemSelector.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sugarItemSelector.Location = new System.Drawing.Point(0, 100);
            this.sugarItemSelector.Name = "sugarItemSelector";
            this.sugarItemSelector.SingleSelection = false;
            this.sugarItemSelector.Size = new System.Drawing.Size(446, 432);
            this.sugarItemSelector.TabIndex = 0;
            this.sugarItemSelector.SelectionChanged += new VALRABEX.AddIn.CrmItemSelector.SelectionChangedEvent(this.sugarItemSelector_SelectionChanged);
            // 
            // richTextBoxLog
            // 
            this.richTextBoxLog.Location = new System.Drawing.Point(3, 6);
            this.richTextBoxLog.Name = "richTextBoxLog";
            this.richTextBoxLog.ReadOnly = true;
            this.richTextBoxLog.Size = new System.Drawing.Size(440, 68);
            this.richTextBoxLog.TabIndex = 3;
            this.richTextBoxLog.Text = "";
            // 
            // SynchronizedItemArchiver
            // 
            this.AcceptButton = this.archive;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(446, 562);
            this.Controls.Add(this.richTextBoxLog);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.archive);
            this.Controls.Add(this.sugarItemSelector);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SynchronizedItemArchiver";
            this.Padding = new System.Windows.Forms.Padding(0, 100, 0, 30);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Archiver";
            this.Load += new System.EventHandler(this.SynchronizedItemArchiver_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// A shared log4net logger named after this class, used by archive_Click for debug output.
        /// </summary>
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
