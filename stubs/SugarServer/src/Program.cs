// Stand-in for the CRM's SOAP web service (<address>soap.php, SOAP 1.1 rpc/encoded, namespace
// http://www.sugarcrm.com/sugarcrm): a small replacement server for running the add-ins without
// the CRM. This file: the HTTP listener, reading the requests (multi-ref href="#id" resolved) and
// writing the encoded responses. The operations and the storage are in Crm.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace SugarServer
{
	/// <summary>A struct of the service's type: names and values (string, int, Str or Arr) in turn.</summary>
	public class Str
	{
		public string Type;
		public object[] Fields;
		public Str(string type, params object[] fields) { Type = type; Fields = fields; }
	}

	/// <summary>An array of the service's type.</summary>
	public class Arr
	{
		public string Type;
		public object[] Items;
		public Arr(string type, IEnumerable<object> items) { Type = type; Items = items.ToArray(); }
	}

	/// <summary>The call in a request: its operation and arguments, references resolved.</summary>
	public class Req
	{
		const string XSI = "http://www.w3.org/2001/XMLSchema-instance";
		Dictionary<string, XmlElement> refs = new Dictionary<string, XmlElement>();
		XmlElement call;

		public Req(XmlElement body)
		{
			foreach (XmlElement e in body.ChildNodes.OfType<XmlElement>())
				if (call == null)
					call = e;
				else if (e.HasAttribute("id"))
					refs[e.GetAttribute("id")] = e;
		}

		public string Op { get { return call.LocalName; } }

		XmlElement Resolve(XmlElement e)
		{
			string h = e == null ? "" : e.GetAttribute("href");
			return h.StartsWith("#") ? refs[h.Substring(1)] : e;
		}

		/// <summary>The child of that name (an argument when parent is null).</summary>
		public XmlElement Get(string name, XmlElement parent = null)
		{
			return Resolve((parent ?? call).ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == name));
		}

		public string S(string name, XmlElement parent = null)
		{
			XmlElement e = Get(name, parent);
			return e == null || e.GetAttribute("nil", XSI) == "true" ? null : e.InnerText;
		}

		public int I(string name)
		{
			int i;
			int.TryParse(S(name), out i);
			return i;
		}

		/// <summary>The items of the array argument.</summary>
		public IEnumerable<XmlElement> Items(string name, XmlElement parent = null)
		{
			XmlElement a = Get(name, parent);
			return a == null ? new XmlElement[0] : a.ChildNodes.OfType<XmlElement>().Select(Resolve);
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: mono SugarServer.exe <port> <db-file> [admin-password]");
				return 1;
			}
			Crm crm = new Crm(args[1], args.Length > 2 ? args[2] : null);
			HttpListener l = new HttpListener();
			l.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
			l.Start();
			Console.WriteLine("CRM stand-in listening on http://127.0.0.1:" + args[0] + "/ (soap.php), data in " + args[1]);
			while (true)
			{
				HttpListenerContext c = l.GetContext();
				try
				{
					Serve(crm, c);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				c.Response.Close();
			}
		}

		static void Serve(Crm crm, HttpListenerContext c)
		{
			if (c.Request.HttpMethod != "POST" || !c.Request.Url.AbsolutePath.EndsWith("/soap.php"))
			{
				c.Response.StatusCode = 404;
				return;
			}
			StringBuilder sb = new StringBuilder();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(new XmlTextReader(c.Request.InputStream));
				Req r = new Req(doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body"));
				Console.WriteLine(DateTime.Now + " " + r.Op);
				object res = crm.Call(r);
				sb.Append("<tns:" + r.Op + "Response>");
				Write(sb, "return", res);
				sb.Append("</tns:" + r.Op + "Response>");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				c.Response.StatusCode = 500;
				sb.Clear().Append("<SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring>" + Esc(e.Message) + "</faultstring><detail/></SOAP-ENV:Fault>");
			}
			byte[] b = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
				+ "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\""
				+ " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:tns=\"" + Crm.NS + "\">"
				+ "<SOAP-ENV:Body SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + sb + "</SOAP-ENV:Body></SOAP-ENV:Envelope>");
			c.Response.ContentType = "text/xml; charset=utf-8";
			c.Response.ContentLength64 = b.Length;
			c.Response.OutputStream.Write(b, 0, b.Length);
		}

		static string Esc(string s)
		{
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "&#xD;");
		}

		static void Write(StringBuilder sb, string name, object v)
		{
			Str s = v as Str;
			Arr a = v as Arr;
			if (s != null)
			{
				sb.Append("<" + name + " xsi:type=\"tns:" + s.Type + "\">");
				for (int i = 0; i < s.Fields.Length; i += 2)
					Write(sb, (string)s.Fields[i], s.Fields[i + 1]);
			}
			else if (a != null)
			{
				sb.Append("<" + name + " xsi:type=\"SOAP-ENC:Array\" SOAP-ENC:arrayType=\"tns:" + a.Type + "[" + a.Items.Length + "]\">");
				foreach (object o in a.Items)
					Write(sb, "item", o);
			}
			else
				sb.Append("<" + name + " xsi:type=\"xsd:" + (v is int ? "int" : "string") + "\">" + Esc("" + v));
			sb.Append("</" + name + ">");
		}
	}
}
