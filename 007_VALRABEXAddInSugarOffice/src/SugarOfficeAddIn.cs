/*
 * Implements the Outlook add-in's link to a Sugar CRM backend. It holds a ToolContext, whose
 * CrmWrapper and CrmOptions are cast to Sugar-specific types on each use, and an OfficeWrapper
 * that turns Outlook items into MailItemInfo objects. The constructor stores the instance in a
 * static Singleton, which the static DoArchive overloads depend on. Emails are archived through
 * the ArchiveEmail dialog and CrmWrapperAddIn. Tasks, appointments and contacts each go through a
 * new Synchronizer, and their status text collects in the static statusHistory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Web;

using log4net;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

using VALRABEX;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.B.Sugar;
using VALRABEX.B.Sugar.Soap;
using VALRABEX.B.Office;

using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace VALRABEX.AddIn.Sugar.Office
{
	public class SugarOfficeAddIn : IAddInImpl, AddInWrapper, BackendWrapper
	{
		
#pragma warning disable 1591

		private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public System.Collections.Hashtable ShowPopupPicker(ToolContext tc, string moduleName)
		{
			return CrmPopupPicker.DoDlg(tc, moduleName);
		}

		/// <summary>
		/// Set from outside. Most members read CrmWrapper or CrmOptions from it, so they throw
		/// NullReferenceException until it is assigned.
		/// </summary>
		public ToolContext ToolContext { get; set; }

		/// <summary>
		/// Returns the typed up reference to the attached SugarWrapper.
		/// </summary>
		public SugarWrapper SugarWrapper
		{
			// The "as" cast yields null when the attached wrapper is not a SugarWrapper, and
			// callers such as Connect then dereference that null.
			get { return ToolContext.CrmWrapper as SugarWrapper; }
		}

		public OfficeWrapper OfficeWrapper { get; set; }

	
		/// <summary>
		/// Holds the most recently constructed instance. The static DoArchive methods and
		/// SyncUtils.RenderItem reach the ToolContext through it.
		/// </summary>
		static SugarOfficeAddIn _Singleton = null;   

		public static SugarOfficeAddIn Singleton
		{
			get { return _Singleton;}
            set { _Singleton = value; }
		}

		
		/// <summary>
		/// Set by OpenDocument and cleared again after the document opens.
		/// </summary>
		private Word.Application WordApp;
		private Excel.Application ExcelApp;
		
		#region Constructors & Destructors


		/// <summary>
		/// Class Constructor
		/// </summary>
		
		public SugarOfficeAddIn()
		{
            Singleton = this;
		}

		#endregion

		/// <summary>
		/// Crm provider
		/// </summary>
		/// <returns>Provider</returns>
		public CrmWrapper CrmWrapper
		{
			get { return ToolContext.CrmWrapper; }
		}
		
		/// <summary>
		/// Both casts return null when the CRM wrapper does not implement that interface, so
		/// DoArchive and OpenDocument need a wrapper that does.
		/// </summary>
		public CrmWrapperAddIn CrmWrapperAddIn
		{
			get { return ToolContext.CrmWrapper as CrmWrapperAddIn; }
		}
		
		public CrmWrapperDocuments CrmWrapperDocuments
		{
			get { return ToolContext.CrmWrapper as CrmWrapperDocuments; }
		}
		
		public void SendEmail(string addressTo, string nameTo, string subject, string body, string attachmentPath, string attachmentName)
		{
			if (g_currentOutlookApp == null)
			{
				// With no Outlook application, the mail goes out as a mailto URL. UrlEncode writes
				// spaces as "+", and these are rewritten to %20, so a subject "a b" becomes
				// "a%20b".
				ResMgr.RunProcess("mailto:" + addressTo + "?subject=" + HttpUtility.UrlEncode(subject).Replace("+", "%20") + "&body=" + HttpUtility.UrlEncode(body).Replace("+", "%20"));
				return;
			}
			Outlook.MailItem mailItem = g_currentOutlookApp.CreateItem(Outlook.OlItemType.olMailItem) as Outlook.MailItem;

			// The mail item is wrapped in a Redemption SafeMailItem, and it is sent through
			// msg.Send below, not through mailItem itself.
			Redemption.SafeMailItem msg = Redemption.RedemptionLoader.new_SafeMailItem();
			msg.Item = mailItem;
			// If nameTo already holds the "<address" part, it is used as is. Otherwise "Ann" with
			// "a@x" becomes "Ann<a@x>".
			if (nameTo.Contains("<" + addressTo))
				mailItem.To = nameTo;
			else
				mailItem.To = nameTo + "<" + addressTo + ">";
			if ((body != null) && (body.Length > 0))
			{
				mailItem.HTMLBody = "Trial License Request:\n" + body;
				mailItem.BodyFormat = Outlook.OlBodyFormat.olFormatPlain;
			}
			if ((subject != null) && (subject.Length > 0))
			{
				mailItem.Subject = subject;
			}
			msg.Send();
			// Releases the COM reference once the message is sent.
			if (System.Runtime.InteropServices.Marshal.IsComObject(mailItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mailItem);
		}
		

		public bool Connect(System.Windows.Forms.IWin32Window parent, bool silent)
		{
			// If the dialog closes with OK, the method returns true without calling
			// SugarWrapper.Connect again and without InitiLicense. Only a direct successful
			// connect reaches the license step.
			if (!SugarWrapper.Connect())
			{
				if (!silent)
				{
					log.Debug("Connection failed, opening connection dialog");
					ConnectionSettings f = new ConnectionSettings();
					System.Windows.Forms.DialogResult res = f.ShowDialog(parent);
					bool ret = (res == System.Windows.Forms.DialogResult.OK);
					log.Debug("Connection established: " + ret);
					return ret;
				}
				
				return false;
			}

			SugarOfficeContext tc = ToolContext as SugarOfficeContext;

			tc.InitiLicense();
			return true;
		}

		public bool ReconnectIfNeeded()
		{
			// Tries a silent connect only when not connected. On failure it shows an error and
			// then the settings dialog, and returns false whatever that dialog returns.
			if (!SugarWrapper.IsConnected())
				if (!Connect(null, true))
				{
					log.Error("Error reconnecting.");
					MessageBox.Show("Failed to connect to " + VALRABEX.Common.Locale.ml.ml_string("SugarCRM", "SugarCRM") + "!", "Error",
						MessageBoxButtons.OK, MessageBoxIcon.Error);

					new ConnectionSettings().ShowDialog();

					return false;
				}
			return true;
		}

		/// <summary>
		/// Checks configuration to see if a module is selected for sync/archive/etc
		/// </summary>
		/// <param name="module"></param>
		/// <returns></returns>
		public bool IsModuleSelected(string module)
		{
			SugarSettings settings = ToolContext.CrmOptions as SugarSettings;
			return settings.IsModuleSelected(module);
		}

		public List<CrmItemInfo> GetLastSelectedItems()
		{
			List<CrmItemInfo> retVal = new List<CrmItemInfo>();
			// Copies the entries into a new list, so adding or removing entries in the result
			// leaves lastSugarItems unchanged.
			foreach (CrmItemInfo k in (ToolContext.CrmOptions as SugarSettings).lastSugarItems)
				retVal.Add(k);

			return retVal;
		}

		public void SetLastSelectedItem(CrmItemInfo cii)
		{
			(ToolContext.CrmOptions as SugarSettings).SetLastSugarItem(cii);
		}

		public void SelectModule(string moduleName, bool selected)
		{
			(ToolContext.CrmOptions as SugarSettings).SelectModule(moduleName, selected);
		}
		
		public MailItemInfo InitEmailDataItem(object emailObject, bool sent, bool includeAttachments)
		{

			Outlook.MailItem item = emailObject as Outlook.MailItem;
			// Anything other than an Outlook MailItem yields null. The overload taking a
			// ToolContext passes the object on unchecked.
			if (item == null)
				return null;

			return OfficeWrapper.InitEmailDataItem(ToolContext, item, sent, includeAttachments);
		}

		/// <summary>
		/// Does archive to CRM
		/// </summary>
		/// <param name="tc">ToolContext</param>
		/// <param name="mai"></param>
		/// <returns>Always false</returns>
		public bool ArchiveAttachment(ToolContext tc, MailAttachmentInfo mai)
		{
			string contentType;
			string parentModuleName = "";
			string parentItemId = "";

			// An attachment is linked to an "Emails" parent only when EmailId is set. Otherwise
			// both parent module and id stay empty.
			if (!String.IsNullOrEmpty(mai.EmailId))
			{
				parentModuleName = "Emails";
				parentItemId = mai.EmailId;
			}

			// ToByteArray fills contentType, which is then passed on with the bytes.
			byte[] buffer = mai.ToByteArray(out contentType);

			CrmWrapper.ArchiveCrmAttachment(parentModuleName, parentItemId, mai.Name, mai.FileName, contentType, buffer);

			return false;
		}

		public void OpenAttachment(ToolContext tc, MailAttachmentInfo mai)
		{
			OfficeSupport.openAttachment(mai.Tag as Outlook.Attachment);
		}

		public string Name
		{
			get
			{
				return "SugarOfficeAddIn";
			}
			// Assignments are ignored, and the name stays fixed.
			set
			{
			}
		}

		public void ShowConnectionSettings(System.Windows.Forms.IWin32Window parent)
		{
			ConnectionSettings f = new ConnectionSettings();
			f.ShowDialog(parent);
		}
		

		public void SaveSettings()
		{
			(ToolContext.CrmOptions as SugarSettings).Save();
		}

		public void SetLastSelectedItems(CrmItemInfo[] inf)
		{
			(ToolContext.CrmOptions as SugarSettings).SetLastSugarItems(inf);
		}

		public void InitCrmItemFromEmail(CrmItem item, MailItemInfo miinfo)
		{
			OfficeWrapper.InitCrmItemFromEmail(item, miinfo);
		}

		public MailItemInfo InitEmailDataItem(ToolContext tc, object _item, bool sent, bool includeAttachments)
		{
			return OfficeWrapper.InitEmailDataItem(tc, _item, sent, includeAttachments);
		}

		public static void DoArchive(MailItem[] mails)
		{
			MailItemInfoList mailInfos = new MailItemInfoList();
			// Each mail is converted with attachments included before the dialog opens, so it is
			// read even if the user cancels.
			foreach (MailItem mail in mails)
			{
				MailItemInfo mii = Singleton.InitEmailDataItem(Singleton.ToolContext, mail, false, true);
				mailInfos.Add(mii);
			}

			log.Debug("DoArchive: " + mails.Length + " emails");

			ArchiveEmail f = new ArchiveEmail(mailInfos, "");
			if (f.ShowDialog() == DialogResult.OK)
			{
				if ((f.getSelectedInfo() != null) && (f.getSelectedInfo().Length > 0))
				{
					Cursor.Current = Cursors.WaitCursor;

					log.Debug("DoArchive archiving to: " + f.getSelectedInfo().Length + " SugarCRM items");

					foreach (MailItemInfo mii in mailInfos)
					{
						// Each mail is archived against every selected CRM item. The last argument
						// is true only when IgnoreAttachments is null or empty.
						Singleton.CrmWrapperAddIn.ArchiveEmail(Singleton.ToolContext, mii, f.getSelectedInfo(), true, true, f.EmailSubject, f.EmailBody, f.EmailPropsItem, String.IsNullOrEmpty(f.IgnoreAttachments));
					}
					log.Debug("DoArchive: DoArchiveTo finished");

					// After archiving, the selection is recorded on the Outlook items. If the
					// dialog produced an EmailPropsItem, its field values are then copied onto
					// each mail.
					MailItemUtils.SetMailItemsItem(Singleton.ToolContext, mails, f.getSelectedInfo(), null, f.IgnoreAttachments);

					CrmItem item = f.EmailPropsItem;
					if (item != null)
						foreach (MailItem mail in mails)
							SetMailItemEmailProps(Singleton.ToolContext, mail, item);
				}
			}
		}

		public static bool StatusCollector(string text)
		{
			// Appends one line to statusHistory and always returns true. The adapters and the
			// synchronizer in DoArchiveOutlook2Sugar raise it as their status event.
			statusHistory += text + "\n";
			return true;
		}

		private static string DoArchiveOutlook2Sugar(string mname, string id)
		{
			Cursor.Current = Cursors.WaitCursor;
			// A fresh pair of adapters and a new Synchronizer are built for every item, each
			// reporting to StatusCollector. oa.Finish runs only after Synch returns, and sugarId
			// receives the Sugar-side id.
			Sync.OutlookAdapter oa = new Sync.OutlookAdapter();
			SugarAdapter sa = new SugarAdapter(AddInUtils.AddInImpl.ToolContext);


			oa._OnStatus += new SynchAdapter.StatusEvent(StatusCollector);
			sa._OnStatus += new SynchAdapter.StatusEvent(StatusCollector);
			Sync.Synchronizer svr = new VALRABEX.AddIn.Sugar.Office.Sync.Synchronizer(RepositoryInfo.Get("Outlook"), oa, RepositoryInfo.Get("Sugar"), sa);
			svr._OnStatus += new Sync.Synchronizer.StatusEvent(StatusCollector);

			string sugarId;
			svr.Synch(mname, id, out sugarId);

			log.Debug("Item synchronized: " + id + " to: " + sugarId);

			oa.Finish();

			return sugarId;
		}

		public static void DoArchive(TaskItem[] tasks)
		{
			log.Debug("DoArchive: " + tasks.Length + " tasks");

			// Status text is reset per batch. The summary archiver runs only if some adapter or
			// the synchronizer reported text.
			statusHistory = "";

			SynchronizedActivityInfoList mailInfos = new SynchronizedActivityInfoList();
			SynchronizedActivityInfo info;
			foreach (TaskItem item in tasks)
			{
				string resId = DoArchiveOutlook2Sugar("Tasks", item.EntryID);

				info = new SynchronizedActivityInfo(resId, item.EntryID, item, "Tasks");
				mailInfos.Add(info);
			}

			if (statusHistory != "")
				SynchronizedItemArchiver.DoArchiveSynchronizedItems(statusHistory, mailInfos);
		}

		public static void DoArchive(AppointmentItem[] appointments)
		{
			log.Debug("DoArchive: " + appointments.Length + " appointments");

			string categories = (AddInUtils.AddInImpl.ToolContext.CrmOptions as SugarSettings).outlookCallsCategories;
			string[] sCategories = new string[] { };

			// A comma anywhere selects comma as the separator, otherwise semicolon. So
			// "Call;Phone" gives two categories, and "Call,Phone;X" splits only on commas.
			if (categories.IndexOf(",") >= 0)
				sCategories = categories.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			else
				sCategories = categories.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);

			statusHistory = "";
			SynchronizedActivityInfoList mailInfos = new SynchronizedActivityInfoList();
			SynchronizedActivityInfo info;
			foreach (AppointmentItem item in appointments)
			{
				string ac = item.Categories ?? "";
				bool containsCategory = false;
				foreach (string s in sCategories)
				{
					// Uses a substring test, so the configured category "Call" also matches an
					// item category "Calls review". Matching items sync as Calls, all others as
					// Meetings.
					if (ac.IndexOf(s) >= 0)
					{
						containsCategory = true;
						break;
					}
				}
				if (containsCategory)
				{
					string resId = DoArchiveOutlook2Sugar("Calls", item.EntryID);

					info = new SynchronizedActivityInfo(resId, item.EntryID, item, "Calls");
					mailInfos.Add(info);
				}
				else
				{
					string resId = DoArchiveOutlook2Sugar("Meetings", item.EntryID);

					info = new SynchronizedActivityInfo(resId, item.EntryID, item, "Meetings");
					mailInfos.Add(info);
				}
			}			
			
			if (statusHistory != "")
				SynchronizedItemArchiver.DoArchiveSynchronizedItems(statusHistory, mailInfos);
			
		}

		public static void DoArchive(ContactItem[] contacts)
		{
			log.Debug("DoArchive: " + contacts.Length + " contacts");

			statusHistory = "";

			SynchronizedActivityInfoList mailInfos = new SynchronizedActivityInfoList();
			SynchronizedActivityInfo info;
			foreach (ContactItem item in contacts)
			{
				string resId = DoArchiveOutlook2Sugar("Contacts", item.EntryID);

				info = new SynchronizedActivityInfo(resId, item.EntryID, item, "Contacts");
				mailInfos.Add(info);
			}			
			if (statusHistory != "")
				SynchronizedItemArchiver.DoArchiveSynchronizedItems(statusHistory, mailInfos);
		}
		
		/// <summary>
		/// Shared by all DoArchive overloads and read by StatusHistoryText. Each batch for tasks,
		/// appointments or contacts clears it first.
		/// </summary>
		static string statusHistory = "";

		public static string StatusHistoryText
		{
			get
			{
				if (!String.IsNullOrEmpty(statusHistory))
				{
					string s = statusHistory;
					// Long text is cut to its first 128 and last 32 characters around "\n...\n". A
					// 200-character history becomes 165 characters. An empty history reads "OK".
					if (s.Length > 150)
						s = s.Substring(0, 128) + "\n...\n" + s.Substring(s.Length - 32);
					return s;
				}
				else
					return "OK";
				
			}
		}

		#region Static Outlook Archive Wrappers
        
		public static void SetMailItemEmailProps(ToolContext tc, MailItem mi, CrmItem data)
		{
			string addProps = "", sep = "";

			// Every display field with a non-null value except "name" is stored as a mail
			// property. Their names, joined with ";", go to SugarAdditionalEmailFields, for
			// example "status;priority".
			foreach (CrmDisplayField df in data.module.displayFields)
			{
				string name = df.name;
				if (data[name] != null)
					if(name != "name")
					{
						addProps = addProps + sep + name;
						sep = ";";
						MailItemUtils.SetProperty(tc, mi, name, "" + data[name]);
					}
			}
			MailItemUtils.SetProperty(tc, mi, "SugarAdditionalEmailFields", addProps);
		}

		#endregion

		public void OpenDocument(DocumentInfo di, bool setReadOnly)
		{
			// Starts a new Word instance on each call. The document opens visible, read-only when
			// setReadOnly is true, and both references are dropped afterwards, so Word stays open.
			WordApp = new Word.ApplicationClass();
			string path = CrmWrapperDocuments.GetDocumentAsFile(di, true);
			if (path != null)
			{
				object file = path;
				object read = setReadOnly;
				object visible = true;
				object missing = System.Reflection.Missing.Value;
				WordApp.Visible = true;
				Word.Document Doc = WordApp.Documents.Open(ref file, ref missing, ref read, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref visible, ref missing, ref missing, ref missing, ref missing);
				Doc.Activate();
				Doc = null;
				WordApp = null;
			}
		}
		/// <summary>
		/// When null, SendEmail falls back to the mailto path.
		/// </summary>
		public static Outlook.Application g_currentOutlookApp = null;

        
	}
}
