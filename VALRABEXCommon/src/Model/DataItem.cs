using System;
using System.Collections;
using System.Collections.Generic;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// A record of a repository module being synchronised: the field values by name, plus its id
    /// (null until saved), name, last modification time and child records.
    /// </summary>
    public class DataItem : Hashtable
    {
        public ModuleInfo Module { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime LastModificationTime { get; set; }
        /// <summary>
        /// Set on list entries that hold only some fields; the full record is read by id.
        /// </summary>
        public bool Dirty { get; set; }
        public DataItem parent;
        public List<DataItem> children = new List<DataItem>();

        public string ItemType { get { return Module == null ? null : Module.name; } }

        public DataItem(ModuleInfo module, string id, DateTime lastModificationTime)
        {
            Module = module;
            Id = id;
            LastModificationTime = lastModificationTime;
        }

        public bool HasChildren()
        {
            return children.Count > 0;
        }

        /// <summary>
        /// Copies the values into this item, replacing those of the same name.
        /// </summary>
        public void Append(Hashtable values)
        {
            foreach (DictionaryEntry e in values)
                this[e.Key] = e.Value;
        }
    }
}
