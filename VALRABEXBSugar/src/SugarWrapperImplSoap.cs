using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using VALRABEX.Common;
using VALRABEX.B.Sugar.Soap;

namespace VALRABEX.B.Sugar
{
	/// <summary>
	/// The SOAP session with the CRM: login with the stored settings, and the calls the wrapper
	/// makes, each failing with an exception when the CRM answers with an error.
	/// </summary>
	public class SugarWrapperImplSoap
	{
		static log4net.ILog log = log4net.LogManager.GetLogger(typeof(SugarWrapperImplSoap));

		/// <summary>
		/// The file the SOAP texts go to when dumpSoap is set: c:\soaplog.txt, or soaplog.txt in
		/// the temporary folder where there are no drive letters.
		/// </summary>
		public static readonly string SoapLogFile = System.IO.Path.DirectorySeparatorChar == '\\' ? @"c:\soaplog.txt"
			: System.IO.Path.Combine(System.IO.Path.GetTempPath(), "soaplog.txt");

		public SugarWrapper SugarWrapper { get; set; }
		public sugarsoap Soap { get; private set; }
		public string Session { get; private set; }
		public string UserId { get; private set; }

		SugarSettings Settings { get { return SugarWrapper.ToolContext.CrmOptions as SugarSettings; } }

		public bool IsConnected()
		{
			return Session != null;
		}

		/// <summary>
		/// Logs in with the stored user and password; false when the CRM refuses.
		/// </summary>
		public bool Connect()
		{
			SugarSettings s = Settings;
			Session = null;
			Soap = new sugarsoap(s.GetAddress() + "soap.php");
			if (s.httpAuth)
				Soap.Credentials = new NetworkCredential(s.httpUser, s.httpPassword);
			if (s.httpProxy)
			{
				WebProxy p = new WebProxy(new UriBuilder(s.httpProxyServer) { Port = s.httpProxyPort }.Uri);
				if (!string.IsNullOrEmpty(s.httpProxyUser))
					p.Credentials = new NetworkCredential(s.httpProxyUser, s.httpProxyPassword);
				Soap.Proxy = p;
			}
			if (s.dumpSoap)
				Soap.DumpFile = SoapLogFile;
			string plain = s.PlainPassword();
			user_auth ua = new user_auth();
			ua.user_name = s.name;
			ua.password = s.useLDAP ? LdapEncrypt(plain, s.LDAPAuthKey) : Util.MD5_ComputeHexaHash(plain);
			ua.version = "1.0";
			set_entry_result r = Soap.login(ua, "LorroRia");
			if (r.error != null && r.error.number != "0" || string.IsNullOrEmpty(r.id) || r.id == "-1")
			{
				log.Error("Login refused: " + (r.error == null ? "" : r.error.description));
				return false;
			}
			Session = r.id;
			UserId = Soap.get_user_id(Session);
			return true;
		}

		/// <summary>
		/// The password as the CRM takes it under LDAP authentication: triple DES (CBC, IV
		/// "password", zero padded) under the first 24 hex digits of the key's MD5, in hex.
		/// </summary>
		public static string LdapEncrypt(string plain, string key)
		{
			using (TripleDES des = TripleDES.Create())
			{
				des.Key = Encoding.ASCII.GetBytes(Util.MD5_ComputeHexaHash(key ?? "").Substring(0, 24));
				des.IV = Encoding.ASCII.GetBytes("password");
				des.Mode = CipherMode.CBC;
				des.Padding = PaddingMode.Zeros;
				byte[] b = Encoding.UTF8.GetBytes(plain);
				b = des.CreateEncryptor().TransformFinalBlock(b, 0, b.Length);
				return BitConverter.ToString(b).Replace("-", "").ToLower();
			}
		}

		public void Disconnect()
		{
			try
			{
				if (Session != null)
					Soap.logout(Session);
			}
			catch (Exception e)
			{
				log.Debug("Logout failed", e);
			}
			Session = null;
		}

		public string LastRequest { get { return Soap == null ? null : Soap.LastRequest; } }
		public string LastResponse { get { return Soap == null ? null : Soap.LastResponse; } }

		static void Check(error_value e)
		{
			if (e != null && e.number != null && e.number != "0")
				throw new SugarException(e);
		}

		/// <summary>
		/// The client of the session; when there is none (a connect was refused), logs in again
		/// with the settings now held, which makes a new client.
		/// </summary>
		sugarsoap Client
		{
			get
			{
				if (Session == null && !Connect())
					throw new InvalidOperationException("Not connected to the CRM");
				return Soap;
			}
		}

		/// <summary>The field values of an entry by name.</summary>
		public static Hashtable Values(entry_value e)
		{
			Hashtable h = new Hashtable();
			if (e.name_value_list != null)
				foreach (name_value nv in e.name_value_list)
					h[nv.name] = nv.value ?? "";
			if (!h.ContainsKey("id"))
				h["id"] = e.id;
			return h;
		}

		public get_entry_list_result GetEntryList(string module, string query, string orderBy, int offset, string[] fields, int max, bool deleted)
		{
			get_entry_list_result r = Client.get_entry_list(Session, module, query ?? "", orderBy ?? "", offset, fields ?? new string[0], max, deleted ? 1 : 0);
			Check(r.error);
			return r;
		}

		public int GetEntriesCount(string module, string query, bool deleted)
		{
			get_entries_count_result r = Client.get_entries_count(Session, module, query ?? "", deleted ? 1 : 0);
			Check(r.error);
			return r.result_count;
		}

		/// <summary>The record's values, null when there is none (or it is deleted).</summary>
		public Hashtable GetEntry(string module, string id)
		{
			get_entry_result r = Client.get_entry(Session, module, id, new string[0]);
			Check(r.error);
			if (r.entry_list == null || r.entry_list.Length == 0)
				return null;
			Hashtable h = Values(r.entry_list[0]);
			return "1".Equals(h["deleted"]) ? null : h;
		}

		/// <summary>Creates the record (updates it when values hold its "id"); returns its id.</summary>
		public string SetEntry(string module, IDictionary values)
		{
			List<name_value> l = new List<name_value>();
			foreach (DictionaryEntry e in values)
				if (e.Value != null)
					l.Add(new name_value("" + e.Key, e.Value is DateTime ? ((DateTime)e.Value).ToString("yyyy-MM-dd HH:mm:ss") : "" + e.Value));
			set_entry_result r = Client.set_entry(Session, module, l.ToArray());
			Check(r.error);
			return r.id;
		}

		public error_value SetRelationship(string module1, string id1, string module2, string id2)
		{
			set_relationship_value v = new set_relationship_value();
			v.module1 = module1;
			v.module1_id = id1;
			v.module2 = module2;
			v.module2_id = id2;
			return Client.set_relationship(Session, v);
		}

		/// <summary>Ids of the relModule records related to the record.</summary>
		public string[] GetRelationships(string module, string id, string relModule, string query)
		{
			get_relationships_result r = Client.get_relationships(Session, module, id, relModule, query ?? "", 0);
			Check(r.error);
			List<string> ids = new List<string>();
			if (r.ids != null)
				foreach (id_mod m in r.ids)
					ids.Add(m.id);
			return ids.ToArray();
		}

		public string SetNoteAttachment(string noteId, string fileName, byte[] data)
		{
			note_attachment n = new note_attachment();
			n.id = noteId;
			n.filename = fileName;
			n.file = Convert.ToBase64String(data);
			set_entry_result r = Client.set_note_attachment(Session, n);
			Check(r.error);
			return r.id;
		}

		public document_revision GetDocumentRevision(string revisionId)
		{
			return_document_revision r = Client.get_document_revision(Session, revisionId);
			Check(r.error);
			return r.document_revision;
		}

		/// <summary>Adds the revision (its id: the document's) and makes it current; returns the revision's id.</summary>
		public string SetDocumentRevision(document_revision rev)
		{
			set_entry_result r = Client.set_document_revision(Session, rev);
			Check(r.error);
			return r.id;
		}
	}

	/// <summary>An error answer of the CRM.</summary>
	public class SugarException : InvalidOperationException
	{
		public error_value Error { get; private set; }

		public SugarException(error_value e) : base(e.name + ": " + e.description)
		{
			Error = e;
		}
	}
}
