// Stand-in for the CRM's SOAP web service: the operations the add-ins call and the records they
// work on, kept in an SQLite file (one table per module, columns added as fields arrive; links in
// the table relationships; attached files in the folder <db-file>.upload, one file per record id).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SugarServer
{
	/// <summary>An error answer of the API.</summary>
	public class ApiError : Exception
	{
		public string Number, Name;
		public ApiError(string number, string name, string description) : base(description) { Number = number; Name = name; }
	}

	public class Crm
	{
		public const string NS = "http://www.sugarcrm.com/sugarcrm";
		static readonly Regex Ident = new Regex(@"^\w+$");

		SQLiteConnection db;
		string upload;
		/// <summary>Session id to user id.</summary>
		Dictionary<string, string> sessions = new Dictionary<string, string>();

		public Crm(string file, string adminPassword)
		{
			db = new SQLiteConnection("Data Source=" + file);
			db.Open();
			upload = file + ".upload";
			Directory.CreateDirectory(upload);
			Cmd("CREATE TABLE IF NOT EXISTS relationships (id TEXT PRIMARY KEY, module1 TEXT, module1_id TEXT, module2 TEXT, module2_id TEXT, date_modified TEXT, deleted INTEGER DEFAULT 0)").ExecuteNonQuery();
			Table("Users");
			AddColumns("users", new[] { "user_name", "user_hash" });
			if (adminPassword != null)
				Save("Users", new Dictionary<string, string> {
					{ "id", (string)Cmd("SELECT id FROM users WHERE user_name='admin'").ExecuteScalar() ?? "1" },
					{ "user_name", "admin" }, { "user_hash", Md5(adminPassword) }, { "is_admin", "1" } });
		}

		static string Md5(string s)
		{
			using (MD5 md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
		}

		static string Now { get { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"); } }

		SQLiteCommand Cmd(string sql, params object[] ps)
		{
			SQLiteCommand c = new SQLiteCommand(sql, db);
			for (int i = 0; i < ps.Length; i++)
				c.Parameters.AddWithValue("@p" + i, ps[i]);
			return c;
		}

		List<Dictionary<string, string>> Rows(string sql, params object[] ps)
		{
			List<Dictionary<string, string>> res = new List<Dictionary<string, string>>();
			using (SQLiteDataReader r = Cmd(sql, ps).ExecuteReader())
				while (r.Read())
				{
					Dictionary<string, string> row = new Dictionary<string, string>();
					for (int i = 0; i < r.FieldCount; i++)
						row[r.GetName(i)] = r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i));
					res.Add(row);
				}
			return res;
		}

		/// <summary>The module's table (created when new), its name quoted.</summary>
		string Table(string module)
		{
			// Any module name made only of word characters gets a table here, created on first
			// use, whereas SugarCRM answers error 20 for any module it does not have; in this stub
			// only a null name or one failing the \w+ check gets that error.
			if (module == null || !Ident.IsMatch(module))
				throw new ApiError("20", "Module Does Not Exist", "This module is not available on this server");
			string t = "\"" + module.ToLowerInvariant() + "\"";
			Cmd("CREATE TABLE IF NOT EXISTS " + t + " (id TEXT PRIMARY KEY, date_modified TEXT, deleted INTEGER DEFAULT 0)").ExecuteNonQuery();
			return t;
		}

		/// <summary>The table's columns and their types.</summary>
		Dictionary<string, string> Columns(string t)
		{
			return Rows("PRAGMA table_info(" + t + ")").ToDictionary(r => r["name"], r => r["type"].ToLower(), StringComparer.OrdinalIgnoreCase);
		}

		void AddColumns(string t, IEnumerable<string> names)
		{
			Dictionary<string, string> cols = Columns(t);
			foreach (string n in names)
				if (Ident.IsMatch(n) && !cols.ContainsKey(n))
				{
					Cmd("ALTER TABLE " + t + " ADD COLUMN \"" + n + "\" TEXT").ExecuteNonQuery();
					cols[n] = "text";
				}
		}

		/// <summary>
		/// Runs f; where a given where clause names a column the table does not have yet, the
		/// column is added (every field exists in the CRM) and f runs again.
		/// </summary>
		T Retry<T>(string t, Func<T> f)
		{
			for (int n = 0; ; n++)
				try
				{
					return f();
				}
				catch (SQLiteException e)
				{
					// A where clause naming a column the table lacks gets that column added, and
					// the query runs again, up to about 50 times; SugarCRM would fail such a query
					// in the database instead.
					Match m = Regex.Match(e.Message, @"no such column: (\w+)(?![\w.])");
					if (!m.Success || n > 50)
						throw;
					AddColumns(t, new[] { m.Groups[1].Value });
				}
		}

		/// <summary>Inserts the record (no or unknown id) or updates it; returns its id.</summary>
		string Save(string module, Dictionary<string, string> values)
		{
			string t = Table(module), id;
			values.TryGetValue("id", out id);
			if (string.IsNullOrEmpty(id))
				id = Guid.NewGuid().ToString();
			if (Convert.ToInt32(Cmd("SELECT COUNT(*) FROM " + t + " WHERE id=@p0", id).ExecuteScalar()) == 0)
				Cmd("INSERT INTO " + t + " (id, deleted) VALUES (@p0, 0)", id).ExecuteNonQuery();
			List<string> names = values.Keys.Where(k => Ident.IsMatch(k) && k != "id" && k != "date_modified").ToList();
			// Field names that are not yet columns become new text columns, unlike SugarCRM, which
			// saves only the fields its module defines.
			AddColumns(t, names);
			List<object> ps = new List<object> { id, Now };
			ps.AddRange(names.Select(k => values[k]));
			Cmd("UPDATE " + t + " SET date_modified=@p1" + string.Concat(names.Select((k, i) => ", \"" + k + "\"=@p" + (i + 2))) + " WHERE id=@p0", ps.ToArray()).ExecuteNonQuery();
			return id;
		}

		static Str Ok()
		{
			return Err("0", "No Error", "No Error");
		}

		static Str Err(string number, string name, string description)
		{
			return new Str("error_value", "number", number, "name", name, "description", description);
		}

		static readonly Dictionary<string, string> ResultType = new Dictionary<string, string> {
			{ "get_entry_list", "get_entry_list_result" }, { "get_entries_count", "get_entries_count_result" },
			{ "get_entry", "get_entry_result" }, { "set_entry", "set_entry_result" }, { "login", "set_entry_result" },
			{ "get_relationships", "get_relationships_result" }, { "set_note_attachment", "set_entry_result" },
			{ "get_document_revision", "return_document_revision" }, { "set_document_revision", "set_entry_result" } };

		/// <summary>The answer of the operation; an API error comes back in its result's error.</summary>
		public object Call(Req r)
		{
			try
			{
				if (r.Op == "login")
					return Login(r);
				string user;
				if (!sessions.TryGetValue(r.S("session") ?? "", out user))
					throw new ApiError("11", "Invalid Session ID", "The session ID is invalid");
				switch (r.Op)
				{
					case "logout": sessions.Remove(r.S("session")); return Ok();
					case "get_user_id": return user;
					case "get_entry_list": return GetEntryList(r);
					case "get_entries_count": return GetEntriesCount(r);
					case "get_entry": return GetEntry(r);
					case "set_entry":
						return new Str("set_entry_result", "id", Save(r.S("module_name"), r.Items("name_value_list").ToDictionary(e => r.S("name", e), e => r.S("value", e) ?? "")), "error", Ok());
					case "set_relationship": return SetRelationship(r);
					case "get_relationships": return GetRelationships(r);
					case "set_note_attachment": return SetNoteAttachment(r);
					case "get_document_revision": return GetDocumentRevision(r);
					case "set_document_revision": return SetDocumentRevision(r);
				}
				throw new NotSupportedException("No operation " + r.Op);
			}
			catch (ApiError e)
			{
				Str err = Err(e.Number, e.Name, e.Message);
				if (r.Op == "get_user_id")
					return "-1";
				if (!ResultType.ContainsKey(r.Op))
					return err;
				return ResultType[r.Op] == "set_entry_result" ? new Str("set_entry_result", "id", "-1", "error", err) : new Str(ResultType[r.Op], "error", err);
			}
		}

		/// <summary>The password comes as the MD5 hex of the plain one (LDAP logins are refused).</summary>
		object Login(Req r)
		{
			XmlElement ua = r.Get("user_auth");
			string id = (string)Cmd("SELECT id FROM users WHERE deleted=0 AND user_name=@p0 AND lower(user_hash)=lower(@p1)",
				r.S("user_name", ua) ?? "", r.S("password", ua) ?? "").ExecuteScalar();
			if (id == null)
				throw new ApiError("10", "Invalid Login", "Login attempt failed please check the username and password");
			string session = Guid.NewGuid().ToString("N");
			sessions[session] = id;
			return new Str("set_entry_result", "id", session, "error", Ok());
		}

		/// <summary>The where clause as given, the quotes that arrive as &amp;apos; back as SQL's quoted quote.</summary>
		static string Where(string query, int deleted)
		{
			query = (query ?? "").Replace("&apos;", "''");
			return " WHERE " + (deleted == 1 ? "1=1" : "deleted=0") + (query.Trim() == "" ? "" : " AND (" + query + ")");
		}

		/// <summary>The columns to answer: the asked ones the table has (all when none asked), id first.</summary>
		List<string> Select(Dictionary<string, string> cols, IEnumerable<XmlElement> fields)
		{
			List<string> names = fields.Select(e => e.InnerText).Where(cols.ContainsKey).ToList();
			if (names.Count == 0)
				names = cols.Keys.ToList();
			return new[] { "id" }.Concat(names.Where(n => n != "id")).ToList();
		}

		static Arr Fields(Dictionary<string, string> cols, List<string> names)
		{
			// Each field is described with its SQLite column type, its own name as label, required
			// 0 and no options; SugarCRM gives the type, translated label and dropdown options
			// from the module's field definitions.
			return new Arr("field", names.Select(n => new Str("field", "name", n, "type", cols[n], "label", n, "required", 0, "options", new Arr("name_value", new object[0]))));
		}

		static Arr Entries(string module, List<Dictionary<string, string>> rows)
		{
			return new Arr("entry_value", rows.Select(row => new Str("entry_value", "id", row["id"], "module_name", module,
				"name_value_list", new Arr("name_value", row.Select(kv => new Str("name_value", "name", kv.Key, "value", kv.Value))))));
		}

		static string Cols(List<string> names)
		{
			return string.Join(", ", names.Select(n => "\"" + n + "\""));
		}

		object GetEntryList(Req r)
		{
			string module = r.S("module_name"), t = Table(module), order = r.S("order_by") ?? "";
			int offset = Math.Max(0, r.I("offset")), max = r.I("max_results");
			Dictionary<string, string> cols = Columns(t);
			List<string> names = Select(cols, r.Items("select_fields"));
			List<Dictionary<string, string>> rows = Retry(t, () => Rows("SELECT " + Cols(names) + " FROM " + t + Where(r.S("query"), r.I("deleted"))
				+ (order.Trim() == "" ? "" : " ORDER BY " + order) + " LIMIT @p0 OFFSET @p1", max > 0 ? max : -1, offset));
			return new Str("get_entry_list_result", "result_count", rows.Count, "next_offset", offset + rows.Count,
				"field_list", Fields(cols, names), "entry_list", Entries(module, rows), "error", Ok());
		}

		object GetEntriesCount(Req r)
		{
			string t = Table(r.S("module_name"));
			int n = Retry(t, () => Convert.ToInt32(Cmd("SELECT COUNT(*) FROM " + t + Where(r.S("query"), r.I("deleted"))).ExecuteScalar()));
			return new Str("get_entries_count_result", "result_count", n, "error", Ok());
		}

		/// <summary>The record (a deleted one with its deleted=1), or an empty list.</summary>
		object GetEntry(Req r)
		{
			string module = r.S("module_name"), t = Table(module);
			Dictionary<string, string> cols = Columns(t);
			List<string> names = Select(cols, r.Items("select_fields"));
			if (!names.Contains("deleted"))
				names.Add("deleted");
			List<Dictionary<string, string>> rows = Rows("SELECT " + Cols(names) + " FROM " + t + " WHERE id=@p0", r.S("id") ?? "");
			return new Str("get_entry_result", "field_list", Fields(cols, names), "entry_list", Entries(module, rows), "error", Ok());
		}

		object SetRelationship(Req r)
		{
			XmlElement v = r.Get("set_relationship_value");
			string m1 = r.S("module1", v), id1 = r.S("module1_id", v), m2 = r.S("module2", v), id2 = r.S("module2_id", v);
			if (Convert.ToInt32(Cmd("SELECT COUNT(*) FROM relationships WHERE deleted=0 AND (module1=@p0 AND module1_id=@p1 AND module2=@p2 AND module2_id=@p3"
				+ " OR module1=@p2 AND module1_id=@p3 AND module2=@p0 AND module2_id=@p1)", m1, id1, m2, id2).ExecuteScalar()) == 0)
				Cmd("INSERT INTO relationships VALUES (@p0, @p1, @p2, @p3, @p4, @p5, 0)", Guid.NewGuid().ToString(), m1, id1, m2, id2, Now).ExecuteNonQuery();
			return Ok();
		}

		/// <summary>The related records of the module (links kept one way, read both ways) that match the query.</summary>
		object GetRelationships(Req r)
		{
			string t = Table(r.S("related_module"));
			int deleted = r.I("deleted");
			List<Dictionary<string, string>> rows = Retry(t, () => Rows("SELECT * FROM (SELECT module2_id AS rid, date_modified, deleted FROM relationships"
				+ " WHERE module1=@p0 AND module1_id=@p1 AND module2=@p2 UNION SELECT module1_id, date_modified, deleted FROM relationships"
				+ " WHERE module2=@p0 AND module2_id=@p1 AND module1=@p2) WHERE " + (deleted == 1 ? "1=1" : "deleted=0")
				+ " AND rid IN (SELECT id FROM " + t + Where(r.S("related_module_query"), deleted) + ")",
				r.S("module_name"), r.S("module_id"), r.S("related_module")));
			return new Str("get_relationships_result", "ids", new Arr("id_mod", rows.Select(row => new Str("id_mod", "id", row["rid"],
				"date_modified", row["date_modified"], "deleted", int.Parse(row["deleted"])))), "error", Ok());
		}

		/// <summary>Stores the file under the note's id and sets its file name on the note.</summary>
		object SetNoteAttachment(Req r)
		{
			XmlElement n = r.Get("note");
			string id = r.S("id", n) ?? "";
			if (Convert.ToInt32(Cmd("SELECT COUNT(*) FROM " + Table("Notes") + " WHERE deleted=0 AND id=@p0", id).ExecuteScalar()) == 0)
				throw new ApiError("21", "File Does Not Exist", "No note with this id");
			File.WriteAllBytes(Path.Combine(upload, Path.GetFileName(id)), Convert.FromBase64String(r.S("file", n) ?? ""));
			Save("Notes", new Dictionary<string, string> { { "id", id }, { "filename", r.S("filename", n) ?? "" } });
			return new Str("set_entry_result", "id", id, "error", Ok());
		}

		/// <summary>
		/// Adds a DocumentRevisions record of the document (id) with its revision, file name and file,
		/// and makes it the document's current revision; returns the revision's id.
		/// </summary>
		object SetDocumentRevision(Req r)
		{
			XmlElement n = r.Get("note");
			string doc = r.S("id", n) ?? "";
			if (Convert.ToInt32(Cmd("SELECT COUNT(*) FROM " + Table("Documents") + " WHERE deleted=0 AND id=@p0", doc).ExecuteScalar()) == 0)
				throw new ApiError("20", "Document Does Not Exist", "No document with this id");
			string id = Save("DocumentRevisions", new Dictionary<string, string> { { "document_id", doc }, { "revision", r.S("revision", n) ?? "" }, { "filename", r.S("filename", n) ?? "" } });
			File.WriteAllBytes(Path.Combine(upload, id), Convert.FromBase64String(r.S("file", n) ?? ""));
			Save("Documents", new Dictionary<string, string> { { "id", doc }, { "document_revision_id", id } });
			return new Str("set_entry_result", "id", id, "error", Ok());
		}

		/// <summary>The DocumentRevisions record (document_id, revision, filename) with its stored file.</summary>
		object GetDocumentRevision(Req r)
		{
			string id = r.S("i") ?? "", t = Table("DocumentRevisions"), d = Table("Documents"), path = Path.Combine(upload, Path.GetFileName(id));
			AddColumns(t, new[] { "document_id", "revision", "filename" });
			AddColumns(d, new[] { "document_name" });
			Dictionary<string, string> rev = Rows("SELECT r.id, r.revision, r.filename, d.document_name FROM " + t + " r LEFT JOIN " + d
				+ " d ON d.id=r.document_id WHERE r.deleted=0 AND r.id=@p0", id).FirstOrDefault();
			if (rev == null || !File.Exists(path))
				throw new ApiError("21", "File Does Not Exist", "The desired file does not exist on the server");
			return new Str("return_document_revision", "document_revision", new Str("document_revision", "id", rev["id"], "document_name", rev["document_name"],
				"revision", rev["revision"], "filename", rev["filename"], "file", Convert.ToBase64String(File.ReadAllBytes(path))), "error", Ok());
		}
	}
}
