using System;
using System.IO;
using System.Xml.Serialization;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// A searchable CRM module: its name, caption, icon, the fields a search matches and its
    /// related modules. The list ships in vardefs\SearchInfo.xml.
    /// </summary>
    [XmlType("Module")]
    public class CrmSearchInfo
    {
        [XmlAttribute] public string module;
        [XmlAttribute] public string module_localized;
        [XmlAttribute] public int icon_index;
        [XmlArray("SearchFields"), XmlArrayItem("Field")] public string[] searchFields = new string[0];
        [XmlArray("Relationships"), XmlArrayItem("Relationship")]
        public CrmSearchRelationshipInfo[] relationships = new CrmSearchRelationshipInfo[0];

        public static string path = "vardefs\\SearchInfo.xml";

        /// <summary>
        /// Reads the searchable modules, in their display order.
        /// </summary>
        public static CrmSearchInfo[] Load(ToolContext tc)
        {
            using (Stream s = ResMgr.OpenResourceStream(tc, path))
                return (CrmSearchInfo[])new XmlSerializer(typeof(CrmSearchInfo[]), new XmlRootAttribute("SearchInfo")).Deserialize(s);
        }
    }

    /// <summary>
    /// A module related to a searchable one: relName is the link's name, relSingle is true when
    /// there is at most one related record.
    /// </summary>
    public class CrmSearchRelationshipInfo
    {
        [XmlAttribute] public string relModule;
        [XmlAttribute] public string relName;
        [XmlAttribute] public bool relSingle;
    }
}
