using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VALRABEX.Common.Model;

namespace VALRABEX.Common
{
    /// <summary>
    /// Connection to a CRM: login state, reading, searching and relating records.
    /// </summary>
    public interface CrmWrapper
    {
        bool Connect();
        bool IsConnected();
        void Disconnect();
        Hashtable GetUserInfo();
        DataItem GetItem(string module, string id);
        int GetItemsCount(string module, DateTime changedSince, bool includeDeleted, string query);
        List<DataItem> GetItems(string module, string[] fields, int offset, int maxResults, DateTime changedSince, bool includeDeleted, string query, string orderBy);
        CrmSearchInfo[] GetSearchInfo();
        CrmSearchInfo GetSearchInfo(string module);
        List<string> SearchCrmItemsByEmail(string module, string email);
        /// <summary>Creates the record (updates it when values hold its "id"); returns its id.</summary>
        string SaveItem(string module, Hashtable values);
        /// <summary>"-1" or "0" when related; "-2" asks to relate the other way round; else failed, the reason in errorMsg.</summary>
        string RelateTo(string module, string id, string relModule, string relId, out string errorMsg);
        string ArchiveCrmAttachment(string parentModule, string parentId, string name, string fileName, string contentType, byte[] data);
    }

    /// <summary>
    /// What the add-in archives and looks up in the CRM.
    /// </summary>
    public interface CrmWrapperAddIn
    {
        string GetLastProtocolRequest();
        string GetLastProtocolResponse();
        List<CrmItemInfo> FindItems(string module, string text);
        List<CrmItemInfo> GetRelatedSearchItems(string module, string id, CrmSearchInfo searchInfo);
        void ArchiveFile(FileInfo file, CrmItemInfo parent, string docName, string docId);
        void ArchiveEmail(ToolContext tc, MailItemInfo mail, CrmItemInfo[] parents, bool sent, bool relate, string subject, string body, CrmItem emailProps, bool includeAttachments);
    }

    /// <summary>
    /// Documents and templates of the CRM.
    /// </summary>
    public interface CrmWrapperDocuments
    {
        List<DocumentInfo> GetDocuments();
        string GetDocumentAsFile(DocumentInfo doc, bool isTemplate);
        string[] GetRelatedTemplateItems(string module, string id, CrmSearchRelationshipInfo relationship);
        string FindSimilarDocument(CrmItemInfo parent, string docName);
    }

    /// <summary>
    /// A mail/office back end.
    /// </summary>
    public interface BackendWrapper
    {
        void InitCrmItemFromEmail(CrmItem item, MailItemInfo mail);
    }

    /// <summary>
    /// The host add-in; its callers reach it as its own class.
    /// </summary>
    public interface AddInWrapper
    {
    }

    /// <summary>
    /// The add-in implementation that the shared forms call.
    /// </summary>
    public interface IAddInImpl
    {
        ToolContext ToolContext { get; set; }
        CrmWrapperAddIn CrmWrapperAddIn { get; }
        CrmWrapperDocuments CrmWrapperDocuments { get; }
        bool Connect(IWin32Window parent, bool silent);
        void ShowConnectionSettings(IWin32Window parent);
        void SaveSettings();
        bool IsModuleSelected(string module);
        void SelectModule(string moduleName, bool selected);
        List<CrmItemInfo> GetLastSelectedItems();
        void SetLastSelectedItem(CrmItemInfo item);
        void SetLastSelectedItems(CrmItemInfo[] items);
        void SendEmail(string addressTo, string nameTo, string subject, string body, string attachmentPath, string attachmentName);
    }
}
