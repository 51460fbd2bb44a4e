/*
 * Shows a modal dialog that archives one or more local files to a SugarCRM item chosen in a
 * CrmItemSelector. The constructor fills a checkable, label-editable list with one row per file,
 * keeps each FileInfo in the row's Tag, and preselects the given item. The Archive button stays
 * disabled until the selector reports a selection. On click it takes the first selected item and
 * stores it as the last selection. It then checks each checked row for an existing note with the
 * same name, archives the file under the row's note name through DoArchiveTo, removes the archived
 * rows and shows a count before closing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;

namespace VALRABEX.AddIn
{
    public class ArchiveDocument : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button archive;
        private System.Windows.Forms.Button cancel;
        private System.ComponentModel.IContainer components;
        private ImageList imageListProject;
        private string docid;
        private CrmItemSelector sugarItemSelector;
        private System.Windows.Forms.ListView listViewFiles;
        private System.Windows.Forms.ColumnHeader columnHeaderNoteName;
        private System.Windows.Forms.ColumnHeader columnHeaderFile;
        private System.Windows.Forms.ColumnHeader columnHeaderSize;
        private System.Windows.Forms.Label labelNoteName;
        /// <summary>
        /// Files shown in the list; archive_Click reads each file from its row's Tag rather than
        /// from this array.
        /// </summary>
        System.IO.FileInfo[] files;
        public ToolContext ToolContext { get { return AddInUtils.AddInImpl.ToolContext; } }

        /// <summary>
        /// Connects first, then archives each file to pinf through the CRM wrapper. With one file
        /// the caller's docname is used. With several files, each is archived under its own file
        /// name: for a.doc and b.xls the names are "a.doc" and "b.xls", not one shared name. docid
        /// goes unchanged to every call.
        /// </summary>
        public static void DoArchiveTo(System.IO.FileInfo[] files, CrmItemInfo pinf, string docname, string docid)
        {
            // First, make sure we can connect
            AddInUtils.AddInImpl.Connect(null, false);

            // Archive to the specified item
            for (int n = 0; n < files.Length; n++)
            {
                if (files.Length > 1)
                {
                    docname = files[n].Name;
                }
                AddInUtils.AddInImpl.CrmWrapperAddIn.ArchiveFile(files[n], pinf, docname, docid);
            }
        }

        /// <summary>
        /// Opens the dialog modally and returns when it closes; all archiving happens in the
        /// dialog's Archive handler.
        /// </summary>
        public static void DoArchive(System.IO.FileInfo[] files, CrmItemInfo selectInfo, string docname, string docid, bool allowDelete, bool forceDelete)
        {
            // archive will take care of all
            ArchiveDocument dg = new ArchiveDocument(files, selectInfo, docname, docid, allowDelete);
            dg.ShowDialog();
        }

        ArrayList treeFileProjects = new ArrayList();

        public ArchiveDocument(System.IO.FileInfo[] files, CrmItemInfo selectedItem, string docname, string docid, bool allowdelete)
        {
            InitializeComponent();

            Loc.Localize(this, this.GetType().Name);

            // Only an item with an id is preselected; a null item or one without an id leaves the
            // selector empty, so Archive stays disabled until the user picks one.
            if ((selectedItem != null) && (selectedItem.id != null))
            {
                sugarItemSelector.SelectItem(selectedItem);
            }

            this.files = files;
            this.docid = docid;
            // Set up the form
            if (files.Length == 1)
            {
                // The title joins a localized prefix with the file name, or with the count for
                // several files; for 3 files the default strings give "Archiving" + 3 + " files".
                Text = ml.ml_string(56, "Archive a file:") + files[0].Name;
                if (docname == null || docname.Length <= 0)
                    docname = files[0].Name;
            }
            else if (files.Length > 1)
            {
                Text = ml.ml_string(57, @"Archiving") + files.Length + ml.ml_string(58, @" files");
            }

            for (int i = 0; i < files.Length; i++)
            {
                // Columns are note name (file name without extension, editable in place), file
                // name and size in bytes; C:\tmp\inv01.doc gives "inv01", "inv01.doc" and its
                // length. Every row starts checked, and its Tag carries the FileInfo for
                // archive_Click.
                System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(new string[] { System.IO.Path.GetFileNameWithoutExtension(files[i].FullName), files[i].Name, files[i].Length.ToString() });
                item.Checked = true;
                item.Tag = files[i];
                listViewFiles.Items.Add(item);
            }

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArchiveDocument));
            this.imageListProject = new System.Windows.Forms.ImageList(this.components);
            this.archive = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.labelNoteName = new System.Windows.Forms.Label();
            this.sugarItemSelector = new VALRABEX.AddIn.CrmItemSelector();
            this.listViewFiles = new System.Windows.Forms.ListView();
            this.columnHeaderNoteName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderFile = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSize = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // imageListProject
            // 
            this.imageListProject.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListProject.ImageStream")));
            this.imageListProject.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListProject.Images.SetKeyName(0, "");
            // 
            // archive
            // 
            this.archive.Enabled = false;
            this.archive.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.archive.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.archive.Location = new System.Drawing.Point(148, 600);
            this.archive.Name = "archive";
            this.archive.Size = new System.Drawing.Size(104, 23);
            this.archive.TabIndex = 3;
            this.archive.Text = "Archive";
            this.archive.Click += new System.EventHandler(this.archive_Click);
            // 
            // cancel
            // 
            this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cancel.Location = new System.Drawing.Point(260, 600);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(104, 23);
            this.cancel.TabIndex = 4;
            this.cancel.Text = "Cancel";
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // labelNoteName
            // 
            this.labelNoteName.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.labelNoteName.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelNoteName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelNoteName.Location = new System.Drawing.Point(8, 8);
            this.labelNoteName.Name = "labelNoteName";
            this.labelNoteName.Size = new System.Drawing.Size(496, 32);
            this.labelNoteName.TabIndex = 12;
            this.labelNoteName.Text = "Edit \'Note Name\' to be more descriptive than a file name i.e. \'Corrected invoice\'" +
                " instead of \'inv01.doc\'";
            // 
            // sugarItemSelector
            // 
            this.sugarItemSelector.AllowDocuments = true;
            this.sugarItemSelector.Location = new System.Drawing.Point(8, 104);
            this.sugarItemSelector.Name = "sugarItemSelector";
            this.sugarItemSelector.SingleSelection = true;
            this.sugarItemSelector.Size = new System.Drawing.Size(496, 480);
            this.sugarItemSelector.TabIndex = 13;
            this.sugarItemSelector.SelectionChanged += new VALRABEX.AddIn.CrmItemSelector.SelectionChangedEvent(this.sugarItemSelector_SelectionChanged);
            // 
            // listViewFiles
            // 
            this.listViewFiles.CheckBoxes = true;
            this.listViewFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNoteName,
            this.columnHeaderFile,
            this.columnHeaderSize});
            this.listViewFiles.Cursor = System.Windows.Forms.Cursors.Cross;
            this.listViewFiles.FullRowSelect = true;
            this.listViewFiles.GridLines = true;
            this.listViewFiles.LabelEdit = true;
            this.listViewFiles.Location = new System.Drawing.Point(8, 40);
            this.listViewFiles.MultiSelect = false;
            this.listViewFiles.Name = "listViewFiles";
            this.listViewFiles.Size = new System.Drawing.Size(496, 56);
            this.listViewFiles.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewFiles.TabIndex = 14;
            this.listViewFiles.UseCompatibleStateImageBehavior = false;
            this.listViewFiles.View = System.Windows.Forms.View.Details;
            this.listViewFiles.Click += new System.EventHandler(this.listViewFiles_Click);
            // 
            // columnHeaderNoteName
            // 
            this.columnHeaderNoteName.Text = "Note Name";
            this.columnHeaderNoteName.Width = 205;
            // 
            // columnHeaderFile
            // 
            this.columnHeaderFile.Text = "File";
            this.columnHeaderFile.Width = 205;
            // 
            // columnHeaderSize
            // 
            this.columnHeaderSize.Text = "Size";
            // 
            // ArchiveDocument
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(512, 629);
            this.Controls.Add(this.listViewFiles);
            this.Controls.Add(this.sugarItemSelector);
            this.Controls.Add(this.labelNoteName);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.archive);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ArchiveDocument";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Archive File(s) to SugarCRM";
            this.Activated += new System.EventHandler(this.FileProjects_Activated);
            this.Load += new System.EventHandler(this.FileProjects_Load);
            this.ResumeLayout(false);

        }

        private void treeViewFileProjects_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            archive.Enabled = true;
        }

        private void archive_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // The selector is single-selection and the button is enabled only when something is
            // selected, so the first entry is the target.
            CrmItemInfo selectInfo = (CrmItemInfo)sugarItemSelector.SelectedItems[0];
            AddInUtils.AddInImpl.SetLastSelectedItem(selectInfo);
            AddInUtils.AddInImpl.SaveSettings();
            string previouslyArchivedId = null;
            int countArchived = 0;
            ArrayList archivedItems = new ArrayList();
            for (int n = 0; n < listViewFiles.Items.Count; n++)
            {
                System.Windows.Forms.ListViewItem item = listViewFiles.Items[n];
                if (item.Checked)
                {
                    // The first column holds the note name, possibly edited in place, and it
                    // becomes the archived name.
                    string docname = item.SubItems[0].Text;
                    // first verify whether document with similar name exists
                    if (selectInfo.itemType != @"Documents")
                    {
                        sugarItemSelector.SetStatus(ml.ml_string(99, @"Looking for duplicates: ") + docname);
                        // A non-empty id means a note with this name already exists; that id is
                        // later passed to DoArchiveTo as the document id.
                        previouslyArchivedId = AddInUtils.AddInImpl.CrmWrapperDocuments.FindSimilarDocument(selectInfo, docname);
                        if (!String.IsNullOrEmpty(previouslyArchivedId))
                        {
                            string notificationMessage = ml.ml_string(59, "Note named \n\n'") + docname +
                                ml.ml_string(60, "'\n\nalready archived to selected SugarCRM item. Rewrite?") + ml.ml_string(61, "\n\nPress 'Yes' if you would like to overwrite current version.") +
                                ml.ml_string(62, "\n\nIf your intention is to create another note, press 'No' and update 'Name' (for example 'Order [4]', where 4 means version number)");
                            DialogResult check = MessageBox.Show(this, notificationMessage, ml.ml_string(63, @"Rewrite a note"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                            // Any answer but Yes returns at once. The dialog stays open, rows
                            // archived earlier in this pass stay in the list, and no summary is
                            // shown.
                            if (check != DialogResult.Yes)
                            {
                                sugarItemSelector.SetStatus(ml.ml_string(85, @"Archive to:"));
                                return;
                            }
                        }
                    }
                    // add the document
                    sugarItemSelector.SetStatus(ml.ml_string(85, @"Archive to:") + docname);
                    // Each checked row is archived alone as a one-element array, so DoArchiveTo
                    // keeps the row's note name instead of switching to the file name.
                    FileInfo[] archiveFiles = { item.Tag as FileInfo };
                    DoArchiveTo(archiveFiles, selectInfo, docname, previouslyArchivedId);
                    countArchived++;
                    archivedItems.Add(item);
                    sugarItemSelector.SetStatus(ml.ml_string(85, @"Archive to:"));
                }
            }
            // Rows are removed only after the loop, so the indexes used above stay valid while
            // iterating.
            foreach (System.Windows.Forms.ListViewItem it in archivedItems)
            {
                it.Remove();
            }
            MessageBox.Show(this, ml.ml_string(79, @"Files archived:") + countArchived, ml.ml_string(80, @"Finished archiving"),
            MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            this.Close();
        }

        private void cancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void sugarItemSelector_SelectionChanged(object sender, bool removing)
        {
            // When removing is true the threshold is 1, so a count of 1 disables the button;
            // otherwise any count above zero enables it.
            archive.Enabled = sugarItemSelector.SelectedCount > (removing ? 1 : 0);
        }

        private void FileProjects_Load(object sender, System.EventArgs e)
        {

        }

        private void listViewFiles_Click(object sender, EventArgs e)
        {
            // Clicking a row opens its note name for in-place editing.
            if ((sender != null) && (((System.Windows.Forms.ListView)sender).SelectedItems.Count > 0))
            {
                ((System.Windows.Forms.ListView)sender).SelectedItems[0].BeginEdit();
            }
        }

        private void FileProjects_Activated(object sender, EventArgs e)
        {
            // On activation with nothing selected, select the first row and start editing its note
            // name.
            if ((listViewFiles.Items.Count > 0) && (listViewFiles.SelectedItems.Count == 0))
            {
                listViewFiles.Items[0].Selected = true;
                listViewFiles.Items[0].BeginEdit();
            }
        }
    }
}
