/*
 * Archives the files named on the command line. It sets the culture, initializes the office
 * context and wraps each argument in a FileInfo; with no arguments it shows a features dialog
 * instead. Otherwise it connects, checks the ArchiveFile license, and passes every file to
 * ArchiveDocument.DoArchive with moving enabled.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.License;
using VALRABEX.AddIn;
using static VALRABEX.AddIn.AddInUtils;
using VALRABEX.AddIn.Sugar.Office;
using log4net;


namespace SugarArchiveFile
{
    public class SugarArchiveFile
    {
        private static readonly ILog log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        public static ToolContext ToolContext { get { return AddInImpl.ToolContext; } }

        /// <summary>
        /// Windows Forms dialogs need a single-threaded apartment, which this attribute gives the
        /// main thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            log.Debug("SugarArchiveFile launched");
            ResMgr.SetCulture();

            SugarOfficeContext so = new SugarOfficeContext();
            so.Init();

            foreach (string str in args)
            {
                log.Debug("Arg:" + str);
            }

            bool moveFile = true;
            FileInfo[] fi = new FileInfo[args.Length];
            for (int i = 0; i < fi.Length; i++)
            {
                fi[i] = new FileInfo(args[i]);
            }

            if (fi.Length == 0)
            {
                log.Debug("SugarArchiveFile: no arguments supplied");
                SugarArchiveFileFeatures sff = new SugarArchiveFileFeatures();
                sff.ShowDialog();
                return;
            }

            log.Debug("Connecting...");
            // If Connect returns false, Main ends without archiving anything.
            if (AddInImpl.Connect(null, false))
            {
                // A true result ends the run before DoArchive is called.
                if (LicenseFile.WarnIfMissing(ToolContext, ProductFeature.ArchiveFile))
                {
                    return;
                }
                log.Debug("Archiving...");
                ArchiveDocument.DoArchive(fi, null, null, null, true, moveFile);
            }
        }
    }
}
