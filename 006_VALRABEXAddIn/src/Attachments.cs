/*
 * Archives the attachments of the given mails onto one CRM item. Each attachment becomes a checked
 * row, and its note name comes from the file name without the extension; the user can edit the
 * name in place. On Archive, each checked attachment is saved to a temporary file and archived
 * under its note name. Unless the item's type is Documents, the code first looks for an existing
 * note with the same name and replaces it only after a Yes. A count of the archived files is
 * shown, and the form then closes with OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;

namespace VALRABEX.AddIn
{
    /// <summary>
    /// Archives only the attachments of the mails, each checked one as a note with the file
    /// attached on the CRM item picked in ArchiveEmail. The first column is the editable note name.
    /// </summary>
    public class Attachments : System.Windows.Forms.Form
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private System.Windows.Forms.Label labelArchiveTo;
        private System.Windows.Forms.ListView listViewAttachments;
        private System.Windows.Forms.ColumnHeader columnHeaderNote;
        private System.Windows.Forms.ColumnHeader columnHeaderFile;
        private System.Windows.Forms.Button buttonArchive;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Set once in the constructor; every attachment is archived onto this item.
        /// </summary>
        private CrmItemInfo selectedItem;

        public Attachments(ToolContext tc, MailItemInfoList mails, CrmItemInfo selectedItem)
        {
            InitializeComponent();
            Loc.Localize(this, this.GetType().Name);
            this.selectedItem = selectedItem;
            labelArchiveTo.Text = ml.ml_string(85, "Archive to:") + " " + selectedItem.name;
            foreach (MailItemInfo mail in mails)
                foreach (MailAttachmentInfo att in mail.Attachments)
                {
                    // Column 0 holds the note name and column 1 the file name, so report.pdf gives
                    // the note name report.
                    ListViewItem item = new ListViewItem(new string[] { Path.GetFileNameWithoutExtension(att.FileName), att.FileName });
                    item.Checked = true;
                    // The Tag carries the attachment itself, so the archive step can save it
                    // without a lookup.
                    item.Tag = att;
                    listViewAttachments.Items.Add(item);
                }
        }

        private void buttonArchive_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            int countArchived = 0;
            foreach (ListViewItem item in listViewAttachments.CheckedItems)
            {
                MailAttachmentInfo att = (MailAttachmentInfo)item.Tag;
                // This is the first column's text, which the user may have renamed through label
                // editing.
                string docname = item.SubItems[0].Text;
                // Stays null for a Documents item and for a name with no match, so nothing
                // previous is passed on.
                string previouslyArchivedId = null;
                if (selectedItem.itemType != "Documents")
                {
                    previouslyArchivedId = AddInUtils.AddInImpl.CrmWrapperDocuments.FindSimilarDocument(selectedItem, docname);
                    // An existing note of that name is overwritten only after an explicit Yes;
                    // otherwise this attachment is skipped.
                    if (!String.IsNullOrEmpty(previouslyArchivedId) && MessageBox.Show(this, ml.ml_string(59, "Note named \n\n'") + docname +
                        ml.ml_string(60, "'\n\nalready archived to selected SugarCRM item. Rewrite?"), ml.ml_string(63, "Rewrite a note"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        continue;
                }
                // The attachment is written to a temporary path built from its file name, because
                // archiving works from files on disk.
                string path = Util.GetTmpPath(att.FileName, false);
                att.SaveAsFile(path);
                log.Debug("Archiving attachment " + path + " as " + docname);
                ArchiveDocument.DoArchiveTo(new FileInfo[] { new FileInfo(path) }, selectedItem, docname, previouslyArchivedId);
                countArchived++;
            }
            // Only attachments that were not skipped are counted: three checked with one declined
            // shows 2.
            MessageBox.Show(this, ml.ml_string(79, "Files archived:") + countArchived, ml.ml_string(80, "Finished archiving"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void listViewAttachments_Click(object sender, EventArgs e)
        {
            // A click starts editing of the selected row's label, which is its first column, the
            // note name.
            if (listViewAttachments.SelectedItems.Count > 0)
                listViewAttachments.SelectedItems[0].BeginEdit();
        }

        private void InitializeComponent()
        {
            this.labelArchiveTo = new System.Windows.Forms.Label();
            this.listViewAttachments = new System.Windows.Forms.ListView();
            this.columnHeaderNote = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderFile = new System.Windows.Forms.ColumnHeader();
            this.buttonArchive = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelArchiveTo
            // 
            this.labelArchiveTo.Location = new System.Drawing.Point(8, 8);
            this.labelArchiveTo.Name = "labelArchiveTo";
            this.labelArchiveTo.Size = new System.Drawing.Size(476, 32);
            this.labelArchiveTo.TabIndex = 0;
            // 
            // listViewAttachments
            // 
            this.listViewAttachments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewAttachments.CheckBoxes = true;
            this.listViewAttachments.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeaderNote, this.columnHeaderFile });
            this.listViewAttachments.FullRowSelect = true;
            this.listViewAttachments.LabelEdit = true;
            this.listViewAttachments.Location = new System.Drawing.Point(8, 44);
            this.listViewAttachments.Name = "listViewAttachments";
            this.listViewAttachments.Size = new System.Drawing.Size(476, 200);
            this.listViewAttachments.TabIndex = 1;
            this.listViewAttachments.View = System.Windows.Forms.View.Details;
            this.listViewAttachments.Click += new System.EventHandler(this.listViewAttachments_Click);
            // 
            // columnHeaderNote
            // 
            this.columnHeaderNote.Text = "Note Name";
            this.columnHeaderNote.Width = 220;
            // 
            // columnHeaderFile
            // 
            this.columnHeaderFile.Text = "File Name";
            this.columnHeaderFile.Width = 230;
            // 
            // buttonArchive
            // 
            this.buttonArchive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonArchive.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonArchive.Location = new System.Drawing.Point(232, 252);
            this.buttonArchive.Name = "buttonArchive";
            this.buttonArchive.Size = new System.Drawing.Size(152, 23);
            this.buttonArchive.TabIndex = 2;
            this.buttonArchive.Text = "Archive attachments";
            this.buttonArchive.Click += new System.EventHandler(this.buttonArchive_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(392, 252);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(92, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            // 
            // Attachments
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(492, 283);
            this.Controls.Add(this.labelArchiveTo);
            this.Controls.Add(this.listViewAttachments);
            this.Controls.Add(this.buttonArchive);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.Name = "Attachments";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Archive attachments";
            this.ResumeLayout(false);
        }
    }
}
