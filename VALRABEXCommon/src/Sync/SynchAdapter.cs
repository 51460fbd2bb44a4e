using System;
using System.Collections;
using System.Globalization;
using VALRABEX.Common.Model;

namespace VALRABEX.Common.Sync
{
    /// <summary>
    /// One side of a synchronization (Outlook, the CRM): reads, finds and saves the module records
    /// of its repository as DataItems.
    /// </summary>
    public abstract class SynchAdapter
    {
        public enum ItemTypes { Contact, Lead, Task, Meeting, Call }
        /// <summary>The module of each item type, in the order of ItemTypes.</summary>
        static readonly string[] typeModules = { "Contacts", "Leads", "Tasks", "Meetings", "Calls" };

        public delegate bool StatusEvent(string txt);
        public event StatusEvent _OnStatus;

        public ToolContext ToolContext { get; set; }
        /// <summary>Culture of the date texts the adapter puts into DataItems.</summary>
        public CultureInfo culture = CultureInfo.CurrentCulture;

        public abstract string RepositoryName { get; }
        public abstract DataItem GetItemById(string itemType, string id);
        /// <summary>Creates the item when its Id is null, else updates it; sets Id and LastModificationTime.</summary>
        public abstract void SaveItem(DataItem item);
        /// <summary>Items of the module changed since updatedSince (Dirty ones hold only the list fields).</summary>
        public abstract ArrayList GetItemsByType(string itemType, string category, DateTime updatedSince);
        /// <summary>Ids of at most maxItems items whose fields have the given values.</summary>
        public abstract string[] FindItems(string itemType, Hashtable searchValues, int maxItems);

        /// <summary>
        /// Part of the sync name that tells apart what this side syncs (source side when isSource);
        /// empty when the repository name says enough.
        /// </summary>
        public virtual string GetSynchModifier(bool isSource)
        {
            return "";
        }

        public ItemTypes getTypeFor(string itemType)
        {
            int i = Array.IndexOf(typeModules, itemType == "Appointments" ? "Meetings" : itemType);
            if (i < 0)
                throw new ConversionException("Unknown item type: " + itemType);
            return (ItemTypes)i;
        }

        public ModuleInfo GetInfoFor(ItemTypes itemType)
        {
            return GetInfoFor(typeModules[(int)itemType]);
        }

        public ModuleInfo GetInfoFor(string itemType)
        {
            return RepositoryInfo.Get(RepositoryName)[itemType];
        }

        /// <summary>
        /// Passes status text to the handler and returns its result, or true without one.
        /// </summary>
        public bool OnStatus(string txt)
        {
            return _OnStatus == null || _OnStatus(txt);
        }
    }
}
