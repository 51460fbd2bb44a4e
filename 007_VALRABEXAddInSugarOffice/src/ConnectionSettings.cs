/*
 * Shows the SugarCRM connection settings held in ToolContext.CrmOptions in a dialog, lets the user
 * edit them, and reconnects with them. On load, the settings fields are copied into the controls.
 * Connect adds a scheme to the URLs, writes the controls back into the same settings object,
 * encrypts a changed password, closes any open session and calls AddInImpl.Connect. On success the
 * settings are saved to file and the dialog closes with OK. On failure the shared options are
 * replaced by a copy freshly loaded from storage. The two checkbox handlers switch the HTTP
 * authentication and proxy fields on or off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using static VALRABEX.AddIn.AddInUtils;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.B.Sugar;

namespace VALRABEX.AddIn.Sugar.Office
{
	public class ConnectionSettings : System.Windows.Forms.Form
	{
        // log4net log writer
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read from AddInImpl on every access, so the form keeps no context of its own.
        /// </summary>
        public ToolContext ToolContext
        {
            get
            {
                return AddInImpl.ToolContext;
            }
        }
        /// <summary>
        /// Uses an 'as' cast, so it yields null when the context's wrapper is not a SugarWrapper.
        /// </summary>
        public SugarWrapper SugarWrapper
        {
            get
            {
                return ToolContext.CrmWrapper as SugarWrapper;
            }
        }
		private System.Windows.Forms.TextBox textBoxURL;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.TextBox	textBoxPassword;
		private System.Windows.Forms.Button	buttonConnect;
		private System.Windows.Forms.Label	labelURL;
		private System.Windows.Forms.Label	labelUser;
		private System.Windows.Forms.Label	labelPassword;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buttonCleanHistory;
        private System.Windows.Forms.CheckBox checkBoxAuth;
        private System.Windows.Forms.Label labelHttpUser;
        private System.Windows.Forms.TextBox textBoxHttpUser;
        private System.Windows.Forms.Label labelHttpPassword;
        private System.Windows.Forms.TextBox textBoxHttpPassword;
        private System.Windows.Forms.Label labelActivationWhy;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonLicenseInfo;
        private System.Windows.Forms.CheckBox checkBoxWinmailDat;
        private System.Windows.Forms.GroupBox groupBoxHTTPAuth;
        private System.Windows.Forms.GroupBox groupBoxProxy;
        private System.Windows.Forms.CheckBox checkBoxProxy;
        private System.Windows.Forms.TextBox textBoxProxyURL;
        private System.Windows.Forms.Label labelProxyURL;
        private System.Windows.Forms.Label labelProxyPort;
        private System.Windows.Forms.NumericUpDown numericUpDownProxyPort;
        private System.Windows.Forms.Label labelProxyUser;
        private System.Windows.Forms.TextBox textBoxProxyUser;
        private System.Windows.Forms.Label labelProxyPassword;
        private System.Windows.Forms.TextBox textBoxProxyPassword;
        private System.Windows.Forms.CheckBox checkBoxLDAP;
        private System.Windows.Forms.TextBox textBoxLDAPAuthKey;
        private System.Windows.Forms.Label labelAuthKey;

		public ConnectionSettings()
		{
			AddInUtils.EnableVisualStyles(ToolContext);
            //
            // Required for Windows Form Designer support
            //
			InitializeComponent();
            // Runs after InitializeComponent, so the controls it may relabel already exist; the
            // key is the class name.
            Loc.Localize(this, this.GetType().Name);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionSettings));
            this.labelURL = new System.Windows.Forms.Label();
            this.textBoxURL = new System.Windows.Forms.TextBox();
            this.labelUser = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonCleanHistory = new System.Windows.Forms.Button();
            this.checkBoxAuth = new System.Windows.Forms.CheckBox();
            this.labelHttpUser = new System.Windows.Forms.Label();
            this.textBoxHttpUser = new System.Windows.Forms.TextBox();
            this.labelHttpPassword = new System.Windows.Forms.Label();
            this.textBoxHttpPassword = new System.Windows.Forms.TextBox();
            this.labelActivationWhy = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonLicenseInfo = new System.Windows.Forms.Button();
            this.checkBoxWinmailDat = new System.Windows.Forms.CheckBox();
            this.groupBoxHTTPAuth = new System.Windows.Forms.GroupBox();
            this.groupBoxProxy = new System.Windows.Forms.GroupBox();
            this.textBoxProxyPassword = new System.Windows.Forms.TextBox();
            this.labelProxyPassword = new System.Windows.Forms.Label();
            this.textBoxProxyUser = new System.Windows.Forms.TextBox();
            this.labelProxyUser = new System.Windows.Forms.Label();
            this.numericUpDownProxyPort = new System.Windows.Forms.NumericUpDown();
            this.labelProxyPort = new System.Windows.Forms.Label();
            this.labelProxyURL = new System.Windows.Forms.Label();
            this.textBoxProxyURL = new System.Windows.Forms.TextBox();
            this.checkBoxProxy = new System.Windows.Forms.CheckBox();
            this.checkBoxLDAP = new System.Windows.Forms.CheckBox();
            this.textBoxLDAPAuthKey = new System.Windows.Forms.TextBox();
            this.labelAuthKey = new System.Windows.Forms.Label();
            this.groupBoxHTTPAuth.SuspendLayout();
            this.groupBoxProxy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownProxyPort)).BeginInit();
            this.SuspendLayout();
            // 
            // labelURL
            // 
            this.labelURL.BackColor = System.Drawing.Color.Transparent;
            this.labelURL.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelURL.Location = new System.Drawing.Point(8, 8);
            this.labelURL.Name = "labelURL";
            this.labelURL.Size = new System.Drawing.Size(96, 20);
            this.labelURL.TabIndex = 0;
            this.labelURL.Text = "SugarCRM URL:";
            this.labelURL.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxURL
            // 
            this.textBoxURL.Location = new System.Drawing.Point(112, 8);
            this.textBoxURL.Name = "textBoxURL";
            this.textBoxURL.Size = new System.Drawing.Size(312, 20);
            this.textBoxURL.TabIndex = 1;
            // 
            // labelUser
            // 
            this.labelUser.BackColor = System.Drawing.Color.Transparent;
            this.labelUser.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelUser.Location = new System.Drawing.Point(8, 38);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(96, 20);
            this.labelUser.TabIndex = 2;
            this.labelUser.Text = "User:";
            this.labelUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(112, 38);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(312, 20);
            this.textBoxUser.TabIndex = 2;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.textBoxPassword.Location = new System.Drawing.Point(112, 68);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(312, 20);
            this.textBoxPassword.TabIndex = 3;
            // 
            // labelPassword
            // 
            this.labelPassword.BackColor = System.Drawing.Color.Transparent;
            this.labelPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelPassword.Location = new System.Drawing.Point(8, 68);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(96, 20);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "Password:";
            this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonConnect
            // 
            this.buttonConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonConnect.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonConnect.Location = new System.Drawing.Point(336, 424);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(88, 23);
            this.buttonConnect.TabIndex = 14;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // buttonCleanHistory
            // 
            this.buttonCleanHistory.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCleanHistory.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCleanHistory.Location = new System.Drawing.Point(112, 424);
            this.buttonCleanHistory.Name = "buttonCleanHistory";
            this.buttonCleanHistory.Size = new System.Drawing.Size(208, 23);
            this.buttonCleanHistory.TabIndex = 15;
            this.buttonCleanHistory.Text = "Clean archived items history";
            this.buttonCleanHistory.Click += new System.EventHandler(this.buttonCleanHistory_Click);
            // 
            // checkBoxAuth
            // 
            this.checkBoxAuth.BackColor = System.Drawing.SystemColors.Control;
            this.checkBoxAuth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxAuth.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxAuth.Location = new System.Drawing.Point(8, -1);
            this.checkBoxAuth.Name = "checkBoxAuth";
            this.checkBoxAuth.Size = new System.Drawing.Size(192, 16);
            this.checkBoxAuth.TabIndex = 6;
            this.checkBoxAuth.Text = "HTTP Authentication";
            this.checkBoxAuth.UseVisualStyleBackColor = false;
            this.checkBoxAuth.CheckedChanged += new System.EventHandler(this.checkBoxAuth_CheckedChanged);
            // 
            // labelHttpUser
            // 
            this.labelHttpUser.BackColor = System.Drawing.Color.Transparent;
            this.labelHttpUser.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelHttpUser.Location = new System.Drawing.Point(8, 25);
            this.labelHttpUser.Name = "labelHttpUser";
            this.labelHttpUser.Size = new System.Drawing.Size(88, 20);
            this.labelHttpUser.TabIndex = 7;
            this.labelHttpUser.Text = "User:";
            this.labelHttpUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxHttpUser
            // 
            this.textBoxHttpUser.Enabled = false;
            this.textBoxHttpUser.Location = new System.Drawing.Point(104, 25);
            this.textBoxHttpUser.Name = "textBoxHttpUser";
            this.textBoxHttpUser.Size = new System.Drawing.Size(304, 20);
            this.textBoxHttpUser.TabIndex = 7;
            // 
            // labelHttpPassword
            // 
            this.labelHttpPassword.BackColor = System.Drawing.Color.Transparent;
            this.labelHttpPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelHttpPassword.Location = new System.Drawing.Point(8, 55);
            this.labelHttpPassword.Name = "labelHttpPassword";
            this.labelHttpPassword.Size = new System.Drawing.Size(88, 20);
            this.labelHttpPassword.TabIndex = 9;
            this.labelHttpPassword.Text = "Password:";
            this.labelHttpPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxHttpPassword
            // 
            this.textBoxHttpPassword.Enabled = false;
            this.textBoxHttpPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.textBoxHttpPassword.Location = new System.Drawing.Point(104, 55);
            this.textBoxHttpPassword.Name = "textBoxHttpPassword";
            this.textBoxHttpPassword.PasswordChar = '*';
            this.textBoxHttpPassword.Size = new System.Drawing.Size(304, 20);
            this.textBoxHttpPassword.TabIndex = 8;
            // 
            // labelActivationWhy
            // 
            this.labelActivationWhy.AutoSize = true;
            this.labelActivationWhy.BackColor = System.Drawing.Color.Transparent;
            this.labelActivationWhy.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelActivationWhy.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelActivationWhy.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelActivationWhy.Location = new System.Drawing.Point(8, 128);
            this.labelActivationWhy.Name = "labelActivationWhy";
            this.labelActivationWhy.Size = new System.Drawing.Size(242, 13);
            this.labelActivationWhy.TabIndex = 15;
            this.labelActivationWhy.Text = "Activation is required for features marked as \"Pro\"";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCancel.Location = new System.Drawing.Point(8, 424);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(88, 23);
            this.buttonCancel.TabIndex = 16;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonLicenseInfo
            // 
            this.buttonLicenseInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonLicenseInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonLicenseInfo.Location = new System.Drawing.Point(8, 152);
            this.buttonLicenseInfo.Name = "buttonLicenseInfo";
            this.buttonLicenseInfo.Size = new System.Drawing.Size(416, 23);
            this.buttonLicenseInfo.TabIndex = 5;
            this.buttonLicenseInfo.Text = "License and Activation Info...";
            this.buttonLicenseInfo.Click += new System.EventHandler(this.buttonLicenseInfo_Click);
            // 
            // checkBoxWinmailDat
            // 
            this.checkBoxWinmailDat.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxWinmailDat.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxWinmailDat.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxWinmailDat.Location = new System.Drawing.Point(8, 392);
            this.checkBoxWinmailDat.Name = "checkBoxWinmailDat";
            this.checkBoxWinmailDat.Size = new System.Drawing.Size(416, 24);
            this.checkBoxWinmailDat.TabIndex = 13;
            this.checkBoxWinmailDat.Text = "Avoid winmail.dat problem in Outlook";
            this.checkBoxWinmailDat.UseVisualStyleBackColor = false;
            // 
            // groupBoxHTTPAuth
            // 
            this.groupBoxHTTPAuth.Controls.Add(this.checkBoxAuth);
            this.groupBoxHTTPAuth.Controls.Add(this.textBoxHttpUser);
            this.groupBoxHTTPAuth.Controls.Add(this.labelHttpUser);
            this.groupBoxHTTPAuth.Controls.Add(this.textBoxHttpPassword);
            this.groupBoxHTTPAuth.Controls.Add(this.labelHttpPassword);
            this.groupBoxHTTPAuth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxHTTPAuth.Location = new System.Drawing.Point(8, 184);
            this.groupBoxHTTPAuth.Name = "groupBoxHTTPAuth";
            this.groupBoxHTTPAuth.Size = new System.Drawing.Size(416, 88);
            this.groupBoxHTTPAuth.TabIndex = 18;
            this.groupBoxHTTPAuth.TabStop = false;
            // 
            // groupBoxProxy
            // 
            this.groupBoxProxy.Controls.Add(this.textBoxProxyPassword);
            this.groupBoxProxy.Controls.Add(this.labelProxyPassword);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyUser);
            this.groupBoxProxy.Controls.Add(this.labelProxyUser);
            this.groupBoxProxy.Controls.Add(this.numericUpDownProxyPort);
            this.groupBoxProxy.Controls.Add(this.labelProxyPort);
            this.groupBoxProxy.Controls.Add(this.labelProxyURL);
            this.groupBoxProxy.Controls.Add(this.textBoxProxyURL);
            this.groupBoxProxy.Controls.Add(this.checkBoxProxy);
            this.groupBoxProxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxProxy.Location = new System.Drawing.Point(8, 288);
            this.groupBoxProxy.Name = "groupBoxProxy";
            this.groupBoxProxy.Size = new System.Drawing.Size(416, 96);
            this.groupBoxProxy.TabIndex = 19;
            this.groupBoxProxy.TabStop = false;
            // 
            // textBoxProxyPassword
            // 
            this.textBoxProxyPassword.Enabled = false;
            this.textBoxProxyPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.textBoxProxyPassword.Location = new System.Drawing.Point(306, 56);
            this.textBoxProxyPassword.Name = "textBoxProxyPassword";
            this.textBoxProxyPassword.PasswordChar = '*';
            this.textBoxProxyPassword.Size = new System.Drawing.Size(102, 20);
            this.textBoxProxyPassword.TabIndex = 13;
            // 
            // labelProxyPassword
            // 
            this.labelProxyPassword.BackColor = System.Drawing.Color.Transparent;
            this.labelProxyPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelProxyPassword.Location = new System.Drawing.Point(224, 56);
            this.labelProxyPassword.Name = "labelProxyPassword";
            this.labelProxyPassword.Size = new System.Drawing.Size(72, 20);
            this.labelProxyPassword.TabIndex = 8;
            this.labelProxyPassword.Text = "Password:";
            this.labelProxyPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxProxyUser
            // 
            this.textBoxProxyUser.Enabled = false;
            this.textBoxProxyUser.Location = new System.Drawing.Point(104, 56);
            this.textBoxProxyUser.Name = "textBoxProxyUser";
            this.textBoxProxyUser.Size = new System.Drawing.Size(100, 20);
            this.textBoxProxyUser.TabIndex = 12;
            // 
            // labelProxyUser
            // 
            this.labelProxyUser.BackColor = System.Drawing.Color.Transparent;
            this.labelProxyUser.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelProxyUser.Location = new System.Drawing.Point(8, 56);
            this.labelProxyUser.Name = "labelProxyUser";
            this.labelProxyUser.Size = new System.Drawing.Size(88, 20);
            this.labelProxyUser.TabIndex = 6;
            this.labelProxyUser.Text = "User:";
            this.labelProxyUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numericUpDownProxyPort
            // 
            this.numericUpDownProxyPort.Enabled = false;
            this.numericUpDownProxyPort.Location = new System.Drawing.Point(352, 24);
            this.numericUpDownProxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownProxyPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownProxyPort.Name = "numericUpDownProxyPort";
            this.numericUpDownProxyPort.Size = new System.Drawing.Size(56, 20);
            this.numericUpDownProxyPort.TabIndex = 11;
            this.numericUpDownProxyPort.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelProxyPort
            // 
            this.labelProxyPort.BackColor = System.Drawing.Color.Transparent;
            this.labelProxyPort.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelProxyPort.Location = new System.Drawing.Point(304, 24);
            this.labelProxyPort.Name = "labelProxyPort";
            this.labelProxyPort.Size = new System.Drawing.Size(40, 20);
            this.labelProxyPort.TabIndex = 4;
            this.labelProxyPort.Text = "Port:";
            this.labelProxyPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelProxyURL
            // 
            this.labelProxyURL.BackColor = System.Drawing.Color.Transparent;
            this.labelProxyURL.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelProxyURL.Location = new System.Drawing.Point(8, 24);
            this.labelProxyURL.Name = "labelProxyURL";
            this.labelProxyURL.Size = new System.Drawing.Size(88, 20);
            this.labelProxyURL.TabIndex = 3;
            this.labelProxyURL.Text = "URL:";
            this.labelProxyURL.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxProxyURL
            // 
            this.textBoxProxyURL.Enabled = false;
            this.textBoxProxyURL.Location = new System.Drawing.Point(104, 24);
            this.textBoxProxyURL.Name = "textBoxProxyURL";
            this.textBoxProxyURL.Size = new System.Drawing.Size(192, 20);
            this.textBoxProxyURL.TabIndex = 10;
            // 
            // checkBoxProxy
            // 
            this.checkBoxProxy.BackColor = System.Drawing.SystemColors.Control;
            this.checkBoxProxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkBoxProxy.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxProxy.Location = new System.Drawing.Point(8, -1);
            this.checkBoxProxy.Name = "checkBoxProxy";
            this.checkBoxProxy.Size = new System.Drawing.Size(192, 16);
            this.checkBoxProxy.TabIndex = 9;
            this.checkBoxProxy.Text = "Use HTTP Proxy";
            this.checkBoxProxy.UseVisualStyleBackColor = false;
            this.checkBoxProxy.CheckedChanged += new System.EventHandler(this.checkBoxProxy_CheckedChanged);
            // 
            // checkBoxLDAP
            // 
            this.checkBoxLDAP.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxLDAP.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxLDAP.Location = new System.Drawing.Point(8, 96);
            this.checkBoxLDAP.Name = "checkBoxLDAP";
            this.checkBoxLDAP.Size = new System.Drawing.Size(96, 20);
            this.checkBoxLDAP.TabIndex = 4;
            this.checkBoxLDAP.Text = "LDAP";
            this.checkBoxLDAP.UseVisualStyleBackColor = false;
            // 
            // textBoxLDAPAuthKey
            // 
            this.textBoxLDAPAuthKey.Location = new System.Drawing.Point(264, 96);
            this.textBoxLDAPAuthKey.Name = "textBoxLDAPAuthKey";
            this.textBoxLDAPAuthKey.Size = new System.Drawing.Size(160, 20);
            this.textBoxLDAPAuthKey.TabIndex = 4;
            // 
            // labelAuthKey
            // 
            this.labelAuthKey.BackColor = System.Drawing.Color.Transparent;
            this.labelAuthKey.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelAuthKey.Location = new System.Drawing.Point(112, 96);
            this.labelAuthKey.Name = "labelAuthKey";
            this.labelAuthKey.Size = new System.Drawing.Size(144, 20);
            this.labelAuthKey.TabIndex = 4;
            this.labelAuthKey.Text = "Authentication Key:";
            this.labelAuthKey.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ConnectionSettings
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(434, 458);
            this.Controls.Add(this.labelAuthKey);
            this.Controls.Add(this.textBoxLDAPAuthKey);
            this.Controls.Add(this.checkBoxLDAP);
            this.Controls.Add(this.groupBoxProxy);
            this.Controls.Add(this.groupBoxHTTPAuth);
            this.Controls.Add(this.checkBoxWinmailDat);
            this.Controls.Add(this.buttonLicenseInfo);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.textBoxURL);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelActivationWhy);
            this.Controls.Add(this.buttonCleanHistory);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.labelURL);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionSettings";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connection Settings";
            this.Load += new System.EventHandler(this.ConnectionSettings_Load);
            this.groupBoxHTTPAuth.ResumeLayout(false);
            this.groupBoxHTTPAuth.PerformLayout();
            this.groupBoxProxy.ResumeLayout(false);
            this.groupBoxProxy.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownProxyPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void ConnectionSettings_Load(object sender, System.EventArgs e)
		{
			// Assumes CrmOptions holds a SugarSettings; with any other type the cast yields null
			// and the first field access throws.
			SugarSettings settings = ToolContext.CrmOptions as SugarSettings;

            textBoxURL.Text = settings.address;
			textBoxUser.Text = settings.name;
			textBoxPassword.Text = settings.password;

            // User Authentication
            checkBoxLDAP.Checked = settings.useLDAP;
            textBoxLDAPAuthKey.Text = settings.LDAPAuthKey;

            // Advanced
			checkBoxWinmailDat.Checked = settings.winmailProtection;

			// HTTP Auth
            checkBoxAuth.Checked = settings.httpAuth;
            // The HTTP fields are filled even when unchecked; setting checkBoxAuth.Checked to true
            // above fires its handler, which enables them.
            textBoxHttpUser.Text = settings.httpUser;
            textBoxHttpPassword.Text = settings.httpPassword;
			
			// HTTP Proxy
            checkBoxProxy.Checked = settings.httpProxy;
            textBoxProxyURL.Text = settings.httpProxyServer;
            // The stored port must lie in the control's 1..65535 range, because
            // NumericUpDown.Value throws for anything outside it.
            numericUpDownProxyPort.Value = settings.httpProxyPort;
            textBoxProxyUser.Text = settings.httpProxyUser;
            textBoxProxyPassword.Text = settings.httpProxyPassword;

            // Widths are set last, once the possibly localized text is in place.
            SetCheckBoxWidth(checkBoxAuth);
            SetCheckBoxWidth(checkBoxProxy);
            SetCheckBoxWidth(checkBoxWinmailDat);


		}

        /// <summary>
        /// Fits a checkbox to its text by adding the control height to the measured width. ToSize
        /// truncates, so text 150.4 px wide at height 16 gives 150 + 16 = 166.
        /// </summary>
        private void SetCheckBoxWidth(CheckBox chb)
        {
            SizeF size;
            using (Graphics g = chb.CreateGraphics())
                size = g.MeasureString(chb.Text, chb.Font);
            chb.Width = size.ToSize().Width + chb.Height;
        }
		private void buttonConnect_Click(object sender, System.EventArgs e)
		{
			// save settings

			SugarSettings settings = ToolContext.CrmOptions as SugarSettings;

			string address = textBoxURL.Text;
			if( address.IndexOf("http://") == -1 && address.IndexOf("https://") == -1)
			{   // can be missing protocol
				address =  "http://" + address;
			}
			if( address[address.Length-1] != '/' )
			{	// add a '/' if the path is not has a '/'
				address = address + '/';
			}
			textBoxURL.Text = address;
			settings.address = address;
			settings.name = textBoxUser.Text;

			settings.httpAuth = checkBoxAuth.Checked;
			settings.httpUser = textBoxHttpUser.Text;
			settings.httpPassword = textBoxHttpPassword.Text;

			string proxyurl = textBoxProxyURL.Text;
			if( proxyurl.IndexOf("http://") != 0 && proxyurl.IndexOf("https://") != 0 )
			{   // can be missing protocol
				proxyurl =  "http://" + proxyurl;
				textBoxProxyURL.Text = proxyurl;
			}
			settings.httpProxy = checkBoxProxy.Checked;
			// Read back from the text box, which already holds the prefixed value.
			settings.httpProxyServer = textBoxProxyURL.Text;
			// The cast loses nothing, since the control only allows whole numbers from 1 to 65535.
			settings.httpProxyPort = (int) numericUpDownProxyPort.Value;
			settings.httpProxyUser = textBoxProxyUser.Text;
			settings.httpProxyPassword = textBoxProxyPassword.Text;

			settings.winmailProtection = checkBoxWinmailDat.Checked;

            // save LDAP settings
            bool useLDAPChanged = checkBoxLDAP.Checked != settings.useLDAP;
            settings.useLDAP = checkBoxLDAP.Checked;

            // if password is not saved in encrypted form, password and auth keys will be encrypted when SetPassword is called on settings.CryptPassword
            
            // if LDAP Auth key has changed:
            // In uneusal situation, where LDAP Authentication key was changed and initial password is the same,
            //  ask the user to enter password only in that case (other situations will be handles as well)
            if (textBoxPassword.Text == settings.password)
                if (textBoxLDAPAuthKey.Text != settings.LDAPAuthKey || useLDAPChanged)
                    MessageBox.Show("Please, retype the 'password' then changing LDAP Authentication Key");
            // everithing else will be encrypted with (SetPassword()
            settings.LDAPAuthKey = textBoxLDAPAuthKey.Text;
            // Call Encrypt password only if it was modified
            if (textBoxPassword.Text != settings.password)
            {
                settings.SetPassword(textBoxPassword.Text); // this calls CryptPassword internally
                textBoxPassword.Text = settings.password; // to make .Dirty not set to true
            }
			// disconnect first - we need logout with postInvoke
			if( SugarWrapper.IsConnected() )
			{
				SugarWrapper.Disconnect();
			}
			
			// Its result alone decides between saving to file and reverting.
			bool connected = AddInImpl.Connect( this, false );

			if( connected == false )
			{   // revert on error
				// Both option slots now point at one freshly loaded object, so the edits made
				// above remain only in the discarded one.
				ToolContext.AddInOptions = ToolContext.CrmOptions = LoadSettings();
			}
			else
			{
				// save to file
				settings.Save();

                // Setting DialogResult ends a modal dialog by itself; Close also covers the
                // modeless case.
                DialogResult = DialogResult.OK;
                Close();
			}
		}

		/// <summary>
		/// Each call builds a new SugarSettings and fills it through Load; the form's current
		/// settings are left untouched.
		/// </summary>
		public SugarSettings LoadSettings()
		{
			SugarSettings newSettings = new SugarSettings();
			newSettings.Load();
			return newSettings;
		}

		private void buttonCleanHistory_Click(object sender, System.EventArgs e)
		{
			SugarSettings settings = ToolContext.CrmOptions as SugarSettings;

			// Clears the history and saves at once, whether or not Connect or Cancel follows.
			settings.lastSugarItems.Clear();
			settings.Save();
		}

        private void checkBoxAuth_CheckedChanged(object sender, System.EventArgs e)
        {
            // Keeps the HTTP credential boxes usable only while authentication is checked.
            if (checkBoxAuth.Checked)
            {
                textBoxHttpUser.Enabled = true;
                textBoxHttpPassword.Enabled = true;
            }
            else
            {
                textBoxHttpUser.Enabled = false;
                textBoxHttpPassword.Enabled = false;
            }
        }

        private void linkLabelActivation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            AddInUtils.RequestLicense(textBoxURL.Text, textBoxUser.Text);
        }

        /// <summary>
        /// Writes nothing from the controls back into the settings; the button's DialogResult is
        /// Cancel.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void buttonLicenseInfo_Click(object sender, System.EventArgs e)
        {
            // Passes the URL and user as currently typed, not the saved ones; the dialog is
            // disposed once it closes.
            using (LicenseInfo info = new LicenseInfo(ToolContext, this.textBoxURL.Text, this.textBoxUser.Text))
                info.ShowDialog(this);
        }

        private void checkBoxProxy_CheckedChanged(object sender, System.EventArgs e)
        {
            // The four proxy inputs follow the checkbox together.
            textBoxProxyURL.Enabled = this.checkBoxProxy.Checked;
            textBoxProxyUser.Enabled = this.checkBoxProxy.Checked;
            textBoxProxyPassword.Enabled = this.checkBoxProxy.Checked;
            numericUpDownProxyPort.Enabled = this.checkBoxProxy.Checked;
        }

	}
    //===============================================================================
    public delegate void XEventHandler(object sender, XEventArgs e);
}
