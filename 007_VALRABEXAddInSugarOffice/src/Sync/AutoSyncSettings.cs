/*
 * Lets the user build a list of scheduled sync tasks, each a module, direction and schedule picked
 * from three drop-down lists. The constructor fills the lists and then loads the stored task
 * string through SyncTask.Parse, one list row per task, with the row's SyncTask kept in its Tag.
 * OK joins the tasks' texts with ';', writes them to the settings and saves them; Cancel closes
 * without writing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VALRABEX.Common.Locale;
using VALRABEX.B.Sugar;

namespace VALRABEX.AddIn.Sugar.Office.Sync
{
    /// <summary>
    /// Edits the scheduled sync tasks (module, direction, schedule) that the add-in's SyncScheduler
    /// runs. OK stores them in the settings; Cancel stores nothing.
    /// </summary>
    public class AutoSyncSettings : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListView listViewTasks;
        private System.Windows.Forms.ColumnHeader columnHeaderModule;
        private System.Windows.Forms.ColumnHeader columnHeaderDirection;
        private System.Windows.Forms.ColumnHeader columnHeaderSchedule;
        private System.Windows.Forms.ComboBox comboBoxModule;
        private System.Windows.Forms.ComboBox comboBoxDirection;
        private System.Windows.Forms.ComboBox comboBoxSchedule;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        /// <summary>
        /// Read again from the add-in's tool context on each access; the cast gives null when the
        /// CRM options are of another type.
        /// </summary>
        public SugarSettings SugarSettings
        {
            get { return AddInUtils.AddInImpl.ToolContext.CrmOptions as SugarSettings; }
        }

        public AutoSyncSettings()
        {
            InitializeComponent();
            Loc.Localize(this, this.GetType().Name);
            // The combo items follow the order of the enum values, so SelectedIndex is the value.
            string crm = ml.ml_string("SugarCRM", "SugarCRM");
            foreach (SyncTaskModules m in Enum.GetValues(typeof(SyncTaskModules)))
                comboBoxModule.Items.Add(new SyncTask { Module = m }.ModuleName);
            // Item 0 is Outlook to CRM and item 1 is CRM to Outlook; the scheduler picks the
            // Synchronizer's source by comparing with STD_Outlook2Sugar.
            comboBoxDirection.Items.AddRange(new object[] { "Outlook -> " + crm, crm + " -> Outlook" });
            comboBoxSchedule.Items.AddRange(new object[] { ml.ml_string("SyncAtStartup", "At startup"),
                ml.ml_string("SyncEvery15", "Every 15 minutes"), ml.ml_string("SyncEvery30", "Every 30 minutes"), ml.ml_string("SyncEveryHour", "Every hour") });
            // Starting every list at 0 means Add never casts an index of -1 into a task.
            comboBoxModule.SelectedIndex = comboBoxDirection.SelectedIndex = comboBoxSchedule.SelectedIndex = 0;
            // This must come after the lists are filled, because AddTask looks up each column's
            // text by index in the combo items.
            foreach (SyncTask task in SyncTask.Parse(SugarSettings.autoSyncTasks))
                AddTask(task);
        }

        private void AddTask(SyncTask task)
        {
            // Each enum value is used as an item index; for example, Direction value 1 shows the
            // second direction text.
            ListViewItem item = new ListViewItem(new string[] { "" + comboBoxModule.Items[(int)task.Module],
                "" + comboBoxDirection.Items[(int)task.Direction], "" + comboBoxSchedule.Items[(int)task.Schedule] });
            // The row's SyncTask lives only in Tag, and OK serialises it from there.
            item.Tag = task;
            listViewTasks.Items.Add(item);
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // A row is added even when an equal task is already listed.
            AddTask(new SyncTask { Module = (SyncTaskModules)comboBoxModule.SelectedIndex,
                Direction = (SyncTaskDirections)comboBoxDirection.SelectedIndex, Schedule = (SyncTaskSchedule)comboBoxSchedule.SelectedIndex });
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewTasks.SelectedItems)
                item.Remove();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            List<string> tasks = new List<string>();
            foreach (ListViewItem item in listViewTasks.Items)
                tasks.Add(item.Tag.ToString());
            // This gives, for example, "STM_Contacts,STD_Outlook2Sugar,STSO_15Minutes;…", and an
            // empty list gives an empty string. SyncScheduler reads the string only in Start.
            SugarSettings.autoSyncTasks = String.Join(";", tasks.ToArray());
            SugarSettings.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Cancel gets DialogResult.Cancel and is the form's CancelButton, so both Cancel and Esc
        /// close the form with nothing stored.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewTasks = new System.Windows.Forms.ListView();
            this.columnHeaderModule = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDirection = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSchedule = new System.Windows.Forms.ColumnHeader();
            this.comboBoxModule = new System.Windows.Forms.ComboBox();
            this.comboBoxDirection = new System.Windows.Forms.ComboBox();
            this.comboBoxSchedule = new System.Windows.Forms.ComboBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listViewTasks
            // 
            this.listViewTasks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeaderModule, this.columnHeaderDirection, this.columnHeaderSchedule });
            this.listViewTasks.FullRowSelect = true;
            this.listViewTasks.HideSelection = false;
            this.listViewTasks.Location = new System.Drawing.Point(8, 8);
            this.listViewTasks.Name = "listViewTasks";
            this.listViewTasks.Size = new System.Drawing.Size(416, 180);
            this.listViewTasks.TabIndex = 0;
            this.listViewTasks.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderModule
            // 
            this.columnHeaderModule.Text = "Module";
            this.columnHeaderModule.Width = 100;
            // 
            // columnHeaderDirection
            // 
            this.columnHeaderDirection.Text = "Direction";
            this.columnHeaderDirection.Width = 150;
            // 
            // columnHeaderSchedule
            // 
            this.columnHeaderSchedule.Text = "Schedule";
            this.columnHeaderSchedule.Width = 140;
            // 
            // comboBoxModule
            // 
            this.comboBoxModule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxModule.Location = new System.Drawing.Point(8, 196);
            this.comboBoxModule.Name = "comboBoxModule";
            this.comboBoxModule.Size = new System.Drawing.Size(100, 21);
            this.comboBoxModule.TabIndex = 1;
            // 
            // comboBoxDirection
            // 
            this.comboBoxDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDirection.Location = new System.Drawing.Point(112, 196);
            this.comboBoxDirection.Name = "comboBoxDirection";
            this.comboBoxDirection.Size = new System.Drawing.Size(150, 21);
            this.comboBoxDirection.TabIndex = 2;
            // 
            // comboBoxSchedule
            // 
            this.comboBoxSchedule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSchedule.Location = new System.Drawing.Point(266, 196);
            this.comboBoxSchedule.Name = "comboBoxSchedule";
            this.comboBoxSchedule.Size = new System.Drawing.Size(158, 21);
            this.comboBoxSchedule.TabIndex = 3;
            // 
            // buttonAdd
            // 
            this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAdd.Location = new System.Drawing.Point(8, 224);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(100, 23);
            this.buttonAdd.TabIndex = 4;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemove.Location = new System.Drawing.Point(112, 224);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(100, 23);
            this.buttonRemove.TabIndex = 5;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(236, 260);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(92, 23);
            this.buttonOK.TabIndex = 6;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(332, 260);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(92, 23);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            // 
            // AutoSyncSettings
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(432, 291);
            this.Controls.Add(this.listViewTasks);
            this.Controls.Add(this.comboBoxModule);
            this.Controls.Add(this.comboBoxDirection);
            this.Controls.Add(this.comboBoxSchedule);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoSyncSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Scheduled Synchronization";
            this.ResumeLayout(false);
        }
    }
}
