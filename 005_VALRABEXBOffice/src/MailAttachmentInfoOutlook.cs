/*
 * Wraps an Outlook interop object as mail attachment info and saves it to disk through Outlook.
 * The constructor stores the mail item in Tag, and SaveAsFile reads Tag back as an attachment,
 * returning success as a bool.
 */
using VALRABEX.Common.Model;
using log4net;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Reflection;

namespace VALRABEX.B.Office
{
    public class MailAttachmentInfoOutlook : VALRABEX.Common.Model.MailAttachmentInfo
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public MailAttachmentInfoOutlook(MailItem mail)
        {
            this.Tag = mail;
        }

        public override bool SaveAsFile(string path)
        {

            // The as-cast yields null instead of throwing when Tag holds another type, so the
            // method returns false.
            Microsoft.Office.Interop.Outlook.Attachment attachment = this.Tag as Microsoft.Office.Interop.Outlook.Attachment;
            if (attachment != null)
            {
                try
                {
                    attachment.SaveAsFile(path);
                    return true;
                }
                catch (System.Exception ex)
                {
                    // Save errors are logged at debug level and swallowed, so callers see only
                    // false.
                    log.Debug("Error saving attachment: ", ex);
                }
            }
            return false;
        }
    }
}
