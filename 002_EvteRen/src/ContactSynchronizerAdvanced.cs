/*
 * A dialog that shows three category strings from the add-in's Sugar settings in text boxes and
 * lets the user edit them. Layout and text come from the form's resource file, then the form is
 * localized. Loading the form copies the settings into the boxes; OK writes the box texts back and
 * closes, while Cancel closes without writing anything.
 */
namespace EvteRen
{
	using VALRABEX.Common;
	using VALRABEX.Common.Locale;
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	#region [ComponentModel] 
	using System.ComponentModel;
	#endregion [ComponentModel]
	public class ContactSynchronizerAdvanced : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelOutlook;
		private System.Windows.Forms.TextBox textBoxOutlook;
		private System.Windows.Forms.Label labelOutlookExample;
		private System.Windows.Forms.Label labelSugar;
		private System.Windows.Forms.TextBox textBoxSugar;
		private System.Windows.Forms.Label labelSugarExample;
		private System.Windows.Forms.Label labelSugarSkip;
		private System.Windows.Forms.TextBox textBoxSugarSkip;
		private System.Windows.Forms.Label labelSugarSkipExample;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.ComponentModel.Container components = null;

        public ContactSynchronizerAdvanced()
        {
            InitializeComponent();

            // Localization runs after InitializeComponent, so the controls it adjusts already
            // exist.
            Loc.Localize(this, this.GetType().Name);
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();

			base.Dispose(disposing);
		}

		public static ToolContext ToolContext { get { return VALRABEX.AddIn.AddInUtils.AddInImpl.ToolContext; } }

		/// <summary>
		/// Each access rereads CrmOptions; the as cast yields null when those options are not
		/// SugarSettings.
		/// </summary>
		public static VALRABEX.B.Sugar.SugarSettings SugarSettings { get { return ToolContext.CrmOptions as VALRABEX.B.Sugar.SugarSettings; } }

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ContactSynchronizerAdvanced));
			this.labelOutlook = new System.Windows.Forms.Label();
			this.textBoxOutlook = new System.Windows.Forms.TextBox();
			this.labelOutlookExample = new System.Windows.Forms.Label();
			this.labelSugar = new System.Windows.Forms.Label();
			this.textBoxSugar = new System.Windows.Forms.TextBox();
			this.labelSugarExample = new System.Windows.Forms.Label();
			this.labelSugarSkip = new System.Windows.Forms.Label();
			this.textBoxSugarSkip = new System.Windows.Forms.TextBox();
			this.labelSugarSkipExample = new System.Windows.Forms.Label();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelOutlook
			// 
			this.labelOutlook.AccessibleDescription = resources.GetString("labelOutlook.AccessibleDescription");
			this.labelOutlook.AccessibleName = resources.GetString("labelOutlook.AccessibleName");
			this.labelOutlook.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelOutlook.Anchor")));
			this.labelOutlook.AutoSize = ((bool)(resources.GetObject("labelOutlook.AutoSize")));
			this.labelOutlook.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelOutlook.Dock")));
			this.labelOutlook.Enabled = ((bool)(resources.GetObject("labelOutlook.Enabled")));
			this.labelOutlook.Font = ((System.Drawing.Font)(resources.GetObject("labelOutlook.Font")));
			this.labelOutlook.Image = ((System.Drawing.Image)(resources.GetObject("labelOutlook.Image")));
			this.labelOutlook.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelOutlook.ImageAlign")));
			this.labelOutlook.ImageIndex = ((int)(resources.GetObject("labelOutlook.ImageIndex")));
			this.labelOutlook.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelOutlook.ImeMode")));
			this.labelOutlook.Location = ((System.Drawing.Point)(resources.GetObject("labelOutlook.Location")));
			this.labelOutlook.Name = "labelOutlook";
			this.labelOutlook.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelOutlook.RightToLeft")));
			this.labelOutlook.Size = ((System.Drawing.Size)(resources.GetObject("labelOutlook.Size")));
			this.labelOutlook.TabIndex = ((int)(resources.GetObject("labelOutlook.TabIndex")));
			this.labelOutlook.Text = resources.GetString("labelOutlook.Text");
			this.labelOutlook.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelOutlook.TextAlign")));
			this.labelOutlook.Visible = ((bool)(resources.GetObject("labelOutlook.Visible")));
			// 
			// textBoxOutlook
			// 
			this.textBoxOutlook.AccessibleDescription = resources.GetString("textBoxOutlook.AccessibleDescription");
			this.textBoxOutlook.AccessibleName = resources.GetString("textBoxOutlook.AccessibleName");
			this.textBoxOutlook.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("textBoxOutlook.Anchor")));
			this.textBoxOutlook.AutoSize = ((bool)(resources.GetObject("textBoxOutlook.AutoSize")));
			this.textBoxOutlook.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("textBoxOutlook.BackgroundImage")));
			this.textBoxOutlook.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("textBoxOutlook.Dock")));
			this.textBoxOutlook.Enabled = ((bool)(resources.GetObject("textBoxOutlook.Enabled")));
			this.textBoxOutlook.Font = ((System.Drawing.Font)(resources.GetObject("textBoxOutlook.Font")));
			this.textBoxOutlook.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("textBoxOutlook.ImeMode")));
			this.textBoxOutlook.Location = ((System.Drawing.Point)(resources.GetObject("textBoxOutlook.Location")));
			this.textBoxOutlook.MaxLength = ((int)(resources.GetObject("textBoxOutlook.MaxLength")));
			this.textBoxOutlook.Multiline = ((bool)(resources.GetObject("textBoxOutlook.Multiline")));
			this.textBoxOutlook.Name = "textBoxOutlook";
			this.textBoxOutlook.PasswordChar = ((char)(resources.GetObject("textBoxOutlook.PasswordChar")));
			this.textBoxOutlook.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("textBoxOutlook.RightToLeft")));
			this.textBoxOutlook.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("textBoxOutlook.ScrollBars")));
			this.textBoxOutlook.Size = ((System.Drawing.Size)(resources.GetObject("textBoxOutlook.Size")));
			this.textBoxOutlook.TabIndex = ((int)(resources.GetObject("textBoxOutlook.TabIndex")));
			this.textBoxOutlook.Text = resources.GetString("textBoxOutlook.Text");
			this.textBoxOutlook.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("textBoxOutlook.TextAlign")));
			this.textBoxOutlook.Visible = ((bool)(resources.GetObject("textBoxOutlook.Visible")));
			this.textBoxOutlook.WordWrap = ((bool)(resources.GetObject("textBoxOutlook.WordWrap")));
			// 
			// labelOutlookExample
			// 
			this.labelOutlookExample.AccessibleDescription = resources.GetString("labelOutlookExample.AccessibleDescription");
			this.labelOutlookExample.AccessibleName = resources.GetString("labelOutlookExample.AccessibleName");
			this.labelOutlookExample.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelOutlookExample.Anchor")));
			this.labelOutlookExample.AutoSize = ((bool)(resources.GetObject("labelOutlookExample.AutoSize")));
			this.labelOutlookExample.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelOutlookExample.Dock")));
			this.labelOutlookExample.Enabled = ((bool)(resources.GetObject("labelOutlookExample.Enabled")));
			this.labelOutlookExample.Font = ((System.Drawing.Font)(resources.GetObject("labelOutlookExample.Font")));
			this.labelOutlookExample.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelOutlookExample.Image = ((System.Drawing.Image)(resources.GetObject("labelOutlookExample.Image")));
			this.labelOutlookExample.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelOutlookExample.ImageAlign")));
			this.labelOutlookExample.ImageIndex = ((int)(resources.GetObject("labelOutlookExample.ImageIndex")));
			this.labelOutlookExample.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelOutlookExample.ImeMode")));
			this.labelOutlookExample.Location = ((System.Drawing.Point)(resources.GetObject("labelOutlookExample.Location")));
			this.labelOutlookExample.Name = "labelOutlookExample";
			this.labelOutlookExample.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelOutlookExample.RightToLeft")));
			this.labelOutlookExample.Size = ((System.Drawing.Size)(resources.GetObject("labelOutlookExample.Size")));
			this.labelOutlookExample.TabIndex = ((int)(resources.GetObject("labelOutlookExample.TabIndex")));
			this.labelOutlookExample.Text = resources.GetString("labelOutlookExample.Text");
			this.labelOutlookExample.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelOutlookExample.TextAlign")));
			this.labelOutlookExample.Visible = ((bool)(resources.GetObject("labelOutlookExample.Visible")));
			// 
			// labelSugar
			// 
			this.labelSugar.AccessibleDescription = resources.GetString("labelSugar.AccessibleDescription");
			this.labelSugar.AccessibleName = resources.GetString("labelSugar.AccessibleName");
			this.labelSugar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelSugar.Anchor")));
			this.labelSugar.AutoSize = ((bool)(resources.GetObject("labelSugar.AutoSize")));
			this.labelSugar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelSugar.Dock")));
			this.labelSugar.Enabled = ((bool)(resources.GetObject("labelSugar.Enabled")));
			this.labelSugar.Font = ((System.Drawing.Font)(resources.GetObject("labelSugar.Font")));
			this.labelSugar.Image = ((System.Drawing.Image)(resources.GetObject("labelSugar.Image")));
			this.labelSugar.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugar.ImageAlign")));
			this.labelSugar.ImageIndex = ((int)(resources.GetObject("labelSugar.ImageIndex")));
			this.labelSugar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelSugar.ImeMode")));
			this.labelSugar.Location = ((System.Drawing.Point)(resources.GetObject("labelSugar.Location")));
			this.labelSugar.Name = "labelSugar";
			this.labelSugar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelSugar.RightToLeft")));
			this.labelSugar.Size = ((System.Drawing.Size)(resources.GetObject("labelSugar.Size")));
			this.labelSugar.TabIndex = ((int)(resources.GetObject("labelSugar.TabIndex")));
			this.labelSugar.Text = resources.GetString("labelSugar.Text");
			this.labelSugar.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugar.TextAlign")));
			this.labelSugar.Visible = ((bool)(resources.GetObject("labelSugar.Visible")));
			// 
			// textBoxSugar
			// 
			this.textBoxSugar.AccessibleDescription = resources.GetString("textBoxSugar.AccessibleDescription");
			this.textBoxSugar.AccessibleName = resources.GetString("textBoxSugar.AccessibleName");
			this.textBoxSugar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("textBoxSugar.Anchor")));
			this.textBoxSugar.AutoSize = ((bool)(resources.GetObject("textBoxSugar.AutoSize")));
			this.textBoxSugar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("textBoxSugar.BackgroundImage")));
			this.textBoxSugar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("textBoxSugar.Dock")));
			this.textBoxSugar.Enabled = ((bool)(resources.GetObject("textBoxSugar.Enabled")));
			this.textBoxSugar.Font = ((System.Drawing.Font)(resources.GetObject("textBoxSugar.Font")));
			this.textBoxSugar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("textBoxSugar.ImeMode")));
			this.textBoxSugar.Location = ((System.Drawing.Point)(resources.GetObject("textBoxSugar.Location")));
			this.textBoxSugar.MaxLength = ((int)(resources.GetObject("textBoxSugar.MaxLength")));
			this.textBoxSugar.Multiline = ((bool)(resources.GetObject("textBoxSugar.Multiline")));
			this.textBoxSugar.Name = "textBoxSugar";
			this.textBoxSugar.PasswordChar = ((char)(resources.GetObject("textBoxSugar.PasswordChar")));
			this.textBoxSugar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("textBoxSugar.RightToLeft")));
			this.textBoxSugar.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("textBoxSugar.ScrollBars")));
			this.textBoxSugar.Size = ((System.Drawing.Size)(resources.GetObject("textBoxSugar.Size")));
			this.textBoxSugar.TabIndex = ((int)(resources.GetObject("textBoxSugar.TabIndex")));
			this.textBoxSugar.Text = resources.GetString("textBoxSugar.Text");
			this.textBoxSugar.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("textBoxSugar.TextAlign")));
			this.textBoxSugar.Visible = ((bool)(resources.GetObject("textBoxSugar.Visible")));
			this.textBoxSugar.WordWrap = ((bool)(resources.GetObject("textBoxSugar.WordWrap")));
			// 
			// labelSugarExample
			// 
			this.labelSugarExample.AccessibleDescription = resources.GetString("labelSugarExample.AccessibleDescription");
			this.labelSugarExample.AccessibleName = resources.GetString("labelSugarExample.AccessibleName");
			this.labelSugarExample.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelSugarExample.Anchor")));
			this.labelSugarExample.AutoSize = ((bool)(resources.GetObject("labelSugarExample.AutoSize")));
			this.labelSugarExample.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelSugarExample.Dock")));
			this.labelSugarExample.Enabled = ((bool)(resources.GetObject("labelSugarExample.Enabled")));
			this.labelSugarExample.Font = ((System.Drawing.Font)(resources.GetObject("labelSugarExample.Font")));
			this.labelSugarExample.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelSugarExample.Image = ((System.Drawing.Image)(resources.GetObject("labelSugarExample.Image")));
			this.labelSugarExample.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugarExample.ImageAlign")));
			this.labelSugarExample.ImageIndex = ((int)(resources.GetObject("labelSugarExample.ImageIndex")));
			this.labelSugarExample.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelSugarExample.ImeMode")));
			this.labelSugarExample.Location = ((System.Drawing.Point)(resources.GetObject("labelSugarExample.Location")));
			this.labelSugarExample.Name = "labelSugarExample";
			this.labelSugarExample.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelSugarExample.RightToLeft")));
			this.labelSugarExample.Size = ((System.Drawing.Size)(resources.GetObject("labelSugarExample.Size")));
			this.labelSugarExample.TabIndex = ((int)(resources.GetObject("labelSugarExample.TabIndex")));
			this.labelSugarExample.Text = resources.GetString("labelSugarExample.Text");
			this.labelSugarExample.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugarExample.TextAlign")));
			this.labelSugarExample.Visible = ((bool)(resources.GetObject("labelSugarExample.Visible")));
			// 
			// labelSugarSkip
			// 
			this.labelSugarSkip.AccessibleDescription = resources.GetString("labelSugarSkip.AccessibleDescription");
			this.labelSugarSkip.AccessibleName = resources.GetString("labelSugarSkip.AccessibleName");
			this.labelSugarSkip.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelSugarSkip.Anchor")));
			this.labelSugarSkip.AutoSize = ((bool)(resources.GetObject("labelSugarSkip.AutoSize")));
			this.labelSugarSkip.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelSugarSkip.Dock")));
			this.labelSugarSkip.Enabled = ((bool)(resources.GetObject("labelSugarSkip.Enabled")));
			this.labelSugarSkip.Font = ((System.Drawing.Font)(resources.GetObject("labelSugarSkip.Font")));
			this.labelSugarSkip.Image = ((System.Drawing.Image)(resources.GetObject("labelSugarSkip.Image")));
			this.labelSugarSkip.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugarSkip.ImageAlign")));
			this.labelSugarSkip.ImageIndex = ((int)(resources.GetObject("labelSugarSkip.ImageIndex")));
			this.labelSugarSkip.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelSugarSkip.ImeMode")));
			this.labelSugarSkip.Location = ((System.Drawing.Point)(resources.GetObject("labelSugarSkip.Location")));
			this.labelSugarSkip.Name = "labelSugarSkip";
			this.labelSugarSkip.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelSugarSkip.RightToLeft")));
			this.labelSugarSkip.Size = ((System.Drawing.Size)(resources.GetObject("labelSugarSkip.Size")));
			this.labelSugarSkip.TabIndex = ((int)(resources.GetObject("labelSugarSkip.TabIndex")));
			this.labelSugarSkip.Text = resources.GetString("labelSugarSkip.Text");
			this.labelSugarSkip.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugarSkip.TextAlign")));
			this.labelSugarSkip.Visible = ((bool)(resources.GetObject("labelSugarSkip.Visible")));
			// 
			// textBoxSugarSkip
			// 
			this.textBoxSugarSkip.AccessibleDescription = resources.GetString("textBoxSugarSkip.AccessibleDescription");
			this.textBoxSugarSkip.AccessibleName = resources.GetString("textBoxSugarSkip.AccessibleName");
			this.textBoxSugarSkip.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("textBoxSugarSkip.Anchor")));
			this.textBoxSugarSkip.AutoSize = ((bool)(resources.GetObject("textBoxSugarSkip.AutoSize")));
			this.textBoxSugarSkip.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("textBoxSugarSkip.BackgroundImage")));
			this.textBoxSugarSkip.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("textBoxSugarSkip.Dock")));
			this.textBoxSugarSkip.Enabled = ((bool)(resources.GetObject("textBoxSugarSkip.Enabled")));
			this.textBoxSugarSkip.Font = ((System.Drawing.Font)(resources.GetObject("textBoxSugarSkip.Font")));
			this.textBoxSugarSkip.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("textBoxSugarSkip.ImeMode")));
			this.textBoxSugarSkip.Location = ((System.Drawing.Point)(resources.GetObject("textBoxSugarSkip.Location")));
			this.textBoxSugarSkip.MaxLength = ((int)(resources.GetObject("textBoxSugarSkip.MaxLength")));
			this.textBoxSugarSkip.Multiline = ((bool)(resources.GetObject("textBoxSugarSkip.Multiline")));
			this.textBoxSugarSkip.Name = "textBoxSugarSkip";
			this.textBoxSugarSkip.PasswordChar = ((char)(resources.GetObject("textBoxSugarSkip.PasswordChar")));
			this.textBoxSugarSkip.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("textBoxSugarSkip.RightToLeft")));
			this.textBoxSugarSkip.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("textBoxSugarSkip.ScrollBars")));
			this.textBoxSugarSkip.Size = ((System.Drawing.Size)(resources.GetObject("textBoxSugarSkip.Size")));
			this.textBoxSugarSkip.TabIndex = ((int)(resources.GetObject("textBoxSugarSkip.TabIndex")));
			this.textBoxSugarSkip.Text = resources.GetString("textBoxSugarSkip.Text");
			this.textBoxSugarSkip.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("textBoxSugarSkip.TextAlign")));
			this.textBoxSugarSkip.Visible = ((bool)(resources.GetObject("textBoxSugarSkip.Visible")));
			this.textBoxSugarSkip.WordWrap = ((bool)(resources.GetObject("textBoxSugarSkip.WordWrap")));
			// 
			// labelSugarSkipExample
			// 
			this.labelSugarSkipExample.AccessibleDescription = resources.GetString("labelSugarSkipExample.AccessibleDescription");
			this.labelSugarSkipExample.AccessibleName = resources.GetString("labelSugarSkipExample.AccessibleName");
			this.labelSugarSkipExample.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelSugarSkipExample.Anchor")));
			this.labelSugarSkipExample.AutoSize = ((bool)(resources.GetObject("labelSugarSkipExample.AutoSize")));
			this.labelSugarSkipExample.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelSugarSkipExample.Dock")));
			this.labelSugarSkipExample.Enabled = ((bool)(resources.GetObject("labelSugarSkipExample.Enabled")));
			this.labelSugarSkipExample.Font = ((System.Drawing.Font)(resources.GetObject("labelSugarSkipExample.Font")));
			this.labelSugarSkipExample.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelSugarSkipExample.Image = ((System.Drawing.Image)(resources.GetObject("labelSugarSkipExample.Image")));
			this.labelSugarSkipExample.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugarSkipExample.ImageAlign")));
			this.labelSugarSkipExample.ImageIndex = ((int)(resources.GetObject("labelSugarSkipExample.ImageIndex")));
			this.labelSugarSkipExample.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelSugarSkipExample.ImeMode")));
			this.labelSugarSkipExample.Location = ((System.Drawing.Point)(resources.GetObject("labelSugarSkipExample.Location")));
			this.labelSugarSkipExample.Name = "labelSugarSkipExample";
			this.labelSugarSkipExample.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelSugarSkipExample.RightToLeft")));
			this.labelSugarSkipExample.Size = ((System.Drawing.Size)(resources.GetObject("labelSugarSkipExample.Size")));
			this.labelSugarSkipExample.TabIndex = ((int)(resources.GetObject("labelSugarSkipExample.TabIndex")));
			this.labelSugarSkipExample.Text = resources.GetString("labelSugarSkipExample.Text");
			this.labelSugarSkipExample.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelSugarSkipExample.TextAlign")));
			this.labelSugarSkipExample.Visible = ((bool)(resources.GetObject("labelSugarSkipExample.Visible")));
			// 
			// buttonOk
			// 
			this.buttonOk.AccessibleDescription = resources.GetString("buttonOk.AccessibleDescription");
			this.buttonOk.AccessibleName = resources.GetString("buttonOk.AccessibleName");
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("buttonOk.Anchor")));
			this.buttonOk.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonOk.BackgroundImage")));
			this.buttonOk.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("buttonOk.Dock")));
			this.buttonOk.Enabled = ((bool)(resources.GetObject("buttonOk.Enabled")));
			this.buttonOk.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("buttonOk.FlatStyle")));
			this.buttonOk.Font = ((System.Drawing.Font)(resources.GetObject("buttonOk.Font")));
			this.buttonOk.Image = ((System.Drawing.Image)(resources.GetObject("buttonOk.Image")));
			this.buttonOk.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonOk.ImageAlign")));
			this.buttonOk.ImageIndex = ((int)(resources.GetObject("buttonOk.ImageIndex")));
			this.buttonOk.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("buttonOk.ImeMode")));
			this.buttonOk.Location = ((System.Drawing.Point)(resources.GetObject("buttonOk.Location")));
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("buttonOk.RightToLeft")));
			this.buttonOk.Size = ((System.Drawing.Size)(resources.GetObject("buttonOk.Size")));
			this.buttonOk.TabIndex = ((int)(resources.GetObject("buttonOk.TabIndex")));
			this.buttonOk.Text = resources.GetString("buttonOk.Text");
			this.buttonOk.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonOk.TextAlign")));
			this.buttonOk.Visible = ((bool)(resources.GetObject("buttonOk.Visible")));
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.AccessibleDescription = resources.GetString("buttonCancel.AccessibleDescription");
			this.buttonCancel.AccessibleName = resources.GetString("buttonCancel.AccessibleName");
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("buttonCancel.Anchor")));
			this.buttonCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonCancel.BackgroundImage")));
			this.buttonCancel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("buttonCancel.Dock")));
			this.buttonCancel.Enabled = ((bool)(resources.GetObject("buttonCancel.Enabled")));
			this.buttonCancel.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("buttonCancel.FlatStyle")));
			this.buttonCancel.Font = ((System.Drawing.Font)(resources.GetObject("buttonCancel.Font")));
			this.buttonCancel.Image = ((System.Drawing.Image)(resources.GetObject("buttonCancel.Image")));
			this.buttonCancel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonCancel.ImageAlign")));
			this.buttonCancel.ImageIndex = ((int)(resources.GetObject("buttonCancel.ImageIndex")));
			this.buttonCancel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("buttonCancel.ImeMode")));
			this.buttonCancel.Location = ((System.Drawing.Point)(resources.GetObject("buttonCancel.Location")));
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("buttonCancel.RightToLeft")));
			this.buttonCancel.Size = ((System.Drawing.Size)(resources.GetObject("buttonCancel.Size")));
			this.buttonCancel.TabIndex = ((int)(resources.GetObject("buttonCancel.TabIndex")));
			this.buttonCancel.Text = resources.GetString("buttonCancel.Text");
			this.buttonCancel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonCancel.TextAlign")));
			this.buttonCancel.Visible = ((bool)(resources.GetObject("buttonCancel.Visible")));
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// $this
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.labelSugarSkipExample);
			this.Controls.Add(this.textBoxSugarSkip);
			this.Controls.Add(this.textBoxSugar);
			this.Controls.Add(this.textBoxOutlook);
			this.Controls.Add(this.labelSugarSkip);
			this.Controls.Add(this.labelSugarExample);
			this.Controls.Add(this.labelSugar);
			this.Controls.Add(this.labelOutlookExample);
			this.Controls.Add(this.labelOutlook);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "ContactSynchronizerAdvanced";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Load += new System.EventHandler(this.ContactSynchronizerAdvanced_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Refills the boxes from the current settings every time the form loads.
		/// </summary>
		private void ContactSynchronizerAdvanced_Load(object sender, System.EventArgs e)
		{
			textBoxOutlook.Text = SugarSettings.synchOutlookCategories;
			textBoxSugar.Text = SugarSettings.synchSugarCategories;
			textBoxSugarSkip.Text = SugarSettings.synchSugarSkipCategories;

		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			// The text is stored exactly as typed, with no trimming or checks, and only when OK is
			// clicked.
			SugarSettings.synchOutlookCategories = textBoxOutlook.Text;
			SugarSettings.synchSugarCategories = textBoxSugar.Text;
			SugarSettings.synchSugarSkipCategories = textBoxSugarSkip.Text;

			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#region logging support 

		/// <summary>
		/// The logger is named after this class's type.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion logging support 

	}
}
