using System;
using System.Collections;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// A CRM record being shown or edited: its field values by name, its module's descriptor
    /// (null for a module without one) and its id (null for a new record).
    /// </summary>
    public class CrmItem : Hashtable
    {
        public ToolContext ToolContext;
        public CrmModuleDescriptor module;
        public string id;

        public CrmItem(ToolContext tc, string moduleName, string id)
        {
            ToolContext = tc;
            module = CrmModuleDescriptor.Get(tc, moduleName);
            this.id = id;
        }

        /// <summary>
        /// Reads the record from the CRM, or for a new record sets the fields' default values.
        /// </summary>
        public void Load()
        {
            if (id != null)
            {
                foreach (DictionaryEntry e in ToolContext.CrmWrapper.GetItem(module.name, id))
                    this[e.Key] = e.Value;
                return;
            }
            foreach (CrmDisplayField f in module.displayFields)
                if (f.defaultValue != null)
                    this[f.name] = f.defaultValue;
        }

        /// <summary>
        /// Stores the record in the CRM and returns its id.
        /// </summary>
        public string Save()
        {
            if (id != null)
                this["id"] = id;
            id = ToolContext.CrmWrapper.SaveItem(module.name, this);
            return id;
        }
    }
}
