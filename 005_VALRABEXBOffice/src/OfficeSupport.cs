using System;
using System.Collections;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using log4net;
using VALRABEX.Common;
using VALRABEX.Common.License;

using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Access;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Visio;

using dao=Microsoft.Office.Interop.Access.Dao;
using office=Microsoft.Office.Core;
using Exception = System.Exception;

namespace VALRABEX.B.Office
{
    /// <summary>
    /// Mixes static helpers with instance members: WordApp, GetInfo and the Word search methods
    /// belong to an instance, so template filling needs an OfficeSupport object, while the property
    /// and address helpers are called on the class.
    /// </summary>
    public class OfficeSupport
    {
        /// <summary>
        /// Win32 call that writes the requested locale value into the buffer and returns the number
        /// of characters written including the terminating null, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetLocaleInfo(uint Locale, uint LCType, [Out] StringBuilder lpLCData, int cchData);
        const uint LOCALE_SYSTEM_DEFAULT = 0x0400; // system default locale id
        /// <summary>
        /// Win32 locale type for the list separator, which doWordFind and doWordFindDollar put
        /// inside Word's wildcard repeat counts.
        /// </summary>
        const uint LOCALE_SLIST = 0x0000000C;
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Tries the collection's Item setter first, and if that throws for any reason the inner
        /// catch adds a new string property instead. A failure of Add is logged and swallowed, so
        /// the caller gets no signal that nothing was stored. Reading CustomDocumentProperties is
        /// outside the try, so an exception there reaches the caller.
        /// </summary>
        public static void setPropertyWord(Microsoft.Office.Interop.Word._Document oDoc, string name, string val)
        {
            object oCustomProperties;
            oCustomProperties = oDoc.CustomDocumentProperties;
            try
            {
                Type custPropsType = oCustomProperties.GetType();
                try
                {
                    // Reflection is needed because CustomDocumentProperties comes back as an
                    // untyped COM object; the arguments bind as the index name followed by the new
                    // value.
                    custPropsType.InvokeMember("Item", BindingFlags.SetProperty, null, oCustomProperties, new Object[] { name, val });
                }
                catch (Exception ex)
                {
                    // Arguments follow the order of DocumentProperties.Add: name, LinkToContent,
                    // type, value; false stores the value itself instead of linking it to document
                    // content.
                    Object[] args = { name, false, office.MsoDocProperties.msoPropertyTypeString, val };
                    custPropsType.InvokeMember("Add", BindingFlags.InvokeMethod, null, oCustomProperties, args);
                }
            }
            catch (Exception ex)
            {
                log.Error("setPropertyWord");
            }
        }

        /// <summary>
        /// Looks the property up by name with Item, then reads its Value and converts it with
        /// ToString. A missing name, a null Value or any COM error is logged and gives null, so a
        /// caller cannot tell an absent property from an unreadable one.
        /// </summary>
        public static string getPropertyWord(Microsoft.Office.Interop.Word._Document oDoc, string name)
        {
            string val = null;
            try
            {
                object oCustomProperties = oDoc.CustomDocumentProperties;
                Type custPropsType = oCustomProperties.GetType();
                Object oCustomProp = custPropsType.InvokeMember("Item", BindingFlags.GetProperty, null, oCustomProperties, new object[] { name });
                Type custPropType = oCustomProp.GetType();
                val = custPropType.InvokeMember("Value", BindingFlags.GetProperty, null, oCustomProp, new object[] { }).ToString();
            }
            catch (Exception ex)
            {
                log.Error("getPropertyWord");
            }
            return val;
        }

        /// <summary>
        /// Follows the same overwrite-then-add sequence as setPropertyWord, but passes an en-US
        /// culture to each InvokeMember call so the call does not run under the thread's current
        /// culture.
        /// </summary>
        public static void setPropertyExcel(Microsoft.Office.Interop.Excel.Workbook oDoc, string name, string val)
        {
            object oCustomProperties;
            oCustomProperties = oDoc.CustomDocumentProperties;
            try
            {
                Type custPropsType = oCustomProperties.GetType();
                try
                {
                    // Each reflective call in the two Excel methods creates its own en-US
                    // CultureInfo; none is cached.
                    custPropsType.InvokeMember("Item", BindingFlags.SetProperty, null, oCustomProperties, new Object[] { name, val }, CultureInfo.CreateSpecificCulture("en-US"));
                }
                catch (Exception ex)
                {
                    Object[] args = { name, false, office.MsoDocProperties.msoPropertyTypeString, val };
                    custPropsType.InvokeMember("Add", BindingFlags.InvokeMethod, null, oCustomProperties, args, CultureInfo.CreateSpecificCulture("en-US"));
                }
            }
            catch (Exception ex)
            {
                log.Error("Error setting Excel property");
            }
        }

        /// <summary>
        /// Same lookup as getPropertyWord under the en-US culture; any failure, including a null
        /// Value, gives null.
        /// </summary>
        public static string getPropertyExcel(Microsoft.Office.Interop.Excel.Workbook oDoc, string name)
        {
            string val = null;
            try
            {
                object oCustomProperties = oDoc.CustomDocumentProperties;
                Type custPropsType = oCustomProperties.GetType();
                Object oCustomProp = custPropsType.InvokeMember("Item", BindingFlags.GetProperty, null, oCustomProperties, new object[] { name }, CultureInfo.CreateSpecificCulture("en-US"));
                Type custPropType = oCustomProp.GetType();
                val = custPropType.InvokeMember("Value", BindingFlags.GetProperty, null, oCustomProp, new object[] { }, CultureInfo.CreateSpecificCulture("en-US")).ToString();
            }
            catch (Exception ex)
            {
                log.Error("Error getting Excel property");
            }
            return val;
        }

        /// <summary>
        /// Works on the database of the open Access file through CurrentDb and its DAO Properties
        /// collection, not on Office custom document properties. CurrentDb and Properties are read
        /// before the try, so exceptions from them reach the caller.
        /// </summary>
        public static void setPropertyAccess(Microsoft.Office.Interop.Access.Application oApp, string name, string val)
        {
            dao.Database oDB = oApp.CurrentDb();
            object oCustomProperties = oDB.Properties;
            try
            {
                Type custPropsType = oCustomProperties.GetType();
                try
                {
                    custPropsType.InvokeMember("Item", BindingFlags.SetProperty, null, oCustomProperties, new Object[] { name, val});
                }
                catch (Exception ex)
                {
                    Object[] args = new Object[] { name, false, office.MsoDocProperties.msoPropertyTypeString, val };
                    custPropsType.InvokeMember("Add", BindingFlags.InvokeMethod, null, oCustomProperties, args);
                }
            }
            catch (Exception ex)
            {
                log.Error("setPropertyAccess");
            }
        }

        /// <summary>
        /// Unlike the setter, CurrentDb is called inside the try, so a failure there also gives
        /// null.
        /// </summary>
        public static string getPropertyAccess(Microsoft.Office.Interop.Access.Application oApp, string name)
        {
            string val = null;
            try
            {
                dao.Database oDB = oApp.CurrentDb();
                object oCustomProperties = oDB.Properties;
                Type custPropType = oCustomProperties.GetType();
                Object oCustomProp = custPropType.InvokeMember("Item", BindingFlags.GetProperty, null, oCustomProperties, new object[] { name });
                Type custPropType2 = oCustomProp.GetType();
                val = custPropType2.InvokeMember("Value", BindingFlags.GetProperty, null, oCustomProp, new object[] { }).ToString();
            }
            catch (Exception ex)
            {
                log.Error("getPropertyAccess");
            }
            return val;
        }

        /// <summary>
        /// Same overwrite-then-add sequence on a Project's custom document properties, with no
        /// fixed culture; failures of Add are logged only.
        /// </summary>
        public static void setPropertyMSProject(Microsoft.Office.Interop.MSProject.Project oDoc, string name, string val)
        {
            object oCustomProperties;
            oCustomProperties = oDoc.CustomDocumentProperties;
            try
            {
                Type custPropsType = oCustomProperties.GetType();
                try
                {
                    custPropsType.InvokeMember("Item", BindingFlags.SetProperty, null, oCustomProperties, new Object[] { name, val });
                }
                catch (Exception ex)
                {
                    Object[] args = { name, false, office.MsoDocProperties.msoPropertyTypeString, val };
                    custPropsType.InvokeMember("Add", BindingFlags.InvokeMethod, null, oCustomProperties, args);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error setPropertyMSProject");
            }
        }

        /// <summary>
        /// Same two-step Item then Value lookup as the Word getter; any failure gives null.
        /// </summary>
        public static string getPropertyMSProject(Microsoft.Office.Interop.MSProject.Project oDoc, string name)
        {
            string val = null;
            try
            {
                object oCustomProperties = oDoc.CustomDocumentProperties;
                Type custPropsType = oCustomProperties.GetType();
                Object oCustomProp = custPropsType.InvokeMember("Item", BindingFlags.GetProperty, null, oCustomProperties, new object[] { name });
                Type custPropType = oCustomProp.GetType();
                val = custPropType.InvokeMember("Value", BindingFlags.GetProperty, null, oCustomProp, new object[] { }).ToString();
            }
            catch (Exception ex)
            {
                log.Error("Error getPropertyMSProject");
            }
            return val;
        }

        /// <summary>
        /// Same overwrite-then-add sequence on a presentation's custom document properties; reading
        /// the collection stays outside the try.
        /// </summary>
        public static void setPropertyPowerPoint(Microsoft.Office.Interop.PowerPoint.Presentation oDoc, string name, string val)
        {
            object oCustomProperties;
            oCustomProperties = oDoc.CustomDocumentProperties;
            try
            {
                Type custPropsType = oCustomProperties.GetType();
                try
                {
                    custPropsType.InvokeMember("Item", BindingFlags.SetProperty, null, oCustomProperties, new Object[] { name, val });
                }
                catch (Exception ex)
                {
                    Object[] args = { name, false, office.MsoDocProperties.msoPropertyTypeString, val };
                    custPropsType.InvokeMember("Add", BindingFlags.InvokeMethod, null, oCustomProperties, args);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error setPropertyPowerPoint");
            }
        }

        /// <summary>
        /// Same two-step lookup for a presentation; any failure, including a null Value, gives
        /// null.
        /// </summary>
        public static string getPropertyPowerPoint(Microsoft.Office.Interop.PowerPoint.Presentation oDoc, string name)
        {
            string val = null;
            try
            {
                object oCustomProperties = oDoc.CustomDocumentProperties;
                Type custPropsType = oCustomProperties.GetType();
                Object oCustomProp = custPropsType.InvokeMember("Item", BindingFlags.GetProperty, null, oCustomProperties, new object[] { name });
                Type custPropType = oCustomProp.GetType();
                val = custPropType.InvokeMember("Value", BindingFlags.GetProperty, null, oCustomProp, new object[] { }).ToString();
            }
            catch (Exception ex)
            {
                log.Error("Error getPropertyPowerPoint");
            }
            return val;
        }

        public static void setPropertyVisio(Microsoft.Office.Interop.Visio.Document oDoc, string name, string val)
        {
        }

        public static string getPropertyVisio(Microsoft.Office.Interop.Visio.Document oDoc, string name)
        {
            return null;
        }

        /// <summary>
        /// Reads from the system default locale, not the current user's, into a 256-character
        /// buffer. A positive return counts the terminating null, so Substring(0, sVal - 1) drops
        /// it: a separator "," returns 2 and yields ",". On failure the result is empty, and
        /// doWordFind then builds the count "{150}" from "{1" + "" + "50}".
        /// </summary>
        private string GetInfo(uint lInfo)
        {
            int sVal;
            StringBuilder sLocale;

            sLocale = new StringBuilder(256);
            sVal = GetLocaleInfo(LOCALE_SYSTEM_DEFAULT, lInfo, sLocale, sLocale.Capacity);
            if (sVal > 0)
            {
                return sLocale.ToString().Substring(0, sVal - 1);
            }
            else
            {
                return string.Empty;
            }
        }

        #region Office Document Template methods
        #region Winword Methods
        /// <summary>
        /// Pads the arguments with Missing.Value up to the parameter count of the public method
        /// found by name, so a COM method with many optional parameters can be called with only its
        /// leading ones; a method with 15 parameters called with 4 gets 11 Missing values. If
        /// GetMethod returns null the arguments pass unpadded, and an overloaded name makes
        /// GetMethod throw AmbiguousMatchException, which is not caught here.
        /// </summary>
        private object InvokeMember(string method, object instance, object[] parameters)
        {
            Type t = instance.GetType();
            ArrayList paramArray = new ArrayList();
            paramArray.AddRange(parameters);
            object objMissing = System.Reflection.Missing.Value;
            MethodInfo methodInfo = t.GetMethod(method);
            if (methodInfo != null)
            {
                ParameterInfo[] paramInfo = methodInfo.GetParameters();
                while (paramArray.Count < paramInfo.Length)
                    paramArray.Add(objMissing);
            }
            return t.InvokeMember(method,
                      BindingFlags.InvokeMethod, null, instance, (object[])paramArray.ToArray(typeof(object)));
        }

        /// <summary>
        /// Set by doWinwordTemplateReplace and cleared at its end; Word itself is not closed, so
        /// the filled document stays open for the user.
        /// </summary>
        Microsoft.Office.Interop.Word.Application WordApp = null;

        /// <summary>
        /// Passes FindText and MatchWildcards by position: the two Missing values fill MatchCase
        /// and MatchWholeWord, so bWildcard lands on the fourth parameter. When Execute finds a
        /// match it moves the range onto it, which is what the callers read through Find.Found and
        /// range.Text.
        /// </summary>
        private void doWordExecuteFind(Microsoft.Office.Interop.Word.Range range, string findText, object bWildcard)
        {
            object objDummy = System.Reflection.Missing.Value;
            InvokeMember("Execute", range.Find,
                new object[4] { findText,objDummy,objDummy,bWildcard});
        }
        /// <summary>
        /// Each call reads the list separator again and waits 50 ms before searching, so a document
        /// spends that delay once per match and once per searched range.
        /// </summary>
        private void doWordFind(Microsoft.Office.Interop.Word.Range range)
        {
            string ls = GetInfo(LOCALE_SLIST);
            System.Threading.Thread.Sleep(50);
            // The list separator goes inside the wildcard count because Word expects the locale's
            // separator there; with "," the pattern matches {{ then 1 to 50 letters, digits,
            // underscores, dots or the ":", "[", "]" and "!" of related records' keys, then }}.
            // A separator of ";" gives the same count.
            string findText = @"\{\{[a-zA-Z0-9_\.:\[\]!]{1" + ls + @"50}\}\}";
            object bWildcard = true;
            doWordExecuteFind(range, findText, bWildcard);
        }
        /// <summary>
        /// With "," as separator the pattern matches "$" followed by 1 to 50 letters, digits,
        /// underscores or dots; "$contact.city," matches "$contact.city" and stops at the comma.
        /// Unlike doWordFind it accepts no ":", brackets or "!".
        /// </summary>
        private void doWordFindDollar(Microsoft.Office.Interop.Word.Range range)
        {
            string ls = GetInfo(LOCALE_SLIST);
            System.Threading.Thread.Sleep(50);
            string findText = @"\$[a-zA-Z0-9_\.]{1" + ls + @"50}";
            object bWildcard = true;
            doWordExecuteFind(range, findText, bWildcard);
        }
        /// <summary>
        /// Opens strPath in a new visible Word instance, then fills placeholders in the main text,
        /// in each shape's text frame and in every header and footer of each section, in that
        /// order. All passes share one replacement counter fCnt and stop once a pass returns false.
        /// Nothing is saved here, and exceptions from Open or from the passes reach the caller.
        /// </summary>
        public void doWinwordTemplateReplace(ToolContext tc, string strPath, Hashtable contact)
        {
            log.Debug("doWinwordTemplateReplace");
            // User values are fetched once and reused for every placeholder in the document.
            Hashtable userInfo = tc.CrmWrapper.GetUserInfo();
            object filename = strPath;
            WordApp = new Microsoft.Office.Interop.Word.ApplicationClass();
            // Long date pattern "D" of the current culture, computed once so every today
            // placeholder in the document gets the same text.
            string strToday = DateTime.Now.ToString("D");
            object bConfirmConversions = false;
            object bReadOnly = true;
            object objMissing = System.Reflection.Missing.Value;
            WordApp.Visible = true;
            // The document opens without a conversion prompt and stays editable (bReadOnly lands on
            // Visible), so the filled copy can be saved in Word; it is a downloaded copy, never the
            // template in the CRM.
            Microsoft.Office.Interop.Word.Document aDoc = WordApp.Documents.Open(
                ref filename, ref objMissing,
                ref bConfirmConversions,
                ref objMissing, ref objMissing,
                ref objMissing, ref objMissing,
                ref objMissing, ref objMissing,
                ref objMissing, ref objMissing,
                ref bReadOnly, ref objMissing,
                ref objMissing, ref objMissing,
                ref objMissing);
            // Marking the Normal template as saved keeps Word from asking to save it on exit; a
            // failure is logged and filling goes on.
            try
            {
                WordApp.NormalTemplate.Saved = true;
            }
            catch (Exception e)
            {
                log.Error("Problem marking Normal.dot as saved:",e);
            }
            int rangeCount = aDoc.StoryRanges.Count;
            int subdocCount = aDoc.Subdocuments.Count;
            int fieldsCount = aDoc.Fields.Count;
            int framesCount = aDoc.Frames.Count;

            // The main text story is searched first; range is reused below for each shape, header
            // and footer.
            Microsoft.Office.Interop.Word.Range range = aDoc.Content;
            int fCnt = 0;
            bool cont = doRangeTemplateReplace(tc, ref range, ref contact, strToday, ref userInfo, ref aDoc, ref fCnt);
            // Word collections start at 1, so shapes are addressed by 1-based index, and Count is
            // read again on each iteration.
            for (int i = 1; i <= aDoc.Shapes.Count && cont != false; i++)
            {
                object index = i;
                Microsoft.Office.Interop.Word.ShapeRange shapes = aDoc.Shapes.Range(ref index);
                if(shapes != null)
                {
                    Microsoft.Office.Interop.Word.TextFrame textFrame = shapes.TextFrame;
                    // A picture or other shape without text has no text range to read.
                    if(textFrame != null && textFrame.HasText != 0)
                    {
                        range = textFrame.TextRange;
                        if( range != null )
                        {
                            cont = doRangeTemplateReplace(tc, ref range, ref contact, strToday, ref userInfo, ref aDoc, ref fCnt);
                        }
                    }
                }
            }
            // Each section's Headers and Footers collections each hold primary, first-page and
            // even-page entries, and every entry's range is searched.
            foreach (Microsoft.Office.Interop.Word.Section wordSection in aDoc.Sections)
            {
                if (!cont) break;
                foreach (Microsoft.Office.Interop.Word.HeaderFooter headerFooter in wordSection.Headers)
                {
                    if (!cont) break;
                    range = headerFooter.Range;
                    cont = doRangeTemplateReplace(tc, ref range, ref contact, strToday, ref userInfo, ref aDoc, ref fCnt);
                }
                foreach (Microsoft.Office.Interop.Word.HeaderFooter headerFooter in wordSection.Footers)
                {
                    if (!cont) break;
                    range = headerFooter.Range;
                    cont = doRangeTemplateReplace(tc, ref range, ref contact, strToday, ref userInfo, ref aDoc, ref fCnt);
                }
            }
            // Brings the filled document to the front before the local references are dropped.
            aDoc.Activate();

            // Clearing the references releases them from this object only; the Word window and the
            // document stay open.
            aDoc = null;
            WordApp = null;
            log.Debug("doWinwordTemplateReplace");
        }
        /// <summary>
        /// Resolves a key in this order: an exact key in contact, then the "D.", "T." and "DT."
        /// prefixes that format a contact date field, then userInfo, and otherwise returns
        /// fullValue. For "D.date_entered" the text of contact["date_entered"] goes through
        /// DTUtils.parseSugarDateTime and is shown in short date form "d"; "T." uses short time "t"
        /// and "DT." the general form "g". A null contact value becomes "" through the string
        /// concatenation.
        /// </summary>
        private string getReplacementText(string key,string fullValue, Hashtable contact, Hashtable userInfo, string strToday)
        {
            string value = fullValue;
            // Writes both spellings of the today key into the caller's contact table on every
            // call, so they can be used as keys and also stay in the table after filling.
            contact["template.today"] = strToday;
            contact["template_today"] = strToday;
            if (contact.Contains(key))
            {
                value = "" + contact[key];
            }
            else if (key.StartsWith("D.") && contact.Contains(key.Substring(2)))
            {
                var oldValue = "" + contact[key.Substring(2)];
                var oldDate = DTUtils.parseSugarDateTime(oldValue);
                value = oldDate.ToString("d");
            }
            else if (key.StartsWith("T.") && contact.Contains(key.Substring(2)))
            {
                var oldValue = "" + contact[key.Substring(2)];
                var oldDate = DTUtils.parseSugarDateTime(oldValue);
                value = oldDate.ToString("t");
            }
            else if (key.StartsWith("DT.") && contact.Contains(key.Substring(3)))
            {
                var oldValue = "" + contact[key.Substring(3)];
                var oldDate = DTUtils.parseSugarDateTime(oldValue);
                value = oldDate.ToString("g");
            }
            else if (userInfo.Contains(key))
            {
                value = userInfo[key].ToString();
            }
            log.Debug("Replacing: " + key + " with :" + value + " (full value:"+ fullValue + ")");
            return value;
        }
        /// <summary>
        /// Each found placeholder is replaced, and the search then restarts from a fresh duplicate
        /// of the original range, because Execute shrinks the searched range onto its match.
        /// Restarting at the start after each replacement is why text that no longer matches has to
        /// differ from the pattern. The {{ }} pass finishes before the $ pass starts, and both
        /// passes add to the same counter.
        /// </summary>
        private bool doRangeTemplateReplace(ToolContext tc, ref Microsoft.Office.Interop.Word.Range range, ref Hashtable contact, string strToday, ref Hashtable userInfo, ref Microsoft.Office.Interop.Word.Document aDoc, ref int fCnt)
        {
            Microsoft.Office.Interop.Word.Range origRange = range.Duplicate;
            doWordFind(range);
            while (range.Find.Found)
            {
                // The counter is shared across all ranges of the document, so the free limit
                // applies to the whole document. The check comes before the replacement, so a
                // sixth match stays as it is.
                if (fCnt >= 5 && LicenseFile.WarnIfMissing(tc, ProductFeature.mailmerge, "Free version makes replace for up to 5 entries"))
                {
                    // Returns before replacing, so the matched placeholder stays in the document;
                    // this happens only when WarnIfMissing returns true.
                    return false;
                }
                fCnt++;
                string key = range.Text;
                // Strips the two braces on each side: "{{first_name}}" has 14 characters, so
                // Substring(2, 10) gives "first_name".
                key = key.Substring(2, key.Length - 4);
                log.Debug("doWordFind found:" + key);
                // The fallback "{{ " + key + "}}" puts a space after the opening braces, which the
                // wildcard pattern's character class does not allow, so an unknown key is not
                // found again and the loop can end.
                range.Text = getReplacementText(key, "{{ " + key + "}}", contact, userInfo, strToday);
                range = origRange.Duplicate;
                doWordFind(range);
            }
            // The "$" search runs over the range passed in, starting from its saved copy.
            range = origRange.Duplicate;
            doWordFindDollar(range);
            while (range.Find.Found)
            {
                if (fCnt >= 5 && LicenseFile.WarnIfMissing(tc, ProductFeature.mailmerge, "Free version makes replace for up to 5 entries"))
                {
                    // The caller then skips all remaining shapes, headers and footers.
                    return false; // kill the document processing if its a free version...
                }
                fCnt++;
                string key = range.Text;
                // Drops the leading "$": "$city" gives "city". The fallback "$ " + key has a space
                // after "$", so the wildcard search does not find it again.
                key = key.Substring(1, key.Length - 1);
                log.Debug("doWordFindDollar found:" + key);
                range.Text = getReplacementText(key, "$ " + key, contact, userInfo, strToday);
                range = origRange.Duplicate;
                doWordFindDollar(range);
            }
            return true;
        }
        #endregion
        #endregion

        public static string rdoRecipients(Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            Redemption.SafeMailItem objItem = Redemption.RedemptionLoader.new_SafeMailItem();
            objItem.Item = mailItem;
            Redemption.RDOSession objRDOSession = Redemption.RedemptionLoader.new_RDOSession();
            objRDOSession.MAPIOBJECT= mailItem.Session.MAPIOBJECT;
            return "";
        }

        /// <summary>
        /// For address type "SMTP" returns the address read through the Redemption wrapper; for
        /// "EX" creates a recipient from the stored Exchange address, resolves it without a dialog
        /// and reads the SMTP address property of its address entry. Any other type, including
        /// empty, gives "". A failed SMTP read is logged and gives "", while any other exception
        /// returns Outlook's own Email1Address.
        /// </summary>
        public static string getEmail1Address(Microsoft.Office.Interop.Outlook.ContactItem contact)
        {
            try
            {
                // MAPI property tag read through get_Fields on the resolved Exchange entry.
                int PR_SMTP_ADDRESS = 0x39FE001E;
                string emailAddress = string.Empty;
                Redemption.SafeContactItem safeContactItem = new Redemption.SafeContactItem();
                safeContactItem.Item = contact;
                switch (safeContactItem.Email1AddressType)
                {
                    case "SMTP":
                        log.Debug("Getting SMTP address");
                        try
                        {
                            emailAddress = safeContactItem.Email1Address;
                        }
                        catch (Exception e)
                        {
                            log.Error("Getting SMTP address", e);
                        }
                        break;
                    case "EX":
                        log.Debug("Getting Exchange address");
                        Redemption.IMAPIUtils MAPIUtils = Redemption.RedemptionLoader.new_MAPIUtils();
                        Redemption.SafeRecipient EXAddrEntry = MAPIUtils.CreateRecipient(safeContactItem.Email1Address);
                        EXAddrEntry.Resolve(false);
                        emailAddress = EXAddrEntry.AddressEntry.get_Fields(PR_SMTP_ADDRESS).ToString();
                        break;
                }
                return emailAddress;
            }
            catch (Exception ex)
            {
                log.Error("getEmail1Address", ex);
                return contact.Email1Address;
            }
        }

        /// <summary>
        /// Same lookup as getEmail1Address for the second e-mail slot, falling back to Outlook's
        /// Email2Address when anything outside the SMTP read throws.
        /// </summary>
        public static string getEmail2Address(Microsoft.Office.Interop.Outlook.ContactItem contact)
        {
            try
            {
                int PR_SMTP_ADDRESS = 0x39FE001E;
                string emailAddress = string.Empty;
                Redemption.SafeContactItem safeContactItem = new Redemption.SafeContactItem();
                safeContactItem.Item = contact;
                switch (safeContactItem.Email2AddressType)
                {
                    case "SMTP":
                        log.Debug("Getting SMTP address");
                        try
                        {
                            emailAddress = safeContactItem.Email2Address;
                        }
                        catch (Exception e)
                        {
                            log.Error("Getting SMTP address", e);
                        }
                        break;
                    case "EX":
                        log.Debug("Getting Exchange address");
                        Redemption.IMAPIUtils MAPIUtils = Redemption.RedemptionLoader.new_MAPIUtils();
                        Redemption.SafeRecipient EXAddrEntry = MAPIUtils.CreateRecipient(safeContactItem.Email2Address);
                        EXAddrEntry.Resolve(false);
                        emailAddress = EXAddrEntry.AddressEntry.get_Fields(PR_SMTP_ADDRESS).ToString();
                        break;
                }
                return emailAddress;
            }
            catch (Exception ex)
            {
                log.Error("getEmail2Address", ex);
                return contact.Email2Address;
            }
        }

        /// <summary>
        /// Same lookup for the third e-mail slot, falling back to Outlook's Email3Address.
        /// </summary>
        public static string getEmail3Address(Microsoft.Office.Interop.Outlook.ContactItem contact)
        {
            try
            {
                int PR_SMTP_ADDRESS = 0x39FE001E;
                string emailAddress = string.Empty;
                Redemption.SafeContactItem safeContactItem = new Redemption.SafeContactItem();
                safeContactItem.Item = contact;
                switch (safeContactItem.Email3AddressType)
                {
                    case "SMTP":
                        log.Debug("Getting SMTP address");
                        try
                        {
                            emailAddress = safeContactItem.Email3Address;
                        }
                        catch (Exception e)
                        {
                            log.Error("Getting SMTP address", e);
                        }
                        break;
                    case "EX":
                        log.Debug("Getting Exchange address");
                        Redemption.IMAPIUtils MAPIUtils = Redemption.RedemptionLoader.new_MAPIUtils();
                        Redemption.SafeRecipient EXAddrEntry = MAPIUtils.CreateRecipient(safeContactItem.Email3Address);
                        EXAddrEntry.Resolve(false);
                        emailAddress = EXAddrEntry.AddressEntry.get_Fields(PR_SMTP_ADDRESS).ToString();
                        break;
                }
                return emailAddress;
            }
            catch (Exception ex)
            {
                log.Error("getEmail3Address", ex);
                return contact.Email3Address;
            }
        }

        public static string getCurrentUserEmail()
        {
            log.Debug("Calling getCurrentUserEmail");
            try
            {
                // unchecked is needed because the literal is above int.MaxValue and has to wrap
                // into a negative int.
                int PR_EMS_AB_PROXY_ADDRESSES = unchecked((int)0x800F101E);
                string emailAddress = string.Empty;
                Redemption.SafeCurrentUser user = Redemption.RedemptionLoader.new_SafeCurrentUser();
                log.Debug("user.Type: " + user.Type);
                if( user.Type == "SMTP" )
                {
                    try
                    {
                        emailAddress = user.Address;
                    }
                    catch (Exception e)
                    {
                        log.Error("Getting SMTP address", e);
                    }
                } else
                {
                    log.Debug("Getting Exchange address");
                    string usrAddr = user.get_Fields(PR_EMS_AB_PROXY_ADDRESSES).ToString();
                    if (usrAddr.Length > 5 && usrAddr.Substring(0, 5) == "SMTP:")
                    {
                        emailAddress = usrAddr.Substring(5, usrAddr.Length - 5);
                    }
                    else
                    {
                        emailAddress = user.Address;
                    }
                }
                log.Debug("getCurrentUserEmail: " + emailAddress);
                return emailAddress;
            }
            catch (Exception ex)
            {
                log.Error("Error", ex);
                return "";
            }
        }
        /// <summary>
        /// Returns the sender first, then each recipient's address in recipient order. An empty
        /// sender adds nothing to received mail, and sent mail uses the current user's address
        /// instead. Only recipients are checked against the list, so a recipient equal to the
        /// sender is not repeated, and an empty recipient address is added once as "". Any
        /// exception stops collection and returns the addresses gathered so far.
        /// </summary>
        public static string[] getSenderAndRecipientsEmailAddresses(Microsoft.Office.Interop.Outlook.MailItem oMailItem)
        {
            ArrayList addrList = new ArrayList();
            try
            {
                Redemption.SafeMailItem omi = Redemption.RedemptionLoader.new_SafeMailItem();
                omi.Item = oMailItem;

                string emailAddress = "";

                //Get Sender
                string senderEmailAddress = getSenderEmail((Microsoft.Office.Interop.Outlook.MailItem)omi.Item);
                if ((senderEmailAddress ?? "").Length > 0)
                {
                    addrList.Add(senderEmailAddress);
                }
                else if (oMailItem.Sent)
                {
                    // sent emails without a sender address use the current user's address
                    log.Debug("Cannot determine 'From' email address. Using getCurrentUserEmail instead");
                    addrList.Add(getCurrentUserEmail());
                }

                //Get Recepient(s)
                Redemption.SafeMailItem m = Redemption.RedemptionLoader.new_SafeMailItem();
                // Recipients are read through a second wrapper around the first one; the log lines
                // below are only diagnostics, and their failures are ignored.
                m.Item = omi;
                try
                {
                    log.Debug("ReplyRecipientNames: " + m.ReplyRecipientNames);
                    log.Debug("Recipients count: " + m.Recipients.Count);
                }
                catch (Exception e)
                {
                }
                foreach (Redemption.SafeRecipient oRcpt in m.Recipients)
                {
                    emailAddress = getRecipientEmailAddress(oRcpt);
                    if ((emailAddress ?? "").Length > 0)
                    {
                        if (emailAddress.EndsWith("'"))
                        { emailAddress = emailAddress.TrimEnd("'".ToCharArray()); }
                        if (emailAddress.StartsWith("'"))
                        { emailAddress = emailAddress.TrimStart("'".ToCharArray()); }
                        emailAddress = emailAddress.Trim();
                    }
                    if (!addrList.Contains(emailAddress)) addrList.Add(emailAddress);
                }
            }
            catch (Exception err)
            {
                log.Debug("getRecepientEmailAddresses", err);
            }
            return (string[])addrList.ToArray(typeof(string));
        }

        /// <summary>
        /// Builds "; "-separated lists for To, CC and BCC, with display names and addresses kept in
        /// the same order because each recipient adds to both: two To recipients give TO "A; B" and
        /// addrTO "a@x; b@y". Recipients of any other type are ignored, and a recipient whose
        /// handling throws is skipped silently. Creating the wrapper is outside the try, so an
        /// exception there reaches the caller before the out values are set.
        /// </summary>
        public static void getEmailAddressesNames(Microsoft.Office.Interop.Outlook.MailItem oMailItem, out string addrTO, out string TO, out string addrCC, out string CC, out string addrBCC, out string BCC)
        {
            Redemption.SafeMailItem omi = Redemption.RedemptionLoader.new_SafeMailItem();
            omi.Item = oMailItem;

            TO = ""; addrTO = "";
            string sepTO = ""; CC = ""; addrCC = "";
            string sepCC = ""; BCC = ""; addrBCC = "";
            string sepBCC = "";

            try
            {
                foreach (Redemption.SafeRecipient oRcpt in omi.Recipients)
                {
                    try
                    {
                        if (oRcpt.Type == (int)OlMailRecipientType.olTo)
                        {
                            TO = TO + sepTO + getRecipientEmailAddressName(oRcpt);
                            addrTO = addrTO + sepTO + getRecipientEmailAddress(oRcpt);
                            // The separator is set only after the first entry, so the lists have
                            // no leading "; ".
                            sepTO = "; ";
                        }
                        else if (oRcpt.Type == (int)OlMailRecipientType.olCC)
                        {
                            CC = CC + sepCC + getRecipientEmailAddressName(oRcpt);
                            addrCC = addrCC + sepCC + getRecipientEmailAddress(oRcpt);
                            sepCC = "; ";
                        }
                        else if (oRcpt.Type == (int)OlMailRecipientType.olBCC)
                        {
                            BCC = BCC + sepBCC + getRecipientEmailAddressName(oRcpt);
                            addrBCC = addrBCC + sepBCC + getRecipientEmailAddress(oRcpt);
                            sepBCC = "; ";
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }

            }
            catch (Exception e)
            {
            }
        }

        public static string getRecipientEmailAddressName(Redemption.SafeRecipient safeRecipient)
        {
            try
            {
                int PR_ADDRTYPE = 0x3002001E;
                int PR_SMTP_ADDRESS = 0x39FE001E;
                string emailAddress = string.Empty;
                try
                {
                    safeRecipient.Resolve(false);
                }
                catch (Exception e) { }
                switch (safeRecipient.get_Fields(PR_ADDRTYPE).ToString())
                {
                    case "SMTP":
                        try
                        {
                            emailAddress = safeRecipient.Name ?? "";
                            if (emailAddress.IndexOf('@') < 0)
                            {
                                emailAddress = safeRecipient.Name + " <" + safeRecipient.Address + ">";
                            }
                        }
                        catch (Exception e)
                        {
                        }
                        break;
                    case "EX":
                        emailAddress = safeRecipient.get_Fields(PR_SMTP_ADDRESS).ToString();
                        break;
                }
                return emailAddress;
            }
            catch (Exception err)
            {
                log.Debug("getRecipientEmailAddress", err);
                try
                {
                    return safeRecipient.Name;
                }
                catch (Exception e)
                {
                    //Nothing to do here
                }
                return "";
            }
        }

        /// <summary>
        /// Resolves first, then returns Address for "SMTP" and the SMTP address property for "EX";
        /// any other type gives "". If reading the type throws, the address is cut out of the
        /// display name instead.
        /// </summary>
        public static string getRecipientEmailAddress(Redemption.SafeRecipient safeRecipient)
        {
            try
            {
                int PR_ADDRTYPE = 0x3002001E;
                int PR_SMTP_ADDRESS = 0x39FE001E;
                string emailAddress = string.Empty;
                try
                {
                    safeRecipient.Resolve(false);
                }
                catch (Exception e) { }
                switch (safeRecipient.get_Fields(PR_ADDRTYPE).ToString())
                {
                    case "SMTP":
                        try
                        {
                            emailAddress = safeRecipient.Address;
                        }
                        catch (Exception e)
                        {
                        }
                        break;
                    case "EX":
                        emailAddress = safeRecipient.get_Fields(PR_SMTP_ADDRESS).ToString();
                        break;
                }
                return emailAddress;
            }
            catch (Exception err)
            {
                log.Debug("getRecipientEmailAddress", err);
                try
                {
                    int posBEmail = Math.Max(
                        Math.Max(
                            safeRecipient.Name.IndexOf('('),
                            safeRecipient.Name.IndexOf('<')
                        ),
                        safeRecipient.Name.IndexOf('[')
                        );
                    if (posBEmail != -1)
                        return safeRecipient.Name.Substring(posBEmail + 1, safeRecipient.Name.Length - posBEmail - 2);
                }
                catch (Exception e)
                {
                    //Nothing to do here
                }
                return "";
            }
        }

        /// <summary>
        /// Sender address type "" or "SMTP" reads the sender's Address through Redemption and falls
        /// back to Outlook's SenderEmailAddress if that throws; "EX" reads the SMTP address
        /// property of the sender entry; any other type gives "". Any other exception is logged and
        /// gives "".
        /// </summary>
        public static string getSenderEmail(Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            int PR_SMTP_ADDRESS = 0x39FE001E;
            int PR_SENDER_ADDRTYPE = 0x0C1E001E;
            string senderEmailAddress = "";
            Redemption.SafeMailItem omi = Redemption.RedemptionLoader.new_SafeMailItem();
            omi.Item = mailItem;

            try
            {
                switch (omi.get_Fields(PR_SENDER_ADDRTYPE).ToString())
                {
                    case "":
                    case "SMTP":
                        try
                        {
                            log.Debug("trying Sender.Address");
                            senderEmailAddress = omi.Sender.Address;
                        } catch(Exception e)
                        {
                            log.Debug("trying SenderEmailAddress");
                            senderEmailAddress = mailItem.SenderEmailAddress;
                        }
                        break;
                    case "EX":
                        log.Debug("Getting Exchange Address");
                        senderEmailAddress = omi.Sender.get_Fields(PR_SMTP_ADDRESS).ToString();
                        break;
                }
                log.Debug("getSenderEmail: " + senderEmailAddress);
                return senderEmailAddress;
            }
            catch (Exception err)
            {
                log.Error("getSenderEmail", err);
                return "";
            }
        }
        /// <summary>
        /// Same sender lookup for meeting items, through the Redemption meeting-item wrapper.
        /// </summary>
        public static string getSenderEmail(Microsoft.Office.Interop.Outlook.MeetingItem mailItem)
        {
            int PR_SMTP_ADDRESS = 0x39FE001E;
            int PR_SENDER_ADDRTYPE = 0x0C1E001E;
            string senderEmailAddress = "";
            Redemption.SafeMeetingItem omi = Redemption.RedemptionLoader.new_SafeMeetingItem();
            omi.Item = mailItem;

            try
            {
                switch (omi.get_Fields(PR_SENDER_ADDRTYPE).ToString())
                {
                    case "":
                    case "SMTP":
                        log.Debug("Debug: Getting SMTP address");
                        try
                        {
                            log.Debug("trying Sender.Address");
                            senderEmailAddress = omi.Sender.Address;
                        }
                        catch (Exception e)
                        {
                            log.Debug("trying SenderEmailAddress");
                            senderEmailAddress = mailItem.SenderEmailAddress;
                        }
                        break;
                    case "EX":
                        log.Debug("Getting Exchange Address");
                        senderEmailAddress = omi.Sender.get_Fields(PR_SMTP_ADDRESS).ToString();
                        break;
                }
                log.Debug("getSenderEmail: " + senderEmailAddress);
                return senderEmailAddress;
            }
            catch (Exception err)
            {
                log.Error("getSenderEmail", err);
                return "";
            }
        }
        /// <summary>
        /// Saves the attachment to a path from Util.GetTmpPath and opens it with the program
        /// Windows associates with its file type; any failure is shown to the user with its message
        /// and stack trace, then logged.
        /// </summary>
        public static void openAttachment(Microsoft.Office.Interop.Outlook.Attachment att)
        {
            try
            {
                string tmpPath = Util.GetTmpPath(att.FileName, false);
                att.SaveAsFile(tmpPath);
                System.Diagnostics.Process.Start(tmpPath);
            }
            catch( Exception e )
            {
                System.Windows.Forms.MessageBox.Show(e.Message + "\n" + e.StackTrace);
                log.Debug("Exception:", e);
            }
        }
    }
}
