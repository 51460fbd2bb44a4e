/*
 * Calls the CRM's SOAP service through a SoapHttpClientProtocol proxy: each public method hands
 * its method name and arguments to Invoke and casts the first returned object. Every method
 * carries the SoapDump attribute. Through it, the framework routes the serialized request and the
 * raw response through a memory buffer so that the texts can be passed to the proxy's Dump. The
 * small classes at the end are the wire types; the serializer maps them by field name in the
 * service namespace.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace VALRABEX.B.Sugar.Soap
{
	/// <summary>
	/// Client of the CRM's SOAP web service (rpc/encoded) at &lt;address&gt;soap.php: the
	/// operations the wrapper calls. The last request and response are kept as text.
	/// </summary>
	[WebServiceBinding(Name = "sugarsoapBinding", Namespace = NS)]
	public class sugarsoap : SoapHttpClientProtocol
	{
		/// <summary>
		/// Used by the binding, by each method's SOAP action (NS + "/" + name) and by every wire
		/// type's SoapType namespace, so changing it changes all of them together.
		/// </summary>
		public const string NS = "http://www.sugarcrm.com/sugarcrm";

		public string LastRequest { get; set; }
		public string LastResponse { get; set; }
		/// <summary>When set, requests and responses are appended to this file.</summary>
		public string DumpFile { get; set; }

		/// <summary>
		/// The endpoint address is given whole; nothing is appended to it here.
		/// </summary>
		public sugarsoap(string url)
		{
			Url = url;
		}

		/// <summary>
		/// Any value of what other than "Request" is stored as the response. With DumpFile set,
		/// each call appends a block made of the local time, the label, the URL, the text and a
		/// blank line.
		/// </summary>
		internal void Dump(string what, string text)
		{
			if (what == "Request") LastRequest = text; else LastResponse = text;
			if (DumpFile != null)
				File.AppendAllText(DumpFile, DateTime.Now + " " + what + " " + Url + "\r\n" + text + "\r\n\r\n");
		}

		/// <summary>
		/// Login returns a set_entry_result, with the session in id; the other methods take that
		/// session as their first argument.
		/// </summary>
		[SoapRpcMethod(NS + "/login", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public set_entry_result login(user_auth user_auth, string application_name)
		{
			return (set_entry_result)Invoke("login", new object[] { user_auth, application_name })[0];
		}

		[SoapRpcMethod(NS + "/logout", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public error_value logout(string session)
		{
			return (error_value)Invoke("logout", new object[] { session })[0];
		}

		[SoapRpcMethod(NS + "/get_user_id", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public string get_user_id(string session)
		{
			return (string)Invoke("get_user_id", new object[] { session })[0];
		}

		/// <summary>
		/// offset and max_results page through the results; the adapter reads next_offset from the
		/// result to ask for the next page. deleted is sent as an int.
		/// </summary>
		[SoapRpcMethod(NS + "/get_entry_list", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public get_entry_list_result get_entry_list(string session, string module_name, string query, string order_by, int offset, string[] select_fields, int max_results, int deleted)
		{
			return (get_entry_list_result)Invoke("get_entry_list", new object[] { session, module_name, query, order_by, offset, select_fields, max_results, deleted })[0];
		}

		/// <summary>
		/// Same query and deleted arguments as get_entry_list, but only the count comes back.
		/// </summary>
		[SoapRpcMethod(NS + "/get_entries_count", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public get_entries_count_result get_entries_count(string session, string module_name, string query, int deleted)
		{
			return (get_entries_count_result)Invoke("get_entries_count", new object[] { session, module_name, query, deleted })[0];
		}

		[SoapRpcMethod(NS + "/get_entry", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public get_entry_result get_entry(string session, string module_name, string id, string[] select_fields)
		{
			return (get_entry_result)Invoke("get_entry", new object[] { session, module_name, id, select_fields })[0];
		}

		[SoapRpcMethod(NS + "/set_entry", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public set_entry_result set_entry(string session, string module_name, name_value[] name_value_list)
		{
			return (set_entry_result)Invoke("set_entry", new object[] { session, module_name, name_value_list })[0];
		}

		[SoapRpcMethod(NS + "/set_relationship", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public error_value set_relationship(string session, set_relationship_value set_relationship_value)
		{
			return (error_value)Invoke("set_relationship", new object[] { session, set_relationship_value })[0];
		}

		[SoapRpcMethod(NS + "/get_relationships", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public get_relationships_result get_relationships(string session, string module_name, string module_id, string related_module, string related_module_query, int deleted)
		{
			// The adapter passes the returned related ids to get_entry to load each record.
			return (get_relationships_result)Invoke("get_relationships", new object[] { session, module_name, module_id, related_module, related_module_query, deleted })[0];
		}

		[SoapRpcMethod(NS + "/set_note_attachment", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public set_entry_result set_note_attachment(string session, note_attachment note)
		{
			return (set_entry_result)Invoke("set_note_attachment", new object[] { session, note })[0];
		}

		[SoapRpcMethod(NS + "/get_document_revision", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public return_document_revision get_document_revision(string session, string i)
		{
			return (return_document_revision)Invoke("get_document_revision", new object[] { session, i })[0];
		}

		[SoapRpcMethod(NS + "/set_document_revision", RequestNamespace = NS, ResponseNamespace = NS), SoapDump]
		[return: SoapElement("return")]
		public set_entry_result set_document_revision(string session, document_revision note)
		{
			return (set_entry_result)Invoke("set_document_revision", new object[] { session, note })[0];
		}
	}

	/// <summary>Puts the SOAP texts of a call into the proxy's LastRequest/LastResponse.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class SoapDumpAttribute : SoapExtensionAttribute
	{
		/// <summary>
		/// Makes the framework create a SoapDump for every method that carries this attribute.
		/// </summary>
		public override Type ExtensionType { get { return typeof(SoapDump); } }
		public override int Priority { get; set; }
	}

	public class SoapDump : SoapExtension
	{
		/// <summary>
		/// wire is the stream the framework passed to ChainStream, and mem is the buffer handed
		/// back in its place, which the serializer writes to and the deserializer reads from.
		/// </summary>
		Stream wire, mem;

		/// <summary>
		/// Returning mem makes the serializer write the request into memory and the deserializer
		/// read the response from memory.
		/// </summary>
		public override Stream ChainStream(Stream stream)
		{
			wire = stream;
			mem = new MemoryStream();
			return mem;
		}

		/// <summary>
		/// No per-method or per-type state is set up, so Initialize has nothing to do.
		/// </summary>
		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) { return null; }
		public override object GetInitializer(Type serviceType) { return null; }
		public override void Initialize(object initializer) { }

		/// <summary>
		/// The client is taken from the message because the extension holds no reference to the
		/// proxy.
		/// </summary>
		public override void ProcessMessage(SoapMessage message)
		{
			sugarsoap client = ((SoapClientMessage)message).Client as sugarsoap;
			// At this point the request is complete in mem; copying it to wire from position 0 is
			// what sends it, so skipping the copy sends an empty body.
			if (message.Stage == SoapMessageStage.AfterSerialize)
			{
				client.Dump("Request", Encoding.UTF8.GetString(((MemoryStream)mem).ToArray()));
				mem.Position = 0;
				mem.CopyTo(wire);
			}
			else if (message.Stage == SoapMessageStage.BeforeDeserialize)
			{
				wire.CopyTo(mem);
				client.Dump("Response", Encoding.UTF8.GetString(((MemoryStream)mem).ToArray()));
				mem.Position = 0;
			}
		}
	}

	/// <summary>
	/// Field names are the element names on the wire, so renaming a field breaks the mapping with
	/// the service.
	/// </summary>
	[SoapType(Namespace = sugarsoap.NS)]
	public class user_auth
	{
		public string user_name;
		public string password;
		public string version;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class error_value
	{
		public string number;
		public string name;
		public string description;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class set_entry_result
	{
		public string id;
		public error_value error;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class name_value
	{
		public string name;
		public string value;

		/// <summary>
		/// The serializer needs a parameterless constructor, which the two-argument one would
		/// otherwise take away.
		/// </summary>
		public name_value() { }
		public name_value(string name, string value) { this.name = name; this.value = value; }
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class field
	{
		public string name;
		public string type;
		public string label;
		/// <summary>
		/// Kept as an int, as the service sends it.
		/// </summary>
		public int required;
		public name_value[] options;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class entry_value
	{
		public string id;
		public string module_name;
		public name_value[] name_value_list;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class get_entry_list_result
	{
		public int result_count;
		/// <summary>
		/// The offset to pass to the next get_entry_list call when more pages remain.
		/// </summary>
		public int next_offset;
		public field[] field_list;
		public entry_value[] entry_list;
		public error_value error;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class get_entry_result
	{
		public field[] field_list;
		public entry_value[] entry_list;
		public error_value error;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class get_entries_count_result
	{
		public int result_count;
		public error_value error;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class set_relationship_value
	{
		public string module1;
		public string module1_id;
		public string module2;
		public string module2_id;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class id_mod
	{
		public string id;
		/// <summary>
		/// Carried as text, as sent by the service.
		/// </summary>
		public string date_modified;
		public int deleted;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class get_relationships_result
	{
		public id_mod[] ids;
		public error_value error;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class note_attachment
	{
		public string id;
		public string filename;
		/// <summary>The file's bytes in base64.</summary>
		public string file;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class document_revision
	{
		public string id;
		public string document_name;
		public string revision;
		public string filename;
		/// <summary>The file's bytes in base64.</summary>
		public string file;
	}

	[SoapType(Namespace = sugarsoap.NS)]
	public class return_document_revision
	{
		public document_revision document_revision;
		public error_value error;
	}
}
