/*
 * A WinForms dialog for editing the add-in's Sugar settings, which can also run on its own through
 * Main. On Load, LoadSettings copies values from the shared SugarSettings object into the
 * controls. Save writes the control values back into that same object and then calls
 * AddInImpl.SaveSettings. Reset only changes the controls, and Cancel closes without touching the
 * settings, so nothing is written unless Save runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static VALRABEX.AddIn.AddInUtils;
using VALRABEX.AddIn.Sugar.Office.Configurator.Properties;
using VALRABEX.B.Sugar;
using VALRABEX.Common;

namespace VALRABEX.AddIn.Sugar.Office.Config
{
	public class Configurator : Form
	{
		#region Designer layout

		private IContainer components;
		private DateTimePicker dateTimePickerStartDate;
		private Label labelMeetingSync;
		private Label labelAssignCategory;
		private TextBox textBoxArchiveCategories;
		private Label labelOptions;
		private CheckBox checkBoxSoapLogging;
		private CheckBox checkBoxDisableVisualStyles;
		private Label labelLanguage;
		private TextBox textBoxLanguage;
		private Button buttonSave;
		private Button buttonCancel;
		private Button buttonRevertDefaults;
		private Label labelSoapProtocol;
		private ComboBox comboBoxProtocol;
		private ComboBox comboBoxDbType;
		private Label labelDBType;
		private CheckBox checkBoxSkipCounter;
		
		public Configurator()
		{
			InitializeComponent();
		}

		[STAThread]
		public static void Main(string[] args)
		{
			// The culture is set first, before the context is initialised and before any form
			// exists.
			ResMgr.SetCulture();
			SugarOfficeContext ctx = new SugarOfficeContext();
			ctx.Init();
			// The initialised context is handed to EnableVisualStyles, so Init must run before
			// this call.
			AddInUtils.EnableVisualStyles(ctx);
			Application.Run(new Configurator());
		}
		#endregion

		/* ====================================================================== */
		#region Helper stuff

		/* ---------------------------------------------------------------------- */

		public static ToolContext ToolContext
		{
			get { return AddInImpl.ToolContext; }
		}

		/* ---------------------------------------------------------------------- */

		public static SugarSettings SugarSettings
		{
			// The `as` cast gives null when CrmOptions is not a SugarSettings, and then every
			// settings access in LoadSettings and Save throws.
			get { return ToolContext.CrmOptions as SugarSettings; }
		}

		#endregion

		/* ====================================================================== */
		#region FormEvents

		private void AddInConfigurator_Load(object sender, EventArgs e)
		{
			LoadSettings();
		}

		private void LoadSettings()
		{
			textBoxArchiveCategories.Text = SugarSettings.assignArchivingCategories;
			// Assigning a date earlier than the picker's MinDate to Value throws. Such a date, for
			// example DateTime.MinValue, is therefore replaced by 2001-01-02 in memory and shown
			// in the picker.
			if (SugarSettings.synchActivitiesMinDate < dateTimePickerStartDate.MinDate)
			{
				SugarSettings.synchActivitiesMinDate = new DateTime(2001, 01, 02);
				dateTimePickerStartDate.Value = SugarSettings.synchActivitiesMinDate;
			}
			else
				dateTimePickerStartDate.Value = SugarSettings.synchActivitiesMinDate;
			checkBoxDisableVisualStyles.Checked = !SugarSettings.enableVisualStyles;
			textBoxLanguage.Text = SugarSettings.culture;
			checkBoxSoapLogging.Checked = SugarSettings.dumpSoap;
			checkBoxSkipCounter.Checked = SugarSettings.skipItemCount;
			// DataSource is bound first so the list holds boxed enum values, and SelectedItem can
			// then match the stored setting.
			comboBoxProtocol.DataSource = Enum.GetValues(typeof(SugarSettings.ProtocolVersion));
			comboBoxProtocol.SelectedItem = SugarSettings.protocolVersion;
			comboBoxDbType.DataSource = Enum.GetValues(typeof (SugarSettings.DBType));
			comboBoxDbType.SelectedItem = SugarSettings.dbType;
		}

		private void Save()
		{
			SugarSettings.assignArchivingCategories = textBoxArchiveCategories.Text;
			SugarSettings.synchActivitiesMinDate = dateTimePickerStartDate.Value;
			SugarSettings.enableVisualStyles = !checkBoxDisableVisualStyles.Checked;
			SugarSettings.culture = textBoxLanguage.Text;
			SugarSettings.dumpSoap = checkBoxSoapLogging.Checked;
			SugarSettings.skipItemCount = checkBoxSkipCounter.Checked;

			// string.Concat turns a null selection into an empty string and an enum item into its
			// name. The IsDefined check lets only a known name reach Enum.Parse, so a missing
			// selection leaves the setting unchanged.
			string value = string.Concat(comboBoxProtocol.SelectedItem);
			if (Enum.IsDefined(typeof (SugarSettings.ProtocolVersion), value))
				SugarSettings.protocolVersion =
					(SugarSettings.ProtocolVersion) Enum.Parse(typeof (SugarSettings.ProtocolVersion), value);

			value = string.Concat(comboBoxDbType.SelectedItem);
			if (Enum.IsDefined(typeof(SugarSettings.DBType), value))
				SugarSettings.dbType = 
					(SugarSettings.DBType)Enum.Parse(typeof(SugarSettings.DBType), value);

			// Runs only after every field has been copied, so all edits are saved together.
			AddInImpl.SaveSettings();
		}

		/// <summary>
		/// Only the text boxes, picker and check boxes are reset, and both combo boxes keep their
		/// selection. Nothing is saved until Save runs.
		/// </summary>
		private void ResetToDefaultValues()
		{
			textBoxArchiveCategories.Text = "";
			dateTimePickerStartDate.Value = new DateTime(2001, 01, 02);
			checkBoxDisableVisualStyles.Checked = false;
			textBoxLanguage.Text = "";
			checkBoxSoapLogging.Checked = false;
			checkBoxSkipCounter.Checked = false;
		}

		// ------------------------------------------------------------------------------------------------

		private void buttonRevertDefaults_Click(object sender, EventArgs e)
		{
			ResetToDefaultValues();
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			Save();
			// The dialog result is set before Close, so a caller using ShowDialog sees OK.
			DialogResult = DialogResult.OK;
			Close();
		}
		
		// ------------------------------------------------------------------------------------------------
		
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
		#endregion

		/* ====================================================================== */
		/* ====================================================================== */

		#region Dispose/Init

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Configurator));
			this.dateTimePickerStartDate = new System.Windows.Forms.DateTimePicker();
			this.labelMeetingSync = new System.Windows.Forms.Label();
			this.labelAssignCategory = new System.Windows.Forms.Label();
			this.textBoxArchiveCategories = new System.Windows.Forms.TextBox();
			this.labelOptions = new System.Windows.Forms.Label();
			this.checkBoxSoapLogging = new System.Windows.Forms.CheckBox();
			this.checkBoxDisableVisualStyles = new System.Windows.Forms.CheckBox();
			this.labelLanguage = new System.Windows.Forms.Label();
			this.textBoxLanguage = new System.Windows.Forms.TextBox();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonRevertDefaults = new System.Windows.Forms.Button();
			this.labelSoapProtocol = new System.Windows.Forms.Label();
			this.comboBoxProtocol = new System.Windows.Forms.ComboBox();
			this.comboBoxDbType = new System.Windows.Forms.ComboBox();
			this.labelDBType = new System.Windows.Forms.Label();
			this.checkBoxSkipCounter = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// dateTimePickerStartDate
			// 
			this.dateTimePickerStartDate.Location = new System.Drawing.Point(459, 73);
			this.dateTimePickerStartDate.Name = "dateTimePickerStartDate";
			this.dateTimePickerStartDate.Size = new System.Drawing.Size(254, 20);
			this.dateTimePickerStartDate.TabIndex = 4;
			// 
			// labelMeetingSync
			// 
			this.labelMeetingSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMeetingSync.Location = new System.Drawing.Point(16, 79);
			this.labelMeetingSync.Name = "labelMeetingSync";
			this.labelMeetingSync.Size = new System.Drawing.Size(437, 13);
			this.labelMeetingSync.TabIndex = 3;
			this.labelMeetingSync.Text = "Only synchronize activities (Tasks/Calls/Meetings/Appointments) created after thi" +
				"s date:";
			this.labelMeetingSync.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelAssignCategory
			// 
			this.labelAssignCategory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelAssignCategory.Location = new System.Drawing.Point(16, 50);
			this.labelAssignCategory.Name = "labelAssignCategory";
			this.labelAssignCategory.Size = new System.Drawing.Size(437, 13);
			this.labelAssignCategory.TabIndex = 1;
			this.labelAssignCategory.Text = "Assign Category after archiving Email:";
			this.labelAssignCategory.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxArchiveCategories
			// 
			this.textBoxArchiveCategories.Location = new System.Drawing.Point(459, 47);
			this.textBoxArchiveCategories.Name = "textBoxArchiveCategories";
			this.textBoxArchiveCategories.Size = new System.Drawing.Size(254, 20);
			this.textBoxArchiveCategories.TabIndex = 2;
			// 
			// labelOptions
			// 
			this.labelOptions.Location = new System.Drawing.Point(12, 9);
			this.labelOptions.Name = "labelOptions";
			this.labelOptions.Size = new System.Drawing.Size(701, 35);
			this.labelOptions.TabIndex = 0;
			this.labelOptions.Text = resources.GetString("labelOptions.Text");
			// 
			// checkBoxSoapLogging
			// 
			this.checkBoxSoapLogging.AutoSize = true;
			this.checkBoxSoapLogging.Location = new System.Drawing.Point(257, 241);
			this.checkBoxSoapLogging.Name = "checkBoxSoapLogging";
			this.checkBoxSoapLogging.Size = new System.Drawing.Size(304, 17);
			this.checkBoxSoapLogging.TabIndex = 12;
			this.checkBoxSoapLogging.Text = "Enable SOAP logging to c:\\soaplog.txt (for debugging only)";
			this.checkBoxSoapLogging.UseVisualStyleBackColor = true;
			// 
			// checkBoxDisableVisualStyles
			// 
			this.checkBoxDisableVisualStyles.AutoSize = true;
			this.checkBoxDisableVisualStyles.Location = new System.Drawing.Point(257, 218);
			this.checkBoxDisableVisualStyles.Name = "checkBoxDisableVisualStyles";
			this.checkBoxDisableVisualStyles.Size = new System.Drawing.Size(354, 17);
			this.checkBoxDisableVisualStyles.TabIndex = 11;
			this.checkBoxDisableVisualStyles.Text = "Disable Visual Styles (workaround to avoid \'Grey Box\' instead of Form)";
			this.checkBoxDisableVisualStyles.UseVisualStyleBackColor = true;
			// 
			// labelLanguage
			// 
			this.labelLanguage.Location = new System.Drawing.Point(16, 189);
			this.labelLanguage.Name = "labelLanguage";
			this.labelLanguage.Size = new System.Drawing.Size(437, 13);
			this.labelLanguage.TabIndex = 9;
			this.labelLanguage.Text = "Force UI Language (empty - system default language, en - English, de - German etc" +
				"):";
			this.labelLanguage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxLanguage
			// 
			this.textBoxLanguage.Location = new System.Drawing.Point(459, 186);
			this.textBoxLanguage.Name = "textBoxLanguage";
			this.textBoxLanguage.Size = new System.Drawing.Size(66, 20);
			this.textBoxLanguage.TabIndex = 10;
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(535, 314);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(75, 23);
			this.buttonSave.TabIndex = 14;
			this.buttonSave.Text = "Save";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(638, 314);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 15;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonRevertDefaults
			// 
			this.buttonRevertDefaults.Location = new System.Drawing.Point(15, 314);
			this.buttonRevertDefaults.Name = "buttonRevertDefaults";
			this.buttonRevertDefaults.Size = new System.Drawing.Size(194, 23);
			this.buttonRevertDefaults.TabIndex = 16;
			this.buttonRevertDefaults.Text = "Reset all to defaults";
			this.buttonRevertDefaults.UseVisualStyleBackColor = true;
			this.buttonRevertDefaults.Click += new System.EventHandler(this.buttonRevertDefaults_Click);
			// 
			// labelSoapProtocol
			// 
			this.labelSoapProtocol.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelSoapProtocol.Location = new System.Drawing.Point(16, 106);
			this.labelSoapProtocol.Name = "labelSoapProtocol";
			this.labelSoapProtocol.Size = new System.Drawing.Size(437, 13);
			this.labelSoapProtocol.TabIndex = 5;
			this.labelSoapProtocol.Text = "Communication protocol version:";
			this.labelSoapProtocol.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// comboBoxProtocol
			// 
			this.comboBoxProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxProtocol.FormattingEnabled = true;
			this.comboBoxProtocol.Location = new System.Drawing.Point(459, 103);
			this.comboBoxProtocol.Name = "comboBoxProtocol";
			this.comboBoxProtocol.Size = new System.Drawing.Size(254, 21);
			this.comboBoxProtocol.TabIndex = 6;
			// 
			// comboBoxDbType
			// 
			this.comboBoxDbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDbType.FormattingEnabled = true;
			this.comboBoxDbType.Location = new System.Drawing.Point(459, 130);
			this.comboBoxDbType.Name = "comboBoxDbType";
			this.comboBoxDbType.Size = new System.Drawing.Size(254, 21);
			this.comboBoxDbType.TabIndex = 8;
			// 
			// labelDBType
			// 
			this.labelDBType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelDBType.Location = new System.Drawing.Point(16, 133);
			this.labelDBType.Name = "labelDBType";
			this.labelDBType.Size = new System.Drawing.Size(437, 13);
			this.labelDBType.TabIndex = 7;
			this.labelDBType.Text = "CRM database type:";
			this.labelDBType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// checkBoxSkipCounter
			// 
			this.checkBoxSkipCounter.AutoSize = true;
			this.checkBoxSkipCounter.Location = new System.Drawing.Point(257, 264);
			this.checkBoxSkipCounter.Name = "checkBoxSkipCounter";
			this.checkBoxSkipCounter.Size = new System.Drawing.Size(223, 17);
			this.checkBoxSkipCounter.TabIndex = 13;
			this.checkBoxSkipCounter.Text = "Skip item counter in Contact Synchronizer";
			this.checkBoxSkipCounter.UseVisualStyleBackColor = true;
			// 
			// Configurator
			// 
			this.AcceptButton = this.buttonSave;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(725, 349);
			this.Controls.Add(this.checkBoxSkipCounter);
			this.Controls.Add(this.comboBoxDbType);
			this.Controls.Add(this.labelDBType);
			this.Controls.Add(this.comboBoxProtocol);
			this.Controls.Add(this.labelSoapProtocol);
			this.Controls.Add(this.buttonRevertDefaults);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.textBoxLanguage);
			this.Controls.Add(this.labelLanguage);
			this.Controls.Add(this.checkBoxDisableVisualStyles);
			this.Controls.Add(this.checkBoxSoapLogging);
			this.Controls.Add(this.labelOptions);
			this.Controls.Add(this.textBoxArchiveCategories);
			this.Controls.Add(this.labelAssignCategory);
			this.Controls.Add(this.labelMeetingSync);
			this.Controls.Add(this.dateTimePickerStartDate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Configurator";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "LorroRia AddIn Configurator";
			this.Load += new System.EventHandler(this.AddInConfigurator_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
