/*
 * Shows a small Windows Forms dialog that adds or removes a Send To shortcut pointing at the
 * running assembly, and opens connection settings through the add-in. The constructor builds the
 * controls from the form's resource file, then ticks the check box if the shortcut file at sPath
 * already exists. Each later change to the check box runs checkBoxSendTo_CheckedChanged, which
 * creates or deletes that one file to match. If that fails, it logs the error and sets the box
 * back to what is on disk. The Sugar button hands this form to AddInImpl.ShowConnectionSettings,
 * and the OK button closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using System.Reflection;
using System.IO;
using VALRABEX.Common.Locale;
using VALRABEX.Common;
using static VALRABEX.AddIn.AddInUtils;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace SugarArchiveFile
{
	/// <summary>
	/// Dialog form whose only state besides its controls is the shortcut path in sPath, which the
	/// constructor and the check box handler both read.
	/// </summary>
	public class SugarArchiveFileFeatures : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonSugar;
		private System.Windows.Forms.CheckBox checkBoxSendTo;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.PictureBox pictureBoxSendTo;

		/// <summary>
		/// Built once per instance as Util.SendToFolder, then "\Archive to ", then the string
		/// returned by ml.ml_string ("SugarCRM", "SugarCRM"), then ".lnk". For example, a folder
		/// value of F and a returned string N give F\Archive to N.lnk. The constructor, the create
		/// branch and the delete branch all use this same value, so they always agree on which file
		/// they test.
		/// </summary>
		private string sPath = Util.SendToFolder + "\\Archive to " + ml.ml_string ("SugarCRM", "SugarCRM") + ".lnk";
		/// <summary>
		/// One logger shared by all instances, named after the declaring type, used for the error
		/// in the check box handler and the debug lines around the settings call.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SugarArchiveFileFeatures ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent ();
			// InitializeComponent has already attached CheckedChanged, so setting Checked here
			// runs the handler. The file exists at that point, so neither branch acts. When the
			// file is absent the box keeps its default unchecked state and no event fires.
			if (File.Exists (sPath))
				checkBoxSendTo.Checked = true;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			// Managed parts are released only on an explicit Dispose. InitializeComponent never
			// assigns components, so it is still null and the null check skips it.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose ();
				}
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			// Every localized property below is read by key from the resources tied to this type.
			// GetObject returns null for a missing key, and casting that null to a value type such
			// as bool, int or Size throws, so the resource file must hold each key used here.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager (typeof (SugarArchiveFileFeatures));
			this.buttonSugar = new System.Windows.Forms.Button ();
			this.checkBoxSendTo = new System.Windows.Forms.CheckBox ();
			this.buttonOk = new System.Windows.Forms.Button ();
			this.pictureBoxSendTo = new System.Windows.Forms.PictureBox ();
			// Layout is paused while dozens of properties change and resumed once at the end
			// without forcing an immediate layout pass.
			this.SuspendLayout ();

			this.buttonSugar.AccessibleDescription = resources.GetString ("buttonSugar.AccessibleDescription");
			this.buttonSugar.AccessibleName = resources.GetString ("buttonSugar.AccessibleName");
			this.buttonSugar.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject ("buttonSugar.Anchor")));
			this.buttonSugar.BackgroundImage = ((System.Drawing.Image) (resources.GetObject ("buttonSugar.BackgroundImage")));
			this.buttonSugar.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject ("buttonSugar.Dock")));
			this.buttonSugar.Enabled = ((bool) (resources.GetObject ("buttonSugar.Enabled")));
			this.buttonSugar.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject ("buttonSugar.FlatStyle")));
			this.buttonSugar.Font = ((System.Drawing.Font) (resources.GetObject ("buttonSugar.Font")));
			this.buttonSugar.Image = ((System.Drawing.Image) (resources.GetObject ("buttonSugar.Image")));
			this.buttonSugar.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject ("buttonSugar.ImageAlign")));
			this.buttonSugar.ImageIndex = ((int) (resources.GetObject ("buttonSugar.ImageIndex")));
			this.buttonSugar.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject ("buttonSugar.ImeMode")));
			this.buttonSugar.Location = ((System.Drawing.Point) (resources.GetObject ("buttonSugar.Location")));
			this.buttonSugar.Name = "buttonSugar";
			this.buttonSugar.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject ("buttonSugar.RightToLeft")));
			this.buttonSugar.Size = ((System.Drawing.Size) (resources.GetObject ("buttonSugar.Size")));
			this.buttonSugar.TabIndex = ((int) (resources.GetObject ("buttonSugar.TabIndex")));
			this.buttonSugar.Text = resources.GetString ("buttonSugar.Text");
			this.buttonSugar.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject ("buttonSugar.TextAlign")));
			this.buttonSugar.Visible = ((bool) (resources.GetObject ("buttonSugar.Visible")));
			// Clicking the Sugar button opens the connection settings through buttonSugar_Click.
			this.buttonSugar.Click += new System.EventHandler (this.buttonSugar_Click);
			// 
			// checkBoxSendTo
			// 
			this.checkBoxSendTo.AccessibleDescription = resources.GetString ("checkBoxSendTo.AccessibleDescription");
			this.checkBoxSendTo.AccessibleName = resources.GetString ("checkBoxSendTo.AccessibleName");
			this.checkBoxSendTo.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject ("checkBoxSendTo.Anchor")));
			this.checkBoxSendTo.Appearance = ((System.Windows.Forms.Appearance) (resources.GetObject ("checkBoxSendTo.Appearance")));
			this.checkBoxSendTo.BackgroundImage = ((System.Drawing.Image) (resources.GetObject ("checkBoxSendTo.BackgroundImage")));
			this.checkBoxSendTo.CheckAlign = ((System.Drawing.ContentAlignment) (resources.GetObject ("checkBoxSendTo.CheckAlign")));
			this.checkBoxSendTo.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject ("checkBoxSendTo.Dock")));
			this.checkBoxSendTo.Enabled = ((bool) (resources.GetObject ("checkBoxSendTo.Enabled")));
			this.checkBoxSendTo.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject ("checkBoxSendTo.FlatStyle")));
			this.checkBoxSendTo.Font = ((System.Drawing.Font) (resources.GetObject ("checkBoxSendTo.Font")));
			this.checkBoxSendTo.Image = ((System.Drawing.Image) (resources.GetObject ("checkBoxSendTo.Image")));
			this.checkBoxSendTo.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject ("checkBoxSendTo.ImageAlign")));
			this.checkBoxSendTo.ImageIndex = ((int) (resources.GetObject ("checkBoxSendTo.ImageIndex")));
			this.checkBoxSendTo.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject ("checkBoxSendTo.ImeMode")));
			this.checkBoxSendTo.Location = ((System.Drawing.Point) (resources.GetObject ("checkBoxSendTo.Location")));
			this.checkBoxSendTo.Name = "checkBoxSendTo";
			this.checkBoxSendTo.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject ("checkBoxSendTo.RightToLeft")));
			this.checkBoxSendTo.Size = ((System.Drawing.Size) (resources.GetObject ("checkBoxSendTo.Size")));
			this.checkBoxSendTo.TabIndex = ((int) (resources.GetObject ("checkBoxSendTo.TabIndex")));
			this.checkBoxSendTo.Text = resources.GetString ("checkBoxSendTo.Text");
			this.checkBoxSendTo.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject ("checkBoxSendTo.TextAlign")));
			this.checkBoxSendTo.Visible = ((bool) (resources.GetObject ("checkBoxSendTo.Visible")));
			// Wired here, so from now on every assignment to Checked in code, including the
			// constructor and the catch block, re-enters checkBoxSendTo_CheckedChanged.
			this.checkBoxSendTo.CheckedChanged += new System.EventHandler (this.checkBoxSendTo_CheckedChanged);
			// 
			// buttonOk
			// 
			this.buttonOk.AccessibleDescription = resources.GetString ("buttonOk.AccessibleDescription");
			this.buttonOk.AccessibleName = resources.GetString ("buttonOk.AccessibleName");
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject ("buttonOk.Anchor")));
			this.buttonOk.BackgroundImage = ((System.Drawing.Image) (resources.GetObject ("buttonOk.BackgroundImage")));
			// When the form is shown modally, clicking this button sets the form's result to
			// Cancel, so callers get Cancel whichever way the dialog is closed.
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOk.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject ("buttonOk.Dock")));
			this.buttonOk.Enabled = ((bool) (resources.GetObject ("buttonOk.Enabled")));
			this.buttonOk.FlatStyle = ((System.Windows.Forms.FlatStyle) (resources.GetObject ("buttonOk.FlatStyle")));
			this.buttonOk.Font = ((System.Drawing.Font) (resources.GetObject ("buttonOk.Font")));
			this.buttonOk.Image = ((System.Drawing.Image) (resources.GetObject ("buttonOk.Image")));
			this.buttonOk.ImageAlign = ((System.Drawing.ContentAlignment) (resources.GetObject ("buttonOk.ImageAlign")));
			this.buttonOk.ImageIndex = ((int) (resources.GetObject ("buttonOk.ImageIndex")));
			this.buttonOk.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject ("buttonOk.ImeMode")));
			this.buttonOk.Location = ((System.Drawing.Point) (resources.GetObject ("buttonOk.Location")));
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject ("buttonOk.RightToLeft")));
			this.buttonOk.Size = ((System.Drawing.Size) (resources.GetObject ("buttonOk.Size")));
			this.buttonOk.TabIndex = ((int) (resources.GetObject ("buttonOk.TabIndex")));
			this.buttonOk.Text = resources.GetString ("buttonOk.Text");
			this.buttonOk.TextAlign = ((System.Drawing.ContentAlignment) (resources.GetObject ("buttonOk.TextAlign")));
			this.buttonOk.Visible = ((bool) (resources.GetObject ("buttonOk.Visible")));
			this.buttonOk.Click += new System.EventHandler (this.buttonOk_Click);
			// 
			// pictureBoxSendTo
			// 
			this.pictureBoxSendTo.AccessibleDescription = resources.GetString ("pictureBoxSendTo.AccessibleDescription");
			this.pictureBoxSendTo.AccessibleName = resources.GetString ("pictureBoxSendTo.AccessibleName");
			this.pictureBoxSendTo.Anchor = ((System.Windows.Forms.AnchorStyles) (resources.GetObject ("pictureBoxSendTo.Anchor")));
			this.pictureBoxSendTo.BackgroundImage = ((System.Drawing.Image) (resources.GetObject ("pictureBoxSendTo.BackgroundImage")));
			this.pictureBoxSendTo.Dock = ((System.Windows.Forms.DockStyle) (resources.GetObject ("pictureBoxSendTo.Dock")));
			this.pictureBoxSendTo.Enabled = ((bool) (resources.GetObject ("pictureBoxSendTo.Enabled")));
			this.pictureBoxSendTo.Font = ((System.Drawing.Font) (resources.GetObject ("pictureBoxSendTo.Font")));
			this.pictureBoxSendTo.Image = ((System.Drawing.Image) (resources.GetObject ("pictureBoxSendTo.Image")));
			this.pictureBoxSendTo.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject ("pictureBoxSendTo.ImeMode")));
			this.pictureBoxSendTo.Location = ((System.Drawing.Point) (resources.GetObject ("pictureBoxSendTo.Location")));
			this.pictureBoxSendTo.Name = "pictureBoxSendTo";
			this.pictureBoxSendTo.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject ("pictureBoxSendTo.RightToLeft")));
			this.pictureBoxSendTo.Size = ((System.Drawing.Size) (resources.GetObject ("pictureBoxSendTo.Size")));
			this.pictureBoxSendTo.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode) (resources.GetObject ("pictureBoxSendTo.SizeMode")));
			this.pictureBoxSendTo.TabIndex = ((int) (resources.GetObject ("pictureBoxSendTo.TabIndex")));
			// The picture is display only and is skipped when tabbing between controls.
			this.pictureBoxSendTo.TabStop = false;
			this.pictureBoxSendTo.Text = resources.GetString ("pictureBoxSendTo.Text");
			this.pictureBoxSendTo.Visible = ((bool) (resources.GetObject ("pictureBoxSendTo.Visible")));
			// 
			// SugarArchiveFileFeatures
			// 
			this.AcceptButton = this.buttonOk;
			this.AccessibleDescription = resources.GetString ("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString ("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size) (resources.GetObject ("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool) (resources.GetObject ("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size) (resources.GetObject ("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size) (resources.GetObject ("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image) (resources.GetObject ("$this.BackgroundImage")));
			// The same button is both accept and cancel, so Enter and Escape both close the dialog
			// through buttonOk_Click.
			this.CancelButton = this.buttonOk;
			this.ClientSize = ((System.Drawing.Size) (resources.GetObject ("$this.ClientSize")));
			// The order controls are added sets their stacking order, with the first added drawn
			// on top where they overlap.
			this.Controls.Add (this.pictureBoxSendTo);
			this.Controls.Add (this.buttonOk);
			this.Controls.Add (this.checkBoxSendTo);
			this.Controls.Add (this.buttonSugar);
			this.Enabled = ((bool) (resources.GetObject ("$this.Enabled")));
			this.Font = ((System.Drawing.Font) (resources.GetObject ("$this.Font")));
			this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode) (resources.GetObject ("$this.ImeMode")));
			this.Location = ((System.Drawing.Point) (resources.GetObject ("$this.Location")));
			// With maximize and minimize removed, the size grip hidden, and minimum and maximum
			// sizes taken from resources, the dialog keeps a fixed layout.
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size) (resources.GetObject ("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size) (resources.GetObject ("$this.MinimumSize")));
			this.Name = "SugarArchiveFileFeatures";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft) (resources.GetObject ("$this.RightToLeft")));
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition) (resources.GetObject ("$this.StartPosition")));
			this.Text = resources.GetString ("$this.Text");
			this.ResumeLayout (false);
		}
		#endregion

		/// <summary>
		/// Makes the file on disk match the check box. It only acts when the two differ, so a
		/// repeated event with the same state does nothing.
		/// </summary>
		private void checkBoxSendTo_CheckedChanged (object sender, System.EventArgs e)
		{
			try
			{
				// Creating a shortcut needs both a checked box and a missing file, so an existing
				// shortcut is never overwritten.
				if (checkBoxSendTo.Checked && !File.Exists (sPath))
				{
					// A shell object from the Windows Script Host COM library, used only to build
					// the .lnk file.
					WshShell wsh = new WshShellClass ();
					// The shortcut object is created for the .lnk path, but nothing is written to
					// disk until Save is called below.
					IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut) wsh.CreateShortcut (sPath);
					// The shortcut points at the file of the assembly holding this code. Windows
					// passes the items chosen in Send To to that target as arguments.
					shortcut.TargetPath = Assembly.GetExecutingAssembly ().Location;
					shortcut.Description = "SendTo " + ml.ml_string ("SugarCRM", "SugarCRM");
					// The ",0" suffix selects the first icon resource inside that same assembly
					// file.
					shortcut.IconLocation = Assembly.GetExecutingAssembly ().Location + ",0";
					shortcut.Save ();
				}
				else if (!checkBoxSendTo.Checked && File.Exists (sPath))
				{
					// Removes the shortcut when the box is cleared and the file is still there. If
					// the delete fails, the catch block ticks the box again.
					File.Delete (sPath);
				}
			}
			catch (Exception ex)
			{
				// The check box is reset to what is on disk. The CheckedChanged this fires then
				// finds nothing to do.
				log.Error ("Error making a shortcut", ex);
				checkBoxSendTo.Checked = File.Exists (sPath);
			}
		}

		private void buttonOk_Click (object sender, System.EventArgs e)
		{
			// Closes the form. No settings are saved here, because the shortcut change has already
			// been written when the box was toggled.
			Close ();
		}

		private void buttonSugar_Click (object sender, System.EventArgs e)
		{
			log.Debug ("buttonSugar_Click");
			// This form is passed to the add-in's settings call. The debug lines before and after
			// show in the log whether the call returned. Exceptions from it are not caught in this
			// handler.
			AddInImpl.ShowConnectionSettings (this);
			log.Debug ("buttonSugar_Click: done");
		}
	}
}
