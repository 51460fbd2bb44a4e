/*
 * Shows a licence status dialog. The constructor looks up the days left for the given CRM address
 * and login and writes the server, the user and a status line into the state label. A negative
 * count shows no licence, int.MaxValue shows a plain valid licence, and any other count shows an
 * expiry. The trial button requests a licence for the stored address and login, and the purchase
 * button sends the tool context with the typed details.
 */
using System;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.License;

namespace VALRABEX.AddIn
{
    /// <summary>
    /// Shows why a licence is needed and the state of the licence for the CRM address and user.
    /// Request Trial sends the trial request; Purchase sends the PRO request for the context's
    /// CRM user with the details typed in the box.
    /// </summary>
    public class LicenseInfo : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label labelState;
        private System.Windows.Forms.Button buttonRequestTrial;
        private System.Windows.Forms.Label labelDetails;
        private System.Windows.Forms.TextBox textBoxDetails;
        private System.Windows.Forms.Button buttonPurchase;
        private System.Windows.Forms.Button buttonClose;
        /// <summary>
        /// Kept for the purchase request, which takes the context rather than url and login.
        /// </summary>
        private ToolContext tc;
        private string url;
        private string login;

        /// <summary>
        /// Raised by a licensed feature: shows its message for the connected CRM user.
        /// </summary>
        public LicenseInfo(ToolContext tc, string message) : this(tc, tc.Url, tc.Login)
        {
            // Set after the chained constructor has built and filled the rest of the form.
            labelMessage.Text = message;
        }

        /// <summary>
        /// From the connection settings: url and login are what the user typed there.
        /// </summary>
        public LicenseInfo(ToolContext tc, string url, string login)
        {
            InitializeComponent();
            Loc.Localize(this, this.GetType().Name);
            this.tc = tc;
            this.url = url;
            this.login = login;
            // The licences GMLicenseManager.SharedInstance has loaded; a negative value means no
            // valid licence for this server and user.
            int days = GMLicenseManager.GetDaysToExpire(url, login, url, login);
            // For example, 30 days gives the expiry line with 30, int.MaxValue gives the plain
            // valid line, and -1 gives the missing-licence line.
            labelState.Text = ml.ml_string("LicenseServer", "Server: ") + url + "\n" + ml.ml_string("LicenseUser", "User: ") + login + "\n" + (days < 0
                ? ml.ml_string("LicenseMissing", "No valid licence: free features only") : days == int.MaxValue
                ? ml.ml_string("LicenseValid", "Licence valid") : ml.ml_string("LicenseExpires", "Licence valid, expires in ") + days + ml.ml_string("LicenseDays", " days"));
        }

        private void buttonRequestTrial_Click(object sender, EventArgs e)
        {
            AddInUtils.RequestLicense(url, login);
        }

        private void buttonPurchase_Click(object sender, EventArgs e)
        {
            AddInUtils.PurchaseLicense(tc, textBoxDetails.Text);
        }

        private void InitializeComponent()
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.labelState = new System.Windows.Forms.Label();
            this.buttonRequestTrial = new System.Windows.Forms.Button();
            this.labelDetails = new System.Windows.Forms.Label();
            this.textBoxDetails = new System.Windows.Forms.TextBox();
            this.buttonPurchase = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(8, 8);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(416, 64);
            this.labelMessage.TabIndex = 0;
            // 
            // labelState
            // 
            this.labelState.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelState.Location = new System.Drawing.Point(8, 76);
            this.labelState.Name = "labelState";
            this.labelState.Size = new System.Drawing.Size(416, 52);
            this.labelState.TabIndex = 1;
            // 
            // buttonRequestTrial
            // 
            this.buttonRequestTrial.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRequestTrial.Location = new System.Drawing.Point(8, 136);
            this.buttonRequestTrial.Name = "buttonRequestTrial";
            this.buttonRequestTrial.Size = new System.Drawing.Size(416, 23);
            this.buttonRequestTrial.TabIndex = 2;
            this.buttonRequestTrial.Text = "Request Trial License...";
            this.buttonRequestTrial.Click += new System.EventHandler(this.buttonRequestTrial_Click);
            // 
            // labelDetails
            // 
            this.labelDetails.Location = new System.Drawing.Point(8, 168);
            this.labelDetails.Name = "labelDetails";
            this.labelDetails.Size = new System.Drawing.Size(416, 16);
            this.labelDetails.TabIndex = 3;
            this.labelDetails.Text = "Purchase details (company, contact, number of users):";
            // 
            // textBoxDetails
            // 
            this.textBoxDetails.Location = new System.Drawing.Point(8, 188);
            this.textBoxDetails.Multiline = true;
            this.textBoxDetails.Name = "textBoxDetails";
            this.textBoxDetails.Size = new System.Drawing.Size(416, 64);
            this.textBoxDetails.TabIndex = 4;
            // 
            // buttonPurchase
            // 
            this.buttonPurchase.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonPurchase.Location = new System.Drawing.Point(8, 260);
            this.buttonPurchase.Name = "buttonPurchase";
            this.buttonPurchase.Size = new System.Drawing.Size(312, 23);
            this.buttonPurchase.TabIndex = 5;
            this.buttonPurchase.Text = "Purchase PRO License...";
            this.buttonPurchase.Click += new System.EventHandler(this.buttonPurchase_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClose.Location = new System.Drawing.Point(332, 260);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(92, 23);
            this.buttonClose.TabIndex = 6;
            this.buttonClose.Text = "Close";
            // 
            // LicenseInfo
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(432, 291);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.labelState);
            this.Controls.Add(this.buttonRequestTrial);
            this.Controls.Add(this.labelDetails);
            this.Controls.Add(this.textBoxDetails);
            this.Controls.Add(this.buttonPurchase);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "License and Activation Info";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
