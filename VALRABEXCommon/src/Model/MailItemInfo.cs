using System;
using System.Collections;
using System.Collections.Generic;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// A mail to archive. Its values by name: "Subject", "Body", "HTMLBody",
    /// "SenderEmailAddress", "SenderName", "To", "ToNames", "CC", "CCNames", "BCC", "BCCNames"
    /// (address and name lists as the mail gives them), and what the mail back end adds. Tag
    /// holds the mail itself.
    /// </summary>
    public class MailItemInfo : Hashtable
    {
        public object Tag { get; set; }
        /// <summary>
        /// In UTC.
        /// </summary>
        public DateTime MessageDate { get; set; }
        public List<string> SenderAndRecepientEmailAddresses { get; } = new List<string>();
        public List<MailAttachmentInfo> Attachments { get; } = new List<MailAttachmentInfo>();

        public MailItemInfo(object item, string subject, string body, string htmlBody, string senderEmail, string senderName,
            string addrTo, string nameTo, string addrCC, string nameCC, string addrBCC, string nameBCC)
        {
            Tag = item;
            this["Subject"] = subject;
            this["Body"] = body;
            this["HTMLBody"] = htmlBody;
            this["SenderEmailAddress"] = senderEmail;
            this["SenderName"] = senderName;
            this["To"] = addrTo;
            this["ToNames"] = nameTo;
            this["CC"] = addrCC;
            this["CCNames"] = nameCC;
            this["BCC"] = addrBCC;
            this["BCCNames"] = nameBCC;
        }
    }

    public class MailItemInfoList : List<MailItemInfo>
    {
    }
}
