/*
 * Stores and reads named string properties on Outlook mail items, either as Outlook user
 * properties on the item itself or, when the winmailProtection option is on, in a local SQLite
 * table of (identifier, name, value) rows. External writes go under several identifiers at once:
 * the EntryID when present, the CreationTime text and a hash of the mail's content. External reads
 * try those identifiers in turn, so a later read can still match a row written before the item had
 * an EntryID. SetMailItemsItem ties these together by writing a fixed set of linkage properties
 * and optionally merging archiving categories into the item.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using Redemption;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using System.Security.Cryptography;
using VALRABEX.Common.Locale;
using System.Data;
using System.Data.SQLite;
using System.Windows;

namespace VALRABEX.B.Office
{
    /// <summary>
    /// All members are static, and the public constructor holds no state.
    /// </summary>
    public class MailItemUtils
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public MailItemUtils()
        {
        }

        /// <summary>
        /// Opens a new connection on every call to OutlookItems.db in a folder under the user's
        /// roaming application data directory. It creates the folder and, on first use, the
        /// outlook_items table. The caller owns the returned connection and must close it.
        /// </summary>
        private static SQLiteConnection GetConn()
        {
            string dbFile = "OutlookItems.db";
            string fld = Path.Combine (Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData), 
                ml.ml_string("AddinSettingsFolderName", "LorroRia"));
            dbFile = Path.Combine (fld, dbFile);
            if (!File.Exists(fld)) {
                Directory.CreateDirectory(fld);
            }
            // Checked before Open, because opening creates the file; both the New= setting and the
            // create-table step depend on this flag.
            bool new_db = !File.Exists (dbFile);
            SQLiteConnection m_dbConn = new SQLiteConnection ();
            m_dbConn.ConnectionString = "Data Source=" + dbFile + ";New=" + new_db + 
                ";Compress=False;Synchronous=On;UTF8Encoding=True;Version=3";
            m_dbConn.Open ();
            if (new_db) {
                SQLiteCommand cmd = m_dbConn.CreateCommand ();
                // The columns are text with no key or unique constraint, so there is one row per
                // (email_id, propname) pair only because SetPropertyExt deletes before it inserts.
                cmd.CommandText = "create table outlook_items (email_id text, propname text, propvalue text)";
                int rowCnt = cmd.ExecuteNonQuery ();
                log.Debug ("New DB Created:" + rowCnt);
            } else {
                log.Debug ("Existing DB found");
            }
            return m_dbConn;
        }

        /// <summary>
        /// Replaces the value by deleting every row for this identifier and name and then inserting
        /// one new row. The two statements run as separate commands with no transaction around
        /// them.
        /// </summary>
        private static void SetPropertyExt(string eid, string name, string val)
        {
            SQLiteConnection dbConn = GetConn ();

            int rowCnt;
            SQLiteCommand cmd = dbConn.CreateCommand ();
            // Each command has its own parameter set, which is why the same parameters are added
            // again for the insert.
            cmd.CommandText = "delete from outlook_items where email_id=@eid and propname=@name";
            cmd.Parameters.AddWithValue ("@eid", eid);
            cmd.Parameters.AddWithValue ("@name", name);
            rowCnt = cmd.ExecuteNonQuery ();
            log.Debug ("Old value removed:" + rowCnt);

            cmd = dbConn.CreateCommand ();
            cmd.CommandText = "insert into outlook_items (email_id, propname, propvalue) values (@eid, @name, @val);";
            cmd.Parameters.AddWithValue ("@eid", eid);
            cmd.Parameters.AddWithValue ("@name", name);
            cmd.Parameters.AddWithValue ("@val", val);
            log.Debug ("Query:" + cmd.CommandText);
            rowCnt = cmd.ExecuteNonQuery ();
            log.Debug ("Result:" + rowCnt);
            dbConn.Close ();
        }

        /// <summary>
        /// Calculates a globally generated hashID for the email.
        /// It uses from, to, cc, bcc first (without names).
        /// Then puts subject and body. Then if newEmailHashAlgorithm parameter is set 
        /// to true, appends DateTimeReceived and DateTimeSent properties also.
        /// Effectively creating a hashID that points to this email no matter which account
        /// it is in.
        /// </summary>
        /// <returns>hashID of the email or empty string</returns>
        /// <param name="tc">Tool context.</param>
        /// <param name="OutItem">Out item.</param>
        private static string GetEmailHashID(ToolContext tc, MailItem OutItem)
        {
            string uniqueIDsrc = "";
            try {
                // Addresses are concatenated in the order returned, so the hash depends on that
                // order; for example, addresses a and b give "Addr:aAddr:b" before the subject and
                // body are added.
                string[] emails = OfficeSupport.getSenderAndRecipientsEmailAddresses(OutItem);
                foreach (string e in emails) {
                    uniqueIDsrc += "Addr:" + e;
                }

                SafeMailItem itemS = RedemptionLoader.new_SafeMailItem();
                itemS.Item = OutItem;

                uniqueIDsrc += "Subject:" + OutItem.Subject + " Body:" + OutItem.Body;

                // Only the year, month and day are appended, so the time of day does not affect
                // the hash. Turning this option on or off changes every hash, so rows stored under
                // the other setting no longer match by hash. A failure while reading the dates
                // leaves the date part out and does not abort the hash.
                if (tc.AnyOptionB ("newEmailHashAlgorithm")) {
                    string extPost;
                    try {
						extPost = "REC:" + OutItem.ReceivedTime.Year + "::" + OutItem.ReceivedTime.Month + "::" + OutItem.ReceivedTime.Day;
						extPost += "SENT:" + OutItem.SentOn.Year + "::" + OutItem.SentOn.Month + "::" + OutItem.SentOn.Day;
						log.Debug ("Using new hash algorithm. Appending new date&time: " + extPost);
						uniqueIDsrc += extPost;
					} catch (System.Exception e) {
						log.Debug ("Error expanding the mail hash: ", e);
					}
				}

                // An empty hash result or any exception yields "", which callers treat as no hash.
                string rv = Util.MD5_ComputeHexaHash(uniqueIDsrc);
                if ((rv??"").Length > 0) {
                    return rv;
                }
            } catch (System.Exception e) {
                log.Debug ("Problem producing email hash:", e);
            }
            return "";
        }


        /// <summary>
        /// Writes the value under each identifier the item may later be looked up by: the EntryID
        /// if it is non-empty, the CreationTime text, and the content hash when one can be
        /// computed. These keys match the lookup order in GetPropertyExt.
        /// </summary>
        public static void SetPropertyExt (ToolContext tc, MailItem OutItem, string name, string val)
        {
            string entryID = OutItem.EntryID;
            if ((entryID??"").Length > 0) { 
                SetPropertyExt (entryID, name, val);
            }
            log.Debug ("New entry. No EntryID found");
            // CreationTime.ToString() uses the current culture's format, so this key matches only
            // reads made under the same culture settings.
            entryID = OutItem.CreationTime.ToString ();
            log.Debug ("Using CreationTime instead:" + entryID);
            SetPropertyExt (entryID, name, val);

            string mailHash = GetEmailHashID (tc, OutItem);
            if (mailHash.Length > 0) {
                log.Debug ("Using Mail Hash: " + mailHash);
                SetPropertyExt (mailHash, name, val);
            }
        }

		/// <summary>
		/// LOCAL-ONLY implementation. 
		/// </summary>
		/// <returns>The property ext.</returns>
		/// <param name="OutItem">Out item.</param>
		/// <param name="name">Name.</param>
		public static string GetPropertyExt (ToolContext tc, MailItem OutItem, string name)
		{
            // Looks up the value by EntryID, or by CreationTime text when the item has no EntryID.
            // It then tries CreationTime text and finally the content hash, unless
            // skipEmailHashSearch is set. The first row found wins, and no match returns "" rather
            // than null.
            log.Debug ("GetPropertyExt:" + name + " EntryID:" + OutItem.EntryID);
			string entryID = OutItem.EntryID;
			if ((entryID == null) || (entryID.Length == 0)) {
				log.Debug ("New entry. No EntryID found");
				entryID = OutItem.CreationTime.ToString ();
				log.Debug ("Using CreationTime instead:" + entryID);
			} // every email has a CreationTime
			string val = null;

			SQLiteConnection dbConn = GetConn ();
			SQLiteCommand cmd = dbConn.CreateCommand ();
			cmd.CommandText = "select propvalue from outlook_items where email_id=@eid and propname=@name";
			cmd.Parameters.AddWithValue ("@eid", entryID);
			cmd.Parameters.AddWithValue ("@name", name);
			// Only the first matching row is read.
			SQLiteDataReader sqlReader = cmd.ExecuteReader ();
			if (sqlReader.Read ()) {
				val = sqlReader.GetString (0);
				log.Debug ("Value found:" + val);
			} else {
                // The first reader is closed before the same command runs again with new
                // parameters.
                sqlReader.Close ();
                log.Debug ("Nothing found. Try to search by CreationTime:" + OutItem.CreationTime.ToString());
                // some fallback methods. 
                // #1 - CreationTime
                if (OutItem.EntryID!=null) {
                    cmd.Parameters.Clear ();
                    cmd.Parameters.AddWithValue ("@eid", OutItem.CreationTime.ToString ());
                    cmd.Parameters.AddWithValue ("@name", name);
                    sqlReader = cmd.ExecuteReader ();
                
                    if (sqlReader.Read ()) {
                        log.Debug ("CreationTime search successfull:" + val);
                        val = sqlReader.GetString (0);
                    } else if (!tc.AddInOptions.B ("skipEmailHashSearch")) {
                        // #2 mail hash (the most expensive method so we do it as last resort)
                        sqlReader.Close ();
                        // The hash search is kept last because computing the hash reads the
                        // addresses, subject and body of the mail.
                        string mailHash = GetEmailHashID (tc, OutItem);
                        log.Debug ("Search using HashID:" + mailHash);
                        cmd.Parameters.Clear ();
                        cmd.Parameters.AddWithValue ("@eid", mailHash);
                        cmd.Parameters.AddWithValue ("@name", name);
                        sqlReader = cmd.ExecuteReader ();
                        if (sqlReader.Read ()) {
                            val = sqlReader.GetString (0);
                        }
                    }
                }
			}
			sqlReader.Close ();
			dbConn.Close ();
			// Callers always receive a string, so an empty value and a missing row look the same.
			if (val == null) { val = ""; }
			return val;
		}

        /// <summary>
        /// With winmailProtection on, the value goes only to the SQLite store and the item is left
        /// untouched. Otherwise it is written as a text user property on the item, updating an
        /// existing property of the same name or adding a new one.
        /// </summary>
        public static void SetProperty (ToolContext tc, MailItem OutItem, string name, string val)
        {
            log.Debug ("SetProperty: name:" + name + " val:" + val + " EntryID:" + OutItem.EntryID);
            
            if (tc.AddInOptions.B("winmailProtection")) {
                SetPropertyExt (tc, OutItem, name, val);
                return;
            }
            
            UserProperty oProp = null;
            object oMissing = System.Reflection.Missing.Value;
            String origMClass = OutItem.MessageClass; // evil workaround as with Exchange accounts the prop storage breaks
            // Missing.Value fills the optional COM arguments.
            oProp = OutItem.UserProperties.Find (name, oMissing);
            if (oProp != null) {
                oProp.Value = val;
            } else {
                // The item is not saved here; in SetMailItemsItem only the category path calls
                // Save.
                oProp = OutItem.UserProperties.Add (name, OlUserPropertyType.olText, oMissing, oMissing);
                oProp.Value = val;
            }
            OutItem.MessageClass = origMClass;
        }

        /// <summary>
        /// With winmailProtection on, the SQLite store is tried first and a non-empty value is
        /// returned at once. An empty result falls back to the item's user property, so values
        /// stored on the item before the option was turned on are still found. A property missing
        /// everywhere yields "".
        /// </summary>
        public static string GetProperty (ToolContext tc, MailItem OutItem, string name)
        {
            string val = "";

            // if user preference is to use external storage for winmail.dat
            // do first try with external storage and exit the func if successfull.
            if (tc.AddInOptions.B("winmailProtection")) {
                val = GetPropertyExt (tc, OutItem, name);
                if ((val != null) && (val.Length > 0)) {
                    return val;
                }
                // if not, fallback to a "NORMAL" method
            }

            UserProperty oProp = null;
            object oMissing = System.Reflection.Missing.Value;
            oProp = OutItem.UserProperties.Find (name, oMissing);
            if (oProp != null) {
                val = oProp.Value.ToString ();
            }

            log.Debug ("GetProperty: name:" + name + " val:" + val);
			return val;
        }

        /// <summary>
        /// Merges categories from a comma- or semicolon-separated list into the item's Categories
        /// property through late-bound reflection, so it accepts any object with a Categories
        /// property and a Save method. The item is saved afterwards.
        /// </summary>
        public static void EnsureItemCategories (object mailItem, string categories)
        {
            string[] newCats = categories.Split (new char[] {',',';'});

            string listSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            string currentCategoriesString = mailItem.GetType ().InvokeMember ("Categories",
                System.Reflection.BindingFlags.GetProperty,
                null, mailItem, null) + "";

            // Existing categories are split on ';', ',' and the current culture's list separator.
            string[] currentCats = currentCategoriesString.Split ((";," + listSeparator).ToCharArray ());

            // Keying by the trimmed name drops duplicates: existing "A, B" plus new "B;C" gives
            // the keys A, B and C. Hashtable key order is unspecified, so the rebuilt list may not
            // keep the original order.
            System.Collections.Hashtable categorySet = new System.Collections.Hashtable ();
            foreach (string currentCategory in currentCats) {
                categorySet[currentCategory.Trim ()] = currentCategory.Trim ();
            }
            foreach (string newCat in newCats) {
                categorySet[newCat.Trim ()] = newCat.Trim ();
            }

            // create the new categories string
            string newCategories = "";
            string prefix = "";
            foreach (string newCat in categorySet.Keys) {
                // Empty names, from blank input or trailing separators, are skipped, and the
                // remaining names are joined with the culture's list separator.
                if (newCat.Length > 0) {
                    newCategories = newCategories + prefix + newCat;
                    prefix = listSeparator;
                }
            }
            
            // store the new category list string and save the message
            object[] setMemberArguments = { newCategories };
            mailItem.GetType ().InvokeMember ("Categories",
                System.Reflection.BindingFlags.SetProperty, null, mailItem, setMemberArguments);
            // Save persists the new category list together with any other unsaved changes on the
            // same item.
            object saveResult = mailItem.GetType ().InvokeMember ("Save", 
                System.Reflection.BindingFlags.InvokeMethod, null, mailItem, null);
            
            log.Debug("Setting item category:"+newCategories+" result: "+saveResult);
        }

        /// <summary>
        /// Joins the id, itemType and name of each CrmItemInfo with ';' into parallel strings, so
        /// position k in each string refers to the same entry. For example, two entries give
        /// "id1;id2", "type1;type2" and "name1;name2". An empty pinf writes empty strings.
        /// </summary>
        public static void SetMailItemsItem (ToolContext tc, MailItem mail, CrmItemInfo[] pinf, string contact_id, string ignoreAttachments)
        {
            // set user properies for mail
            String strSugarId = "", strSugarItem = "", strType = "", div = "";
            for (int i = 0; i < pinf.Length; i++) {
                strSugarId += div + pinf [i].id;
                strType += div + pinf [i].itemType;
                strSugarItem += div + pinf [i].name;
                div = ";";
            }
            
            SetProperty (tc, mail, "SugarId", strSugarId);
            SetProperty (tc, mail, "SugarItem", strSugarItem);
            SetProperty (tc, mail, "SugarType", strType);
            SetProperty (tc, mail, "SugarContact", contact_id);
            SetProperty (tc, mail, "SugarIgnoreAttachments", ignoreAttachments);
            
            // Categories are merged only when assignArchivingCategories is non-empty, and only
            // that path saves the item.
            String assignCats = tc.AnyOptionS ("assignArchivingCategories");
            if (!String.IsNullOrEmpty (assignCats)) {
                EnsureItemCategories (mail, assignCats);
            }
        }
        /// <summary>
        /// Applies the same linkage to every item in mails, with one SetMailItemsItem call each.
        /// </summary>
        public static void SetMailItemsItem (ToolContext tc, MailItem[] mails, CrmItemInfo[] pinf, string contact_id, string ignoreAttachments)
        {
            for (int i = 0; i < mails.Length; i++) {
                MailItem mail = mails[i];
                SetMailItemsItem(tc, mail, pinf, contact_id, ignoreAttachments);
            }
        }
    }   
}
