using System;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Names one CRM record: its id, display name and module (itemType). Kept in the settings'
    /// last selected items, so it stays XML-serializable.
    /// </summary>
    [Serializable]
    public class CrmItemInfo
    {
        public string id;
        public string name;
        public string itemType;
        /// <summary>
        /// A reserved entry cannot be removed from a selection.
        /// </summary>
        public bool reserved;

        public CrmItemInfo() { }

        public CrmItemInfo(string id, string name, string itemType)
        {
            this.id = id;
            this.name = name;
            this.itemType = itemType;
        }

        /// <summary>
        /// The icon index of the record's module, -1 for a module without search info.
        /// </summary>
        public int GetItemTypeInd(ToolContext tc)
        {
            CrmSearchInfo si = tc.CrmWrapper.GetSearchInfo(itemType);
            return si == null ? -1 : si.icon_index;
        }

        /// <summary>
        /// Same record: same module and id.
        /// </summary>
        public override bool Equals(object obj)
        {
            CrmItemInfo o = obj as CrmItemInfo;
            return o != null && o.id == id && o.itemType == itemType;
        }

        public override int GetHashCode()
        {
            return (id + "/" + itemType).GetHashCode();
        }

        public override string ToString()
        {
            return itemType + ":" + name + " (" + id + ")";
        }
    }
}
