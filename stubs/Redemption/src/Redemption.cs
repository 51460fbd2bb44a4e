// Stands in for Redemption, the library that reads and sends Outlook items through MAPI without
// Outlook's security prompts. Each Safe* object wraps an item of the Outlook stand-in; MAPI
// properties (Fields) are read from the wrapped object.
using System;
using System.Collections;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public static class RedemptionLoader
    {
        public static SafeMailItem new_SafeMailItem() => new SafeMailItem();
        public static SafeMeetingItem new_SafeMeetingItem() => new SafeMeetingItem();
        public static SafeContactItem new_SafeContactItem() => new SafeContactItem();
        public static SafeAppointmentItem new_SafeAppointmentItem() => new SafeAppointmentItem();
        public static SafeTaskItem new_SafeTaskItem() => new SafeTaskItem();
        public static SafeCurrentUser new_SafeCurrentUser() => new SafeCurrentUser();
        public static IMAPIUtils new_MAPIUtils() => new MAPIUtils();
        public static RDOSession new_RDOSession() => new RDOSession();
    }

    /// <summary>MAPI properties by tag (Fields in Redemption).</summary>
    public abstract class MAPIProps
    {
        internal const int PR_SENDER_ADDRTYPE = 0x0C1E001E, PR_ADDRTYPE = 0x3002001E, PR_SMTP_ADDRESS = 0x39FE001E,
            PR_REPLY_RECIPIENT_NAMES = 0x0050001E;
        /// <summary>The value the wrapped object gives for the tag; null when it has no such property.</summary>
        internal abstract object Derived(int tag);

        public object get_Fields(int PropTag) => Derived(PropTag);

        /// <summary>SMTP for an Internet address, EX (directory) for any other, empty for none.</summary>
        internal static string AddressType(string a) => string.IsNullOrEmpty(a) ? "" : a.Contains("@") ? "SMTP" : "EX";
        internal static object EntryField(int tag, string address) =>
            tag == PR_ADDRTYPE ? AddressType(address) : tag == PR_SMTP_ADDRESS && AddressType(address) == "SMTP" ? address : null;
    }

    public abstract class SafeItem : MAPIProps
    {
        object item;
        /// <summary>The wrapped Outlook item; given another Safe item, the item that one wraps.</summary>
        public object Item { get { return item; } set { item = value is SafeItem s ? s.Item : value; } }
        internal override object Derived(int tag) => null;
    }

    public class SafeMailItem : SafeItem
    {
        Outlook.MailItem Mail => (Outlook.MailItem)Item;
        public string To => Mail.To;
        public string CC => Mail.CC;
        public string SenderName => Mail.SenderName;
        public string SenderEmailAddress => Mail.SenderEmailAddress;
        public string ReplyRecipientNames => get_Fields(PR_REPLY_RECIPIENT_NAMES) as string ?? "";
        public string Body => Mail.Body;
        public SafeRecipients Recipients => new SafeRecipients(Mail.Recipients);
        public AddressEntry Sender => new AddressEntry(Mail.SenderName, Mail.SenderEmailAddress);
        /// <summary>Sends through the Outlook item: its Send event fires and it goes to Sent Items.</summary>
        public void Send() { Mail.Send(); }
        internal override object Derived(int tag) => tag == PR_SENDER_ADDRTYPE ? AddressType(Mail.SenderEmailAddress) : null;
    }

    public class SafeMeetingItem : SafeItem
    {
        Outlook.MeetingItem Meeting => (Outlook.MeetingItem)Item;
        public AddressEntry Sender => new AddressEntry(Meeting.SenderName, Meeting.SenderEmailAddress);
        internal override object Derived(int tag) => tag == PR_SENDER_ADDRTYPE ? AddressType(Meeting.SenderEmailAddress) : null;
    }

    public class SafeContactItem : SafeItem
    {
        Outlook.ContactItem Contact => (Outlook.ContactItem)Item;
        public string Body => Contact.Body;
        public string Email1Address => Contact.Email1Address;
        public string Email2Address => Contact.Email2Address;
        public string Email3Address => Contact.Email3Address;
        public string Email1AddressType => Contact.Email1AddressType;
        public string Email2AddressType => Contact.Email2AddressType;
        public string Email3AddressType => Contact.Email3AddressType;
    }

    public class SafeAppointmentItem : SafeItem
    {
        Outlook.AppointmentItem Appointment => (Outlook.AppointmentItem)Item;
        public string Body => Appointment.Body;
        public SafeRecipients Recipients => new SafeRecipients(Appointment.Recipients);
    }

    public class SafeTaskItem : SafeItem
    {
        public string Body => ((Outlook.TaskItem)Item).Body;
    }

    public class SafeRecipients : IEnumerable
    {
        readonly Outlook.Recipients list;
        internal SafeRecipients(Outlook.Recipients list) { this.list = list; }

        public int Count => list.Count;
        public SafeRecipient Add(string Name) => new SafeRecipient(list.Add(Name));
        public void Remove(int Index) { list.Remove(Index); }
        public bool ResolveAll() => list.ResolveAll();
        public IEnumerator GetEnumerator()
        {
            foreach (Outlook.Recipient r in list) yield return new SafeRecipient(r);
        }
    }

    public class SafeRecipient : MAPIProps
    {
        readonly Outlook.Recipient r;
        internal SafeRecipient(Outlook.Recipient r) { this.r = r; }

        public string Name => r.Name;
        public string Address => r.Address;
        public int Type => r.Type;
        public bool Resolve(bool ShowDialog) => r.Resolve();
        public AddressEntry AddressEntry => new AddressEntry(r.Name, r.Address);
        internal override object Derived(int tag) => EntryField(tag, r.Address);
    }

    public class AddressEntry : MAPIProps
    {
        internal AddressEntry(string name, string address) { Name = name; Address = address; }

        public string Name { get; }
        public string Address { get; }
        public string Type => AddressType(Address);
        internal override object Derived(int tag) => EntryField(tag, Address);
    }

    /// <summary>The user the Outlook session is logged on as.</summary>
    public class SafeCurrentUser : AddressEntry
    {
        public SafeCurrentUser() : this(new Outlook.Application().Session.CurrentUser) { }
        SafeCurrentUser(Outlook.Recipient u) : base(u.Name, u.Address) { }
    }

    public interface IMAPIUtils
    {
        SafeRecipient CreateRecipient(string Name);
    }

    public class MAPIUtils : IMAPIUtils
    {
        /// <summary>A recipient on its own (on an unsaved mail of the session), to resolve against the contacts.</summary>
        public SafeRecipient CreateRecipient(string Name) =>
            new SafeRecipient(((Outlook.MailItem)new Outlook.Application().CreateItem(Outlook.OlItemType.olMailItem)).Recipients.Add(Name));
    }

    /// <summary>A Redemption session; MAPIOBJECT is the MAPI session it runs on.</summary>
    public class RDOSession
    {
        public object MAPIOBJECT { get; set; }
    }
}
