using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// A repository that synchronises (Outlook, Sugar): its modules and their fields, read from
    /// repositories\NAME.xml.
    /// </summary>
    [XmlRoot("Repository")]
    public class RepositoryInfo
    {
        public static Dictionary<string, RepositoryInfo> knownRepositories = new Dictionary<string, RepositoryInfo>();

        [XmlAttribute] public string name;
        [XmlElement("Module")] public ModuleInfo[] modules = new ModuleInfo[0];

        /// <summary>
        /// The module of that name, or null.
        /// </summary>
        public ModuleInfo this[string moduleName]
        {
            get
            {
                foreach (ModuleInfo m in modules)
                    if (m.name == moduleName)
                        return m;
                return null;
            }
        }

        /// <summary>
        /// A loaded repository, or null.
        /// </summary>
        public static RepositoryInfo Get(string name)
        {
            RepositoryInfo r;
            return knownRepositories.TryGetValue(name, out r) ? r : null;
        }

        public static RepositoryInfo Load(ToolContext tc, string name)
        {
            using (Stream s = ResMgr.OpenResourceStream(tc, "repositories\\" + name + ".xml"))
                return (RepositoryInfo)new XmlSerializer(typeof(RepositoryInfo)).Deserialize(s);
        }
    }

    /// <summary>
    /// A module of a repository and its fields.
    /// </summary>
    public class ModuleInfo
    {
        [XmlAttribute] public string name;
        [XmlElement("Field")] public ModuleField[] fields = new ModuleField[0];

        /// <summary>
        /// The field of that name, or null.
        /// </summary>
        public ModuleField this[string fieldName]
        {
            get
            {
                foreach (ModuleField f in fields)
                    if (f.name == fieldName)
                        return f;
                return null;
            }
        }

        public string GetFieldList(string separator)
        {
            List<string> names = new List<string>();
            foreach (ModuleField f in fields)
                names.Add(f.name);
            return string.Join(separator, names.ToArray());
        }
    }

    /// <summary>
    /// A field of a module; type is the field's kind in its repository (string, datetime, ...).
    /// </summary>
    public class ModuleField
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string type = "string";
    }
}
