using System;
using System.IO;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// An attachment of a mail to archive; the mail back end saves its content.
    /// </summary>
    public abstract class MailAttachmentInfo
    {
        public MailItemInfo MailItem { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// The CRM id of the archived mail the attachment belongs to, if any.
        /// </summary>
        public string EmailId { get; set; }

        /// <summary>
        /// Writes the content to path.
        /// </summary>
        public abstract bool SaveAsFile(string path);

        /// <summary>
        /// The content, saved through a temporary file, and its MIME type.
        /// </summary>
        public byte[] ToByteArray(out string contentType)
        {
            string path = Util.GetTmpPath(FileName, true);
            SaveAsFile(path);
            byte[] data = File.ReadAllBytes(path);
            File.Delete(path);
            contentType = System.Web.MimeMapping.GetMimeMapping(FileName);
            return data;
        }
    }
}
