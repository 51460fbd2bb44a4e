using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Globalization;

using Microsoft.Office.Core;
using Microsoft.Office.Interop;
using Microsoft.Win32;

using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using Access = Microsoft.Office.Interop.Access;

using log4net;
using log4net.Config;

using Extensibility;


namespace Connector
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
    public partial class Connect : Extensibility.IDTExtensibility2, Microsoft.Office.Core.IRibbonExtensibility
	{

        /// //////////////////////////////////////////////////////////////
        //Logging
        //Define the logger
        private static ILog log = ConfigureLogging();
        /// <summary>
        /// Shared by every Connect instance in the process. Nothing in this class assigns it, so it
        /// stays null here.
        /// </summary>
        private static VALRABEX.AddIn.ArchiveEmail archiver = null;


        /// //////////////////////////////////////////////////////////////
        //Logging
        //Get the logger
        static private ILog ConfigureLogging()
        {

            //Get the logger for logging within this class
            ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            //Create the directory for the log file
            String appDataDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            //Create the full logging pathname
            String fileName = Path.Combine(appDataDir, "log4net.config");
            // The config file is looked up next to the add-in assembly, not in the host program's
            // folder, so it is found whichever Office program loads the add-in.
            FileInfo logConfigFileInfo = new FileInfo(fileName);

            //Configure the logger
            log4net.Config.XmlConfigurator.ConfigureAndWatch(logConfigFileInfo);

            return (log);
        }


        /// <summary>
        /// Set only by GetCustomUI. When it is false the add-in uses the legacy command bar button,
        /// so UpdateCaption writes to sugarButton directly.
        /// </summary>
        private bool HasRibbon;
        /// <summary>
        /// When this is true, GetCustomUI returns an empty string so that the ribbon button is not
        /// added next to a command bar button.
        /// </summary>
        private bool ButtonAdded;

        private Object applicationObject;
        private Object addInInstance;
        private CommandBarButton sugarButton = null;
        private Microsoft.Office.Interop.Outlook.InspectorsClass myInspectors;
        /// <summary>
        /// Maps XMailItem.HashCode to an XMailItem for each mail opened in its own inspector.
        /// Entries are added in myInspectors_NewInspector and removed when the item closes.
        /// </summary>
        private Hashtable myActiveItems;
        private Microsoft.Office.Interop.Outlook.Application outlookApp = null;
        private Microsoft.Office.Interop.Word.Application wordApp = null;
        private Microsoft.Office.Interop.Excel.Application excelApp = null;
        private Microsoft.Office.Interop.Access.Application accessApp = null;
        private IRibbonUI ribbonUI = null;

        /// <summary>
        /// This is read through the shared AddInImpl and can be null before that is set up.
        /// SystemEvents_PowerModeChanged checks for null before using it.
        /// </summary>
        public VALRABEX.Common.ToolContext ToolContext { get { return VALRABEX.AddIn.AddInUtils.AddInImpl.ToolContext; } }
        public VALRABEX.AddIn.Sugar.Office.SugarOfficeContext SugarOfficeContext { get; set; }

        private VALRABEX.AddIn.Sugar.Office.Sync.SyncScheduler syncScheduler = new VALRABEX.AddIn.Sugar.Office.Sync.SyncScheduler();

		/// <summary>
		///		Implements the constructor for the Add-in object.
		///		Place your initialization code within this method.
		/// </summary>
        public Connect()
        {
            // The culture is set before the context and the logging calls below, so that localized
            // strings use it.
            VALRABEX.Common.ResMgr.SetCulture();
            this.SugarOfficeContext = new VALRABEX.AddIn.Sugar.Office.SugarOfficeContext();
            // Init runs before EnableVisualStyles, which takes this context.
            this.SugarOfficeContext.Init();
            log.Debug("Connect::Connect");

            VALRABEX.AddIn.AddInUtils.EnableVisualStyles(SugarOfficeContext);


            //Add this always so that user sees proper error messages
            {
                log.Debug("Enabling global exception handlers");
                // These handlers only log. They do not mark exceptions as handled or stop the host
                // from terminating.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            }
        }


        /// <summary>
        /// Exactly one of the four application fields is left non-null, or none if the host is not
        /// one of these types. The rest of the class picks its branch by testing these fields in
        /// the order Outlook, Word, Excel, Access.
        /// </summary>
        private void SetApplicationFields(Object application)
        {
            //Set the various application fields
            log.Debug("SetApplicationFields");
            this.outlookApp = null;
            this.excelApp = null;
            this.wordApp = null;
            this.accessApp = null;

            if (application is Microsoft.Office.Interop.Outlook.Application)
            {
                this.outlookApp = (Outlook.Application)application;

                log.Debug("application is Outlook.Application");
            }
            else if (application is Microsoft.Office.Interop.Word.Application)
            {
                this.wordApp = (Word.Application)application;

                //Disable the 'Save Normal.dot?' prompt by indicating that it has been saved.
                //Some of the oher AddIns may have changed it.
                try
                {
                    // Word asks whether to save Normal.dot on exit if the template is marked as
                    // changed. Marking it as saved avoids the prompt. A failure here is only
                    // logged, so Word startup continues.
                    this.wordApp.NormalTemplate.Saved = true;
                }
                catch (Exception ex)
                {
                    log.Error("Problem marking Normal.dot as saved:", ex);
                }

                log.Debug("application is Word.Application");
            }
            else if (application is Microsoft.Office.Interop.Excel.Application)
            {
                this.excelApp = (Excel.Application)application;

                log.Debug("application is Excel.Application");
            }
            else if (application is Microsoft.Office.Interop.Access.Application)
            {
                this.accessApp = (Access.Application)application;

                log.Debug("application is Access.Application");
            }

            log.Debug("SetApplicationFields done");
        }


        /// <summary>
        /// Implements the OnConnection method of the IDTExtensibility2 interface.
        /// Receives notification when the Add-in is being loaded.
        /// </summary>
        /// <param name="application">Host application out from which the Add-in  is being loaded.</param>
        /// <param name="connectMode">We indicate how we're being loaded in the addInInstance parameter
        /// to the onConnection method. Indicate, in the UI, that this is how we were loaded.</param>
        /// <param name="addInInst">Represents this Add-in.</param>
        /// <param name="custom">Not used.</param>
        /// 
        public void OnConnection(Object application, Extensibility.ext_ConnectMode connectMode,
            Object addInInst, ref System.Array custom)
        {
            // All failures are caught and logged here, so an exception never reaches the host
            // during load.
            try
            {
                log.Debug("OnConnection. ConnectMode:" + connectMode);
                log.Debug("Application:" + application);
                //Assign the host application to a member variable.
                applicationObject = application;

                log.Debug("addInInstance:" + addInInst);
                addInInstance = addInInst;

                log.Debug("Calling: SetApplicationFields...");
                SetApplicationFields(applicationObject);

                //If the Add-in is connected then setup the UI.
                if (connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
                {
                    log.Debug("Calling OnStartupComplete");
                    OnStartupComplete(ref custom);
                }

                // OnDisconnection removes this subscription. The handler reconnects the CRM
                // session after the machine resumes.
                Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            }
            catch (Exception ex)
            {
                log.Error("OnConnection Exception:", ex);
            }
        }



        /// <summary>
        /// Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        /// Receives notification when the collection of Add-ins has changed.
        /// </summary>
        /// <param name="custom">Not used.</param>
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>
        /// Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        /// Receives notification that the host application has completed loading.
        /// </summary>
        /// <param name="custom">Not used.</param>
        public void OnStartupComplete(ref System.Array custom)
        {
            //Implemented due to errors
            try
            {
                // Any exception is caught and logged at Debug level, so a startup failure leaves
                // the add-in loaded without its UI and does not show an error.
                OnStartupCompleteImpl(ref custom);
            }
            catch (Exception ex)
            {
                log.Debug("Error in OnStartupComplete: ", ex);
            }
        }

        /// <summary>
        /// Implements the OnBeginShutdown method of the IDTExtensibility2
        /// interface. Receives notification that the host application is
        /// being unloaded.
        /// </summary>
        /// <param name="custom">Not used.</param>
        public void OnBeginShutdown(ref System.Array custom)
        {
            log.Debug("OnBeginShutdown");

            //Stop the sugar sync scheduler thread
            syncScheduler.Stop();

            //Remove the Archive button
            Object missing = System.Reflection.Missing.Value;
            // With the ribbon there is no command bar button to remove.
            if (sugarButton != null) sugarButton.Delete(missing);
            sugarButton = null;
            log.Debug("OnBeginShutdown done");
        }


        /// <summary>
        /// Get the caption for the sugarButton control
        /// </summary>
        private string GetItemCaption()
        {
            log.Debug("UpdateCaption");
            // An opened mail inspector takes precedence. Its own caption is used before the
            // explorer selection or the active document is checked.
            VALRABEX.AddIn.Sugar.Office.XMailItem activeItem = GetActiveItem();
            if (activeItem != null)
            {
                return activeItem.GetItemCaption();
            }
            // "----" is the placeholder shown when no single linked item can be found.
            string caption = "----";

            if (outlookApp != null)
            {
                //Test to determing if only one object is selected
                try
                {
                    // A caption is only shown for exactly one selected item. With zero or several
                    // items selected, the placeholder stays.
                    if (outlookApp.ActiveExplorer().Selection.Count == 1)
                    {
                        Microsoft.Office.Interop.Outlook.MailItem singleItem =
                            outlookApp.ActiveExplorer().Selection[1] as Microsoft.Office.Interop.Outlook.MailItem;
                        if (singleItem != null)
                        {
                            string sugarItem = VALRABEX.B.Office.MailItemUtils.GetProperty(ToolContext, singleItem, "SugarItem");
                            if (!String.IsNullOrEmpty(sugarItem))
                            {
                                caption = sugarItem;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Debug("Error getting selected item caption: ", ex);
                }
            }
            else if (wordApp != null)
            {

                //test to determine if the document is bound to an object
                caption = VALRABEX.B.Office.OfficeSupport.getPropertyWord(wordApp.ActiveDocument, "SugarItem");
                // The property lookup returns null when the document has no link, so it is
                // replaced with the placeholder.
                if (caption == null) {
                    caption = "----";
                }
            }
            else if (excelApp != null)
            {

                //test to determine if the document is bound to an object
                caption = VALRABEX.B.Office.OfficeSupport.getPropertyExcel(excelApp.ActiveWorkbook, "SugarItem");
                if (caption == null)
                {
                    caption = "----";
                }
            }
            else if (accessApp != null)
            {

                //test to determine if the document is bound to an object
                caption = VALRABEX.B.Office.OfficeSupport.getPropertyAccess(accessApp, "SugarItem");
                if (caption == null)
                {
                    caption = "----";
                }
            }

            // Example: a mail linked to "Acme" gives "<>" + the localized "Sugar" + " [Acme]". An
            // unlinked item gives "... [----]".
            return "<>" + VALRABEX.Common.Locale.ml.ml_string("Sugar", "Sugar") + " [" + caption + "]";
        }

        private void UpdateCaption()
        {
            log.Debug("UpdateCaption");
            // For command bar hosts, the caption is pushed straight to the button.
            if(!HasRibbon)
            {
                sugarButton.Caption = GetItemCaption();
                log.Debug("Caption set:" + sugarButton.Caption);
                return;
            }

            //Ribbon UI
            try
            {
                //Invalidate the button so that its label is requested again.
                if(ribbonUI != null)
                {
                    // The id must match the button id in the RibbonUI markup. The ribbon then
                    // calls GetCustomButtonLabel again to get the new caption.
                    this.ribbonUI.InvalidateControl("lorroRiaButton");
                }
            }
            catch (Exception ex)
            {
                log.Debug("Error invalidating ribbon UI: ", ex);
            }
        }


        private void sugarButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            // Setting cancel stops the host from running any default action for this button.
            cancel = true;

            //Implemented due to errors
            try
            {
                DoArchive();
            }
            catch (System.InvalidOperationException ex)
            {
                log.Debug("Error archiving document", ex);
                log.Debug("Last response: " + VALRABEX.AddIn.AddInUtils.AddInImpl.CrmWrapperAddIn.GetLastProtocolResponse());
                log.Debug("Last request: " + VALRABEX.AddIn.AddInUtils.AddInImpl.CrmWrapperAddIn.GetLastProtocolRequest());
                string msg = ex.Message + "\n Error at SugarCRM server:\n" + VALRABEX.AddIn.AddInUtils.AddInImpl.CrmWrapperAddIn.GetLastProtocolResponse();
                MessageBox.Show(msg, VALRABEX.Common.Locale.ml.ml_string("LorroRia", "LorroRia"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DoArchive()
        {

            //Set up the SugarCrm wrapper - and force a login if we don't have a session open
            log.Debug("SugarWrapper");
            // The first login attempt is forced. If it fails, the user goes through Connect setup
            // once, and then exactly one more attempt is made before giving up silently.
            if (SugarOfficeContext.InitConnections(true /* forceLogin*/ ) == false /* failed */ )
            {
                //Go to setup and then try to init again
                if ((ToolContext.AddInWrapper as VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn).Connect(null /* Window Parent */, false) )
                {
                    //Disconnect the connection so we wont get a crash
                    (ToolContext.AddInWrapper as VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn).SugarWrapper.Disconnect();

                    if (SugarOfficeContext.InitConnections(true /* forceLogin*/ ) == false /* failed */)
                    {
                        return;
                    }
                    log.Debug("Set up connection settings, and initialized. Proceed to archiving.");
                }
                else
                {
                    return;
                }
            }


            CultureInfo ci = null;
            try
            {
                if (outlookApp != null)
                {

                    log.Debug("Application: Outlook");

                    try
                    {
                        ArrayList emails = new ArrayList();
                        ArrayList appointments = new ArrayList();
                        ArrayList tasks = new ArrayList();
                        ArrayList contacts = new ArrayList();
                        int ii = 0;
                        try
                        {
                            // If reading the selection fails, nothing is archived and the button
                            // caption is not refreshed.
                            ii = outlookApp.ActiveExplorer().Selection.Count;
                        }
                        catch (Exception exx)
                        {
                            log.Error("Exception while trying: outlookApp.ActiveExplorer().Selection.Count", exx);
                            return;
                        }
                        log.Debug("Count of objects selected in explorer:" + ii);
                        for (int jj = 0; jj < ii; jj++)
                        {
                            // Outlook collections are 1-based, hence jj + 1.
                            Object selObject = outlookApp.ActiveExplorer().Selection[jj + 1];
                            log.Debug(string.Format("Object{0}:{1}", jj, selObject));

                            // These are separate if statements, not else-if. An object that
                            // matches none of the types is skipped.
                            if (selObject is Microsoft.Office.Interop.Outlook.MailItem)
                            {
                                Microsoft.Office.Interop.Outlook.MailItem item = (Microsoft.Office.Interop.Outlook.MailItem)selObject;
                                emails.Add(item);
                            }
                            if (selObject is Microsoft.Office.Interop.Outlook.TaskItem)
                            {
                                Microsoft.Office.Interop.Outlook.TaskItem item = (Microsoft.Office.Interop.Outlook.TaskItem)selObject;
                                tasks.Add(item);
                            }
                            if (selObject is Microsoft.Office.Interop.Outlook.AppointmentItem)
                            {
                                Microsoft.Office.Interop.Outlook.AppointmentItem item = (Microsoft.Office.Interop.Outlook.AppointmentItem)selObject;
                                appointments.Add(item);
                            }
                            if (selObject is Microsoft.Office.Interop.Outlook.ContactItem)
                            {
                                Microsoft.Office.Interop.Outlook.ContactItem item = (Microsoft.Office.Interop.Outlook.ContactItem)selObject;
                                contacts.Add(item);
                            }
                        }

                        //Outlook: Store the current outlook app, so that the wrapped protocol will be able to access emails,
                        //which is needed when adding an email to an opportunity because the attachment type is already determined
                        //in XCrmWrapper
                        VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn.g_currentOutlookApp = outlookApp;

                        if (emails.Count > 0)
                        {
                            log.Debug("Archiving:" + emails.Count + " Emails");
                            // The untyped ArrayList is copied into a typed array because DoArchive
                            // takes a typed array. The same pattern is used for tasks,
                            // appointments and contacts below.
                            Microsoft.Office.Interop.Outlook.MailItem[] emails2 = new Microsoft.Office.Interop.Outlook.MailItem[emails.Count];
                            for (int ii2 = 0; ii2 < emails.Count; ii2++)
                            {
                                emails2[ii2] = (Microsoft.Office.Interop.Outlook.MailItem)emails[ii2];
                            }
                            VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn.DoArchive(emails2);
                        }

                        if (tasks.Count > 0)
                        {
                            log.Debug("Archiving:" + tasks.Count + " Tasks");
                            Microsoft.Office.Interop.Outlook.TaskItem[] tasks2 = new Microsoft.Office.Interop.Outlook.TaskItem[tasks.Count];
                            for (int ii2 = 0; ii2 < tasks.Count; ii2++)
                            {
                                tasks2[ii2] = (Microsoft.Office.Interop.Outlook.TaskItem)tasks[ii2];
                            }
                            VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn.DoArchive(tasks2);
                        }
                        if (appointments.Count > 0)
                        {
                            log.Debug("Archiving:" + appointments.Count + " Appointments");
                            Microsoft.Office.Interop.Outlook.AppointmentItem[] appointments2 = new Microsoft.Office.Interop.Outlook.AppointmentItem[appointments.Count];
                            for (int ii2 = 0; ii2 < appointments.Count; ii2++)
                            {
                                appointments2[ii2] = (Microsoft.Office.Interop.Outlook.AppointmentItem)appointments[ii2];
                            }
                            VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn.DoArchive(appointments2);
                        }

                        if (contacts.Count > 0)
                        {
                            log.Debug("Archiving:" + contacts.Count + " Contacts");
                            Microsoft.Office.Interop.Outlook.ContactItem[] contacts2 = new Microsoft.Office.Interop.Outlook.ContactItem[contacts.Count];
                            for (int ii2 = 0; ii2 < contacts.Count; ii2++)
                            {
                                contacts2[ii2] = (Microsoft.Office.Interop.Outlook.ContactItem)contacts[ii2];
                            }
                            VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn.DoArchive(contacts2);
                        }

                        //Outlook: Clear the stored outlook app
                        VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn.g_currentOutlookApp = null;

                        log.Debug("sugarButton_Click: Returning");
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error using archiver", ex);
                        VALRABEX.AddIn.Sugar.Office.SugarOfficeAddIn.g_currentOutlookApp = null;
                        MessageBox.Show(ex.Message, VALRABEX.Common.Locale.ml.ml_string("LorroRia", "LorroRia"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    finally
                    {
                        log.Debug("Outlook security warnings enabled");
                    }
                }
                else if (wordApp != null)
                {
                    // We will do nothing - let normal save happen
                    wordApp.ActiveDocument.Save();

                    //Get the file path
                    String path = wordApp.ActiveDocument.Path;

                    //Get the name of the file
                    String acstrFileName = wordApp.ActiveDocument.Name;

                    //Get the project/opportunity name
                    String projName = VALRABEX.B.Office.OfficeSupport.getPropertyWord(wordApp.ActiveDocument, "SugarItem");
                    //Get the project/opportunity id
                    String projId = VALRABEX.B.Office.OfficeSupport.getPropertyWord(wordApp.ActiveDocument, "SugarId");
                    //Get the type
                    String itemType = VALRABEX.B.Office.OfficeSupport.getPropertyWord(wordApp.ActiveDocument, "SugarType");
                    String noteId = VALRABEX.B.Office.OfficeSupport.getPropertyWord(wordApp.ActiveDocument, "SugarNoteId");
                    String noteName = VALRABEX.B.Office.OfficeSupport.getPropertyWord(wordApp.ActiveDocument, "SugarNoteName");

                    VALRABEX.Common.Model.CrmItemInfo linkedItem = null;
                    // A link is passed only when the name and id are both non-empty and the type
                    // is present. Otherwise linkedItem stays null and DoArchive receives no record.
                    if (projId != null && itemType != null && projName != null && projName.Length > 0 && projId.Length > 0)
                    {
                        linkedItem = new VALRABEX.Common.Model.CrmItemInfo(projId, projName, itemType);
                    }

                    VALRABEX.AddIn.ArchiveDocument.DoArchive(
                        new FileInfo[] { new FileInfo(Path.Combine(path, acstrFileName)) },
                        linkedItem, noteName, noteId, false, false);
                }
                else if (excelApp != null)
                {
                    // Excel archiving requires a licence feature. When it is missing, the user is
                    // warned and nothing is saved or archived.
                    if (VALRABEX.Common.License.LicenseFile.WarnIfMissing(this.ToolContext, VALRABEX.Common.License.ProductFeature.Connector_Excel))
                    {
                        return;
                    }

                    //Store the culture
                    log.Debug("Saving a workbook");
                    ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                    // The thread culture is switched to en-US for the save and the property reads,
                    // then restored below. If the save or a read throws, the outer catch restores it.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    excelApp.ActiveWorkbook.Save();

                    log.Debug("Getting path and name");
                    //Get the file path
                    String path = excelApp.ActiveWorkbook.Path;

                    //Get the name of the file
                    String acstrFileName = excelApp.ActiveWorkbook.Name;

                    log.Debug("Getting path and name");
                    //Get the project/opportunity name
                    String projName = VALRABEX.B.Office.OfficeSupport.getPropertyExcel(excelApp.ActiveWorkbook, "SugarItem");
                    //Get the project/opportunity id
                    String projId = VALRABEX.B.Office.OfficeSupport.getPropertyExcel(excelApp.ActiveWorkbook, "SugarId");
                    //Get the type
                    String itemType = VALRABEX.B.Office.OfficeSupport.getPropertyExcel(excelApp.ActiveWorkbook, "SugarType");
                    String noteId = VALRABEX.B.Office.OfficeSupport.getPropertyExcel(excelApp.ActiveWorkbook, "SugarNoteId");
                    String noteName = VALRABEX.B.Office.OfficeSupport.getPropertyExcel(excelApp.ActiveWorkbook, "SugarNoteName");
                    log.Debug("projId:" + projId);
                    log.Debug("projName:" + projName);
                    log.Debug("itemType:" + itemType);
                    log.Debug("noteId:" + noteId);
                    log.Debug("noteName:" + noteName);
                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;

                    VALRABEX.Common.Model.CrmItemInfo linkedItem = null;
                    // Unlike Word, empty strings are accepted here. Only null values leave linkedItem
                    // null.
                    if (projName != null && projId != null && itemType != null)
                    {
                        linkedItem = new VALRABEX.Common.Model.CrmItemInfo(projId, projName, itemType);
                        log.Debug("Constructing CrmItemInfo:" + linkedItem);
                    }

                    log.Debug("ExcelArchiving");
                    VALRABEX.AddIn.ArchiveDocument.DoArchive(
                        new FileInfo[1] { new FileInfo(Path.Combine(path, acstrFileName)) },
                        linkedItem, noteName, noteId, false, false);
                    log.Debug("ExcelArchiving: Done");
                }
                else if (accessApp != null)
                {
                    // Unlike Word and Excel, no save is done here. The current project file is
                    // archived as it is on disk.
                    log.Debug("Saving an .mdb");
                    log.Debug("Getting path and name");
                    //Get the file path
                    String path = accessApp.CurrentProject.Path;

                    //Get the name of the file
                    String acstrFileName = accessApp.CurrentProject.Name;

                    log.Debug("Getting path and name");
                    //Get the project/opportunity name
                    String projName = VALRABEX.B.Office.OfficeSupport.getPropertyAccess(accessApp, "SugarItem");
                    //Get the project/opportunity id
                    String projId = VALRABEX.B.Office.OfficeSupport.getPropertyAccess(accessApp, "SugarId");
                    //Get the type
                    String itemType = VALRABEX.B.Office.OfficeSupport.getPropertyAccess(accessApp, "SugarType");
                    String noteId = VALRABEX.B.Office.OfficeSupport.getPropertyAccess(accessApp, "SugarNoteId");
                    String noteName = VALRABEX.B.Office.OfficeSupport.getPropertyAccess(accessApp, "SugarNoteName");
                    log.Debug("projId:" + projId);
                    log.Debug("projName:" + projName);
                    log.Debug("itemType:" + itemType);
                    log.Debug("noteId:" + noteId);
                    log.Debug("noteName:" + noteName);

                    VALRABEX.Common.Model.CrmItemInfo linkedItem = null;
                    if (projName != null && projId != null && itemType != null)
                    {
                        linkedItem = new VALRABEX.Common.Model.CrmItemInfo(projId, projName, itemType);
                        log.Debug("Constructing CrmItemInfo:" + linkedItem);
                    }
                    log.Debug("Access Archiving");
                    VALRABEX.AddIn.ArchiveDocument.DoArchive(
                        new FileInfo[1] { new FileInfo(Path.Combine(path, acstrFileName)) },
                        linkedItem, noteName, noteId, false, false);
                    log.Debug("AccessArchiving: Done");
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception: Archive Dialog Failed", ex);
                if (ci != null) System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }
            // This is reached after both success and caught failures, but not after the early
            // returns above.
            UpdateCaption();
        }



        /// <summary>
        /// Only mail items opened in an inspector are tracked. Other item types are ignored.
        /// </summary>
        private void myInspectors_NewInspector(Microsoft.Office.Interop.Outlook.Inspector Inspector)
        {
            log.Debug("myInspectors_NewInspector");
            try
            {
                Object mailItem = Inspector.CurrentItem;
                if (mailItem is Outlook.MailItem)
                {
                    Outlook.MailItem selItem = null;
                    try
                    {
                        Outlook._Explorer explorer = outlookApp.Application.ActiveExplorer();
                        if (explorer != null)
                        {
                            // The explorer selection is attached only when exactly one item is
                            // selected. A selected non-mail item makes the cast throw, and that
                            // throw is logged as expected.
                            if (explorer.Selection.Count == 1)
                            {
                                selItem = (Outlook.MailItem)explorer.Selection[1];
                            }
                            Marshal.ReleaseComObject(explorer);
                        }
                    }
                    catch (Exception ex)
                    {
                        //it will happen
                        log.Error("Expected Exception:", ex);
                    }

                    VALRABEX.AddIn.Sugar.Office.XMailItem xMail = new VALRABEX.AddIn.Sugar.Office.XMailItem(mailItem, selItem, HasRibbon);
                    xMail.Item_Closed += new VALRABEX.AddIn.Sugar.Office.XEventHandler(myMail_Item_Closed);
                    // Adding a HashCode that is already present makes Hashtable throw. That
                    // exception is caught and logged below, and the item is not tracked.
                    this.myActiveItems.Add(xMail.HashCode, xMail);
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception while trying: outlookApp.ActiveExplorer().Selection.Count", ex);
            }

        }

        private void myMail_Item_Closed(System.Object sender, VALRABEX.AddIn.Sugar.Office.XEventArgs e)
        {
            log.Debug("myMail_Item_Closed");
            // Removing a key that is not present does nothing in Hashtable.
            this.myActiveItems.Remove(e.HashCode);
        }

        private void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            log.Debug("CurrentDomain_UnhandledException", (Exception)e.ExceptionObject);
        }

        private void Application_ThreadException(Object sender, ThreadExceptionEventArgs e)
        {
            log.Debug("Application_ThreadException", e.Exception);
        }

        private void SystemEvents_PowerModeChanged(Object sender, PowerModeChangedEventArgs e)
        {
            log.Debug("System power model changed: " + e.Mode);

            if (e.Mode == PowerModes.Resume)
            {
                log.Debug("OS is about to resume. Mark all connections as closed.");
                
                // The reconnect is only done when a session was open before suspend, so a user who
                // was never logged in is not prompted.
                if (ToolContext != null && ToolContext.CrmWrapper.IsConnected())
                {
                    // After resume, the service connection will be dropped.
                    // We can call session_get to find whether we have a valid
                    // session or not. But we prefer the brute force version -
                    // an explicit disconnect/connect.
                    log.Debug("Forcing disconnect");
                    ToolContext.CrmWrapper.Disconnect();
                    log.Debug("Forcing reconnect");
                    ToolContext.CrmWrapper.Connect();
                }
            }
        }


        string Microsoft.Office.Core.IRibbonExtensibility.GetCustomUI(string RibbonID)
        {
            //tell the system we will have custom menu bar-related UI
            //as if we weren't supporting the ribbon
            if(ButtonAdded)
            {
                // This host already has the command bar button, so an empty markup string adds no
                // ribbon controls.
                return "";
            }

            // Returning the markup means the ribbon is used, so UpdateCaption invalidates the
            // ribbon control instead of setting sugarButton.
            HasRibbon = true;
            return Connector.Resource.RibbonUI;
        }

        /// <summary>
        /// Stores the ribbon UI; called by the system as the ribbon loads.
        /// </summary>
        /// <param name="ribbon">The ribbon UI object.</param>
        public void OnRibbonUILoaded(Object ribbon)
        {
            // This stays null if the host passes an object that is not an IRibbonUI. UpdateCaption
            // checks for null before invalidating.
            ribbonUI = ribbon as IRibbonUI;
        }


        /// <summary>
        /// Mail item was created through an inspector. 
        /// </summary>
        public VALRABEX.AddIn.Sugar.Office.XMailItem GetActiveItem()
        {
            // An item is returned only when exactly one inspector item is tracked. With several
            // open mails, the function returns null and the caller falls back to the explorer or
            // document path.
            if (this.myActiveItems != null && this.myActiveItems.Count == 1)
            {
                foreach (VALRABEX.AddIn.Sugar.Office.XMailItem item in myActiveItems.Values)
                {
                    if (item != null)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        public void OnLorroRiaButton(object control)
        {
            VALRABEX.AddIn.Sugar.Office.XMailItem activeItem = GetActiveItem();
            if (activeItem != null)
            {
                // An open inspector item handles its own action. Otherwise the selection or the
                // open document is archived.
                activeItem.OnItemAction();
            }
            else
            {
                DoArchive();
            }
            UpdateCaption();
        }

        /// <summary>
        /// Named by the ribbon markup's getLabel callback. Renaming it breaks the label lookup.
        /// </summary>
        public string GetCustomButtonLabel(object control)
        {
            return GetItemCaption();
        }

        public System.Object GetButtonImage(object control)
        {
            return VALRABEX.Common.ResMgr.getImage();
        }

    }

    /// <summary> 
    ///   A strongly-typed resource class, for looking up localized strings, etc. 
    /// </summary> 
    // This class was auto-generated by the StronglyTypedResourceBuilder 
    // class via a tool like ResGen or Visual Studio. 
    // To add or remove a member, edit your .ResX file then rerun ResGen 
    // with the /str option, or rebuild your VS project. 
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource()
        {
        }

        /// <summary> 
        ///   Returns the cached ResourceManager instance used by this class. 
        /// </summary> 
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created lazily on first use and then reused. The check has no
                // lock, so two threads could each create one, and the last write wins.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Connector.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary> 
        /// Overrides the current threads CurrentUICulture property for all 
        /// resource lookups using this strongly typed resource class. 
        /// </summary> 
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        /// <summary> 
        ///   Looks up a localized string similar to &lt;?xml version=&quot;1.0&quot; encoding=&quot;utf-8&quot; ?&gt;
        ///&lt;customUI xmlns=&quot;http://schemas.microsoft.com/office/2009/07/customui&quot; onLoad=&quot;OnRibbonUILoaded&quot;&gt;
        ///  &lt;ribbon&gt;
        ///    &lt;tabs&gt;
        ///      &lt;tab id=&quot;customEmails&quot; label=&quot;Emails&quot; insertAfterMso=&quot;TabHome&quot;&gt;
        ///        &lt;group id=&quot;testGroup&quot; label=&quot;SugarCRM&quot;&gt;
        ///          &lt;button id=&quot;lorroRiaButton&quot; image=&quot;App_Icon&quot; size=&quot;large&quot; label=&quot;GetCustom(ButtonLabel)&quot; onAction=&quot;OnLorroRiaButton&quot; getLabel=&quot;GetCustomButtonLabe [rest of string was truncated]&quot;;.
        /// </summary> 
        internal static string RibbonUI
        {
            get
            {
                // A null resourceCulture makes the lookup use the current UI culture.
                return ResourceManager.GetString("RibbonUI", resourceCulture);
            }
        }
    }
}
