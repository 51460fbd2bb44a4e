using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Security;

namespace VALRABEX.B.Sugar
{
	/// <summary>
	/// The CRM connection and add-in options, kept in one XML file in the add-in's settings folder
	/// under the user's application data.
	/// </summary>
	public class SugarSettings : Options
	{
		public enum ProtocolVersion { Soap }
		public enum DBType { MySQL, MSSQL, Oracle }
		public enum SynchContacts { OnlyMyContacts, MarkedSyncToOutlook, All }
		public enum SynchContactsAccounts { IgnoreAccount, FindAccount, FindOrCreateAccount }
		public enum SynchAttendeesO2SEnum { DoNotSync, FindInContactsAndLeads, FindOrCreateContacts }
		public enum SynchAttendeesS2OEnum { DoNotSync, Sync }

		// connection
		public string address = "";
		public string name = "";
		/// <summary>Encrypted; SetPassword stores it, PlainPassword reads it back.</summary>
		public string password = "";
		public bool useLDAP;
		public string LDAPAuthKey = "";
		public bool httpAuth;
		public string httpUser = "";
		public string httpPassword = "";
		public bool httpProxy;
		public string httpProxyServer = "";
		public int httpProxyPort = 8080;
		public string httpProxyUser = "";
		public string httpProxyPassword = "";
		public ProtocolVersion protocolVersion = ProtocolVersion.Soap;
		public DBType dbType = DBType.MySQL;
		public bool dumpSoap;

		// add-in
		public bool winmailProtection;
		public bool enableVisualStyles = true;
		public string culture = "";
		public string assignArchivingCategories = "";
		public bool newEmailHashAlgorithm;
		public bool skipEmailHashSearch;
		public bool skipItemCount;
		public List<CrmItemInfo> lastSugarItems = new List<CrmItemInfo>();
		/// <summary>Modules unticked for searching; every other module is searched.</summary>
		public List<string> unselectedModules = new List<string>();

		// synchronization
		public DateTime synchActivitiesMinDate = new DateTime(2001, 01, 02);
		public bool forceFullSync;
		public SynchContacts synchContactsMode = SynchContacts.OnlyMyContacts;
		public SynchContactsAccounts synchContactsAccountsMode = SynchContactsAccounts.FindAccount;
		public SynchAttendeesO2SEnum synchAttendeesO2SMode = SynchAttendeesO2SEnum.DoNotSync;
		public SynchAttendeesS2OEnum synchAttendeesS2OMode = SynchAttendeesS2OEnum.DoNotSync;
		public string outlookCallsCategories = "Phone Calls";
		public string synchOutlookCategories = "";
		public string synchSugarCategories = "";
		public string synchSugarSkipCategories = "";
		public string outlookSynchFolderEntryId = "";
		public string outlookSynchFolderStoreId = "";
		public string outlookSynchFolderPath = "";
		public bool publicContactsFolder;
		/// <summary>The scheduled sync tasks, ';' separated (written by AutoSyncSettings).</summary>
		public string autoSyncTasks = "";

		/// <summary>How many last selected CRM items are remembered.</summary>
		public const int MaxLastItems = 20;

		public static string SettingsFile { get { return Path.Combine(ResMgr.SettingsFolder, "SugarSettings.xml"); } }

		/// <summary>
		/// Reads the stored settings into this object; without a file the defaults stay.
		/// </summary>
		public void Load()
		{
			if (!File.Exists(SettingsFile))
				return;
			SugarSettings s;
			using (Stream st = File.OpenRead(SettingsFile))
				s = (SugarSettings)new XmlSerializer(typeof(SugarSettings)).Deserialize(st);
			foreach (System.Reflection.FieldInfo f in typeof(SugarSettings).GetFields())
				if (!f.IsLiteral)
					f.SetValue(this, f.GetValue(s));
		}

		public void Save()
		{
			Directory.CreateDirectory(ResMgr.SettingsFolder);
			using (Stream st = File.Create(SettingsFile))
				new XmlSerializer(typeof(SugarSettings)).Serialize(st, this);
		}

		/// <summary>
		/// Sets an option by name. A text value (command line) is converted to the option's type:
		/// numbers for enums and booleans (non-zero is true), names of enum values, true/false.
		/// </summary>
		public override bool Set(string name, object value)
		{
			System.Reflection.FieldInfo f = GetType().GetField(name);
			string s = value as string;
			if (f != null && s != null && f.FieldType != typeof(string))
			{
				try
				{
					long n;
					bool isNum = long.TryParse(s, out n);
					if (f.FieldType.IsEnum)
						value = isNum ? Enum.ToObject(f.FieldType, n) : Enum.Parse(f.FieldType, s, true);
					else if (f.FieldType == typeof(bool))
						value = isNum ? n != 0 : bool.Parse(s);
					else
						value = Convert.ChangeType(s, f.FieldType, System.Globalization.CultureInfo.InvariantCulture);
					if (f.FieldType.IsEnum && !Enum.IsDefined(f.FieldType, value))
						return false;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return base.Set(name, value);
		}

		/// <summary>
		/// The CRM address with a protocol and a closing '/'.
		/// </summary>
		public string GetAddress()
		{
			string a = (address ?? "").Trim();
			if (a.IndexOf("http://") != 0 && a.IndexOf("https://") != 0)
				a = "http://" + a;
			if (!a.EndsWith("/"))
				a += "/";
			return a;
		}

		/// <summary>
		/// Stores the password encrypted.
		/// </summary>
		public void SetPassword(string plain)
		{
			password = CryptPassword(plain);
		}

		public string CryptPassword(string plain)
		{
			return Crypt.Encrypt(plain);
		}

		/// <summary>The stored password, decrypted.</summary>
		public string PlainPassword()
		{
			return string.IsNullOrEmpty(password) ? "" : Crypt.Decrypt(password);
		}

		/// <summary>
		/// Puts the item first in the last selected items, once, keeping at most MaxLastItems.
		/// </summary>
		public void SetLastSugarItem(CrmItemInfo item)
		{
			lastSugarItems.RemoveAll(i => i.Equals(item));
			lastSugarItems.Insert(0, item);
			if (lastSugarItems.Count > MaxLastItems)
				lastSugarItems.RemoveRange(MaxLastItems, lastSugarItems.Count - MaxLastItems);
		}

		public void SetLastSugarItems(CrmItemInfo[] items)
		{
			for (int i = items.Length - 1; i >= 0; i--)
				SetLastSugarItem(items[i]);
		}

		public bool IsModuleSelected(string module)
		{
			return !unselectedModules.Contains(module);
		}

		public void SelectModule(string module, bool selected)
		{
			unselectedModules.Remove(module);
			if (!selected)
				unselectedModules.Add(module);
		}
	}
}
