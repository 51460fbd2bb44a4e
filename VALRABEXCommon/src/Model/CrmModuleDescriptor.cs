using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// How a CRM module is shown: its editable fields, list columns, filter fields and default
    /// order. The descriptors ship in vardefs\Modules.xml.
    /// </summary>
    [XmlType("Module")]
    public class CrmModuleDescriptor
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string label;
        [XmlAttribute] public string defaultOrderBy = "";
        [XmlAttribute] public bool defaultSortAsc = true;
        [XmlArray("Display"), XmlArrayItem("Field")] public CrmDisplayField[] displayFields = new CrmDisplayField[0];
        [XmlArray("List"), XmlArrayItem("Field")] public CrmListField[] listFields = new CrmListField[0];
        [XmlArray("Filter"), XmlArrayItem("Field")] public string[] filterFields = new string[0];
        [XmlIgnore] public ToolContext ToolContext;

        public static string path = "vardefs\\Modules.xml";
        static Dictionary<string, CrmModuleDescriptor> known;

        /// <summary>
        /// The label of a display field; throws for a field the module does not show.
        /// </summary>
        public string FindLabel(string fieldName)
        {
            foreach (CrmDisplayField f in displayFields)
                if (f.name == fieldName)
                    return f.label;
            throw new ArgumentException("Field " + fieldName + " not in module " + name);
        }

        /// <summary>
        /// The descriptor of a module, null for a module without one.
        /// </summary>
        public static CrmModuleDescriptor Get(ToolContext tc, string moduleName)
        {
            if (known == null)
            {
                Dictionary<string, CrmModuleDescriptor> d = new Dictionary<string, CrmModuleDescriptor>();
                using (Stream s = ResMgr.OpenResourceStream(tc, path))
                    foreach (CrmModuleDescriptor m in (CrmModuleDescriptor[])new XmlSerializer(typeof(CrmModuleDescriptor[]), new XmlRootAttribute("Modules")).Deserialize(s))
                        d[m.name] = m;
                known = d;
            }
            CrmModuleDescriptor res;
            if (moduleName == null || !known.TryGetValue(moduleName, out res))
                return null;
            res.ToolContext = tc;
            return res;
        }
    }

    /// <summary>
    /// An editable field. relatedOutlookProperties lists, comma separated, the mail properties
    /// whose values fill it; defaultValue fills a new record.
    /// </summary>
    public class CrmDisplayField
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string label;
        [XmlAttribute] public bool required;
        [XmlAttribute] public string relatedOutlookProperties;
        [XmlAttribute] public string defaultValue;
        [XmlAttribute] public string category;
    }

    /// <summary>
    /// A list column and its width in pixels.
    /// </summary>
    public class CrmListField
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public int width = 100;
    }
}
