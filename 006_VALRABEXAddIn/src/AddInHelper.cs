/*
 * Static helpers for the add-in. They optionally turn on visual styles based on a tool context
 * option, and they send trial or paid license request emails through the shared AddInImpl,
 * confirming each with a message box. They also hook a dialog to the ToolContext missing-license
 * event. PurchaseLicense and the ToolContext overload of RequestLicense only take Url and Login
 * from the context and forward them. The file also holds a plain record linking a SugarId, an
 * OutlookId, the item object and a SugarItemType, plus a list type for those records.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using VALRABEX.Common;

namespace VALRABEX.AddIn
{
    public class AddInUtils
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by every static call here; it must be assigned before RequestLicense or
        /// RequestProLicense runs, or the SendEmail call throws a NullReferenceException.
        /// </summary>
        public static IAddInImpl AddInImpl { get; set; }

        public static void EnableVisualStyles(ToolContext tc)
        {
            if (tc.AddInOptions.B("enableVisualStyles"))
            {
                log.Debug("Visual styles enabled");
                // WinForms applies visual styles only to controls created after this call, so it
                // has to run before the add-in builds any form.
                Application.EnableVisualStyles();
                Application.DoEvents();
            }
            else
            {
                log.Debug("Visual styles disabled");
            }
        }

        public static void RequestLicense(ToolContext tc)
        {
            RequestLicense(tc.Url, tc.Login);
        }   
        
        public static void RequestLicense(string url, string login)
        {            
            string subj = "Request Trial License";

            // Plain-text body with one field per line, so url "srv" and login "admin" give
            // "Server:srv\nUser:admin".
            string body = "Server:" + url + "\nUser:" + login;
            string from = VALRABEX.Common.Locale.ml.ml_string("SupportEmailFull", "Vendor Support Center<support@vendor.example>");
            string to = VALRABEX.Common.Locale.ml.ml_string("SupportEmail", "support@vendor.example");

            // The confirmation box below appears only if SendEmail returns without throwing.
            AddInImpl.SendEmail(to, from, subj, body, "", "");

            string msg = VALRABEX.Common.Locale.ml.ml_string("TrialRequestConfirmation", "Trial License Request Email has just been sent.\n\nPlease wait for the response Email from the Vendor Support Team");
            string cap = VALRABEX.Common.Locale.ml.ml_string("TrialRequestTitle", "Trial License Request");
            MessageBox.Show(msg, cap, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

        }
        
        public static void RequestProLicense(string url, string login, string info)
        {
            string subj = VALRABEX.Common.Locale.ml.ml_string("ProRequestTitle", "Request PRO License");

            // info is appended unchanged after "Details:", so an empty info leaves that line
            // blank.
            string body = "Server:" + url + "\nUser:" + login + "\nDetails:"+info;
            string from = VALRABEX.Common.Locale.ml.ml_string("SupportEmailFull", "Vendor Support Center<support@vendor.example>");
            string to = VALRABEX.Common.Locale.ml.ml_string("SupportEmail", "support@vendor.example");

            AddInImpl.SendEmail(to, from, subj, body, "", "");

            string msg = VALRABEX.Common.Locale.ml.ml_string("PurchaseThanks", "Many thanks for your order. Shortly you will get your Invoice and license file. This usually takes from 15 minutes to few hours depending on how the payment is processed by PayPal.");
            string cap = VALRABEX.Common.Locale.ml.ml_string("ProRequestTitle", "PRO License Request");
            MessageBox.Show(msg, cap, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        
        public static void PurchaseLicense(ToolContext tc, string info)
        {
            RequestProLicense(tc.Url, tc.Login, info);
        }
        
        public static void InitAddInCommon()
        {

            // The event is static and nothing guards the subscription, so each call adds another
            // handler and calling this twice opens the dialog twice per event.
            ToolContext.OnLicenseMissing += LicenseMissingHandler;

        }

        private static void LicenseMissingHandler(ToolContext tc, string str)
        {
            LicenseInfo licInfo = new LicenseInfo(tc, str);
            // ShowDialog blocks until the user closes the dialog, so the code that raised the
            // event waits here.
            licInfo.ShowDialog();
        }

    }

    /// <summary>
    /// Mutable record whose constructor copies its four values into the fields without checking any
    /// of them.
    /// </summary>
    public class SynchronizedActivityInfo
    {
        private string sugarId;
        public string SugarId
        {
            get { return sugarId; }
            set { sugarId = value; }
        }

        private string outlookId;
        public string OutlookId
        {
            get { return outlookId; }
            set { outlookId = value; }
        }

        private object outlookItem;
        public object OutlookItem
        {
            get { return outlookItem; }
            set { outlookItem = value; }
        }

        private string sugarItemType;
        public string SugarItemType
        {
            get { return sugarItemType; }
            set { sugarItemType = value; }
        }

        public SynchronizedActivityInfo(string sugarId, string outlookId, object outlookItem, string sugarItemType)
        {
            this.sugarId = sugarId;
            this.outlookId = outlookId;
            this.outlookItem = outlookItem;
            this.sugarItemType = sugarItemType;
        }
    }

    /// <summary>
    /// Named list type with no members of its own, so it behaves exactly as a List of these
    /// records.
    /// </summary>
    public class SynchronizedActivityInfoList : List<SynchronizedActivityInfo>
    {
        public SynchronizedActivityInfoList() { }
    }

}
