// Stand-in for Microsoft Office's Outlook interop (Microsoft.Office.Interop.Outlook), for running
// the add-in under Mono without Office. Outlook runs once per process: every Application object
// (new, ApplicationClass, or CreateObject/GetObject("Outlook.Application") through its ProgId)
// works on the same in-memory store "Personal Folders" with the default folders, and on the same
// explorer and inspector windows. Items get their EntryID on Save; Send raises the Send event and
// moves the mail to Sent Items; Items.Find understands "[Prop] op value" terms joined by And/Or.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3 }
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9,
        olFolderContacts = 10, olFolderTasks = 13, olFolderDrafts = 16, olPublicFoldersAllPublicFolders = 18
    }
    public enum OlFolderDisplayMode { olFolderDisplayNormal = 0, olFolderDisplayFolderOnly = 1, olFolderDisplayNoNavigation = 2 }
    public enum OlAttachmentType { olByValue = 1 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2 }
    public enum OlUserPropertyType { olText = 1 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlTaskStatus { olTaskNotStarted = 0, olTaskInProgress = 1, olTaskComplete = 2, olTaskWaiting = 3, olTaskDeferred = 4 }
    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }
    public enum OlMeetingStatus { olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }
    public enum OlSensitivity { olNormal = 0, olPersonal = 1, olPrivate = 2, olConfidential = 3 }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

    /// <summary>The events of an item; reached by a cast since the item also has Send() and Close().</summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_CloseEventHandler Close;
    }

    public class _Application
    {
        internal static readonly NameSpace session = new NameSpace();
        internal static readonly Explorers explorers = new Explorers();
        internal static readonly InspectorsClass inspectors = new InspectorsClass();

        public _Application Application => this;
        public NameSpace Session => session;
        public Explorers Explorers => explorers;
        public Inspectors Inspectors => inspectors;
        public Explorer ActiveExplorer() => explorers.Active;

        public NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI") throw new ArgumentException("Unknown namespace type " + Type);
            return session;
        }

        /// <summary>A new unsaved item; a mail is saved into Drafts, other items into their default folder.</summary>
        public object CreateItem(OlItemType ItemType)
        {
            OlDefaultFolders f = ItemType == OlItemType.olContactItem ? OlDefaultFolders.olFolderContacts
                : ItemType == OlItemType.olTaskItem ? OlDefaultFolders.olFolderTasks
                : ItemType == OlItemType.olAppointmentItem ? OlDefaultFolders.olFolderCalendar : OlDefaultFolders.olFolderDrafts;
            return session.GetDefaultFolder(f).Items.Add(ItemType);
        }

        /// <summary>Closes every window without saving; the store stays as it is.</summary>
        public void Quit()
        {
            foreach (Inspector i in inspectors.list.ToList()) i.Close(OlInspectorClose.olDiscard);
            foreach (Explorer e in explorers.list.ToList()) e.Close();
        }
    }

    [ProgId("Outlook.Application")]
    public class Application : _Application { }

    public class ApplicationClass : Application { }

    public class _NameSpace
    {
        internal readonly Dictionary<string, OutlookItem> items = new Dictionary<string, OutlookItem>();
        internal readonly Dictionary<string, MAPIFolder> folders = new Dictionary<string, MAPIFolder>();
        readonly Dictionary<OlDefaultFolders, MAPIFolder> defaults = new Dictionary<OlDefaultFolders, MAPIFolder>();
        internal readonly string StoreID = NewId();

        internal _NameSpace()
        {
            Folders = new Folders((NameSpace)this, null);
            MAPIFolder root = Folders.Add("Personal Folders", OlDefaultFolders.olFolderInbox);
            var names = new[] { (OlDefaultFolders.olFolderInbox, "Inbox"), (OlDefaultFolders.olFolderSentMail, "Sent Items"),
                (OlDefaultFolders.olFolderDeletedItems, "Deleted Items"), (OlDefaultFolders.olFolderDrafts, "Drafts"),
                (OlDefaultFolders.olFolderCalendar, "Calendar"), (OlDefaultFolders.olFolderContacts, "Contacts"),
                (OlDefaultFolders.olFolderTasks, "Tasks") };
            foreach (var (kind, name) in names) defaults[kind] = root.Folders.Add(name, kind);
        }

        /// <summary>
        /// EntryIDs here are 32 uppercase hex digits from a new GUID; Outlook's entry IDs are
        /// longer hex strings whose length depends on the store.
        /// </summary>
        internal static string NewId() => Guid.NewGuid().ToString("N").ToUpperInvariant();

        public Folders Folders { get; }
        /// <summary>The profile's user; without one named by the host, the logged-on name and no address.</summary>
        public Recipient CurrentUser { get; private set; } = new Recipient(null, Environment.UserName, (int)OlMailRecipientType.olOriginator);
        /// <summary>The host's part: names the profile's user, as "Name &lt;address&gt;".</summary>
        public void SetProfileUser(string User) { CurrentUser = new Recipient(null, User, (int)OlMailRecipientType.olOriginator); }
        /// <summary>The MAPI session object; here the session itself.</summary>
        public object MAPIOBJECT => this;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            MAPIFolder f;
            if (!defaults.TryGetValue(FolderType, out f)) throw new ArgumentException("The store has no folder " + FolderType);
            return f;
        }

        public object GetItemFromID(string EntryIDItem)
        {
            OutlookItem i;
            // An unknown or null EntryID throws ArgumentException in this stub, where Outlook
            // raises a COMException.
            if (EntryIDItem == null || !items.TryGetValue(EntryIDItem, out i)) throw new ArgumentException("No item with EntryID " + EntryIDItem);
            return i;
        }

        /// <summary>
        /// EntryIDStore is ignored, since this stub has a single store; Outlook uses it to choose
        /// the store to look in.
        /// </summary>
        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            MAPIFolder f;
            if (EntryIDFolder == null || !folders.TryGetValue(EntryIDFolder, out f)) throw new ArgumentException("No folder with EntryID " + EntryIDFolder);
            return f;
        }

        /// <summary>Lets the user choose a folder; null when cancelled.</summary>
        public MAPIFolder PickFolder()
        {
            List<MAPIFolder> all = new List<MAPIFolder>();
            Collect(Folders, all);
            using (var form = new System.Windows.Forms.Form { Text = "Select Folder", Width = 320, Height = 360 })
            {
                var list = new System.Windows.Forms.ListBox { Dock = System.Windows.Forms.DockStyle.Fill };
                foreach (MAPIFolder f in all) list.Items.Add(f.FolderPath);
                var ok = new System.Windows.Forms.Button { Text = "OK", Dock = System.Windows.Forms.DockStyle.Bottom, DialogResult = System.Windows.Forms.DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog() == System.Windows.Forms.DialogResult.OK && list.SelectedIndex >= 0 ? all[list.SelectedIndex] : null;
            }
        }

        static void Collect(Folders fs, List<MAPIFolder> all)
        {
            foreach (MAPIFolder f in fs) { all.Add(f); Collect(f.Folders, all); }
        }
    }

    public class NameSpace : _NameSpace { internal NameSpace() { } }

    public class MAPIFolder
    {
        internal readonly NameSpace ns;
        readonly MAPIFolder parent;
        internal readonly List<OutlookItem> list = new List<OutlookItem>();

        internal MAPIFolder(NameSpace ns, MAPIFolder parent, string name, OlItemType type)
        {
            this.ns = ns; this.parent = parent; Name = name; DefaultItemType = type;
            EntryID = _NameSpace.NewId();
            ns.folders[EntryID] = this;
            Items = new Items(this);
            Folders = new Folders(ns, this);
        }

        public string Name { get; set; }
        public string EntryID { get; }
        public string StoreID => ns.StoreID;
        public OlItemType DefaultItemType { get; }
        public string FolderPath => (parent == null ? "\\\\" : parent.FolderPath + "\\") + Name;
        public Items Items { get; }
        public Folders Folders { get; }
    }

    public class Folders : IEnumerable
    {
        readonly NameSpace ns;
        readonly MAPIFolder owner;
        readonly List<MAPIFolder> list = new List<MAPIFolder>();
        int cursor;

        internal Folders(NameSpace ns, MAPIFolder owner) { this.ns = ns; this.owner = owner; }

        public int Count => list.Count;
        public MAPIFolder this[object Index] => Index is int i ? list[i - 1] : list.First(f => f.Name == (string)Index);
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        /// <summary>Type is the default folder whose kind of items the new folder holds; missing: as its parent.</summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            OlItemType t = owner?.DefaultItemType ?? OlItemType.olMailItem;
            if (Type is OlDefaultFolders d)
                t = d == OlDefaultFolders.olFolderCalendar ? OlItemType.olAppointmentItem
                    : d == OlDefaultFolders.olFolderContacts ? OlItemType.olContactItem
                    : d == OlDefaultFolders.olFolderTasks ? OlItemType.olTaskItem : OlItemType.olMailItem;
            MAPIFolder f = new MAPIFolder(ns, owner, Name, t);
            list.Add(f);
            return f;
        }

        public MAPIFolder GetFirst() { cursor = 0; return list.Count > 0 ? list[0] : null; }
        public MAPIFolder GetNext() { cursor++; return cursor < list.Count ? list[cursor] : null; }
    }

    public class Items : IEnumerable
    {
        readonly MAPIFolder folder;
        List<OutlookItem> found;
        int next;

        internal Items(MAPIFolder f) { folder = f; }

        public int Count => folder.list.Count;
        public object this[object Index] => folder.list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => folder.list.ToList().GetEnumerator();

        /// <summary>A new unsaved item of the given kind (default: the folder's); Save puts it in this folder.</summary>
        public object Add(object Type = null)
        {
            OlItemType t = Type is OlItemType k ? k : folder.DefaultItemType;
            OutlookItem i = t == OlItemType.olContactItem ? new ContactItem() : t == OlItemType.olTaskItem ? new TaskItem()
                : t == OlItemType.olAppointmentItem ? (OutlookItem)new AppointmentItem() : new MailItem();
            i.parent = folder;
            return i;
        }

        /// <summary>First item matching the filter, e.g. [Email1Address] = 'a@b.c' Or [LastModificationTime] > "1/2/2024 10:00".</summary>
        public object Find(string Filter)
        {
            found = folder.list.Where(i => Matches(i, Filter)).ToList();
            next = 0;
            return FindNext();
        }

        public object FindNext() => found != null && next < found.Count ? found[next++] : null;

        static readonly Regex term = new Regex(@"^\s*\[(\w+)\]\s*(<>|>=|<=|=|>|<)\s*(?:""([^""]*)""|'([^']*)'|(\S+))\s*$");

        static bool Matches(object item, string filter)
        {
            // Or is split before And, so And binds tighter and "[A] = 1 And [B] = 2 Or [C] = 3"
            // gives two alternatives; parentheses and Not are not understood here, unlike
            // Outlook's filter syntax.
            foreach (string alt in Regex.Split(filter, @"\s+or\s+", RegexOptions.IgnoreCase))
                if (Regex.Split(alt, @"\s+and\s+", RegexOptions.IgnoreCase).All(t => Test(item, t))) return true;
            return false;
        }

        static bool Test(object item, string condition)
        {
            Match m = term.Match(condition);
            if (!m.Success) throw new ArgumentException("Cannot parse the condition " + condition);
            PropertyInfo p = item.GetType().GetProperty(m.Groups[1].Value);
            // A property the item does not have makes the term false in this stub; Outlook rejects
            // a filter that names a property it does not know, with an error.
            if (p == null) return false;
            object v = p.GetValue(item, null);
            string s = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Success ? m.Groups[4].Value : m.Groups[5].Value;
            int c;
            if (v is DateTime d) c = d.CompareTo(DateTime.Parse(s));
            else if (v is bool b) c = b.CompareTo(bool.Parse(s));
            else if (v is int || v is Enum) c = Convert.ToInt32(v).CompareTo(int.Parse(s));
            else c = string.Compare(v as string ?? "", s, StringComparison.OrdinalIgnoreCase);
            switch (m.Groups[2].Value)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case ">": return c > 0;
                case "<": return c < 0;
                case ">=": return c >= 0;
                default: return c <= 0;
            }
        }
    }

    /// <summary>What all items share: identity, folder, common fields, user properties, attachments, events.</summary>
    public abstract class OutlookItem : ItemEvents_10_Event
    {
        /// <summary>The date Outlook uses for "none".</summary>
        public static readonly DateTime None = new DateTime(4501, 1, 1);
        internal MAPIFolder parent;
        internal Inspector inspector;
        ItemEvents_10_SendEventHandler send;
        ItemEvents_10_CloseEventHandler close;

        internal OutlookItem(string messageClass)
        {
            MessageClass = messageClass;
            CreationTime = LastModificationTime = DateTime.Now;
            Attachments = new Attachments();
        }

        public string EntryID { get; private set; }
        public string Subject { get; set; } = "";
        public string Body { get; set; } = "";
        public string Categories { get; set; } = "";
        public string MessageClass { get; set; }
        public DateTime CreationTime { get; private set; }
        public DateTime LastModificationTime { get; private set; }
        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;
        public OlSensitivity Sensitivity { get; set; }
        /// <summary>
        /// The subject as it is, prefixes included; Outlook's ConversationTopic leaves out reply
        /// and forward prefixes such as "RE:".
        /// </summary>
        public virtual string ConversationTopic => Subject;
        /// <summary>
        /// Here this is 16 hex digits of the creation time as UTC file time; Outlook's
        /// ConversationIndex is a longer hex string, a 22-byte header followed by a block for each
        /// reply.
        /// </summary>
        public string ConversationIndex => CreationTime.ToFileTimeUtc().ToString("X16");
        public UserProperties UserProperties { get; } = new UserProperties();
        public Attachments Attachments { get; }
        public MAPIFolder Parent => parent;
        public NameSpace Session => parent.ns;
        public Inspector GetInspector => inspector ?? _Application.inspectors.Add(this);

        /// <summary>Stores the item in its folder; the first save gives it its EntryID. The modification time has whole seconds, as Outlook's.</summary>
        public void Save()
        {
            if (EntryID == null) { EntryID = _NameSpace.NewId(); Session.items[EntryID] = this; }
            if (!parent.list.Contains(this)) parent.list.Add(this);
            DateTime now = DateTime.Now;
            LastModificationTime = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        public void Close(OlInspectorClose SaveMode)
        {
            if (inspector != null) inspector.Close(SaveMode);
            else if (SaveMode == OlInspectorClose.olSave) Save();
        }

        /// <summary>Opens the item in an inspector window.</summary>
        public void Display(object Modal = null) { _ = GetInspector; }

        /// <summary>Moves the item to Deleted Items; an item there is removed for good.</summary>
        public void Delete()
        {
            MAPIFolder deleted = Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            if (parent != deleted) { MoveTo(deleted); return; }
            parent.list.Remove(this);
            if (EntryID != null) Session.items.Remove(EntryID);
        }

        /// <summary>
        /// The item keeps its EntryID when moved; in Outlook a move to another folder can give the
        /// item a new EntryID.
        /// </summary>
        internal void MoveTo(MAPIFolder f)
        {
            parent.list.Remove(this);
            parent = f;
            Save();
        }

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send { add { send += value; } remove { send -= value; } }
        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close { add { close += value; } remove { close -= value; } }

        internal bool RaiseSend() { bool cancel = false; send?.Invoke(ref cancel); return !cancel; }
        internal bool RaiseClose() { bool cancel = false; close?.Invoke(ref cancel); return !cancel; }
    }

    public class _MailItem : OutlookItem
    {
        string html = "";
        OlBodyFormat format = OlBodyFormat.olFormatPlain;

        internal _MailItem() : base("IPM.Note") { Recipients = new Recipients(this); }

        public Recipients Recipients { get; }
        public string To { get { return Recipients.Names(1); } set { Recipients.SetNames(1, value); } }
        public string CC { get { return Recipients.Names(2); } set { Recipients.SetNames(2, value); } }
        public string BCC { get { return Recipients.Names(3); } set { Recipients.SetNames(3, value); } }
        /// <summary>Setting it also sets Body to its text and the format to HTML.</summary>
        public string HTMLBody
        {
            get { return html; }
            // Body gets the markup with tags stripped and entities decoded, so line breaks and
            // paragraphs in the HTML leave no line break in the text; Outlook turns them into line
            // breaks.
            set { html = value ?? ""; Body = System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")); format = OlBodyFormat.olFormatHTML; }
        }
        /// <summary>Leaving HTML keeps only the text in Body.</summary>
        public OlBodyFormat BodyFormat
        {
            get { return format; }
            set { format = value; if (value != OlBodyFormat.olFormatHTML) html = ""; }
        }
        public string SenderName { get; set; } = "";
        public string SenderEmailAddress { get; set; } = "";
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; } = None;
        public DateTime ReceivedTime { get; set; } = None;
        public string ReceivedByEntryID { get; set; } = "";
        public string ReceivedOnBehalfOfEntryID { get; set; } = "";

        /// <summary>Takes the profile's user as sender if none is set, raises Send; unless cancelled the mail is sent, moved to Sent Items and its window closed.</summary>
        public void Send()
        {
            if (string.IsNullOrEmpty(SenderName)) SenderName = Session.CurrentUser.Name;
            if (string.IsNullOrEmpty(SenderEmailAddress)) SenderEmailAddress = Session.CurrentUser.Address;
            if (!RaiseSend()) return;
            Sent = true;
            SentOn = DateTime.Now;
            // The mail goes straight to Sent Items, with no Outbox and no transport, and the
            // object stays readable; in Outlook the object of a sent mail can no longer be used.
            MoveTo(Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
            inspector?.Close(OlInspectorClose.olDiscard);
        }
    }

    public class MailItem : _MailItem { internal MailItem() { } }

    public class MeetingItem : OutlookItem
    {
        internal MeetingItem() : base("IPM.Schedule.Meeting.Request") { }
        public string SenderName { get; set; } = "";
        public string SenderEmailAddress { get; set; } = "";
    }

    public class _ContactItem : OutlookItem
    {
        string full, email1 = "", email2 = "", email3 = "";
        internal _ContactItem() : base("IPM.Contact") { }

        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        /// <summary>First and last name, unless set on its own.</summary>
        public string FullName
        {
            get { return full ?? string.Join(" ", new[] { FirstName, LastName }.Where(s => !string.IsNullOrEmpty(s))); }
            // Setting FullName leaves FirstName and LastName as they are; Outlook splits the full
            // name into its parts.
            set { full = value; }
        }
        public override string ConversationTopic => FullName;
        public string Title { get; set; } = "";
        public string CompanyName { get; set; } = "";
        public string Department { get; set; } = "";
        public string JobTitle { get; set; } = "";
        public string BusinessTelephoneNumber { get; set; } = "";
        public string BusinessFaxNumber { get; set; } = "";
        public string HomeTelephoneNumber { get; set; } = "";
        public string MobileTelephoneNumber { get; set; } = "";
        public string OtherTelephoneNumber { get; set; } = "";
        public string BusinessAddressStreet { get; set; } = "";
        public string BusinessAddressCity { get; set; } = "";
        public string BusinessAddressState { get; set; } = "";
        public string BusinessAddressPostalCode { get; set; } = "";
        public string BusinessAddressCountry { get; set; } = "";
        public string HomeAddressStreet { get; set; } = "";
        public string HomeAddressCity { get; set; } = "";
        public string HomeAddressState { get; set; } = "";
        public string HomeAddressPostalCode { get; set; } = "";
        public string HomeAddressCountry { get; set; } = "";
        public DateTime Birthday { get; set; } = None;
        /// <summary>Setting an address sets its type: SMTP for an Internet address, EX otherwise.</summary>
        public string Email1Address { get { return email1; } set { email1 = value ?? ""; Email1AddressType = AddressType(email1); } }
        public string Email2Address { get { return email2; } set { email2 = value ?? ""; Email2AddressType = AddressType(email2); } }
        public string Email3Address { get { return email3; } set { email3 = value ?? ""; Email3AddressType = AddressType(email3); } }
        public string Email1AddressType { get; set; } = "";
        public string Email2AddressType { get; set; } = "";
        public string Email3AddressType { get; set; } = "";

        static string AddressType(string a) => a.Length == 0 ? "" : a.Contains("@") ? "SMTP" : "EX";
    }

    public class ContactItem : _ContactItem { internal ContactItem() { } }

    public class _TaskItem : OutlookItem
    {
        internal _TaskItem() : base("IPM.Task") { }

        public DateTime StartDate { get; set; } = None;
        public DateTime DueDate { get; set; } = None;
        public OlTaskStatus Status { get; set; }
    }

    public class TaskItem : _TaskItem { internal TaskItem() { } }

    public class _AppointmentItem : OutlookItem
    {
        internal _AppointmentItem() : base("IPM.Appointment") { Start = End = CreationTime; Recipients = new Recipients(this); }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>Minutes from Start to End; setting it moves End.</summary>
        public int Duration { get { return (int)(End - Start).TotalMinutes; } set { End = Start.AddMinutes(value); } }
        public string Location { get; set; } = "";
        public Recipients Recipients { get; }
    }

    public class AppointmentItem : _AppointmentItem { internal AppointmentItem() { } }

    public class Recipients : IEnumerable
    {
        readonly OutlookItem owner;
        readonly List<Recipient> list = new List<Recipient>();
        internal Recipients(OutlookItem owner) { this.owner = owner; }

        public int Count => list.Count;
        public Recipient this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
        /// <summary>Name is "Name &lt;address&gt;", an address, or a name to resolve.</summary>
        public Recipient Add(string Name)
        {
            Recipient r = new Recipient(owner, Name, (int)OlMailRecipientType.olTo);
            list.Add(r);
            return r;
        }
        public void Remove(int Index) { list.RemoveAt(Index - 1); }
        public bool ResolveAll() { bool all = true; foreach (Recipient r in list) all &= r.Resolve(); return all; }

        internal string Names(int type) => string.Join("; ", list.Where(r => r.Type == type).Select(r => r.Name));
        internal void SetNames(int type, string value)
        {
            list.RemoveAll(r => r.Type == type);
            foreach (string s in (value ?? "").Split(';'))
                if (s.Trim().Length > 0) list.Add(new Recipient(owner, s.Trim(), type));
        }
    }

    public class Recipient
    {
        readonly OutlookItem owner;
        internal Recipient(OutlookItem owner, string text, int type)
        {
            this.owner = owner;
            Type = type;
            int lt = text.IndexOf('<'), gt = text.LastIndexOf('>');
            if (lt >= 0 && gt > lt) { Address = text.Substring(lt + 1, gt - lt - 1).Trim(); Name = text.Substring(0, lt).Trim(); if (Name.Length == 0) Name = Address; }
            else { Name = text; Address = text.Contains("@") ? text : ""; }
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public int Type { get; set; }
        public bool Resolved { get; private set; }

        /// <summary>A name without address is looked up among the contacts by full name or e-mail.</summary>
        public bool Resolve()
        {
            // Only the default Contacts folder is searched, for an exact match on full name or
            // Email1Address ignoring case; Email2 and Email3 are not looked at, whereas Outlook
            // also searches its other address books and resolves partial names.
            if (Address.Length == 0)
                foreach (object o in owner.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts).Items)
                    if (o is ContactItem c && c.Email1Address.Length > 0 && (string.Equals(c.FullName, Name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(c.Email1Address, Name, StringComparison.OrdinalIgnoreCase)))
                    { Address = c.Email1Address; break; }
            return Resolved = Address.Length > 0;
        }
    }

    public class UserProperties : IEnumerable
    {
        readonly List<UserProperty> list = new List<UserProperty>();
        public int Count => list.Count;
        public UserProperty this[object Index] => Index is int i ? list[i - 1] : Find((string)Index);
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        /// <summary>
        /// Custom is ignored; only properties added through Add are ever found, never built-in
        /// ones.
        /// </summary>
        public UserProperty Find(string Name, object Custom = null) =>
            list.Find(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// AddToFolderFields and DisplayFormat are ignored here; in Outlook AddToFolderFields can
        /// add the property to the folder's fields.
        /// </summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            if (Find(Name) != null) throw new ArgumentException("User property " + Name + " exists already");
            UserProperty p = new UserProperty { Name = Name, Type = Type, Value = "" };
            list.Add(p);
            return p;
        }
        public void Remove(int Index) { list.RemoveAt(Index - 1); }
    }

    public class UserProperty
    {
        public string Name { get; internal set; }
        public OlUserPropertyType Type { get; internal set; }
        public object Value { get; set; }
    }

    public class Attachments : IEnumerable
    {
        readonly List<Attachment> list = new List<Attachment>();
        public int Count => list.Count;
        public Attachment this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        /// <summary>Attaches a copy of the file Source; DisplayName defaults to the file name.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            string path = (string)Source;
            // Type is ignored and the attachment is always by value; PathName is set to the full
            // source path here, though Outlook fills PathName only for linked attachments.
            Attachment a = new Attachment(File.ReadAllBytes(path)) { FileName = Path.GetFileName(path), PathName = Path.GetFullPath(path) };
            a.DisplayName = DisplayName as string ?? a.FileName;
            a.Position = Position is int p ? p : 0;
            list.Add(a);
            return a;
        }
        public void Remove(int Index) { list.RemoveAt(Index - 1); }
    }

    public class Attachment
    {
        readonly byte[] data;
        internal Attachment(byte[] data) { this.data = data; }
        public string DisplayName { get; set; }
        public string FileName { get; internal set; }
        public string PathName { get; internal set; }
        public int Position { get; set; }
        public OlAttachmentType Type => OlAttachmentType.olByValue;
        public int Size => data.Length;
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, data); }
    }

    public class Explorers : IEnumerable
    {
        internal readonly List<Explorer> list = new List<Explorer>();
        internal Explorer Active;
        public int Count => list.Count;
        public Explorer this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        /// <summary>A new window on Folder; it becomes the active explorer when activated.</summary>
        public Explorer Add(object Folder, OlFolderDisplayMode DisplayMode = OlFolderDisplayMode.olFolderDisplayNormal)
        {
            // DisplayMode is ignored in this stub.
            Explorer e = new Explorer(this) { CurrentFolder = (MAPIFolder)Folder };
            list.Add(e);
            return e;
        }
    }

    public class _Explorer
    {
        readonly Explorers owner;
        internal _Explorer(Explorers owner) { this.owner = owner; }

        public MAPIFolder CurrentFolder { get; set; }
        public Selection Selection { get; } = new Selection();
        public CommandBars CommandBars { get; } = new CommandBars();
        public void Activate() { owner.Active = (Explorer)this; }
        /// <summary>Closes the window; another open explorer becomes the active one.</summary>
        public void Close()
        {
            owner.list.Remove((Explorer)this);
            if (owner.Active == this) owner.Active = owner.list.LastOrDefault();
        }
        /// <summary>
        /// Any object is accepted here; Outlook raises an error for an item that is not in the
        /// explorer's current folder.
        /// </summary>
        public void AddToSelection(object Item) { Selection.list.Add(Item); SelectionChange?.Invoke(); }
        public void ClearSelection() { Selection.list.Clear(); SelectionChange?.Invoke(); }
        /// <summary>Raised when the selection changes: by AddToSelection and ClearSelection.</summary>
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public class Explorer : _Explorer { internal Explorer(Explorers owner) : base(owner) { } }

    public class Selection : IEnumerable
    {
        internal readonly List<object> list = new List<object>();
        public int Count => list.Count;
        public object this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class Inspectors : IEnumerable
    {
        internal readonly List<Inspector> list = new List<Inspector>();
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;
        public int Count => list.Count;
        public Inspector this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        /// <summary>Opens Item in a window (its open one if it has one) and raises NewInspector.</summary>
        public Inspector Add(object Item)
        {
            OutlookItem item = (OutlookItem)Item;
            if (item.inspector != null) return item.inspector;
            InspectorClass i = new InspectorClass(this, item);
            item.inspector = i;
            list.Add(i);
            NewInspector?.Invoke(i);
            return i;
        }
    }

    public class InspectorsClass : Inspectors { internal InspectorsClass() { } }

    public class Inspector
    {
        readonly Inspectors owner;
        readonly OutlookItem item;
        internal Inspector(Inspectors owner, OutlookItem item) { this.owner = owner; this.item = item; }

        public object CurrentItem => item;
        /// <summary>
        /// The bare subject; Outlook's caption also names the item type and format, as in "Subject
        /// - Message (HTML)".
        /// </summary>
        public string Caption => item.Subject;
        public CommandBars CommandBars { get; } = new CommandBars();

        /// <summary>Raises the item's Close event; unless cancelled the window closes, saving the item for olSave.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (!item.RaiseClose()) return;
            // olPromptForSave shows no prompt here and closes without saving, as olDiscard does;
            // Outlook asks the user when the item has unsaved changes.
            if (SaveMode == OlInspectorClose.olSave) item.Save();
            owner.list.Remove(this);
            item.inspector = null;
        }
    }

    public class InspectorClass : Inspector { internal InspectorClass(Inspectors owner, OutlookItem item) : base(owner, item) { } }
}
