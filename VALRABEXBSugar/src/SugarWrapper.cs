using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.B.Sugar.Soap;

namespace VALRABEX.B.Sugar
{
	/// <summary>
	/// The CRM for the add-in, the forms and the documents: reads, searches, relates and archives
	/// through the SOAP session in Impl.
	/// </summary>
	public class SugarWrapper : CrmWrapper, CrmWrapperAddIn, CrmWrapperDocuments
	{
		static log4net.ILog log = log4net.LogManager.GetLogger(typeof(SugarWrapper));

		/// <summary>Most records a search returns.</summary>
		public const int MaxResults = 100;

		public ToolContext ToolContext { get; set; }
		public SugarWrapperImplSoap Impl { get; set; }
		CrmSearchInfo[] searchInfo;

		SugarSettings Settings { get { return ToolContext.CrmOptions as SugarSettings; } }

		public void Init(ToolContext tc)
		{
			ToolContext = tc;
		}

		public bool Connect()
		{
			try
			{
				return Impl.Connect();
			}
			catch (Exception e)
			{
				log.Error("Connect failed", e);
				return false;
			}
		}

		public bool IsConnected() { return Impl.IsConnected(); }
		public void Disconnect() { Impl.Disconnect(); }
		public string GetLastProtocolRequest() { return Impl.LastRequest; }
		public string GetLastProtocolResponse() { return Impl.LastResponse; }

		/// <summary>A value put into a where clause, quoted.</summary>
		public static string Quote(string value)
		{
			return "'" + (value ?? "").Replace("'", "&apos;") + "'";
		}

		/// <summary>A date-time (local or UTC) as the CRM's database compares it.</summary>
		public string DateValue(DateTime t)
		{
			string s = t.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
			return Settings.dbType == SugarSettings.DBType.Oracle ? "TO_DATE('" + s + "', 'YYYY-MM-DD HH24:MI:SS')" : "'" + s + "'";
		}

		/// <summary>The query, limited to records changed after changedSince when that is set.</summary>
		public string Where(string query, DateTime changedSince)
		{
			if (changedSince <= DateTime.MinValue)
				return query ?? "";
			string c = "date_modified > " + DateValue(changedSince);
			return string.IsNullOrEmpty((query ?? "").Trim()) ? c : "(" + query + ") AND " + c;
		}

		/// <summary>The display name of a record: its name, document name or first and last name.</summary>
		public static string NameOf(Hashtable h)
		{
			foreach (string k in new string[] { "name", "document_name" })
				if (!string.IsNullOrEmpty(h[k] as string))
					return (string)h[k];
			return (h["first_name"] + " " + h["last_name"]).Trim();
		}

		/// <summary>The record as a DataItem of the Sugar repository's module (if loaded).</summary>
		public static DataItem ToItem(string module, Hashtable h)
		{
			RepositoryInfo rep = RepositoryInfo.Get("Sugar");
			string modified = h["date_modified"] as string;
			DataItem d = new DataItem(rep == null ? null : rep[module], "" + h["id"], string.IsNullOrEmpty(modified) ? DateTime.MinValue
				: DateTime.SpecifyKind(DTUtils.parseSugarDateTime(modified), DateTimeKind.Utc).ToLocalTime());
			d.Append(h);
			d.Name = NameOf(h);
			return d;
		}

		public DataItem GetItem(string module, string id)
		{
			Hashtable h = Impl.GetEntry(module, id);
			return h == null ? null : ToItem(module, h);
		}

		public int GetItemsCount(string module, DateTime changedSince, bool includeDeleted, string query)
		{
			return Impl.GetEntriesCount(module, Where(query, changedSince), includeDeleted);
		}

		public List<DataItem> GetItems(string module, string[] fields, int offset, int maxResults, DateTime changedSince, bool includeDeleted, string query, string orderBy)
		{
			List<DataItem> res = new List<DataItem>();
			get_entry_list_result r = Impl.GetEntryList(module, Where(query, changedSince), orderBy, offset, fields, maxResults, includeDeleted);
			foreach (entry_value e in r.entry_list ?? new entry_value[0])
				res.Add(ToItem(module, SugarWrapperImplSoap.Values(e)));
			return res;
		}

		public string SaveItem(string module, Hashtable values)
		{
			return Impl.SetEntry(module, values);
		}

		public Hashtable GetUserInfo()
		{
			Hashtable res = new Hashtable();
			foreach (DictionaryEntry e in Impl.GetEntry("Users", Impl.UserId))
			{
				res["user." + e.Key] = Util.HtmlDecode("" + e.Value);
				res["user_" + e.Key] = Util.HtmlDecode("" + e.Value);
			}
			return res;
		}

		public CrmSearchInfo[] GetSearchInfo()
		{
			if (searchInfo == null)
				searchInfo = CrmSearchInfo.Load(ToolContext);
			return searchInfo;
		}

		public CrmSearchInfo GetSearchInfo(string module)
		{
			return Array.Find(GetSearchInfo(), s => s.module == module);
		}

		List<CrmItemInfo> Infos(string module, get_entry_list_result r)
		{
			List<CrmItemInfo> res = new List<CrmItemInfo>();
			foreach (entry_value e in r.entry_list ?? new entry_value[0])
				res.Add(new CrmItemInfo(e.id, NameOf(SugarWrapperImplSoap.Values(e)), module));
			return res;
		}

		/// <summary>Ids of at most max records that match the where clause.</summary>
		public List<string> Ids(string module, string query, int max)
		{
			return Infos(module, Impl.GetEntryList(module, query, "", 0, new string[] { "id" }, max, false)).ConvertAll(i => i.id);
		}

		public List<string> SearchCrmItemsByEmail(string module, string email)
		{
			return Ids(module, "email1 = " + Quote(email) + " OR email2 = " + Quote(email), MaxResults);
		}

		/// <summary>
		/// Records of the module whose search fields start with text ('%' matches anything).
		/// </summary>
		public List<CrmItemInfo> FindItems(string module, string text)
		{
			CrmSearchInfo si = GetSearchInfo(module);
			List<string> conds = new List<string>();
			foreach (string f in si == null ? new string[] { "name" } : si.searchFields)
				conds.Add(f + " like " + Quote(text + "%"));
			return Infos(module, Impl.GetEntryList(module, string.Join(" OR ", conds.ToArray()), "", 0, null, MaxResults, false));
		}

		public List<CrmItemInfo> GetRelatedSearchItems(string module, string id, CrmSearchInfo searchInfo)
		{
			List<CrmItemInfo> res = new List<CrmItemInfo>();
			foreach (string rid in Impl.GetRelationships(module, id, searchInfo.module, ""))
			{
				Hashtable h = Impl.GetEntry(searchInfo.module, rid);
				if (h != null)
					res.Add(new CrmItemInfo(rid, NameOf(h), searchInfo.module));
			}
			return res;
		}

		public string[] GetRelatedTemplateItems(string module, string id, CrmSearchRelationshipInfo relationship)
		{
			return Impl.GetRelationships(module, id, relationship.relModule, "");
		}

		/// <summary>
		/// "-1" when the records are related already, "0" when now related, "-2" when the CRM has
		/// no such link from module's side; else the CRM's error number, its text in errorMsg.
		/// </summary>
		public string RelateTo(string module, string id, string relModule, string relId, out string errorMsg)
		{
			errorMsg = null;
			try
			{
				if (Array.IndexOf(Impl.GetRelationships(module, id, relModule, ""), relId) >= 0)
					return "-1";
			}
			catch (SugarException e)
			{
				errorMsg = e.Message;
				return "-2";
			}
			error_value r = Impl.SetRelationship(module, id, relModule, relId);
			if (r == null || r.number == "0")
				return "0";
			errorMsg = r.name + ": " + r.description;
			return r.number;
		}

		/// <summary>Stores a note (updates it when id is set) with the file attached; returns its id.</summary>
		string Note(string id, string name, string parentModule, string parentId, string contentType, string fileName, byte[] data)
		{
			Hashtable v = new Hashtable();
			if (!string.IsNullOrEmpty(id))
				v["id"] = id;
			v["name"] = name;
			v["file_mime_type"] = contentType;
			if (!string.IsNullOrEmpty(parentModule))
			{
				v["parent_type"] = parentModule;
				v["parent_id"] = parentId;
			}
			id = Impl.SetEntry("Notes", v);
			Impl.SetNoteAttachment(id, fileName, data);
			return id;
		}

		public string ArchiveCrmAttachment(string parentModule, string parentId, string name, string fileName, string contentType, byte[] data)
		{
			return Note(null, name, parentModule, parentId, contentType, fileName, data);
		}

		/// <summary>
		/// The file as a note (docId: the note it overwrites) on the item; on a document, as the
		/// document's next revision.
		/// </summary>
		public void ArchiveFile(FileInfo file, CrmItemInfo parent, string docName, string docId)
		{
			if (parent.itemType == "Documents")
			{
				Impl.SetDocumentRevision(new document_revision { id = parent.id, document_name = parent.name, filename = file.Name,
					revision = "" + (Impl.GetEntriesCount("DocumentRevisions", "document_id = " + Quote(parent.id), false) + 1),
					file = Convert.ToBase64String(File.ReadAllBytes(file.FullName)) });
				return;
			}
			Note(docId, docName, parent.itemType, parent.id, System.Web.MimeMapping.GetMimeMapping(file.Name), file.Name, File.ReadAllBytes(file.FullName));
		}

		/// <summary>The id of the item's note of that name, or null.</summary>
		public string FindSimilarDocument(CrmItemInfo parent, string docName)
		{
			List<string> ids = Ids("Notes", "parent_type = " + Quote(parent.itemType) + " AND parent_id = " + Quote(parent.id) + " AND name = " + Quote(docName), 1);
			return ids.Count > 0 ? ids[0] : null;
		}

		/// <summary>
		/// Stores the mail as an Email record (subject and body as edited when given, the values set
		/// in emailProps over the mail's), related to every parent when relate is set, with its
		/// attachments as notes when includeAttachments is set.
		/// </summary>
		public void ArchiveEmail(ToolContext tc, MailItemInfo mail, CrmItemInfo[] parents, bool sent, bool relate, string subject, string body, CrmItem emailProps, bool includeAttachments)
		{
			Hashtable v = new Hashtable();
			v["name"] = subject ?? mail["Subject"];
			v["description"] = body ?? mail["Body"];
			if (body == null)
				v["description_html"] = mail["HTMLBody"];
			v["from_addr"] = mail["SenderEmailAddress"];
			v["to_addrs"] = mail["To"];
			v["cc_addrs"] = mail["CC"];
			v["bcc_addrs"] = mail["BCC"];
			v["date_sent"] = mail.MessageDate.ToString("yyyy-MM-dd HH:mm:ss");
			v["type"] = "archived";
			v["status"] = sent ? "sent" : "read";
			if (emailProps != null)
				foreach (DictionaryEntry e in emailProps)
					if (!string.IsNullOrEmpty("" + e.Value))
						v[e.Key] = e.Value;
			if (relate && parents.Length > 0)
			{
				v["parent_type"] = parents[0].itemType;
				v["parent_id"] = parents[0].id;
			}
			string emailId = Impl.SetEntry("Emails", v);
			if (relate)
				foreach (CrmItemInfo p in parents)
				{
					string err;
					string r = RelateTo("Emails", emailId, p.itemType, p.id, out err);
					if (r == "-2")
						r = RelateTo(p.itemType, p.id, "Emails", emailId, out err);
					if (r != "0" && r != "-1")
						throw new InvalidOperationException("Relating the e-mail to " + p.name + " failed: " + err);
				}
			if (includeAttachments)
				foreach (MailAttachmentInfo a in mail.Attachments)
				{
					string contentType;
					byte[] data = a.ToByteArray(out contentType);
					a.EmailId = emailId;
					ArchiveCrmAttachment("Emails", emailId, a.Name, a.FileName, contentType, data);
				}
		}

		public List<DocumentInfo> GetDocuments()
		{
			List<DocumentInfo> res = new List<DocumentInfo>();
			for (int offset = 0; ; )
			{
				get_entry_list_result r = Impl.GetEntryList("Documents", "", "document_name", offset, null, MaxResults, false);
				foreach (entry_value e in r.entry_list ?? new entry_value[0])
				{
					Hashtable h = SugarWrapperImplSoap.Values(e);
					DocumentInfo d = new DocumentInfo();
					d.id = e.id;
					d.name = h["document_name"] as string;
					d.category = h["category_id"] as string;
					d.subcategory = h["subcategory_id"] as string;
					d.is_template = Array.IndexOf(new string[] { "1", "on", "true" }, ("" + h["is_template"]).ToLower()) >= 0;
					d.revision_id = h["document_revision_id"] as string;
					res.Add(d);
				}
				if (r.entry_list == null || r.entry_list.Length < MaxResults)
					return res;
				offset = r.next_offset;
			}
		}

		/// <summary>Downloads the document's current revision to a temporary file; returns its path.</summary>
		public string GetDocumentAsFile(DocumentInfo doc, bool isTemplate)
		{
			document_revision r = Impl.GetDocumentRevision(doc.revision_id);
			doc.filename = r.filename;
			string path = Util.GetTmpPath(r.filename, true);
			File.WriteAllBytes(path, Convert.FromBase64String(r.file ?? ""));
			return path;
		}
	}
}
