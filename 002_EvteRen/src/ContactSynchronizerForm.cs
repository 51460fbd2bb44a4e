/*
 * Runs one-way synchronizations of Contacts, Tasks, Meetings or Calls between Outlook and Sugar,
 * either from a Windows Forms window or from the command line. Main sets the culture and options,
 * then shows the form when there are no arguments. With arguments, it sets up a console and runs
 * RunCommandLineMode, which parses the -dir, -module and -s: switches. Both paths build an
 * OutlookAdapter and a SugarAdapter, hook their status events, pass them to a Synchronizer in
 * source-then-target order, and call Finish on the Outlook adapter afterwards. The form reads its
 * choices from the shared SugarSettings object on Load and writes them back before each run and on
 * close.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices; //[DllImport]
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

using VALRABEX.Common;
using VALRABEX.B.Sugar;
using VALRABEX.AddIn;
using static VALRABEX.AddIn.AddInUtils;
using VALRABEX.AddIn.Sugar.Office;
using VALRABEX.AddIn.Sugar.Office.Sync;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;

namespace EvteRen
{
    /// <summary>
    /// Highlights:
    /// Supports unhandled errors catching via Application_ThreadException and CurrentDomain_UnhandledException
    /// </summary>
    public class ContactSynchronizerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection so the line
        /// needs no change if the class is renamed.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These controls are created, localized from resources and wired to their Click handlers
        /// in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Button buttonSettings;
        private System.Windows.Forms.Button buttonSynchContactsOutlook2Sugar;
        private System.Windows.Forms.Button buttonSynchContactsSugar2Outlook;
        private System.Windows.Forms.Label labelSynch;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.ComboBox comboBoxSynchWhat;
        private System.Windows.Forms.Label labelTasks;
        private System.Windows.Forms.Button buttonSynchTasksSugar2Outlook;
        private System.Windows.Forms.Button buttonSynchTasksOutlook2Sugar;
        private System.Windows.Forms.Label labelSynchronizeMeetings;
        private System.Windows.Forms.Button buttonSynchMeetingsSugar2Outlook;
        private System.Windows.Forms.Button buttonSynchMeetingsOutlook2Sugar;
        private System.Windows.Forms.Label labelCalls;
        private System.Windows.Forms.Button buttonSynchCallsSugar2Outlook;
        private System.Windows.Forms.Button buttonSynchCallsOutlook2Sugar;
        private System.Windows.Forms.TextBox textBoxCallCategories;
        private System.Windows.Forms.Label labelCallCategories;
        private System.Windows.Forms.CheckBox checkBoxForceFull;
        private System.Windows.Forms.ComboBox comboBoxSynchContactsAccounts;
        private System.Windows.Forms.Button buttonScheduler;
        private System.Windows.Forms.Button buttonAdvanced;
        private System.Windows.Forms.Label labelCallCategoriesExample;
        private System.Windows.Forms.Label labelOutlookFolder;
        private System.Windows.Forms.Button buttonOutlookFolderChoose;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// These fields hold the Outlook folder the user picked. They stay null until Load finds a
        /// saved entry id or PickFolder fills them. SaveSettings writes null as an empty string, so
        /// an unpicked folder round-trips as empty and Load then shows the default folder name.
        /// </summary>
        string outlookSynchFolderEntryId = null;
        string outlookSynchFolderStoreId = null;
        string outlookSynchFolderPath = null;

        /// <summary>
        /// The error handlers are attached before InitializeComponent, so a failure while the
        /// controls are being built is already caught.
        /// </summary>
        public ContactSynchronizerForm()
        {
            //Intercept unhandled errors
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // This event only fires for exceptions raised on the Windows Forms message loop
            // thread. Other threads fall through to the AppDomain handler.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

            // Localize runs after InitializeComponent because it needs the controls to exist. It
            // is keyed by the type name.
            InitializeComponent();

            VALRABEX.Common.Locale.Loc.Localize(this, this.GetType().Name);
        }
        #region Intercept unhandled errors

        /// <summary>
        /// Intercepts all unhandled .NET application exceptions and logs them.
        /// To test add this statement to the some event handler: throw new Exception("test");
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logged at Debug level only. The cast assumes the thrown object is an Exception.
            log.Debug(@"CurrentDomain_UnhandledException", (Exception)e.ExceptionObject);
        }
        /// <summary>
        /// Intercepts all unhandled exceptions  and Application.Exit()  stops the program normally
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/T_System_Windows_Forms_ThreadExceptionEventHandler.asp
        /// </summary>
        private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // The error is logged and shown in the status bar. The message loop then carries on
            // after the failed event handler.
            log.Error(@"Application_ThreadException", e.Exception);
            // SetStatus touches statusBar, so this handler relies on the form having been built.
            SetStatus(e.Exception.Message);
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container holds the ImageList. The other controls are released
            // through the Controls collection by base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContactSynchronizerForm));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.buttonSettings = new System.Windows.Forms.Button();
            this.buttonSynchContactsOutlook2Sugar = new System.Windows.Forms.Button();
            this.buttonSynchContactsSugar2Outlook = new System.Windows.Forms.Button();
            this.labelSynch = new System.Windows.Forms.Label();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.buttonClose = new System.Windows.Forms.Button();
            this.comboBoxSynchWhat = new System.Windows.Forms.ComboBox();
            this.labelTasks = new System.Windows.Forms.Label();
            this.buttonSynchTasksSugar2Outlook = new System.Windows.Forms.Button();
            this.buttonSynchTasksOutlook2Sugar = new System.Windows.Forms.Button();
            this.labelSynchronizeMeetings = new System.Windows.Forms.Label();
            this.buttonSynchMeetingsSugar2Outlook = new System.Windows.Forms.Button();
            this.buttonSynchMeetingsOutlook2Sugar = new System.Windows.Forms.Button();
            this.labelCalls = new System.Windows.Forms.Label();
            this.buttonSynchCallsSugar2Outlook = new System.Windows.Forms.Button();
            this.buttonSynchCallsOutlook2Sugar = new System.Windows.Forms.Button();
            this.textBoxCallCategories = new System.Windows.Forms.TextBox();
            this.labelCallCategories = new System.Windows.Forms.Label();
            this.checkBoxForceFull = new System.Windows.Forms.CheckBox();
            this.comboBoxSynchContactsAccounts = new System.Windows.Forms.ComboBox();
            this.buttonScheduler = new System.Windows.Forms.Button();
            this.buttonAdvanced = new System.Windows.Forms.Button();
            this.labelCallCategoriesExample = new System.Windows.Forms.Label();
            this.labelOutlookFolder = new System.Windows.Forms.Label();
            this.buttonOutlookFolderChoose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "");
            this.imageList.Images.SetKeyName(5, "OutlookFolder.png");
            // 
            // buttonSettings
            // 
            resources.ApplyResources(this.buttonSettings, "buttonSettings");
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.Click += new System.EventHandler(this.buttonSettings_Click);
            // 
            // buttonSynchContactsOutlook2Sugar
            // 
            resources.ApplyResources(this.buttonSynchContactsOutlook2Sugar, "buttonSynchContactsOutlook2Sugar");
            this.buttonSynchContactsOutlook2Sugar.Name = "buttonSynchContactsOutlook2Sugar";
            this.buttonSynchContactsOutlook2Sugar.Click += new System.EventHandler(this.buttonSynchContactsOutlook2Sugar_Click);
            // 
            // buttonSynchContactsSugar2Outlook
            // 
            resources.ApplyResources(this.buttonSynchContactsSugar2Outlook, "buttonSynchContactsSugar2Outlook");
            this.buttonSynchContactsSugar2Outlook.Name = "buttonSynchContactsSugar2Outlook";
            this.buttonSynchContactsSugar2Outlook.Click += new System.EventHandler(this.buttonSynchContactsSugar2Outlook_Click);
            // 
            // labelSynch
            // 
            resources.ApplyResources(this.labelSynch, "labelSynch");
            this.labelSynch.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelSynch.ImageList = this.imageList;
            this.labelSynch.Name = "labelSynch";
            // 
            // statusBar
            // 
            resources.ApplyResources(this.statusBar, "statusBar");
            this.statusBar.Name = "statusBar";
            this.statusBar.SizingGrip = false;
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // comboBoxSynchWhat
            // 
            this.comboBoxSynchWhat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxSynchWhat, "comboBoxSynchWhat");
            this.comboBoxSynchWhat.Items.AddRange(new object[] {
            resources.GetString("comboBoxSynchWhat.Items"),
            resources.GetString("comboBoxSynchWhat.Items1"),
            resources.GetString("comboBoxSynchWhat.Items2")});
            this.comboBoxSynchWhat.Name = "comboBoxSynchWhat";
            // 
            // labelTasks
            // 
            resources.ApplyResources(this.labelTasks, "labelTasks");
            this.labelTasks.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelTasks.ImageList = this.imageList;
            this.labelTasks.Name = "labelTasks";
            // 
            // buttonSynchTasksSugar2Outlook
            // 
            resources.ApplyResources(this.buttonSynchTasksSugar2Outlook, "buttonSynchTasksSugar2Outlook");
            this.buttonSynchTasksSugar2Outlook.Name = "buttonSynchTasksSugar2Outlook";
            this.buttonSynchTasksSugar2Outlook.Click += new System.EventHandler(this.buttonSynchTasksSugar2Outlook_Click);
            // 
            // buttonSynchTasksOutlook2Sugar
            // 
            resources.ApplyResources(this.buttonSynchTasksOutlook2Sugar, "buttonSynchTasksOutlook2Sugar");
            this.buttonSynchTasksOutlook2Sugar.Name = "buttonSynchTasksOutlook2Sugar";
            this.buttonSynchTasksOutlook2Sugar.Click += new System.EventHandler(this.buttonSynchTasksOutlook2Sugar_Click);
            // 
            // labelSynchronizeMeetings
            // 
            resources.ApplyResources(this.labelSynchronizeMeetings, "labelSynchronizeMeetings");
            this.labelSynchronizeMeetings.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelSynchronizeMeetings.ImageList = this.imageList;
            this.labelSynchronizeMeetings.Name = "labelSynchronizeMeetings";
            // 
            // buttonSynchMeetingsSugar2Outlook
            // 
            resources.ApplyResources(this.buttonSynchMeetingsSugar2Outlook, "buttonSynchMeetingsSugar2Outlook");
            this.buttonSynchMeetingsSugar2Outlook.Name = "buttonSynchMeetingsSugar2Outlook";
            this.buttonSynchMeetingsSugar2Outlook.Click += new System.EventHandler(this.buttonSynchMeetingsSugar2Outlook_Click);
            // 
            // buttonSynchMeetingsOutlook2Sugar
            // 
            resources.ApplyResources(this.buttonSynchMeetingsOutlook2Sugar, "buttonSynchMeetingsOutlook2Sugar");
            this.buttonSynchMeetingsOutlook2Sugar.Name = "buttonSynchMeetingsOutlook2Sugar";
            this.buttonSynchMeetingsOutlook2Sugar.Click += new System.EventHandler(this.buttonSynchMeetingsOutlook2Sugar_Click);
            // 
            // labelCalls
            // 
            resources.ApplyResources(this.labelCalls, "labelCalls");
            this.labelCalls.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelCalls.ImageList = this.imageList;
            this.labelCalls.Name = "labelCalls";
            // 
            // buttonSynchCallsSugar2Outlook
            // 
            resources.ApplyResources(this.buttonSynchCallsSugar2Outlook, "buttonSynchCallsSugar2Outlook");
            this.buttonSynchCallsSugar2Outlook.Name = "buttonSynchCallsSugar2Outlook";
            this.buttonSynchCallsSugar2Outlook.Click += new System.EventHandler(this.buttonSynchCallsSugar2Outlook_Click);
            // 
            // buttonSynchCallsOutlook2Sugar
            // 
            resources.ApplyResources(this.buttonSynchCallsOutlook2Sugar, "buttonSynchCallsOutlook2Sugar");
            this.buttonSynchCallsOutlook2Sugar.Name = "buttonSynchCallsOutlook2Sugar";
            this.buttonSynchCallsOutlook2Sugar.Click += new System.EventHandler(this.buttonSynchCallsOutlook2Sugar_Click);
            // 
            // textBoxCallCategories
            // 
            resources.ApplyResources(this.textBoxCallCategories, "textBoxCallCategories");
            this.textBoxCallCategories.Name = "textBoxCallCategories";
            // 
            // labelCallCategories
            // 
            resources.ApplyResources(this.labelCallCategories, "labelCallCategories");
            this.labelCallCategories.Name = "labelCallCategories";
            // 
            // checkBoxForceFull
            // 
            resources.ApplyResources(this.checkBoxForceFull, "checkBoxForceFull");
            this.checkBoxForceFull.Name = "checkBoxForceFull";
            // 
            // comboBoxSynchContactsAccounts
            // 
            this.comboBoxSynchContactsAccounts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxSynchContactsAccounts, "comboBoxSynchContactsAccounts");
            this.comboBoxSynchContactsAccounts.Items.AddRange(new object[] {
            resources.GetString("comboBoxSynchContactsAccounts.Items"),
            resources.GetString("comboBoxSynchContactsAccounts.Items1"),
            resources.GetString("comboBoxSynchContactsAccounts.Items2")});
            this.comboBoxSynchContactsAccounts.Name = "comboBoxSynchContactsAccounts";
            // 
            // buttonScheduler
            // 
            resources.ApplyResources(this.buttonScheduler, "buttonScheduler");
            this.buttonScheduler.Name = "buttonScheduler";
            this.buttonScheduler.Click += new System.EventHandler(this.buttonScheduler_Click);
            // 
            // buttonAdvanced
            // 
            resources.ApplyResources(this.buttonAdvanced, "buttonAdvanced");
            this.buttonAdvanced.Name = "buttonAdvanced";
            this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
            // 
            // labelCallCategoriesExample
            // 
            this.labelCallCategoriesExample.ForeColor = System.Drawing.SystemColors.Highlight;
            resources.ApplyResources(this.labelCallCategoriesExample, "labelCallCategoriesExample");
            this.labelCallCategoriesExample.Name = "labelCallCategoriesExample";
            // 
            // labelOutlookFolder
            // 
            this.labelOutlookFolder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.labelOutlookFolder, "labelOutlookFolder");
            this.labelOutlookFolder.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelOutlookFolder.Name = "labelOutlookFolder";
            // 
            // buttonOutlookFolderChoose
            // 
            resources.ApplyResources(this.buttonOutlookFolderChoose, "buttonOutlookFolderChoose");
            this.buttonOutlookFolderChoose.ImageList = this.imageList;
            this.buttonOutlookFolderChoose.Name = "buttonOutlookFolderChoose";
            this.buttonOutlookFolderChoose.UseVisualStyleBackColor = true;
            this.buttonOutlookFolderChoose.Click += new System.EventHandler(this.buttonOutlookFolderChoose_Click);
            // 
            // ContactSynchronizerForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.buttonOutlookFolderChoose);
            this.Controls.Add(this.labelOutlookFolder);
            this.Controls.Add(this.labelCallCategoriesExample);
            this.Controls.Add(this.buttonAdvanced);
            this.Controls.Add(this.buttonScheduler);
            this.Controls.Add(this.comboBoxSynchContactsAccounts);
            this.Controls.Add(this.checkBoxForceFull);
            this.Controls.Add(this.labelCallCategories);
            this.Controls.Add(this.textBoxCallCategories);
            this.Controls.Add(this.labelCalls);
            this.Controls.Add(this.buttonSynchCallsSugar2Outlook);
            this.Controls.Add(this.buttonSynchCallsOutlook2Sugar);
            this.Controls.Add(this.labelSynchronizeMeetings);
            this.Controls.Add(this.buttonSynchMeetingsSugar2Outlook);
            this.Controls.Add(this.buttonSynchMeetingsOutlook2Sugar);
            this.Controls.Add(this.labelTasks);
            this.Controls.Add(this.buttonSynchTasksSugar2Outlook);
            this.Controls.Add(this.buttonSynchTasksOutlook2Sugar);
            this.Controls.Add(this.comboBoxSynchWhat);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.labelSynch);
            this.Controls.Add(this.buttonSynchContactsSugar2Outlook);
            this.Controls.Add(this.buttonSynchContactsOutlook2Sugar);
            this.Controls.Add(this.buttonSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContactSynchronizerForm";
            this.Load += new System.EventHandler(this.ContactSynchronizerForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	#endregion

        /// <summary>
        /// Connects the CRM wrapper and calls FindOrCreate twice on the Accounts module, using one
        /// Hashtable whose name is changed between calls. Each returned id is printed, and then the
        /// application is asked to exit.
        /// </summary>
        static void Test1()
        {
            ToolContext.CrmWrapper.Connect();

            Hashtable lead = new Hashtable();
            // The same Hashtable is reused, so the second call sees only the overwritten name key.
            lead["name"] = "Auto Mega Acc"; //Lead's fields

            SugarAdapter _officeSugarAdapter = new SugarAdapter(AddInImpl.ToolContext);
            String lead_id = SyncUtils.FindOrCreate(_officeSugarAdapter, "Accounts", lead, true);
            Console.WriteLine("res:" + lead_id);

            lead["name"] = "LorroRia";
            lead_id = SyncUtils.FindOrCreate(_officeSugarAdapter, "Accounts", lead, true);
            Console.WriteLine("res1:" + lead_id);

            Application.Exit();
        }
        /// <summary>
        /// Entry point for the hand-run tests. It runs Test1 only.
        /// </summary>
        static void RunTests()
        {
            Test1();
        }

	#region Console functions

	#region Win32 functions imported from kernel32.dll
	/// <summary>
	/// These are Win32 console and handle functions used by InitConsoleHandles and FinishConsole.
	/// The Bool marshalling maps the 4-byte Win32 BOOL to a .NET bool.
	/// </summary>
	[DllImport("kernel32.dll")][return: MarshalAs(UnmanagedType.Bool)]
	static extern bool AttachConsole(uint dwProcessId);
	[DllImport("kernel32.dll")][return: MarshalAs(UnmanagedType.Bool)]
	static extern bool GetFileInformationByHandle(IntPtr hFile,
	    out BY_HANDLE_FILE_INFORMATION lpFileInformation);
	[DllImport("kernel32.dll")]
	static extern IntPtr GetStdHandle(uint nStdHandle);
	[DllImport("kernel32.dll")][return: MarshalAs(UnmanagedType.Bool)]
	static extern bool SetStdHandle(uint nStdHandle, IntPtr hHandle);
	[DllImport("kernel32.dll")][return: MarshalAs(UnmanagedType.Bool)]
	static extern bool DuplicateHandle(
	    IntPtr hSourceProcessHandle,
	    IntPtr hSourceHandle,
	    IntPtr hTargetProcessHandle,
	    out IntPtr lpTargetHandle,
	    uint dwDesiredAccess,
	    bool bInheritHandle,
	    uint dwOptions);
	/// <summary>
	/// Sequential layout mirrors the Win32 structure field for field. Only the success flag of the
	/// call that fills it is used.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	private struct BY_HANDLE_FILE_INFORMATION
	{
	    public uint FileAttributes;
	    public FILETIME CreationTime;
	    public FILETIME LastAccessTime;
	    public FILETIME LastWriteTime;
	    public uint VolumeSerialNumber;
	    public uint FileSizeHigh;
	    public uint FileSizeLow;
	    public uint NumberOfLinks;
	    public uint FileIndexHigh;
	    public uint FileIndexLow;
	};
	#endregion

	#region AttachConsole()
	/// <summary>
	/// These are the Win32 values written as unsigned 32-bit numbers: the parent-process id for
	/// AttachConsole, the two standard-handle ids, and the option to copy access rights in
	/// DuplicateHandle.
	/// </summary>
	const uint ATTACH_PARENT_PROCESS = 0x0ffffffff;
	const uint STD_OUTPUT_HANDLE = 0x0fffffff5;
	const uint STD_ERROR_HANDLE = 0x0fffffff4;
	const uint DUPLICATE_SAME_ACCESS = 0x00000002;

	/// <summary>
	/// Gives the GUI-subsystem executable a console so that Console.WriteLine output from
	/// SetConsoleStatus has somewhere to go. It runs only when Main receives arguments.
	/// </summary>
	static void InitConsoleHandles()
	{
	    // allocate a console for this app
	    AllocConsole();

	    // get std handles for allocated console
	    IntPtr hStdOut = GetStdHandle(STD_OUTPUT_HANDLE);
	    // These handles belong to the console that AllocConsole just created and are kept as the
	    // fallback if the later checks fail.
	    IntPtr hStdErr = GetStdHandle(STD_ERROR_HANDLE);

	    // Duplicate Std handles as inheritable handles
	    IntPtr hCurrentProcess = Process.GetCurrentProcess().Handle;

	    // bhfi is written by GetFileInformationByHandle but never read. Only whether the call
	    // succeeds matters.
	    IntPtr hDuplicateStdOut, hDuplicateStdErr;
	    BY_HANDLE_FILE_INFORMATION bhfi;

	    // The desired-access argument of 0 is ignored because DUPLICATE_SAME_ACCESS copies the
	    // source access. The true flag makes the duplicates inheritable by child processes.
	    DuplicateHandle(hCurrentProcess, hStdOut, hCurrentProcess,
		out hDuplicateStdOut, 0, true, DUPLICATE_SAME_ACCESS);
	    // The standard-error handle is copied the same way, so each stream can be adjusted on its
	    // own below.
	    DuplicateHandle(hCurrentProcess, hStdErr, hCurrentProcess,
		out hDuplicateStdErr, 0, true, DUPLICATE_SAME_ACCESS);

	    // Attach to console window – this may modify the standard handles
	    AttachConsole(ATTACH_PARENT_PROCESS);

	    // Adjust the standard handles
	    if (GetFileInformationByHandle(GetStdHandle(STD_OUTPUT_HANDLE), out bhfi))
	    {
		// GetFileInformationByHandle succeeding on the current standard output chooses the
		// inheritable duplicate.
		SetStdHandle(STD_OUTPUT_HANDLE, hDuplicateStdOut);
	    }
	    else
	    {
		// Otherwise standard output is set back to the handle taken right after AllocConsole.
		SetStdHandle(STD_OUTPUT_HANDLE, hStdOut);
	    }

	    // Standard error gets the same test and choice, independently of standard output.
	    if (GetFileInformationByHandle(GetStdHandle(STD_ERROR_HANDLE), out bhfi))
	    {
		SetStdHandle(STD_ERROR_HANDLE, hDuplicateStdErr);
	    }
	    else
	    {
		SetStdHandle(STD_ERROR_HANDLE, hStdErr);
	    }
	}
	#endregion

	#region FreeConsole()
	/// <summary>
	/// SetLastError lets callers read the Win32 error code through Marshal.GetLastWin32Error after
	/// a failure.
	/// </summary>
	[DllImport("kernel32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	static extern bool FreeConsole();
	[DllImport("kernel32.dll", SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	static extern bool AllocConsole();

	//To be called by form on close in Console mode
	public static void FinishConsole()
	{
	    // FreeConsole detaches the process from its console. The result is ignored.
	    FreeConsole();
	}
	#endregion
	#endregion

        /// <summary>
        /// Both properties are static shortcuts to the add-in's shared context, so the form, Main
        /// and the command-line code all see the same settings object.
        /// </summary>
        public static ToolContext ToolContext { get { return AddInImpl.ToolContext; } }
        /// <summary>
        /// The as-cast yields null when CrmOptions is some other type, and any member access
        /// through SugarSettings would then throw.
        /// </summary>
        public static SugarSettings SugarSettings { get { return ToolContext.CrmOptions as SugarSettings; } }

        //How it works see in MSDN for Console output:
        //http://msdn2.microsoft.com/en-us/library/system.console.aspx
        [STAThread]
        static int Main(String[] args)
        {
            // The culture is set first so that localized strings read later, including the usage
            // text, use it.
            VALRABEX.Common.ResMgr.SetCulture();
            // Init must run before EnableVisualStyles, InitConnections and the SugarSettings
            // reads, which all depend on this context.
            SugarOfficeContext officeContext = new SugarOfficeContext(); officeContext.Init(); //To get Sugar specific options
            // The argument count is the only switch between modes: zero means the GUI, and any
            // argument means console mode.
            if (args.Length == 0) { AddInUtils.EnableVisualStyles(officeContext); } //Moved from ContactSynchronizerForm constructor to run in Console as well
            else // Allocate the console you need
            {
                    // Console handles are set up before the first SetConsoleStatus so that its
                    // output reaches a console.
                    InitConsoleHandles();
            };
            SetConsoleStatus("Reading Conversion Rules");
            // ConversionInfo.Init is called here before either mode runs. checkEnabledButtons
            // calls it again on form load.
            ConversionInfo.Init(ToolContext);

            if (args.Length == 0)
            {
                // Application.Run blocks until the form closes. In GUI mode Main then returns 0
                // whatever happened inside.
                Application.Run(new ContactSynchronizerForm());
            }
            else
            {
                // The true argument is passed in console mode, as opposed to the false used by the
                // form's o2s and s2o before they connect.
                officeContext.InitConnections(true);
                // The command-line result, 0 or -1, becomes the process exit code.
                int result = RunCommandLineMode(args);

                // Any non-zero result prints the usage text after the specific error message
                // already written by RunCommandLineMode.
                if (0 == result)
                    SetConsoleStatus("Synchronizer finished");
                else
                {
                    // PrintUsage prints through SetConsoleStatus, so the usage text is also logged
                    // at Info level.
                    PrintUsage();
                };
                return result;
            };
            return 0;
        }
        /// <summary>
        /// Builds the usage text with localized product and company names, each falling back to its
        /// second argument. It prints the text and returns it.
        /// </summary>
        private static String PrintUsage()
        {
            // The same localized name is spliced into the text several times, so changing the key
            // changes every occurrence.
            String sugarName = VALRABEX.Common.Locale.ml.ml_string("SugarCRM", "SugarCRM");
            String myCompanyName = VALRABEX.Common.Locale.ml.ml_string("LorroRiaCompanyName", "LorroRia");
            String usage = @"
	" + myCompanyName + @" " + sugarName + @"<-->Outlook Synchronizer.
	" + myCompanyName + @" @ 2006-2009.

	Command Line usage instructions:

	EvteRen.exe -module:<modname> -dir:<o2s|s2o> [-s:<option>=<value> -s:<option>=<value> ...]

	Where:
	modname: One of: Contacts, Tasks, Meetings, Calls
	dir:	
		o2s: Outlook -> " + sugarName +
            @"; 
		s2o: " + sugarName + @" -> Outlook
	option:
		forceFullSync: 'Force full synchronization (ignore modification time): 1 - force, 0 - don't force

		synchContactsAccountsMode: 
				0: Ignore Account Name
				1: Find Matching Account
				2: Find Or Create Matching Account		

		synchContactsAccountsMode: 
				0: Ignore Account Name
				1: Find Matching Account
				2: Find Or Create Matching Account		

		synchContactsMode:
				0: Only My Contacts
				1: My Contacts marked 'Sync to Outlook'
				2: All
		synchAttendeesS2OMode:
				0: Do not Sync Attendees
				1: Sync Attendees
		synchAttendeesO2SMode:
				0: Do not Sync Attendees
				1: Find Attendees in Contacts and Leads
				2: Find or Create Attendees as Contacts
		synchOutlookCategories: string. I.e.: -s:synchOutlookCategories=CRM;Work

		synchSugarCategories: string. I.e.: -s:synchSugarCategories=CRM;Work

		synchSugarSkipCategories: string. I.e.: -s:synchSugarSkipCategories=Private

========================================
	Example
========================================

This command line synchronizes Meetings from Outlook from " + sugarName +
    @" in Full Synchronization mode skipping those having 'Private' category:

EvteRen.exe -dir:o2s -module:Meetings -s:synchSugarSkipCategories=Private -s:forceFullSync=2

";
            // Because SetConsoleStatus also calls log.Info, the full usage text lands in the log
            // as one entry.
            SetConsoleStatus(usage);
            return usage;
        }
        /// <summary>
        /// Returns 0 after one synchronization, or -1 after printing the reason. Arguments are read
        /// in order, with later -dir: or -module: values replacing earlier ones. Anything not
        /// starting with -dir:, -module: or -s: is ignored.
        /// </summary>
        private static int RunCommandLineMode(String[] args)
        {
            // Both values start as null so the checks after the loop can tell a missing switch
            // from a given one.
            string direction = null, module = null;
            SetConsoleStatus("Reading Arguments...");
            foreach (String arg in args)
            {
                // StartsWith is case-sensitive, so a switch written as -Dir: is silently ignored.
                if (arg.StartsWith("-dir:"))
                {
                    // The value is everything after the prefix, so "-dir:o2s" gives "o2s".
                    direction = arg.Substring("-dir:".Length);
                }
                else if (arg.StartsWith("-module:"))
                {
                    // The module name is passed to Synch unchanged, with no case folding.
                    module = arg.Substring("-module:".Length);
                }
                else if (arg.StartsWith("-s:")) //Typically -s:forceFullSync=0
                {
                    // For example "-s:forceFullSync=0" gives keyValue "forceFullSync=0", in which
                    // "=" is found at index 13.
                    String keyValue = arg.Substring("-s:".Length);
                    // The index must be greater than 0, so "-s:=1" with an empty name is rejected
                    // as well as a value with no "=".
                    if (keyValue.IndexOf("=") > 0)
                    {
                        // Splitting on every "=" means a value that itself contains "=", such as
                        // "a=b=c", gives three parts and is rejected below.
                        String[] argNameValue = keyValue.Split('=');
                        // Settings are applied as they are parsed, so an error on a later argument
                        // returns -1 after earlier -s: values have already been set.
                        if (2 == argNameValue.Length)
                        {
                            // A false result from Set returns -1 without a message of its own, so
                            // only the usage text follows.
                            if (!SugarSettings.Set(argNameValue[0], argNameValue[1]))
                            { return -1; };
                        }
                        else { SetConsoleStatus("Expecting argument in form: -s:name=value"); return -1; };
                    }
                    else { SetConsoleStatus("Wrong argument: " + arg); return -1; };

                }
            };



            // The module is checked before the direction, so when both are missing only the
            // "-module:" message is printed.
            if (null != module)
                if (null != direction)
                {
                    // The adapters are built before the direction is validated. That is why the
                    // unknown-direction branch below has to call Finish.
                    OutlookAdapter outlookAdapter = new OutlookAdapter();
                    SugarAdapter sugarAdapter = new SugarAdapter(ToolContext);

                    // Status text from both adapters and the synchronizer goes to the console and
                    // the log through SetConsoleStatus.
                    outlookAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(SetConsoleStatus);
                    sugarAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(SetConsoleStatus);

                    // ToLower makes the direction match case-insensitive, so "O2S" also selects
                    // Outlook as the source.
                    if ("o2s" == direction.ToLower())
                    {
                        // The first repository and adapter pair is the source and the second is
                        // the target. s2o below only swaps the two pairs.
                        Synchronizer synchronizer = new Synchronizer(RepositoryInfo.Get("Outlook"), outlookAdapter
                        , RepositoryInfo.Get("Sugar"), sugarAdapter);

                        synchronizer._OnStatus += new Synchronizer.StatusEvent(SetConsoleStatus);
                        // Any exception from Synch leaves this method before Finish and propagates
                        // out of Main.
                        synchronizer.Synch(module);
                    }
                    else if ("s2o" == direction.ToLower())
                    {
                        Synchronizer synchronizer = new Synchronizer(RepositoryInfo.Get("Sugar"), sugarAdapter
                        , RepositoryInfo.Get("Outlook"), outlookAdapter);

                        synchronizer._OnStatus += new Synchronizer.StatusEvent(SetConsoleStatus);
                        synchronizer.Synch(module);
                    }
                    else
                    {
                        // Only the Outlook adapter is finished here.
                        SetConsoleStatus("Unknown '-dir'. Expecting 'o2s' or 's2o'. Nothing to synchronize.");
                        outlookAdapter.Finish();
                        return -1;
                    };
                    // Finish runs only after a successful Synch in either direction.
                    outlookAdapter.Finish();
                }
                else
                {
                    SetConsoleStatus("-dir: is not set");
                    return -1;
                }
            else
            {
                SetConsoleStatus("-module: is not set");
                return -1;
            };
            return 0;
        }
        /// <summary>
        /// Returns true so its signature fits the StatusEvent delegates it is attached to, and it
        /// can also be called directly.
        /// </summary>
        private static bool SetConsoleStatus(String text)
        {
            Console.WriteLine(text);
            log.Info(text);
            return true;
        }



        /// <summary>
        /// Copies saved settings into the controls. The combo boxes take the enum values as item
        /// indexes, so the enum order must match the three resource items in each box.
        /// </summary>
        private void ContactSynchronizerForm_Load(object sender, System.EventArgs e)
        {
            comboBoxSynchWhat.SelectedIndex = (int)SugarSettings.synchContactsMode;
            comboBoxSynchContactsAccounts.SelectedIndex = (int)SugarSettings.synchContactsAccountsMode;
            textBoxCallCategories.Text = SugarSettings.outlookCallsCategories;
            checkBoxForceFull.Checked = SugarSettings.forceFullSync;
            // The store id and path are loaded only when an entry id was saved. Otherwise they
            // stay null and the label shows the default folder name.
            outlookSynchFolderEntryId = SugarSettings.outlookSynchFolderEntryId;
            if (!String.IsNullOrEmpty(outlookSynchFolderEntryId))
            {
                outlookSynchFolderStoreId = SugarSettings.outlookSynchFolderStoreId;
                outlookSynchFolderPath = SugarSettings.outlookSynchFolderPath;
                // A null saved path shows as an empty label rather than throwing.
                labelOutlookFolder.Text = SugarSettings.outlookSynchFolderPath == null ? "" : SugarSettings.outlookSynchFolderPath;
            }
            else
            {
                labelOutlookFolder.Text = OutlookAdapter.GetDefaultFolderName();
            }
            // This runs last so the sync buttons reflect the conversion rules loaded for the
            // current context.
            checkEnabledButtons();
        }

        private void buttonSettings_Click(object sender, System.EventArgs e)
        {
            // Shows the connection settings dialog owned by this form.
            AddInImpl.ShowConnectionSettings(this);
        }
        /// <summary>
        /// Runs one Outlook-to-Sugar synchronization for the named module on the UI thread. The
        /// form is blocked until Synch returns, which is why SetStatus repaints the status bar
        /// itself.
        /// </summary>
        private void o2s(String mname)
        {
            // Saving first puts the current control values into SugarSettings before connections
            // are made and the sync starts.
            SaveSettings();

            // Cursor.Current lasts only until the message loop runs again, which covers this
            // blocking call.
            Cursor.Current = Cursors.WaitCursor;

            //Ask user for options if required in MS Outlook Interface mode (not in command line mode):
            if (!ToolContext.InitConnections(false))
            {
                // The method returns here without creating either adapter.
                SetStatus("Connection error"); return;
            };

            SetStatus("Connecting to Outlook...");
            OutlookAdapter outlookAdapter = new OutlookAdapter();

            // The Sugar message is shown before the Outlook adapter's errors are checked. An
            // Outlook failure then replaces it in the status bar.
            SetStatus("Connecting to " + VALRABEX.Common.Locale.ml.ml_string("SugarCRM", "SugarCRM") + "...");
            if (outlookAdapter.HasErrors)
            {
                // The adapter is finished even though it reported errors, before returning.
                SetStatus(outlookAdapter.ErrorText);
                outlookAdapter.Finish();
                return;
            }
            SugarAdapter sugarAdapter = new SugarAdapter(AddInImpl.ToolContext);

            outlookAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(SetStatus);
            sugarAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(SetStatus);

            // Outlook is the source and Sugar the target. s2o uses the same steps with the two
            // pairs swapped.
            Synchronizer synchronizer = new Synchronizer(RepositoryInfo.Get("Outlook"), outlookAdapter
                , RepositoryInfo.Get("Sugar"), sugarAdapter);

            synchronizer._OnStatus += new Synchronizer.StatusEvent(SetStatus);
            // An exception from Synch skips Finish and reaches Application_ThreadException, which
            // logs it and shows its message.
            synchronizer.Synch(mname);
            outlookAdapter.Finish();
        }
        /// <summary>
        /// Mirror of o2s with Sugar as the source and Outlook as the target. The save, connection
        /// check, Outlook error check and Finish steps are the same.
        /// </summary>
        private void s2o(String mname)
        {
            SaveSettings();

            Cursor.Current = Cursors.WaitCursor;

            //Ask user for options if required in MS Outlook Interface mode (not in command line mode):
            if (!ToolContext.InitConnections(false))
            {
                SetStatus("Connection error"); return;
            };

            SetStatus("Connecting to Outlook...");
            OutlookAdapter outlookAdapter = new OutlookAdapter();

            SetStatus("Connecting to " + VALRABEX.Common.Locale.ml.ml_string("SugarCRM", "SugarCRM") + "...");
            if (outlookAdapter.HasErrors)
            {
                SetStatus(outlookAdapter.ErrorText);
                outlookAdapter.Finish();
                return;
            }
            SugarAdapter sugarAdapter = new SugarAdapter(AddInImpl.ToolContext);

            outlookAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(SetStatus);
            sugarAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(SetStatus);

            // The Sugar pair comes first here, which is the only difference from o2s.
            Synchronizer synchronizer = new Synchronizer(RepositoryInfo.Get("Sugar"), sugarAdapter
                , RepositoryInfo.Get("Outlook"), outlookAdapter);

            synchronizer._OnStatus += new Synchronizer.StatusEvent(SetStatus);
            synchronizer.Synch(mname);
            outlookAdapter.Finish();
        }
        /// <summary>
        /// Enables each of the eight sync buttons only when a conversion rule exists for its module
        /// and direction. For example, a missing "Tasks"/"Sugar2Outlook" rule disables
        /// buttonSynchTasksSugar2Outlook.
        /// </summary>
        private void checkEnabledButtons()
        {
            // ConversionInfo.Init runs again here with the same context.
            VALRABEX.Common.Sync.ConversionInfo info = VALRABEX.Common.Sync.ConversionInfo.Init(ToolContext);
            buttonSynchContactsOutlook2Sugar.Enabled = !(info["Contacts", "Outlook2Sugar"] == null);
            buttonSynchContactsSugar2Outlook.Enabled = !(info["Contacts", "Sugar2Outlook"] == null);

            buttonSynchMeetingsOutlook2Sugar.Enabled = !(info["Meetings", "Outlook2Sugar"] == null);
            buttonSynchMeetingsSugar2Outlook.Enabled = !(info["Meetings", "Sugar2Outlook"] == null);

            buttonSynchCallsOutlook2Sugar.Enabled = !(info["Calls", "Outlook2Sugar"] == null);
            buttonSynchCallsSugar2Outlook.Enabled = !(info["Calls", "Sugar2Outlook"] == null);

            buttonSynchTasksOutlook2Sugar.Enabled = !(info["Tasks", "Outlook2Sugar"] == null);
            buttonSynchTasksSugar2Outlook.Enabled = !(info["Tasks", "Sugar2Outlook"] == null);
        }
        /// <summary>
        /// Each Click handler below only passes its module name to o2s or s2o.
        /// </summary>
        private void buttonSynchContactsOutlook2Sugar_Click(object sender, System.EventArgs e)
        {
            o2s("Contacts");
        }
        private void buttonSynchContactsSugar2Outlook_Click(object sender, System.EventArgs e)
        {
            s2o("Contacts");
        }
        /// <summary>
        /// The Accounts handlers follow the same pattern with the module name "Accounts".
        /// </summary>
        private void buttonSynchAccountsOutlook2Sugar_Click(object sender, System.EventArgs e)
        {
            o2s("Accounts");
        }
        private void buttonSynchAccountsSugar2Outlook_Click(object sender, System.EventArgs e)
        {
            s2o("Accounts");
        }
        private void buttonSynchTasksOutlook2Sugar_Click(object sender, System.EventArgs e)
        {
            o2s("Tasks");
        }
        private void buttonSynchTasksSugar2Outlook_Click(object sender, System.EventArgs e)
        {
            s2o("Tasks");
        }
        private void buttonSynchMeetingsOutlook2Sugar_Click(object sender, System.EventArgs e)
        {
            o2s("Meetings");
        }
        private void buttonSynchMeetingsSugar2Outlook_Click(object sender, System.EventArgs e)
        {
            s2o("Meetings");
        }
        private void buttonSynchCallsOutlook2Sugar_Click(object sender, System.EventArgs e)
        {
            o2s("Calls");
        }
        private void buttonSynchCallsSugar2Outlook_Click(object sender, System.EventArgs e)
        {
            s2o("Calls");
        }

        /// <summary>
        /// Refresh repaints at once because sync runs on the UI thread and no paint messages are
        /// processed until it returns. Returns true to fit the StatusEvent delegate.
        /// </summary>
        public bool SetStatus(String text)
        {
            statusBar.Text = text; statusBar.Refresh(); return true;
        }
        /// <summary>
        /// Settings are saved before the dialog result is set and the form closes.
        /// </summary>
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            SaveSettings();
            this.DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// Writes every control value and the picked folder back into SugarSettings, then persists
        /// them with Save. Null folder fields become empty strings.
        /// </summary>
        private void SaveSettings()
        {
            SugarSettings.outlookCallsCategories = textBoxCallCategories.Text;
            // The combo box index is cast straight to the enum, so item order and enum order must
            // stay in step.
            SugarSettings.synchContactsMode = (SugarSettings.SynchContacts)comboBoxSynchWhat.SelectedIndex;
            SugarSettings.synchContactsAccountsMode = (SugarSettings.SynchContactsAccounts)comboBoxSynchContactsAccounts.SelectedIndex;
            SugarSettings.forceFullSync = checkBoxForceFull.Checked;
            SugarSettings.outlookSynchFolderEntryId = outlookSynchFolderEntryId == null ? "" : outlookSynchFolderEntryId;
            SugarSettings.outlookSynchFolderStoreId = outlookSynchFolderStoreId == null ? "" : outlookSynchFolderStoreId;
            SugarSettings.outlookSynchFolderPath = outlookSynchFolderPath == null ? "" : outlookSynchFolderPath;
            SugarSettings.Save();
        }

        /// <summary>
        /// Dispose is called explicitly because a form shown with ShowDialog is hidden, not
        /// disposed, when it closes.
        /// </summary>
        private void buttonScheduler_Click(object sender, EventArgs e)
        {
            AutoSyncSettings settings = new AutoSyncSettings();
            settings.ShowDialog(this);
            settings.Dispose();
        }

        /// <summary>
        /// Same modal show-then-dispose pattern as the scheduler dialog.
        /// </summary>
        private void buttonAdvanced_Click(object sender, EventArgs e)
        {
            ContactSynchronizerAdvanced f = new ContactSynchronizerAdvanced();
            f.ShowDialog(this);
            f.Dispose();
        }

        /// <summary>
        /// The picked folder is only held in the fields. It reaches SugarSettings the next time
        /// SaveSettings runs, on a sync click or on close.
        /// </summary>
        private void buttonOutlookFolderChoose_Click(object sender, EventArgs e)
        {
            // The label is updated only when PickFolder returns true.
            if (OutlookAdapter.PickFolder(ref outlookSynchFolderEntryId, ref outlookSynchFolderStoreId, ref outlookSynchFolderPath))
            {
                labelOutlookFolder.Text = outlookSynchFolderPath;
            }
        }
    }
}
