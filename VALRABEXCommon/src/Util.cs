using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Forms;
using VALRABEX.Common.Model;

namespace VALRABEX.Common
{
    public class Util
    {
        /// <summary>
        /// Asks where to save a copy of the file and copies it there; returns the chosen path, or
        /// null when cancelled.
        /// </summary>
        public static string SaveFileDlg(string title, string srcPath)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = title;
                dlg.FileName = Path.GetFileName(srcPath);
                if (dlg.ShowDialog() != DialogResult.OK)
                    return null;
                File.Copy(srcPath, dlg.FileName, true);
                return dlg.FileName;
            }
        }

        /// <summary>
        /// The user's Send To folder. Where the system names none (Mono), the place Windows keeps
        /// it, Microsoft\Windows\SendTo in the application data folder, made when missing.
        /// </summary>
        public static string SendToFolder
        {
            get
            {
                string p = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
                return p != "" ? p : Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "SendTo")).FullName;
            }
        }

        public static string HtmlDecode(string s)
        {
            return HttpUtility.HtmlDecode(s);
        }

        /// <summary>
        /// A path for the file in the temporary folder; with unique set, in a new folder of its
        /// own, so that files of the same name do not meet.
        /// </summary>
        public static string GetTmpPath(string fileName, bool unique)
        {
            string dir = Path.GetTempPath();
            if (unique)
                dir = Directory.CreateDirectory(Path.Combine(dir, Guid.NewGuid().ToString("N"))).FullName;
            return Path.Combine(dir, Path.GetFileName(fileName));
        }

        /// <summary>
        /// MD5 of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string MD5_ComputeHexaHash(string text)
        {
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// The item's display fields as an HTML table of numColumns label/value pairs a row. A
        /// non-empty editCaption adds a first row linking to the record in the CRM; with
        /// showCategories a heading row starts each field category; skipEmpty leaves out fields
        /// without a value.
        /// </summary>
        public static string ToHTMLTable(CrmItem item, string editCaption, int numColumns, bool showCategories, bool skipEmpty)
        {
            numColumns = Math.Max(1, numColumns);
            StringBuilder sb = new StringBuilder("<table>");
            if (!String.IsNullOrEmpty(editCaption))
                sb.Append("<tr><td colspan=\"" + 2 * numColumns + "\"><a href=\"" + HttpUtility.HtmlAttributeEncode(item.ToolContext.Url.TrimEnd('/') +
                    "/index.php?module=" + item.module.name + "&action=EditView&record=" + item.id) + "\">" + HttpUtility.HtmlEncode(editCaption) + "</a></td></tr>");
            string category = null;
            int col = 0;
            foreach (CrmDisplayField f in item.module.displayFields)
            {
                string value = String.Concat(item[f.name]);
                if (skipEmpty && value.Length == 0)
                    continue;
                if (showCategories && (f.category ?? "") != (category ?? ""))
                {
                    if (col > 0)
                        sb.Append("</tr>");
                    col = 0;
                    category = f.category;
                    sb.Append("<tr><th colspan=\"" + 2 * numColumns + "\">" + HttpUtility.HtmlEncode(category) + "</th></tr>");
                }
                if (col == 0)
                    sb.Append("<tr>");
                sb.Append("<td>" + HttpUtility.HtmlEncode(f.label) + "</td><td>" + HttpUtility.HtmlEncode(value) + "</td>");
                if (++col == numColumns)
                {
                    sb.Append("</tr>");
                    col = 0;
                }
            }
            if (col > 0)
                sb.Append("</tr>");
            return sb.Append("</table>").ToString();
        }

        /// <summary>
        /// The text cut to maxLen characters; without allowNewlines, line breaks become spaces.
        /// </summary>
        public static string LimitString(string val, int maxLen, bool allowNewlines)
        {
            if (val == null)
                return null;
            if (!allowNewlines)
                val = val.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
            return val.Length > maxLen ? val.Substring(0, maxLen) : val;
        }
    }
}
