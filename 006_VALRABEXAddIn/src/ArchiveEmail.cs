/*
 * A dialog that lets the user pick CRM items to archive one or more mail items to, or create new
 * CRM items from a single email. The constructor picks a mode from the mail count. With one email
 * it sets the title, enables attachment and body editing, and starts a background thread that
 * looks up contacts for the sender and recipient addresses. With several emails it removes the
 * create tab. On Load the dialog connects to the add-in, adds optional email property fields and
 * fits itself to the screen. After it closes, the caller reads the merged selection, the
 * attachment flag, the edited subject and body, and the email property item; Dispose stops and
 * joins the lookup thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using log4net;
using VALRABEX.Common.Model;
using VALRABEX.Common.Locale;
using VALRABEX.Common.License;

namespace VALRABEX.AddIn
{
    public class ArchiveEmail : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Emails being archived; their count picks single or multi mode, and single-email features
        /// read only mails[0].
        /// </summary>
        private VALRABEX.Common.Model.MailItemInfoList mails ;
        private System.Windows.Forms.TabControl 		tabControl;
        private System.Windows.Forms.TabPage 			tabPageArchiveToExisting;
        private System.Windows.Forms.TabPage 			tabPageCreateNew;
        public CrmItemSelector sugarItemSelector;
        private System.Windows.Forms.Label labelAttachmentsOnly;
        private System.Windows.Forms.Label labelWithAttachments;
        private System.Windows.Forms.Button archiveAttachmentsBtn;
        private System.Windows.Forms.Label   labelChooseItem;
        private System.Windows.Forms.Button cancel;
        private System.Windows.Forms.Button archive;
        private System.Windows.Forms.Panel panelBottom;
        private System.Windows.Forms.CheckBox checkBoxArchiveToNew;
        private System.Windows.Forms.Button buttonCancelCreate;
        private System.Windows.Forms.Button buttonCreate;
        private CrmCreateItemsByEmail sugarCreateItemsByEmail;
        private System.Windows.Forms.Button buttonEditBody;
        private System.Windows.Forms.Panel panelEmailProperties;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        private System.Windows.Forms.Panel panelBottomLine;
        /// <summary>
        /// True only when the single email has attachments; together with a one-item selection it
        /// enables the attachments button.
        /// </summary>
        private bool hasAttachments = false;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.CheckBox checkBoxWithAttachments;
        /// <summary>
        /// Background contact lookup; stays null in multi-email mode because it is started only for
        /// a single email.
        /// </summary>
        private System.Threading.Thread _autoContactAdder = null;
        /// <summary>
        /// Set by Dispose; AddAutoContacts reads it only when deciding whether to retry.
        /// </summary>
        private bool _autoContactsStop = false;
        /// <summary>
        /// Captured on the UI thread before the lookup thread starts, so the thread does not read
        /// the mail item itself.
        /// </summary>
        private List<String> _autoContactEmailAddresses = null;

        static log4net.ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public VALRABEX.Common.ToolContext ToolContext
        {
            get { return AddInUtils.AddInImpl.ToolContext; }
        }

        /// <summary>
        /// Null until Create is clicked, then an empty array, or the created items if "archive to
        /// new" is checked; getSelectedInfo appends them.
        /// </summary>
        private CrmItemInfo[] createdInfo;
        /// <summary>
        /// Stays null unless an "Emails" tab configuration exists; archive_Click validates its
        /// required fields.
        /// </summary>
        private CrmItem emailPropsItem;
        /// <summary>
        /// Set on the first entry to the create tab so sugarCreateItemsByEmail.Init runs only once.
        /// </summary>
        private bool initialized = false;

        ArrayList treeProjects = new ArrayList();

        /// <summary>
        /// Null until the edit-body dialog is first opened, which seeds it from the mail's Subject.
        /// </summary>
        private string emailSubject ;
        private string emailBody;
        /// <summary>
        /// One editor instance is reused across clicks.
        /// </summary>
        private EditEmail editEmailDialog = new EditEmail();

        /// <summary>
        /// Builds and localizes the controls without a mail list, so mails stays null.
        /// </summary>
        private ArchiveEmail()
        {
            components = null;

            InitializeComponent();

            Loc.Localize(this, GetType().Name);
        }

        /// <summary>
        /// Shows license expiry in the status bar. More than 30 days hides the bar. From 0 to 30
        /// shows the count, for example 12 gives "Expires in 12 days". A negative value shows "Free
        /// features only".
        /// </summary>
        private void InitLicenseStatus()
        {
            int days = GMLicenseManager.GetDaysToExpire(ToolContext.Url, ToolContext.Login, ToolContext.Url,ToolContext.Login);
            if (days > 30)
            {
                if (statusBar.Visible)
                {
                    statusBar.Visible = false;
                }
                return;
            }
            // A missing status bar is created bold and docked at the bottom before its text is
            // set.
            if (statusBar == null)
            {
                statusBar = new System.Windows.Forms.StatusBar();
                statusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
                System.Drawing.Font boldFont = new Font(statusBar.Font, FontStyle.Bold);
                statusBar.Font = boldFont;

                this.Controls.Add(statusBar);
            }
            if (days >= 0)
            {
                statusBar.Text = "Expires in " + days + " days";
            }
            else
            {
                statusBar.Text = "Free features only";
            }

        }

        /// <summary>
        /// ignoreAttachments uses the same convention as IgnoreAttachments: any non-empty value
        /// unchecks "with attachments". Exceptions are logged and swallowed, so the dialog can
        /// still open partly set up.
        /// </summary>
        public ArchiveEmail(VALRABEX.Common.Model.MailItemInfoList mails, string ignoreAttachments)
        {
            try
            {
                log.Debug("Projects: dialog started for " + mails.Count + " emails");
                this.mails = mails;
                
                InitializeComponent();
                
                Loc.Localize(this, GetType().Name);
                InitLicenseStatus();



                if (mails.Count == 1)
                {
                    log.Debug("Single email. ReceivedByEntryID:" + mails[0]["ReceivedByEntryID"]);
                    // Direction is judged only by the length of ReceivedByEntryID as a string: any
                    // length other than 2, including 0 for a null value, gives the incoming label.
                    string msgDirection = (String.Concat(mails[0]["ReceivedByEntryID"]).Length != 2 ? VALRABEX.Common.Locale.ml.ml_string(64, " (Incoming)") : VALRABEX.Common.Locale.ml.ml_string(65, " (Outcoming)"));
                    Text = VALRABEX.Common.Locale.ml.ml_string(66, "Archiving E-Mail: ") + mails[0]["Subject"] + msgDirection;

                    if (mails[0].Attachments.Count > 0)
                    {
                        hasAttachments = true;
                        checkBoxWithAttachments.Enabled = true;
                    }
                    buttonEditBody.Enabled = true;

                    log.Debug("Projects: adding auto contacts via a thread");

                    _autoContactEmailAddresses = mails[0].SenderAndRecepientEmailAddresses;

                    // The lookup runs off the UI thread; AddAutoContacts() delegates to the
                    // retrying overload.
                    _autoContactAdder = new System.Threading.Thread(new System.Threading.ThreadStart(AddAutoContacts));
                    _autoContactAdder.Start();
                }
                else if (mails.Count > 1)
                {
                    Text = VALRABEX.Common.Locale.ml.ml_string(67, "Archiving ")	+ mails.Count + VALRABEX.Common.Locale.ml.ml_string(68, " emails");
                    // Creating items reads only mails[0], so the create tab is removed when there
                    // are several emails.
                    tabControl.TabPages.Remove(tabPageCreateNew);
                    buttonEditBody.Enabled = false;
                    checkBoxWithAttachments.Enabled = true;
                }

                // A null argument counts as empty and leaves the checkbox at its designer default
                // of checked.
                if ((ignoreAttachments ?? "").Length > 0)
                    checkBoxWithAttachments.Checked = false;
            }
            catch (Exception f)
            {
                log.Debug("Problems during Archive Dialog Initialization:", f);
            }
        }
 
        /// <summary>
        /// The lookup thread is stopped and joined before components are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_autoContactAdder != null)
            {
                log.Debug("Disposing autocontacts");
                _autoContactsStop = true;
                if (_autoContactAdder.IsAlive)
                {
                    // Join blocks until the lookup returns. The stop flag prevents only a retry
                    // that the catch block has not yet chosen.
                    _autoContactAdder.Join();
                }
                log.Debug("Disposing autocontacts done");
            }
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            log.Debug("Dispose done");
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ArchiveEmail));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageArchiveToExisting = new System.Windows.Forms.TabPage();
            this.panelEmailProperties = new System.Windows.Forms.Panel();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.checkBoxWithAttachments = new System.Windows.Forms.CheckBox();
            this.buttonEditBody = new System.Windows.Forms.Button();
            this.sugarItemSelector = new VALRABEX.AddIn.CrmItemSelector();
            this.labelAttachmentsOnly = new System.Windows.Forms.Label();
            this.labelWithAttachments = new System.Windows.Forms.Label();
            this.archiveAttachmentsBtn = new System.Windows.Forms.Button();
            this.labelChooseItem = new System.Windows.Forms.Label();
            this.cancel = new System.Windows.Forms.Button();
            this.archive = new System.Windows.Forms.Button();
            this.panelBottomLine = new System.Windows.Forms.Panel();
            this.tabPageCreateNew = new System.Windows.Forms.TabPage();
            this.panelBottom = new System.Windows.Forms.Panel();
            this.buttonCancelCreate = new System.Windows.Forms.Button();
            this.buttonCreate = new System.Windows.Forms.Button();
            this.checkBoxArchiveToNew = new System.Windows.Forms.CheckBox();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.sugarCreateItemsByEmail = new VALRABEX.AddIn.CrmCreateItemsByEmail();
            this.tabControl.SuspendLayout();
            this.tabPageArchiveToExisting.SuspendLayout();
            this.panelEmailProperties.SuspendLayout();
            this.tabPageCreateNew.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageArchiveToExisting);
            this.tabControl.Controls.Add(this.tabPageCreateNew);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.ItemSize = new System.Drawing.Size(122, 18);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(509, 662);
            this.tabControl.TabIndex = 13;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPageArchiveToExisting
            // 
            this.tabPageArchiveToExisting.Controls.Add(this.panelEmailProperties);
            this.tabPageArchiveToExisting.Controls.Add(this.checkBoxWithAttachments);
            this.tabPageArchiveToExisting.Controls.Add(this.buttonEditBody);
            this.tabPageArchiveToExisting.Controls.Add(this.sugarItemSelector);
            this.tabPageArchiveToExisting.Controls.Add(this.labelAttachmentsOnly);
            this.tabPageArchiveToExisting.Controls.Add(this.labelWithAttachments);
            this.tabPageArchiveToExisting.Controls.Add(this.archiveAttachmentsBtn);
            this.tabPageArchiveToExisting.Controls.Add(this.labelChooseItem);
            this.tabPageArchiveToExisting.Controls.Add(this.cancel);
            this.tabPageArchiveToExisting.Controls.Add(this.archive);
            this.tabPageArchiveToExisting.Controls.Add(this.panelBottomLine);
            this.tabPageArchiveToExisting.Location = new System.Drawing.Point(4, 22);
            this.tabPageArchiveToExisting.Name = "tabPageArchiveToExisting";
            this.tabPageArchiveToExisting.Size = new System.Drawing.Size(501, 636);
            this.tabPageArchiveToExisting.TabIndex = 0;
            this.tabPageArchiveToExisting.Text = "Archive to Existing Item";
            // 
            // panelEmailProperties
            // 
            this.panelEmailProperties.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelEmailProperties.Controls.Add(this.propertyGrid);
            this.panelEmailProperties.Location = new System.Drawing.Point(0, 496);
            this.panelEmailProperties.Name = "panelEmailProperties";
            this.panelEmailProperties.Size = new System.Drawing.Size(496, 52);
            this.panelEmailProperties.TabIndex = 21;
            this.panelEmailProperties.Visible = false;
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.HelpVisible = false;
            this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.propertyGrid.Size = new System.Drawing.Size(496, 52);
            this.propertyGrid.TabIndex = 0;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // checkBoxWithAttachments
            // 
            this.checkBoxWithAttachments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxWithAttachments.AutoSize = true;
            this.checkBoxWithAttachments.Checked = true;
            this.checkBoxWithAttachments.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxWithAttachments.Enabled = false;
            this.checkBoxWithAttachments.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxWithAttachments.Location = new System.Drawing.Point(323, 523);
            this.checkBoxWithAttachments.Name = "checkBoxWithAttachments";
            this.checkBoxWithAttachments.Size = new System.Drawing.Size(15, 14);
            this.checkBoxWithAttachments.TabIndex = 12;
            this.checkBoxWithAttachments.UseVisualStyleBackColor = true;
            // 
            // buttonEditBody
            // 
            this.buttonEditBody.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonEditBody.Image = ((System.Drawing.Image)(resources.GetObject("buttonEditBody.Image")));
            this.buttonEditBody.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonEditBody.Location = new System.Drawing.Point(16, 590);
            this.buttonEditBody.Name = "buttonEditBody";
            this.buttonEditBody.Size = new System.Drawing.Size(24, 23);
            this.buttonEditBody.TabIndex = 20;
            this.buttonEditBody.Click += new System.EventHandler(this.buttonEditBody_Click);
            // 
            // sugarItemSelector
            // 
            this.sugarItemSelector.AllowContactsOnly = false;
            this.sugarItemSelector.AllowDocuments = false;
            this.sugarItemSelector.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sugarItemSelector.Location = new System.Drawing.Point(0, 32);
            this.sugarItemSelector.Name = "sugarItemSelector";
            this.sugarItemSelector.SingleSelection = false;
            this.sugarItemSelector.Size = new System.Drawing.Size(501, 466);
            this.sugarItemSelector.TabIndex = 19;
            this.sugarItemSelector.SelectionChanged += new VALRABEX.AddIn.CrmItemSelector.SelectionChangedEvent(this.sugarItemSelector_SelectionChanged);
            // 
            // labelAttachmentsOnly
            // 
            this.labelAttachmentsOnly.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelAttachmentsOnly.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelAttachmentsOnly.Location = new System.Drawing.Point(8, 550);
            this.labelAttachmentsOnly.Name = "labelAttachmentsOnly";
            this.labelAttachmentsOnly.Size = new System.Drawing.Size(328, 27);
            this.labelAttachmentsOnly.TabIndex = 18;
            this.labelAttachmentsOnly.Text = "Archive attached files only:";
            this.labelAttachmentsOnly.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelWithAttachments
            // 
            this.labelWithAttachments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelWithAttachments.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelWithAttachments.Location = new System.Drawing.Point(8, 518);
            this.labelWithAttachments.Name = "labelWithAttachments";
            this.labelWithAttachments.Size = new System.Drawing.Size(309, 30);
            this.labelWithAttachments.TabIndex = 17;
            this.labelWithAttachments.Text = "Archive E-Mail message(s) with attachments:";
            this.labelWithAttachments.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // archiveAttachmentsBtn
            // 
            this.archiveAttachmentsBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.archiveAttachmentsBtn.Enabled = false;
            this.archiveAttachmentsBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.archiveAttachmentsBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.archiveAttachmentsBtn.Location = new System.Drawing.Point(344, 550);
            this.archiveAttachmentsBtn.Name = "archiveAttachmentsBtn";
            this.archiveAttachmentsBtn.Size = new System.Drawing.Size(152, 23);
            this.archiveAttachmentsBtn.TabIndex = 16;
            this.archiveAttachmentsBtn.Text = "Archive attachments...";
            this.archiveAttachmentsBtn.Click += new System.EventHandler(this.archiveAttachmentsBtn_Click);
            // 
            // labelChooseItem
            // 
            this.labelChooseItem.AutoSize = true;
            this.labelChooseItem.BackColor = System.Drawing.Color.Transparent;
            this.labelChooseItem.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelChooseItem.Location = new System.Drawing.Point(0, 8);
            this.labelChooseItem.Name = "labelChooseItem";
            this.labelChooseItem.Size = new System.Drawing.Size(212, 13);
            this.labelChooseItem.TabIndex = 15;
            this.labelChooseItem.Text = "Choose SugarCRM object to archive E-Mail";
            // 
            // cancel
            // 
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cancel.Location = new System.Drawing.Point(344, 590);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(152, 23);
            this.cancel.TabIndex = 14;
            this.cancel.Text = "Cancel";
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // archive
            // 
            this.archive.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.archive.Enabled = false;
            this.archive.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.archive.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.archive.Location = new System.Drawing.Point(344, 518);
            this.archive.Name = "archive";
            this.archive.Size = new System.Drawing.Size(152, 23);
            this.archive.TabIndex = 13;
            this.archive.Text = "Archive E-Mail";
            this.archive.Click += new System.EventHandler(this.archive_Click);
            // 
            // panelBottomLine
            // 
            this.panelBottomLine.Location = new System.Drawing.Point(149, 607);
            this.panelBottomLine.Name = "panelBottomLine";
            this.panelBottomLine.Size = new System.Drawing.Size(200, 8);
            this.panelBottomLine.TabIndex = 22;
            // 
            // tabPageCreateNew
            // 
            this.tabPageCreateNew.Controls.Add(this.sugarCreateItemsByEmail);
            this.tabPageCreateNew.Controls.Add(this.panelBottom);
            this.tabPageCreateNew.Location = new System.Drawing.Point(4, 22);
            this.tabPageCreateNew.Name = "tabPageCreateNew";
            this.tabPageCreateNew.Size = new System.Drawing.Size(501, 636);
            this.tabPageCreateNew.TabIndex = 1;
            this.tabPageCreateNew.Text = "Create Contact/Account/Opportunity/Lead/Case";
            this.tabPageCreateNew.Enter += new System.EventHandler(this.tabPageCreateNew_Enter);
            // 
            // panelBottom
            // 
            this.panelBottom.AutoScroll = true;
            this.panelBottom.Controls.Add(this.buttonCancelCreate);
            this.panelBottom.Controls.Add(this.buttonCreate);
            this.panelBottom.Controls.Add(this.checkBoxArchiveToNew);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 558);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(501, 78);
            this.panelBottom.TabIndex = 1;
            // 
            // buttonCancelCreate
            // 
            this.buttonCancelCreate.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancelCreate.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancelCreate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCancelCreate.Location = new System.Drawing.Point(248, 31);
            this.buttonCancelCreate.Name = "buttonCancelCreate";
            this.buttonCancelCreate.Size = new System.Drawing.Size(180, 23);
            this.buttonCancelCreate.TabIndex = 2;
            this.buttonCancelCreate.Text = "Cancel";
            this.buttonCancelCreate.Click += new System.EventHandler(this.buttonCancelCreate_Click);
            // 
            // buttonCreate
            // 
            this.buttonCreate.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonCreate.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCreate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCreate.Location = new System.Drawing.Point(64, 31);
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Size = new System.Drawing.Size(180, 23);
            this.buttonCreate.TabIndex = 1;
            this.buttonCreate.Text = "Create";
            this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
            // 
            // checkBoxArchiveToNew
            // 
            this.checkBoxArchiveToNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxArchiveToNew.Checked = true;
            this.checkBoxArchiveToNew.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxArchiveToNew.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBoxArchiveToNew.Location = new System.Drawing.Point(0, 3);
            this.checkBoxArchiveToNew.Name = "checkBoxArchiveToNew";
            this.checkBoxArchiveToNew.Size = new System.Drawing.Size(496, 24);
            this.checkBoxArchiveToNew.TabIndex = 0;
            this.checkBoxArchiveToNew.Text = "Archive E-mail to Newly Created Items";
            // 
            // statusBar
            // 
            this.statusBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.statusBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.statusBar.Location = new System.Drawing.Point(0, 638);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(509, 24);
            this.statusBar.SizingGrip = false;
            this.statusBar.TabIndex = 14;
            // 
            // sugarCreateItemsByEmail
            // 
            this.sugarCreateItemsByEmail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sugarCreateItemsByEmail.Location = new System.Drawing.Point(0, 0);
            this.sugarCreateItemsByEmail.Name = "sugarCreateItemsByEmail";
            this.sugarCreateItemsByEmail.Size = new System.Drawing.Size(501, 558);
            this.sugarCreateItemsByEmail.TabIndex = 2;
            // 
            // ArchiveEmail
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(509, 662);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.tabControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(520, 700);
            this.Name = "ArchiveEmail";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Archive E-Mail(s) to SugarCRM";
            this.Load += new System.EventHandler(this.ArchiveEmail_Load);
            this.tabControl.ResumeLayout(false);
            this.tabPageArchiveToExisting.ResumeLayout(false);
            this.tabPageArchiveToExisting.PerformLayout();
            this.panelEmailProperties.ResumeLayout(false);
            this.tabPageCreateNew.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        //auto contact section
        private void AddAutoContact(string email)
        {

            // Runs on the lookup thread. It searches Contacts by address, fetches each matching id
            // and queues it in the selector's auto items; an id that returns no item is logged and
            // skipped.
            log.Debug("Looking for contact: " + email);
            System.Collections.Generic.List<String> contactsIds = ToolContext.CrmWrapper.SearchCrmItemsByEmail("Contacts", email);

            foreach (string contactId in contactsIds)
            {
                log.Debug("Retreiving contact information: " + contactId);
                VALRABEX.Common.Model.DataItem item = ToolContext.CrmWrapper.GetItem("Contacts", contactId);
                if (item != null)
                {
                    // A null contact name becomes an empty string before trimming.
                    VALRABEX.Common.Model.CrmItemInfo info = new VALRABEX.Common.Model.CrmItemInfo(contactId, (item.Name ?? "").Trim(), "Contacts");
                    log.Debug("Adding to the list");
                    sugarItemSelector.AutoItems.Add(info);
                    log.Debug("Contact found: " + info.name);
                }
                else
                {
                    log.Debug("Contact is null");
                }
            }
        }

        private void AddAutoContacts()
        {
            AddAutoContacts(true);
        }


        /// <summary>
        /// With allowRetry true, one retry is still allowed after a failure. The retry passes
        /// false, so there are at most two passes.
        /// </summary>
        private void AddAutoContacts(bool allowRetry)
        {
            log.Debug("AddingAuto contacts: " + allowRetry);
            try
            {
                // Clearing first means a retry starts from an empty list and does not duplicate
                // contacts added by a failed first pass.
                sugarItemSelector.AutoItems.Clear();
                if (mails.Count == 1 && _autoContactEmailAddresses != null)
                {
                    log.Debug("Retrieving mail addresses");

                    foreach (string emailAddr in _autoContactEmailAddresses)
                    {
                        log.Debug("Adding recepient " + emailAddr + " of: " + _autoContactEmailAddresses.Count);
                        AddAutoContact(emailAddr);
                    }
                    log.Debug("Showing auto items");
                    // Auto items are shown only after every address has been looked up.
                    sugarItemSelector.ShowAutoItems();
                    log.Debug("Done");
                }
            }
            catch (Exception e)
            {
                log.Error("Error trying to add auto contacts: ", e);
                //retry
                if (allowRetry && !_autoContactsStop)
                {
                    // After a failure, waits 3 seconds and retries once with allowRetry false, so
                    // a second failure is only logged.
                    System.Threading.Thread.Sleep(3000);
                    AddAutoContacts(false);
                }
            }
            log.Debug("Done adding auto contacts: " + allowRetry);
        }

        //----------------------------------------------------------------------------
        //Form methods section
        //----------------------------------------------------------------------------
        private void ArchiveEmail_Load(object sender, System.EventArgs e)
        {
            // The layout steps below run in order: loadEmailProperties may grow the dialog before
            // the screen-height check clamps it.
            AddInUtils.AddInImpl.Connect(this, false);
            sugarItemSelector.Focus();
            sugarItemSelector.InitFocus();
            loadEmailProperties(); 

            // A dialog taller than the primary screen's working area is cut to that height, moved
            // to the top, and the first tab scrolls instead.
            if (Size.Height >= Screen.PrimaryScreen.WorkingArea.Height)
            {
                tabPageArchiveToExisting.AutoScroll = true;
                Height = Screen.PrimaryScreen.WorkingArea.Height;
                Top = 0;
            }

            if (statusBar.Visible)
            {
                // The tab control is reduced by the status bar's height when the bar is shown.
                tabControl.Height = tabControl.Height - statusBar.Height;
            }
        }


        /// <summary>
        /// Saves the user's picks as the last selection before appending created items, so only
        /// picked items are persisted. For example, 2 picked and 1 created return 3 items with the
        /// picked ones first.
        /// </summary>
        public CrmItemInfo[] getSelectedInfo()
        {
            CrmItemInfo[] items = sugarItemSelector.SelectedItems;
            AddInUtils.AddInImpl.SetLastSelectedItems(items);
            AddInUtils.AddInImpl.SaveSettings();

            if (createdInfo != null)
            {
                ArrayList list = new ArrayList();
                list.AddRange(items);
                list.AddRange(createdInfo);
                items = (CrmItemInfo[]) list.ToArray(typeof(CrmItemInfo));
            }

            return items;
		}

		public string IgnoreAttachments
		{
			get
			{
				// "Y" means attachments are skipped; an empty string means they are archived.
				if (checkBoxWithAttachments.Checked == false) 
					return "Y";
				return "";
			}
		}

		/// <summary>
		/// Blocks closing while any required email property is empty; String.Concat turns a null
		/// value into "", so null counts as not set.
		/// </summary>
		private void archive_Click(object sender, System.EventArgs e)
		{
            if(emailPropsItem != null)
            {
                log.Debug("Validating required fields");
                foreach(CrmDisplayField field in emailPropsItem.module.displayFields)
                {
                    if(field.required)
                    {
                        if(String.Concat(emailPropsItem[field.name]).Length == 0)
                        {
                            MessageBox.Show(this,ml.ml_string("RequiredFieldNotSet","Required Field Not Set:") + " "+field.name,ml.ml_string("LorroRia","LorroRia"));
                            return;
                        }
                    }
                }
            }
			log.Debug("Projects: archive_Click");
			// Closing with OK tells the caller to archive to the selected items.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void cancel_Click(object sender, System.EventArgs e)
		{
			log.Debug("Projects: cancel_Click");
			DialogResult = DialogResult.Cancel;
			Close();
		}

        public CrmItem EmailPropsItem
        {
            get { return emailPropsItem; }
        }

        /// <summary>
        /// Email properties appear only when a saved "Emails" tab configuration exists. Its module
        /// builds a CrmItem shown in the property grid, and the panel takes the configured height.
        /// The dialog and the bottom spacer both grow by that height, for example 52 pixels.
        /// </summary>
        private void loadEmailProperties()
        {
            log.Debug("Looking for default email properties.");
            CreateNewTabs tabs = CreateNewTabs.Load();
            if (tabs != null)
            {
	            CreateNewTabInfo tabInfo = tabs.GetTabInfoByModuleName("Emails");
	            if (tabInfo != null)
	            {
	                log.Debug("Showing email properties.");
	                emailPropsItem = new CrmItem(ToolContext, tabInfo.module, null);
	                emailPropsItem.Load();
	
	                propertyGrid.SelectedObject = new VALRABEX.Common.Model.PropertyGrid.CrmItemPropertyGridAdapter(emailPropsItem);
	                log.Debug("Extending the dialog. Old height:" + Height);
	                panelEmailProperties.Height = tabInfo.height;
	                Height = Height + panelEmailProperties.Height;
	                panelBottomLine.Top = panelBottomLine.Top + panelEmailProperties.Height;
	                log.Debug("panel height:"+panelEmailProperties.Height+" Dialog height: "+Height);
	                panelEmailProperties.Visible = true;
	            }
	            else
	            {
	                panelEmailProperties.Visible = false;
	            }
            }
            else
            {
                panelEmailProperties.Visible = false;
            }

        }

		/// <summary>
		/// Archives attachments to the first selected item in a separate dialog, then closes with
		/// Cancel so the caller does not also archive the email. The selection handler enables the
		/// button only for exactly one selected item.
		/// </summary>
		private void archiveAttachmentsBtn_Click(object sender, System.EventArgs e)
		{
			log.Debug("Projects: archiveAttachmentsBtn_Click");
			Cursor.Current = Cursors.WaitCursor;
			Attachments attachment = new Attachments(ToolContext,mails, sugarItemSelector.SelectedItems[0]);                                                  

			attachment.ShowDialog();
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void sugarItemSelector_SelectionChanged(object sender, bool removing)
		{
			// SelectionChanged is raised after an entry was added or removed, so the count is the
			// one left. Archiving needs at least one item.
			archive.Enabled = sugarItemSelector.SelectedCount > 0;
			//self here - cannot archive attachments to self
			archiveAttachmentsBtn.Enabled = sugarItemSelector.SelectedCount == 1 && hasAttachments;
		}

        /// <summary>
        /// This tab exists only in single-email mode, so mails[0] is always present here.
        /// </summary>
        private void tabPageCreateNew_Enter(object sender, System.EventArgs e)
        {
            if(!initialized)
            {
                sugarCreateItemsByEmail.Init(mails[0]);
                initialized = true;
            }
        }


        /// <summary>
        /// The designer sets this button's DialogResult to Cancel, so closing reports Cancel.
        /// </summary>
        private void buttonCancelCreate_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DialogResult is set to OK before the work, so the dialog closes with OK even when
        /// license checking or saving fails. In that case createdInfo stays an empty array and no
        /// created items are merged.
        /// </summary>
        private void buttonCreate_Click(object sender, System.EventArgs e)
        {
            log.Debug("buttonCreate_Click");

            DialogResult = DialogResult.OK;
			createdInfo = new CrmItemInfo[0];

			try
			{
                // Work proceeds only when WarnIfMissing returns false; the same call gates body
                // editing.
                if (!LicenseFile.WarnIfMissing(ToolContext, ProductFeature.CreateElements))
				{
					sugarCreateItemsByEmail.SaveSelected();

					log.Debug("Items created:" + sugarCreateItemsByEmail.createdItems.Count);
	
					if (checkBoxArchiveToNew.Checked)
					{
						createdInfo = (CrmItemInfo[]) sugarCreateItemsByEmail.createdItems.ToArray(typeof(CrmItemInfo));
					}
				}
			}
			catch(Exception ex)
            {
				log.Error("Error Creating new items:" , ex);
				MessageBox.Show(this,ex.Message+"\n"+ex.StackTrace, "Error Creating Items");
			}
            Close();

        }

        /// <summary>
        /// Before the create tab has been initialized, choosing it calls Select on the page.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if(!initialized)
            {
                log.Debug("Selecting tab control:" + tabPageCreateNew);
                if(tabControl.SelectedTab == tabPageCreateNew)
                {
                    tabPageCreateNew.Select();
                }
            }
        }

		public string EmailSubject
		{
			get { return emailSubject; }
			set	{ emailSubject = value;	}
		}

		public string EmailBody
		{
			get { return emailBody;	}
			set	{ emailBody = value; }
		}

		/// <summary>
		/// Edits the subject and body of a single email after a license check. Values are seeded
		/// from the mail on the first open and kept across later opens, so a second edit starts
		/// from the first one's result.
		/// </summary>
		private void buttonEditBody_Click(object sender, System.EventArgs e)
		{
            if (LicenseFile.WarnIfMissing(ToolContext, ProductFeature.ArchiveOptions))
			{
				return;
			}
			if (mails != null)
			{
				if (mails.Count == 1)
				{
					if (emailSubject == null) 
						emailSubject = String.Concat(mails[0]["Subject"]);

					if (emailBody == null) 
						emailBody = String.Concat(mails[0]["Body"]);

					// The previous values are kept so a cancelled edit leaves subject and body as
					// they were before the dialog opened.
					string origSubject = emailSubject;
					string origBody = emailBody;

					if (editEmailDialog.Show(this, emailSubject, emailBody)) 
					{
						emailSubject = editEmailDialog.MailSubject;
						emailBody = editEmailDialog.MailBody;
					}
					else
					{
						emailSubject = origSubject;
						emailBody = origBody;
					}
				}
			}
		}

    }
}
