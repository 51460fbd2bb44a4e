/*
 * Wraps one Outlook mail item opened in an inspector and links it to Sugar records stored in its
 * SugarId, SugarType and SugarItem properties as semicolon-separated, index-aligned lists. The
 * constructor hooks Send and Close, and without a ribbon it adds a temporary command bar button. A
 * click saves the mail, opens the ArchiveEmail dialog through DoAssignArchivedEmail and archives
 * at once if the mail was already sent. On Send, a mail with a SugarId is archived through
 * DoArchiveToAssigned, and the send is cancelled if no connection can be made. Close releases the
 * command bar objects and raises Item_Closed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

using Outlook = Microsoft.Office.Interop.Outlook;

using VALRABEX.Common;
using Locale = VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
using VALRABEX.B.Sugar;

using VALRABEX.B.Office;

namespace VALRABEX.AddIn.Sugar.Office
{
    using Office = Microsoft.Office.Core;

    public class XMailItem
    {

        #region properties

        public ToolContext ToolContext
        {
            get { return AddInUtils.AddInImpl.ToolContext; }
        }

        /// <summary>
        /// Raised from the Close handler after cleanup, carrying HashCode.
        /// </summary>
        public event XEventHandler Item_Closed;

        public bool HasRibbon { get; set; }

        /// <summary>
        /// Hash of the COM wrapper object for the mail.
        /// </summary>
        public int HashCode
        {
            get { return myMailItem.GetHashCode(); }
        }

        #endregion

        #region vars

        Outlook.MailItem myMailItem;
        Outlook.InspectorClass myInspector = null;

        /// <summary>
        /// Hash of the mail at construction. Send and the button click compare against it, and Send
        /// sets it to 0 after saving, so later Send events and button clicks no longer match.
        /// </summary>
        int myID;

        Office.CommandBar myCommandBar;
        Office.CommandBarButton myButton;

        Outlook.MailItem parentMail;

        /// <summary>
        /// Missing.Value, passed for the optional arguments of the COM Add call.
        /// </summary>
        object myMissing;

        #endregion

        #region constructor
        /// <summary>
        /// Wraps a mail opened in its own inspector; without a ribbon the inspector gets its own
        /// command bar button.
        /// </summary>
        public XMailItem(object item, Outlook.MailItem selected, bool hasRibbon)
        {
            myMailItem = (Outlook.MailItem)item;
            parentMail = selected;
            HasRibbon = hasRibbon;
            myMissing = Missing.Value;
            myID = myMailItem.GetHashCode();
            ((Outlook.ItemEvents_10_Event)myMailItem).Send += new Outlook.ItemEvents_10_SendEventHandler(myMailItem_Send);
            ((Outlook.ItemEvents_10_Event)myMailItem).Close += new Outlook.ItemEvents_10_CloseEventHandler(myMailItem_Close);
            if (!HasRibbon)
            {
                myInspector = (Outlook.InspectorClass)myMailItem.GetInspector;
                myCommandBar = myInspector.CommandBars["Standard"];
                // The last argument marks the button temporary, so Office does not persist it with
                // the command bar.
                myButton = (Office.CommandBarButton)myCommandBar.Controls.Add(Office.MsoControlType.msoControlButton, myMissing, myMissing, myMissing, true);
                myButton.Style = Office.MsoButtonStyle.msoButtonIconAndCaption;
                // The Tag carries this mail's hash, which the click handler compares against myID
                // to act only for its own button.
                myButton.Tag = myID.ToString();
                SetImage();
                UpdateCaption();
                myButton.Click += new Office._CommandBarButtonEvents_ClickEventHandler(myButton_Click);
            }
        }

        private void myMailItem_Close(ref bool Cancel)
        {
            CleanUp();
            if (Item_Closed != null)
                Item_Closed(this, new XEventArgs(HashCode));
        }
        #endregion

        #region events
        /// <summary>
        /// Runs only while the mail's hash still equals myID; the mail is saved first so its
        /// properties are stored before archiving. Exceptions are logged and the send goes ahead.
        /// </summary>
        private void myMailItem_Send(ref bool Cancel)
        {
            log.Debug("myMailItem_Send");
            log.Debug("myMailItem hash:" + myMailItem.GetHashCode());
            log.Debug("myId:" + myID);
            log.Debug("conversationIndex:" + myMailItem.ConversationIndex);
            log.Debug("entryId:" + myMailItem.EntryID);

            if (myMailItem.GetHashCode() != myID) return;

            myMailItem.Save();
            myID = 0;

            try
            {
                string sugarId = MailItemUtils.GetProperty(ToolContext, myMailItem, "SugarId");

                if (!string.IsNullOrEmpty(sugarId))
                {
                    bool canArchive = ToolContext.InitConnections(false);
                    if (!canArchive)
                    {
                        log.Debug("Cancel email message archiving : no connection to SugarCRM at the moment");
                        // Setting Cancel stops the send, so the mail stays unsent rather than
                        // leaving without being archived.
                        Cancel = true;
                        return;
                    }
                    // The recipients are read here only for the log.
                    string[] recipients = OfficeSupport.getSenderAndRecipientsEmailAddresses(myMailItem);
                    log.Debug("Recipients length: " + recipients.Length);
                    DoArchiveToAssigned(myMailItem, true);
                }
            }
            catch (System.Exception ex)
            {
                log.Debug("Exception in DoArchiveToAssigned: ", ex);
            }

            log.Debug("myMailItem_Send: done");
        }


        #endregion

        #region methods

        #region Button utilities
        /// <summary>
        /// Tries up to four times, sleeping 100 ms after each failure, and falls back to a built-in
        /// FaceId when no attempt succeeds.
        /// </summary>
        protected void SetImage()
        {
            System.Threading.Thread.Sleep(10);
            for (int i = 0; i <= 3; i++)
            {
                try
                {
                    myButton.Picture = ResMgr.getImage();
                    return;
                }
                catch (System.Exception ex)
                {
                    log.Debug("Exception:", ex);
                    //SOMETIMES the assembly is not loaded yet!
                    System.Threading.Thread.Sleep(100);
                }
            }
            myButton.FaceId = 1044;
        }
        /// <summary>
        /// Only the no-ribbon mode created the button and bar, so only then are they released; a
        /// release failure is logged.
        /// </summary>
        private void CleanUp()
        {
            log.Debug("CleanUp");
            try
            {
                if (!HasRibbon)
                {
                    //Remove trap
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myButton);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myCommandBar);
                }
            }
            catch (System.Exception ex)
            {
                log.Debug("Exception: ", ex);
                System.Threading.Thread.Sleep(100);
            }
            log.Debug("CleanUp done");
        }
        /// <summary>
        /// Returns "----" as the name when the SugarItem property is empty or cannot be read,
        /// giving "&lt;&gt;Sugar [----]" for an unlinked mail with the default label.
        /// </summary>
        public string GetItemCaption()
        {
            string sId = "----";
            try
            {
                sId = MailItemUtils.GetProperty(ToolContext, myMailItem, "SugarItem");
                if (string.IsNullOrEmpty(sId)) sId = "----";
            }
            catch (System.Exception ex)
            {
                log.Debug("Exception: ", ex);
                System.Threading.Thread.Sleep(100);
            }
            return "<>" + Locale.ml.ml_string("Sugar", "Sugar") + " [" + sId + "]";
        }
        private void UpdateCaption()
        {
            log.Debug("UpdateCaption");
            try
            {
                if (!HasRibbon)
                {
                    myButton.Caption = GetItemCaption();
                }
            }
            catch (System.Exception ex)
            {
                log.Debug("Exception: ", ex);
                System.Threading.Thread.Sleep(100);
            }
            log.Debug("UpdateCaption done");
        }
        #endregion

        /// <summary>
        /// SugarAdditionalEmailFields lists field names separated by semicolons; each trimmed name
        /// becomes a key whose value is the mail property of the same name, or "" when absent, so
        /// "a; b" fills fields a and b. Returns null when the list is empty or the Emails module
        /// cannot be resolved.
        /// </summary>
        private CrmItem GetMailItemEmailProps(Outlook.MailItem mi)
        {
            string propList = MailItemUtils.GetProperty(ToolContext, mi, "SugarAdditionalEmailFields");
            if ((propList ?? "").Length == 0)
                return null;
            CrmItem res = new CrmItem(ToolContext, "Emails", null);
            if (res == null || res.module == null)
                return null;
            string[] items = propList.Split(new char[] { ';' });
            foreach (string item in items)
            {
                res[item.Trim()] = (MailItemUtils.GetProperty(ToolContext, mi, item.Trim()) ?? "");
            }
            return res;
        }
        /// <summary>
        /// Дальнейшая архивация письма после отправки
        /// </summary>
        public void DoArchiveToAssigned(Outlook.MailItem mail, bool outgoing)
        {
            string sugarType = MailItemUtils.GetProperty(ToolContext, mail, "SugarType");
            string sugarItem = MailItemUtils.GetProperty(ToolContext, mail, "SugarItem");
            string sugarId = MailItemUtils.GetProperty(ToolContext, mail, "SugarId");
            string sugarIgnoreAttachments = MailItemUtils.GetProperty(ToolContext, mail, "SugarIgnoreAttachments");

            // Splits the three link properties by semicolon and pairs entries by index; "1;;2"
            // yields two records, skipping the empty id. The names collected in disps are listed
            // in the confirmation message.
            if (sugarId.Length == 0) return;

            string[] ids = sugarId.Split(new char[] { ';' });
            string[] types = sugarType.Split(new char[] { ';' });
            string[] names = sugarItem.Split(new char[] { ';' });

            List<CrmItemInfo> items = new List<CrmItemInfo>();
            string disps = "";
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] != null && ids[i].Length > 0)
                {
                    CrmItemInfo ici = new CrmItemInfo(ids[i], names[i], types[i]);
                    disps += "\n\t" + names[i];
                    items.Add(ici);
                }
            }

            if ((ids != null) && (ids.Length > 0))
            {

                bool received = true;
                if (mail != null && mail.ReceivedByEntryID != null)
                {
                    // A ReceivedByEntryID of length 2 counts as received; when it is null the mail
                    // is treated as received.
                    received = mail.ReceivedByEntryID.Length == 2;
                }
                CrmItem emailProps = GetMailItemEmailProps(mail);

                // Attachments are left out only when SugarIgnoreAttachments is exactly "Y"; the
                // last ArchiveEmail argument is true only when the property is null or empty.
                MailItemInfo mci = OfficeWrapper.InitEmailDataItem(ToolContext, mail, received, sugarIgnoreAttachments != "Y");

                AddInUtils.AddInImpl.CrmWrapperAddIn.ArchiveEmail(ToolContext, mci, items.ToArray(), received, true, null, null, emailProps, (sugarIgnoreAttachments ?? "") == "");

                // Writes the archived links back onto the mail after archiving.
                MailItemUtils.SetMailItemsItem(ToolContext, mail, items.ToArray(), null, sugarIgnoreAttachments ?? "");

                MessageBox.Show(null, Locale.ml.ml_string(70, "E-mail: ") + mail.Subject + "\n" + Locale.ml.ml_string(71, "Archived to: ") + disps, Locale.ml.ml_string("LorroRiaAddin", "LorroRia Add-In"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Unlike DoArchiveToAssigned, this parse tolerates shorter type and name lists: a missing
        /// name becomes "???" and an entry without a type is skipped. The parsed records are
        /// preselected in the ArchiveEmail dialog.
        /// </summary>
        public CrmItemInfo[] DoAssignArchivedEmail(Outlook.MailItem mail)
        {

            log.Debug("DoAssignArchivedEmail");
            string sugarId = MailItemUtils.GetProperty(ToolContext, mail, "SugarId");
            string sugarType = MailItemUtils.GetProperty(ToolContext, mail, "SugarType");
            string sugarItem = MailItemUtils.GetProperty(ToolContext, mail, "SugarItem");
            string sugarIgnoreAttachments = MailItemUtils.GetProperty(ToolContext, mail, "SugarIgnoreAttachments");

            log.Debug("SugarId:" + sugarId);
            log.Debug("SugarType:" + sugarType);
            log.Debug("SugarItem:" + sugarItem);
            log.Debug("SugarIgnoreAttachments:" + sugarIgnoreAttachments);
            
            string[] itemId = sugarId.Split(new char[] { ';' });
            string[] itemType = sugarType.Split(new char[] { ';' });
            string[] itemName = sugarItem.Split(new char[] { ';' });

            log.Debug("itemId.Length:" + itemId.Length);
            log.Debug("itemType.Length:" + itemType.Length);
            log.Debug("itemName.Length:" + itemName.Length);

            List<CrmItemInfo> items = new List<CrmItemInfo>();
            for (int i = 0; i < itemId.Length; i++)
            {
                if (itemId[i] != null && itemId[i].Length > 0)
                {
                    string itemNameCurrent = itemName.Length <= i ? "???" : itemName[i];
                    string itemTypeCurrent = itemType.Length <= i ? "" : itemType[i];
                    if (itemTypeCurrent.Length == 0)
                        continue;
                    log.Debug("Creating type:"+itemTypeCurrent+" name:"+itemNameCurrent+" id:"+itemId[i]);
                    CrmItemInfo ici = new CrmItemInfo(itemId[i], itemNameCurrent, itemTypeCurrent);
                    items.Add(ici);
                    log.Debug("DoAssignProject: pre-archiving for an item:" + ici);
                }
            }


            MailItemInfoList mil = new MailItemInfoList();
            mil.Add(OfficeWrapper.InitEmailDataItem(ToolContext, mail, true, string.IsNullOrEmpty(sugarIgnoreAttachments)));
            ArchiveEmail ae = new ArchiveEmail(mil, sugarIgnoreAttachments??"");

            ae.sugarItemSelector.SelectItems(items.ToArray());

            // On OK the selection and any extra email fields are written to the mail and the
            // selection is returned; on cancel the link properties are cleared and an empty array
            // is returned.
            if (ae.ShowDialog() == DialogResult.OK)
            {
                Cursor.Current = Cursors.WaitCursor;

                MailItemUtils.SetMailItemsItem(ToolContext, mail, ae.getSelectedInfo(), null, ae.IgnoreAttachments);
                CrmItem emailProps = ae.EmailPropsItem;
                if (emailProps != null)
                {
                    SugarOfficeAddIn.SetMailItemEmailProps(ToolContext, mail, emailProps);
                }

                log.Debug("DoAssignArchivedEmail dialog: finished");
                return ae.getSelectedInfo();

            }
            Cursor.Current = Cursors.WaitCursor;
            MailItemUtils.SetMailItemsItem(ToolContext, mail, new CrmItemInfo[]{}, null, "");

            log.Debug("DoAssignArchivedEmail: cancelled");
            return new CrmItemInfo[] { };
        }

        /// <summary>
        /// Does nothing without a connection. The mail is saved before the dialog so the properties
        /// are written to a stored item. Immediate archiving happens only for an already sent mail
        /// with at least one selected record; unsent mails are left to the Send handler.
        /// </summary>
        public void OnItemAction()
        {
            if (ToolContext.InitConnections(false))
            {
                log.Debug("myMailItem.Save: before archiving");
                myMailItem.Save();
                CrmItemInfo[] res = DoAssignArchivedEmail(myMailItem);
                if (res.Length > 0 && myMailItem.Sent)
                {
                    DoArchiveToAssigned(myMailItem, false);
                }
            }
        }
        private void myButton_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            log.Debug("myButton_Click");

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                if (Ctrl.Tag != myID.ToString()) return;

                OnItemAction();
                // Refreshes the caption so the button shows the record names just assigned.
                UpdateCaption();
            }
            catch (System.Exception ex)
            {
                log.Debug("Exception: ", ex);
                System.Threading.Thread.Sleep(100);
            }
            log.Debug("myButton_Click finished");
        }
        #endregion

        #region data
        static private log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
