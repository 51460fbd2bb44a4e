/*
 * Hooks the add-in into its host at startup and unhooks it at disconnection. When the host is
 * Outlook, startup creates the table of active items and subscribes to new inspectors and to
 * selection changes in the active explorer. When HasRibbon is false, it adds a button to the
 * Standard command bar of whichever host application is set. It then creates a control on the
 * startup thread for the sync adapter and starts the sync scheduler for Outlook only.
 * Disconnection stops the scheduler, detaches the Outlook and power-mode handlers, and clears
 * applicationObject.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Microsoft.Office.Core;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace Connector
{
    /// <summary>
    /// The startup and disconnection half of the add-in object.
    /// </summary>
    public partial class Connect
    {
        private Outlook.Explorer myExplorer;

        /// <summary>
        /// Tracks opened mails and the explorer's selection (for the caption), adds the legacy
        /// command bar button when the host asked for no ribbon, and starts the sync scheduler.
        /// </summary>
        private void OnStartupCompleteImpl(ref System.Array custom)
        {
            log.Debug("OnStartupCompleteImpl");
            // A new table replaces any earlier one on each startup.
            myActiveItems = new Hashtable();

            if (outlookApp != null)
            {
                myInspectors = (Outlook.InspectorsClass)outlookApp.Inspectors;
                myInspectors.NewInspector += new Outlook.InspectorsEvents_NewInspectorEventHandler(myInspectors_NewInspector);
                // Kept in a field so that OnDisconnection can unsubscribe from this same explorer
                // object.
                myExplorer = outlookApp.ActiveExplorer();
                myExplorer.SelectionChange += new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(UpdateCaption);
            }

            if (!HasRibbon)
            {
                // Outlook takes precedence, then Word, Excel and Access; if none of them is set,
                // bars stays null and no button is added.
                CommandBars bars = null;
                if (outlookApp != null)
                    bars = outlookApp.ActiveExplorer().CommandBars;
                else if (wordApp != null)
                    bars = wordApp.CommandBars;
                else if (excelApp != null)
                    bars = excelApp.CommandBars;
                else if (accessApp != null)
                    bars = (CommandBars)accessApp.CommandBars;
                if (bars != null)
                {
                    object missing = System.Reflection.Missing.Value;
                    CommandBar bar = bars["Standard"];
                    // The final true adds the button as temporary, so the host does not keep it in
                    // its saved command bars.
                    sugarButton = (CommandBarButton)bar.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, true);
                    sugarButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
                    sugarButton.Tag = "LorroRia";
                    sugarButton.Picture = VALRABEX.Common.ResMgr.getImage();
                    sugarButton.Visible = true;
                    sugarButton.Click += new _CommandBarButtonEvents_ClickEventHandler(sugarButton_Click);
                    ButtonAdded = true;
                    UpdateCaption();
                }
            }

            // The sync runs on a worker thread; the Outlook calls are marshalled to this one.
            VALRABEX.AddIn.Sugar.Office.Sync.OutlookAdapter.outlookContext = new Control();
            VALRABEX.AddIn.Sugar.Office.Sync.OutlookAdapter.outlookContext.CreateControl();
            if (outlookApp != null)
                syncScheduler.Start();
        }

        /// <summary>
        /// Implements the OnDisconnection method of the IDTExtensibility2 interface.
        /// </summary>
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            log.Debug("OnDisconnection. Mode:" + disconnectMode);
            // The host raises OnBeginShutdown only when it is shutting down, so for any other
            // disconnect mode it is called here, and only if a button exists.
            if (disconnectMode != Extensibility.ext_DisconnectMode.ext_dm_HostShutdown && sugarButton != null)
                OnBeginShutdown(ref custom);
            syncScheduler.Stop();
            if (myInspectors != null)
                myInspectors.NewInspector -= new Outlook.InspectorsEvents_NewInspectorEventHandler(myInspectors_NewInspector);
            if (myExplorer != null)
                myExplorer.SelectionChange -= new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(UpdateCaption);
            Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            applicationObject = null;
        }
    }
}
