using System;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// A CRM document: revision_id and filename name its current file.
    /// </summary>
    public class DocumentInfo
    {
        public string id;
        public string name;
        public string category;
        public string subcategory;
        public bool is_template;
        public string revision_id;
        public string filename;
    }
}
