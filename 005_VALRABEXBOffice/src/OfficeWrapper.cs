/*
 * Connects CRM data to Outlook. It composes a new mail linked to CRM records, converts an Outlook
 * mail into a MailItemInfo, and fills a CrmItem's display fields from the mail's properties. Field
 * values are read by property name through reflection on the _MailItem interface. A lazily built
 * table of property names to type names decides whether a value is converted as a date. COM
 * objects created in ComposeEmail are released with Marshal.ReleaseComObject once they have been
 * used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Outlook;
using VALRABEX.B.Office;
using VALRABEX.Common.Locale;
using log4net;
using Redemption;

namespace VALRABEX.B.Office
{
	public class OfficeWrapper : BackendWrapper
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public string Name { get; set; }

		public OfficeWrapper()
		{
			this.Name = "MSOffice";
		}

		/// <summary>
		/// Creates, fills and shows a new mail and links it to the given CRM items. When Outlook
		/// has no active explorer window, one is opened on the Inbox first and is closed, together
		/// with Outlook, after the mail is shown. Otherwise the running instance is left open.
		/// </summary>
		public void ComposeEmail(ToolContext tc, string addressTo, string nameTo, string subject, string body, string attachmentPath, string attachmentName, CrmItemInfo[] pinf, string contact_id)
		{
			bool needToQuit = false;
			Microsoft.Office.Interop.Outlook.Application objOutlook = new Microsoft.Office.Interop.Outlook.Application();
			Explorer explorer = null;
			if (objOutlook.ActiveExplorer() == null) {
				NameSpace ns = objOutlook.GetNamespace ("MAPI");
				explorer = objOutlook.Explorers.Add (ns.GetDefaultFolder (Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox), 
					Microsoft.Office.Interop.Outlook.OlFolderDisplayMode.olFolderDisplayNormal);
				explorer.Activate ();
				if (Marshal.IsComObject(ns)) Marshal.ReleaseComObject(ns);
				needToQuit = true;
			}

			Microsoft.Office.Interop.Outlook.MailItem newItem = (Microsoft.Office.Interop.Outlook.MailItem)objOutlook.CreateItem (Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
			// Produces the form name<address> with no space between the two parts.
			newItem.To = nameTo + "<" + addressTo + ">";
			if (attachmentPath != null && attachmentPath.Length > 0) {
                // The file is added by value, and attachmentName becomes its display name.
                newItem.Attachments.Add (attachmentPath, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, 1, attachmentName);				
			}

			if (body != null && body.Length > 0) {
				// Any non-empty body is treated as HTML.
				newItem.HTMLBody = body;
				newItem.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;
			}

			if (subject != null && subject.Length > 0) {
				newItem.Subject = subject;
			}

			// The item is saved before SetMailItemsItem writes to it; ignoreAttachments is fixed
			// to "A".
			newItem.Save ();
			VALRABEX.B.Office.MailItemUtils.SetMailItemsItem (tc, newItem, pinf, contact_id, "A");
			// Display(true) shows the mail modally, so the release and quit steps below run only
			// after that window closes.
			newItem.Display (true);
			if (Marshal.IsComObject(newItem)) Marshal.ReleaseComObject(newItem);

			if (needToQuit) {
				explorer.Close ();
				objOutlook.Quit ();
				if (Marshal.IsComObject(explorer)) Marshal.ReleaseComObject(explorer);
				
			}
			if (Marshal.IsComObject(objOutlook)) Marshal.ReleaseComObject(objOutlook);
		}
		
		/// <summary>
		/// Builds a MailItemInfo holding the text and HTML bodies, subject, sender, To/CC/BCC
		/// addresses and names, EntryID values and UTC message date. When includeAttachments is
		/// true it also adds one entry per attachment. _item must be a MailItem, or the cast
		/// throws.
		/// </summary>
		public static MailItemInfo InitEmailDataItem (ToolContext tc, Object _item, bool sent, bool includeAttachments)
		{
			Microsoft.Office.Interop.Outlook.MailItem item = (Microsoft.Office.Interop.Outlook.MailItem)_item;
            SafeMailItem itemS = RedemptionLoader.new_SafeMailItem();
            itemS.Item = item;
			
			String bodyText = item.Body;
			String bodyHtml = item.HTMLBody;
			String subject = item.Subject;

			string addrTo, addrCC, addrBCC;
            string nameTo, nameCC, nameBCC;
            OfficeSupport.getEmailAddressesNames (item, out addrTo, out nameTo, out addrCC, out nameCC, out addrBCC, out nameBCC);

            log.Debug ("Email TO: " + itemS.To + " CC:" + itemS.CC + " SenderEmailAddress: " + itemS.SenderEmailAddress + " addrTo: " + addrTo + " addrCC: " + addrCC + " addrBCC:" + addrBCC);
			
            // For sent items the date is SentOn when sent is true and ReceivedTime when it is
            // false; unsent drafts use the current time.
            DateTime msgTime = DateTime.Now;
            if (item.Sent) {
                if (sent) {
                    msgTime = item.SentOn;
                } else {
                    msgTime = item.ReceivedTime;
                }
            }
			msgTime.ToUniversalTime();

			var EntryID = item.EntryID;

			string senderEmail = OfficeSupport.getSenderEmail (item);
            string senderName = itemS.SenderName;

            // for sent items without a sender address use the current user's address
            if (sent) {
                if (String.IsNullOrEmpty (senderEmail)) {
                    senderEmail = OfficeSupport.getCurrentUserEmail();
                }
            }

            MailItemInfo mii = new MailItemInfo (item, subject, bodyText, bodyHtml, senderEmail, 
                senderName, addrTo, nameTo, addrCC, nameCC, addrBCC, nameBCC);

            mii["EntryID"] = item.EntryID;
            mii["ReceivedByEntryID"] = item.ReceivedByEntryID;
            mii["ReceivedOnBehalfOfEntryID"] = item.ReceivedOnBehalfOfEntryID;

            mii.MessageDate = msgTime.ToUniversalTime();
            mii.SenderAndRecepientEmailAddresses.AddRange (OfficeSupport.getSenderAndRecipientsEmailAddresses (item));
   
            if (includeAttachments) {
                foreach (Microsoft.Office.Interop.Outlook.Attachment a in item.Attachments) {
                    MailAttachmentInfoOutlook att = new MailAttachmentInfoOutlook(item);
                    att.MailItem = mii;
                    att.Name = a.DisplayName;
                    att.FileName = a.FileName;
                    // Tag keeps the Outlook attachment object for later use; the attachment
                    // contents are not read here.
                    att.Tag = a;
                    mii.Attachments.Add (att);
                }
            }

            return mii;
		}

		public void InitCrmItemFromEmail (CrmItem item, MailItemInfo miinfo)
		{
            // If miinfo.Tag does not hold a _MailItem, mail is null.
            _MailItem mail = miinfo.Tag as _MailItem;
			GrabItemData (item, mail);
		}

		/// <summary>
		/// For each display field with relatedOutlookProperties, reads the listed comma-separated
		/// Outlook properties and stores them, joined by spaces, under the field's name. For
		/// example, "Subject, SentOn" gives the subject text, a space and the UTC sent time. A
		/// property that fails to read is logged and skipped, and the others are still used.
		/// </summary>
		private void GrabItemData (CrmItem item, _MailItem mail)
		{
			string[] listItemProp = null;
			foreach (CrmDisplayField field in item.module.displayFields) {
                if (field.relatedOutlookProperties != null && field.relatedOutlookProperties.Length > 0) {
					listItemProp = field.relatedOutlookProperties.Trim ().Split (new char[]{ ',' });
					String sValue = "";
					foreach (string it in listItemProp) {
						try {
							sValue += ReadItemProp (mail, it.Trim ()) + " ";
						} catch (System.Exception e) {
							log.Error ("Error grabbing property:" + it + " of module:" + item.module.name, e);
						}
					}
					
					// Trim removes the space added after the last value.
					item ["" + field.name] = sValue.Trim ();
				}
			}
		}

        /// <summary>
        /// Collects the names and types of the mail item properties.
        /// </summary>
        /// <returns>The outlook mail fields list.</returns>
		private Hashtable GetOutlookMailFieldsList() {
            // Built once per OfficeWrapper instance and cached in mailProps. The Email1EntryID,
            // Email2EntryID and Email3EntryID properties are left out, so those names have no type
            // entry.
            if (mailProps == null) {
                mailProps = new Hashtable ();
                Type oType = typeof(_MailItem);
                for (int i = 0; i < oType.GetProperties ().Length; i++) {
                    string pName = oType.GetProperties () [i].Name;
                    if (!pName.Equals ("Email1EntryID") && !pName.Equals ("Email2EntryID") && !pName.Equals ("Email3EntryID")) {
                        mailProps [pName] = oType.GetProperties () [i].PropertyType.ToString ();
                    }
                }
            }
            return mailProps;
		}

		/// <summary>
		/// Names listed as System.DateTime are parsed with the current culture and returned as UTC
		/// text; every other value is returned through ToString().
		/// </summary>
		private string ReadItemProp (_MailItem oItem, String strProp)
		{
			Hashtable lstMailProp = GetOutlookMailFieldsList ();
			Type oType = typeof(_MailItem);
			
			String propName = strProp;
			// Names missing from the table give the type "" and take the non-date path. A name
			// that is not a property makes InvokeMember throw, and GrabItemData catches that.
			String propType = lstMailProp [propName] + "";
			String response = "";
			
			if (propType.Equals ("System.DateTime")) {
				Object date = oType.InvokeMember (propName, BindingFlags.GetProperty, null, oItem, null).ToString ();
				DateTime dtRec = Convert.ToDateTime (date.ToString ());
				response = dtRec.ToUniversalTime ().ToString ();
				if (Marshal.IsComObject (date)) {
					Marshal.ReleaseComObject (date);
					date = null;
				}
			} else {
				response = oItem.GetType ().InvokeMember (propName, BindingFlags.GetProperty, null, oItem, null).ToString ();
			}
			return response;
		}


        /// <summary>
        /// Maps property names to type names and is filled on first use by
        /// GetOutlookMailFieldsList.
        /// </summary>
        Hashtable mailProps = null;

	}

}
