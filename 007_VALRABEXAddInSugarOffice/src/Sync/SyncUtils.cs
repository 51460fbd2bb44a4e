/*
 * Provides static helpers used during Outlook–Sugar synchronization. Some read option flags
 * through IsSet, and others map strings to identifier-safe text. ConvertHTMLToText turns HTML into
 * plain text, and RenderItem renders a loaded CRM item as an HTML table. The find-or-create
 * helpers search an adapter and, if asked, build and save a new DataItem. SrcAdapter and
 * DstAdapter are static and must be assigned before FindOrCreateSrc or FindOrCreateDst is called,
 * and Synchronize depends on Synchronizer.currentSynchronizer being set.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.Remoting.Contexts;
using System.Runtime.InteropServices;
using System.Web;

using log4net;

using Outlook = Microsoft.Office.Interop.Outlook;

using VALRABEX;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.B.Sugar;

#pragma warning disable 1591

namespace VALRABEX.AddIn.Sugar.Office.Sync {
	public class SyncUtils
	{
		private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


		private static MatchEvaluator m;
		
		/// <summary>
		/// Writes only when ConversionRules.VerboseRules is on.
		/// </summary>
		public static void Log(string txt)
		{
			if (ConversionRules.VerboseRules)
				log.Debug("JScript:" + txt);
		}

		public static string Synchronize(string moduleName, string id)
		{
			string toId;
			// Returns the target id when Synch reports success, otherwise null.
			bool synced = Synchronizer.currentSynchronizer.Synch(moduleName, id, out toId);
			
			if (synced)
				return toId;
			else
				return null;
		}

		public static bool IsSet(string name)
		{
			// Five names are mapped to the current sync mode enums, and searchAccount is true for
			// both FindAccount and FindOrCreateAccount. Any other name is true if either option
			// table contains it as a key.
			if (name == "searchAccount")
			{
				return ((int)ToolContext.CrmOptions.E(
					typeof(SugarSettings.SynchContactsAccounts), "synchContactsAccountsMode")
					== (int)SugarSettings.SynchContactsAccounts.FindAccount) ||
					((int)ToolContext.CrmOptions.E(
					typeof(SugarSettings.SynchContactsAccounts), "synchContactsAccountsMode")
					 == (int)SugarSettings.SynchContactsAccounts.FindOrCreateAccount);
			}
			else if (name == "createAccount")
			{
				return ((int)ToolContext.CrmOptions.E(
					typeof(SugarSettings.SynchContactsAccounts), "synchContactsAccountsMode")
					== (int)SugarSettings.SynchContactsAccounts.FindOrCreateAccount);
			}
			else if (name == "createContact4Appointment")
			{
				return ((int)ToolContext.CrmOptions.E(
					typeof(SugarSettings.SynchAttendeesO2SEnum), "synchAttendeesO2SMode")
					== (int)SugarSettings.SynchAttendeesO2SEnum.FindOrCreateContacts);
			}
			else if (name == "syncAttendees_o2s")
			{
				return ((int)ToolContext.CrmOptions.E(
					typeof(SugarSettings.SynchAttendeesO2SEnum), "synchAttendeesO2SMode") == (int)SugarSettings.SynchAttendeesO2SEnum.FindInContactsAndLeads ||
					(int)ToolContext.CrmOptions.E(
					typeof(SugarSettings.SynchAttendeesO2SEnum), "synchAttendeesO2SMode") == (int)SugarSettings.SynchAttendeesO2SEnum.FindOrCreateContacts);
			}
			else if (name == "syncAttendees_s2o")
			{
				return ((int)ToolContext.CrmOptions.E(
					typeof(SugarSettings.SynchAttendeesS2OEnum), "synchAttendeesS2OMode") == (int)SugarSettings.SynchAttendeesS2OEnum.Sync);
			}
			else
				return ToolContext.CrmOptions.ContainsKey(name) || ToolContext.MailOptions.ContainsKey(name);
		}

		static Hashtable BiLetters = null;
		/// <summary>
		/// Lowercases the input and maps each character found in letters to the Latin character at
		/// the same index in latinLetters. Characters in BiLetters then become multi-letter
		/// strings. Finally everything outside digits, a–z, underscore, hyphen, slash and backslash
		/// is removed.
		/// </summary>
		public static string tran(string str)
		{
			bool onlyOneLine = true;

			string slash = "";
			if (onlyOneLine) slash = @"\/";

			string letters = "\u0430\u0431\u0432\u0433\u0434\u0435\u0437\u0438\u043A\u043B\u043C\u043D\u043E\u043F\u0440\u0441\u0442\u0443\u0444\u044B\u044D\u0439\u0445\u0451";
			string latinLetters = "abvgdeziklmnoprstufyejxe";
			string vowels = "\u0430\u0435\u0451\u0438\u043E\u0443\u044B\u044D\u044E\u044F";

			if (BiLetters == null)
			{
				BiLetters = new Hashtable();
				BiLetters["\u0436"] = "zh";
				BiLetters["\u0446"] = "ts";
				BiLetters["\u0447"] = "ch";
				BiLetters["\u0448"] = "sh";
				BiLetters["\u0449"] = "sch";
				BiLetters["\u044E"] = "ju";
				BiLetters["\u044F"] = "ja";
			}


			// Runs of whitespace, punctuation and brackets become one underscore, so "Hello,
			// World!" becomes "Hello_World_" before lowercasing.
			str = Regex.Replace(str.ToString(), @"[_\s\.,?!\[\](){}]+", "_");

			// Three or more hyphens shrink to two, and underscores around a hyphen run also become
			// "--".
			str = Regex.Replace(str, @"-{2,}", "--");

			str = Regex.Replace(str, @"_-+_", "--");

			str = str.ToLower();

			// Either of the two characters in the group becomes "j" when followed by a character
			// from vowels. The next line drops them in every other position.
			str = Regex.Replace(str, @"(\u044C|\u044A)([" + vowels + "])", "j$2");

			str = Regex.Replace(str, @"(\u044C|\u044A)", "");

			string outStr = "";
			int idx;
			for (int i = 0; i < str.Length; i++)
			{
				idx = letters.IndexOf(str[i]);
				if (idx > -1)
					outStr += latinLetters[idx];
				else
					outStr += str[i];
			}
			str = outStr;

			outStr = "";
			foreach (char c in str)
			{
				object o = BiLetters["" + c];
				if (o != null)
					outStr += (string)o;
				else
					outStr += c;
			}

			str = outStr;

			// The earlier steps can put several j in a row, and these collapse to one.
			str = Regex.Replace(str, "j{2,}", "j");

			str = Regex.Replace(str, @"[^" + slash + "0-9a-z_\\\\-]+", "");

			return str;
		}

		public static string Tran(string str)
		{
			string transliterated = tran(str);
			// Capitalizes only the first character of the tran result.
			return transliterated.Substring(0, 1).ToUpper() + transliterated.Substring(1);
		}

		///<summary>For rendering Content fields' value
		///</summary>
		public static string RenderItem(string moduleName, string id, string editCaption, int numColumns, bool showCategories, bool skipEmpty)
		{
			if (ConversionRules.VerboseRules)
				log.Debug("Rendering item: " + moduleName + "/" + id);
			// Loads the item through SugarOfficeAddIn.Singleton's context, so an instance must
			// already exist.
			CrmItem item = new CrmItem(SugarOfficeAddIn.Singleton.ToolContext, moduleName, id);
			item.Load();
			string content = Util.ToHTMLTable(item, editCaption, numColumns, showCategories, skipEmpty);
			if (ConversionRules.VerboseRules)
				log.Debug("Render result: " + ((content != null) ? content.Length : 0));

			return content;
		}

		public static ToolContext ToolContext
		{
			get
			{
				// Read on every access, so it follows whatever the add-in holds at that moment.
				return AddInUtils.AddInImpl.ToolContext;
			}
		}

		public static SynchAdapter SrcAdapter { get; set; }
		public static SynchAdapter DstAdapter { get; set; }
		public static SynchAdapterOptions SrcOptions { get; set; }
		public static SynchAdapterOptions DstOptions { get; set; }

		///<summary>
		/// Convert HTML to plain text 
		/// </summary>
		/// <param name="Source">Text to convert </param>
		public static string ConvertHTMLToText(string Source)
		{
			string result;

			result = Source;

			// Source line breaks become spaces first, so the ".*" patterns below can match head,
			// script and style blocks that span lines. Only tags add line breaks afterwards.
			result = Regex.Replace(result, "[\r\n\f]", " ", RegexOptions.IgnoreCase);
			
			// Remove head section
			result = Regex.Replace(result,
									 @"<( )*head[^>]*>", "<head>",
									 RegexOptions.IgnoreCase);
			result = Regex.Replace(result,
									 @"<( )*(/)( )*head( )*>", "</head>",
									 RegexOptions.IgnoreCase);
			// ".*" is greedy. With several blocks, everything from the first opening tag to the
			// last closing tag is removed.
			result = Regex.Replace(result,
									 @"(<head>).*(</head>)", string.Empty,
									 RegexOptions.IgnoreCase);

			// Remove scripts
			result = Regex.Replace(result,
									 @"<( )*script[^>]*>", "<script>",
									 RegexOptions.IgnoreCase);
			result = Regex.Replace(result,
									 @"<( )*(/)( )*script( )*>", "</script>",
									 RegexOptions.IgnoreCase);
			result = Regex.Replace(result,
									 @"(<script>).*(</script>)", string.Empty,
									 RegexOptions.IgnoreCase);

			// Remove styles
			result = Regex.Replace(result,
									 @"<( )*style[^>]*>", "<style>",
									 RegexOptions.IgnoreCase);
			result = Regex.Replace(result,
									 @"<( )*(/)( )*style( )*>", "</style>",
									 RegexOptions.IgnoreCase);
			result = Regex.Replace(result,
									 @"(<style>).*(</style>)", string.Empty,
									 RegexOptions.IgnoreCase);

			// Cells become tabs. Line-level tags become "\n", but closing tags like "</p>" fall
			// through to the catch-all below. So "<p>a&amp;b</p>" ends as "a&b".
			result = Regex.Replace(result, @"<( )*td[^>]*>", "\t", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"<( )*br[^>]*>", "\n", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"<( )*li[^>]*>", "\n", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"<( )*div[^>]*>", "\n", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"<( )*tr[^>]*>", "\n", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"<( )*p[^>]*>", "\n", RegexOptions.IgnoreCase);
			
			// Remove the rest of HTML
			result = Regex.Replace(result, @"<[^>]*>", string.Empty, RegexOptions.IgnoreCase);
			
			// Remove multiple spaces
			result = Regex.Replace(result, @" +", " ");
			result = Regex.Replace(result, @"[ \t]+\r\n", "\n");
			
			// Remove spaces from start and end
			result = Regex.Replace(result, @"^[\s]+", string.Empty);
			result = Regex.Replace(result, @"[\s]+$", string.Empty);
			result = Regex.Replace(result, @"\r\n\r\n(\r\n)+", "\n\n");
			
			result = Regex.Replace(result, @"&lt;", "<", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"&gt;", ">", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"&nbsp;", " ", RegexOptions.IgnoreCase);
			result = Regex.Replace(result, @"&quot;", @"""", RegexOptions.IgnoreCase);
			// "&amp;" is decoded last, so "&amp;lt;" ends up as the literal "&lt;" rather than
			// "<".
			result = Regex.Replace(result, @"&amp;", "&", RegexOptions.IgnoreCase);

			// Replace numeric character references
			MatchEvaluator matchEval = new MatchEvaluator((Match match) =>
			{
				string numericValue = match.Value.Replace("&#", "").Replace(";", "");
				int intValue;
				if (int.TryParse(numericValue, out intValue))
				{
					return Convert.ToChar(intValue).ToString();
				}
				return numericValue;
			});
			// Only two- or three-digit references are decoded. For example "&#65;" becomes "A",
			// while "&#8364;" is left as is.
			result = Regex.Replace(result, @"&#[0-9]{2,3};", matchEval, RegexOptions.IgnoreCase);

			return result;
		}

		public static DataItem CreateNewItem(SynchAdapter adpt, string moduleName, Hashtable vals)
		{
			try
			{
				// Returns null when the repository or module is missing. It also returns null on
				// any exception, including the ConversionException below, which is only logged at
				// debug level.
				RepositoryInfo rep = RepositoryInfo.Get(adpt.RepositoryName);
				if (rep != null)
				{
					ModuleInfo mi = rep[moduleName];
					if (mi != null)
					{
						DataItem di = new DataItem(mi, null, DateTime.Now);
						foreach (string key in vals.Keys)
						{
							if (mi[key] != null)
								di[key] = vals[key];
							else
							{
								// A dotted key falls back to its last segment, so "account.name"
								// fills "name" when the module has no "account.name" field.
								string[] keyparts = key.Split('.');
								string name = keyparts[keyparts.Length - 1];

								if (mi[name] != null)
									di[name] = vals[key];
								else
									throw new ConversionException("Error in FindOrCreate: module '" + moduleName +
												"' does not contain field named " + key +
												" (or " + name + ")\nModule has the following fields:" + mi.GetFieldList("\n"));
							}
						}

						// The item is saved through the adapter before it is returned, and
						// FindOrCreate reads its Id.
						adpt.SaveItem(di);

						return di;
					}
				}
				else
					log.Error("Cannot find repository:" + adpt.RepositoryName);
			}
			catch (Exception ex)
			{
				log.Debug("Error creating new item:", ex);
			}
			return null;
		}

		public static string FindOrCreate(SynchAdapter adpt, string moduleName, Hashtable vals, bool create)
		{
			// Asks for at most one match and returns the first id. When nothing is found and
			// create is false, or creation fails, the result is an empty string, not null.
			string[] ids = adpt.FindItems(moduleName, vals, 1);
			if (ids.Length > 0)
				return ids[0];
			else
			{
				if (create)
				{
					DataItem newItem = CreateNewItem(adpt, moduleName, vals);
					if (newItem != null)
						return newItem.Id;
				}
			}
			return "";
		}

		public static string FindOrCreateSrc(string moduleName, Hashtable vals, bool create)
		{
			return FindOrCreate(SrcAdapter, moduleName, vals, create);
		}

		public static string FindOrCreateDst(string moduleName, Hashtable vals, bool create)
		{
			return FindOrCreate(DstAdapter, moduleName, vals, create);
		}

		public static string LimitString(string val, int maxLen, bool allowNewlines)
		{
			return Util.LimitString(val, maxLen, allowNewlines);
		}
	}
}
