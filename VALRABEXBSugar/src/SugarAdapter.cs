using System;
using System.Collections;
using System.Collections.Generic;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using VALRABEX.B.Sugar.Soap;

namespace VALRABEX.B.Sugar
{
	/// <summary>
	/// The CRM side of a synchronization: records of the Sugar repository's modules read and
	/// saved through the connected SugarWrapper.
	/// </summary>
	public class SugarAdapter : SynchAdapter
	{
		public SugarAdapter(ToolContext tc)
		{
			ToolContext = tc;
		}

		SugarWrapper Wrapper { get { return ToolContext.CrmWrapper as SugarWrapper; } }
		SugarWrapperImplSoap Impl { get { return Wrapper.Impl; } }
		SugarSettings Settings { get { return ToolContext.CrmOptions as SugarSettings; } }

		public override string RepositoryName { get { return "Sugar"; } }

		/// <summary>Sync names (last update times) are kept apart per CRM user and address.</summary>
		public override string GetSynchModifier(bool isSource)
		{
			return Settings.name + "@" + Settings.GetAddress();
		}

		/// <summary>
		/// The record with its account's name (Contacts) and its attendees (modules with an
		/// Attendees field: one "first+last|email|contact id" line per related contact).
		/// </summary>
		public override DataItem GetItemById(string itemType, string id)
		{
			DataItem d = Wrapper.GetItem(itemType, id);
			if (d == null)
				return null;
			d.Module = GetInfoFor(itemType);
			if (d.Module["account_name"] != null && string.IsNullOrEmpty(d["account_name"] as string) && !string.IsNullOrEmpty(d["account_id"] as string))
			{
				Hashtable a = Impl.GetEntry("Accounts", (string)d["account_id"]);
				if (a != null)
					d["account_name"] = SugarWrapper.NameOf(a);
			}
			if (d.Module["Attendees"] != null)
			{
				List<string> lines = new List<string>();
				foreach (string cid in Impl.GetRelationships(itemType, id, "Contacts", ""))
				{
					Hashtable c = Impl.GetEntry("Contacts", cid);
					if (c != null)
						lines.Add(c["first_name"] + "+" + c["last_name"] + "|" + c["email1"] + "|" + cid);
				}
				d["Attendees"] = string.Join("\n", lines.ToArray());
			}
			return d;
		}

		/// <summary>
		/// Records changed since updatedSince: contacts as synchContactsMode says (the user's, the
		/// ones the user marked for Outlook, or all), activities assigned to the user, other
		/// modules all. Entries lacking the account name or attendees come Dirty.
		/// </summary>
		public override ArrayList GetItemsByType(string itemType, string category, DateTime updatedSince)
		{
			OnStatus("Reading " + itemType + " from " + RepositoryName);
			ArrayList res = new ArrayList();
			string mine = "assigned_user_id = " + SugarWrapper.Quote(Impl.UserId);
			string query = "";
			if (itemType == "Contacts")
			{
				if (Settings.synchContactsMode == SugarSettings.SynchContacts.MarkedSyncToOutlook)
				{
					foreach (string id in Impl.GetRelationships("Users", Impl.UserId, "Contacts", Wrapper.Where("", updatedSince)))
						res.Add(GetItemById(itemType, id));
					return res;
				}
				if (Settings.synchContactsMode == SugarSettings.SynchContacts.OnlyMyContacts)
					query = mine;
			}
			else if (itemType == "Tasks" || itemType == "Meetings" || itemType == "Calls")
				query = mine;
			ModuleInfo mi = GetInfoFor(itemType);
			for (int offset = 0; ; )
			{
				get_entry_list_result r = Impl.GetEntryList(itemType, Wrapper.Where(query, updatedSince), "", offset, null, SugarWrapper.MaxResults, false);
				foreach (entry_value e in r.entry_list ?? new entry_value[0])
				{
					DataItem d = SugarWrapper.ToItem(itemType, SugarWrapperImplSoap.Values(e));
					d.Module = mi;
					d.Dirty = mi["Attendees"] != null || mi["account_name"] != null;
					res.Add(d);
				}
				if (r.entry_list == null || r.entry_list.Length < SugarWrapper.MaxResults)
					return res;
				offset = r.next_offset;
			}
		}

		/// <summary>
		/// Stores the item's module fields (a new record is assigned to the user), then takes its
		/// id and the CRM's modification time.
		/// </summary>
		public override void SaveItem(DataItem item)
		{
			Hashtable v = new Hashtable();
			foreach (ModuleField f in item.Module.fields)
				if (f.name != "Attendees" && item[f.name] != null)
					v[f.name] = item[f.name];
			if (item.Id != null)
				v["id"] = item.Id;
			else if (!v.ContainsKey("assigned_user_id"))
				v["assigned_user_id"] = Impl.UserId;
			item.Id = Impl.SetEntry(item.ItemType, v);
			Hashtable h = Impl.GetEntry(item.ItemType, item.Id);
			if (h != null)
				item.LastModificationTime = SugarWrapper.ToItem(item.ItemType, h).LastModificationTime;
		}

		/// <summary>Ids of records whose fields equal the values (a "Module.field" key names field).</summary>
		public override string[] FindItems(string itemType, Hashtable searchValues, int maxItems)
		{
			List<string> conds = new List<string>();
			foreach (DictionaryEntry e in searchValues)
			{
				string k = "" + e.Key;
				conds.Add(k.Substring(k.LastIndexOf('.') + 1) + " = " + SugarWrapper.Quote("" + e.Value));
			}
			return Wrapper.Ids(itemType, string.Join(" AND ", conds.ToArray()), maxItems).ToArray();
		}
	}
}
