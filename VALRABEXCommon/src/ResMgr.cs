using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace VALRABEX.Common
{
    /// <summary>
    /// Finds the files that ship beside the assemblies, the culture and the add-in's image.
    /// </summary>
    public class ResMgr
    {
        /// <summary>
        /// The option set whose "culture" SetCulture applies; set when a tool context gets its
        /// add-in options.
        /// </summary>
        public static Options CultureOptions { get; set; }

        /// <summary>
        /// Applies the configured culture (a name such as "de-DE") to the current thread's UI and
        /// formats. Nothing changes while no culture is configured.
        /// </summary>
        public static void SetCulture()
        {
            string name = CultureOptions == null ? null : CultureOptions.S("culture");
            if (String.IsNullOrEmpty(name))
                return;
            CultureInfo ci = new CultureInfo(name);
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
        }

        /// <summary>
        /// The add-in's button image (images\AddIn.png).
        /// </summary>
        public static Image getImage()
        {
            return Image.FromFile(ResolvePath("images\\AddIn.png"));
        }

        /// <summary>
        /// The add-in's settings folder in the user's application data.
        /// </summary>
        public static string SettingsFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    Locale.ml.ml_string("AddinSettingsFolderName", "LorroRia"));
            }
        }

        /// <summary>
        /// The full path of a file of the tool: the user's copy in the settings folder of the
        /// application data when there is one, else the one beside the assemblies. A backslash
        /// in fileName separates folders.
        /// </summary>
        public static string ResolvePath(string fileName)
        {
            fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
            string user = Path.Combine(SettingsFolder, fileName);
            if (File.Exists(user))
                return user;
            return Path.Combine(Path.GetDirectoryName(typeof(ResMgr).Assembly.Location), fileName);
        }

        /// <summary>
        /// Opens a file of the tool (see ResolvePath), or else the resource of that name in the
        /// assembly of the context's ResourceWrapper.
        /// </summary>
        public static Stream OpenResourceStream(ToolContext tc, string fileName)
        {
            string path = ResolvePath(fileName);
            if (File.Exists(path) || tc == null || tc.ResourceWrapper == null)
                return File.OpenRead(path);
            Stream s = tc.ResourceWrapper.Assembly.GetManifestResourceStream(tc.ResourceWrapper.Namespace + "." + fileName.Replace('\\', '.'));
            if (s == null)
                throw new FileNotFoundException("Resource not found", path);
            return s;
        }

        /// <summary>
        /// Starts a program, or opens a document or URL (mailto: too) with its handler.
        /// </summary>
        public static void RunProcess(string command)
        {
            Process.Start(command);
        }
    }
}
