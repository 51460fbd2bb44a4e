/*
 * Builds and wires the add-in's runtime objects for a Sugar back end with an Office mail side,
 * then registers where license files are found. Init must run first. It loads the settings into
 * both option slots and links the Sugar wrapper and its SOAP implementation to each other. It also
 * attaches the add-in object to this context and publishes it through AddInUtils before common
 * initialization. InitConnections later reloads the Outlook and Sugar repository descriptions and
 * connects through the add-in object when the SOAP implementation reports no connection.
 */
using System;
using System.Windows.Forms;

using System.Reflection;

using VALRABEX.Common;
using Locale = VALRABEX.Common.Locale;

using VALRABEX.Common.Model;
using VALRABEX.Common.Security;
using VALRABEX.Common.License;

using VALRABEX.B.Sugar;
using VALRABEX.B.Sugar.Soap;
using VALRABEX.B.Office;

namespace VALRABEX.AddIn.Sugar.Office
{
    public class SugarOfficeContext: ToolContext
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public object OfficeInstance { get; set; }

        /// <summary>
        /// Null when CrmWrapper is not a SugarWrapper, because of the as cast; Init always stores
        /// one.
        /// </summary>
        public SugarWrapper SugarWrapper { get { return CrmWrapper as SugarWrapper; } }

        public static void Test()
        {
            log.Debug("CTX");
        }

        public SugarOfficeContext()
        {
            log.Debug("Creating new SugarOfficeContext");
        }
        /// <summary>
        /// The order matters: settings are loaded before the wrapper is initialized with this
        /// context, AddInUtils.AddInImpl is set before InitAddInCommon runs, and license setup
        /// comes last because it reads CrmOptions.
        /// </summary>
        public void Init()
        {
            SugarSettings ss = new SugarSettings();
            ss.Load();
            AddInOptions = CrmOptions = ss;

            SugarWrapper sw = new SugarWrapper();
            sw.Init(this);

            CrmWrapper = sw;
            SugarWrapperImplSoap swi = new SugarWrapperImplSoap();
            
            // The wrapper and its SOAP implementation reference each other; InitConnections later
            // reaches the implementation through SugarWrapper.Impl.
            swi.SugarWrapper = sw;
            sw.Impl = swi;
            MailWrapper = new OfficeWrapper();

            SugarOfficeAddIn sai = new SugarOfficeAddIn();
            sai.OfficeWrapper = MailWrapper as OfficeWrapper;

            sai.ToolContext = this;
            AddInWrapper = sai;

            AddInUtils.AddInImpl = AddInWrapper as SugarOfficeAddIn;

            ResourceWrapper = typeof(SugarOfficeContext);

            AddInUtils.InitAddInCommon();

            // Set again after InitAddInCommon so the add-in object points at this context once
            // common initialization has run.
            AddInUtils.AddInImpl.ToolContext = this;
            
            InitiLicense();

        }
        /// <summary>
        /// Registers one local license file path and two remote copies under the configured server
        /// address, in the base folder and in its custom subfolder, all at high priority and open
        /// to anyone.
        /// </summary>
        public void InitiLicense()
        {
            string licenseFileName = Locale.ml.ml_string("LicenseFileName", "LorroRiaLicense.xml");
            string licenseFilePath = ResMgr.ResolvePath(licenseFileName);

            string prodSuffix = "";

            GMLicenseManager lm = new GMLicenseManager(prodSuffix);

            LicenseLocation ll = null;

            ll = new LicenseLocation();
            ll.AllowedScope = LicenseFile.Scope.anyone;
            ll.LocalPath = licenseFilePath;
            ll.LocationPriority = LicenseLocation.LLPriority.high;
            ll.LocationType = LicenseLocation.LLType.local;
            lm.AddLocation(ll);
            try
            {
                SugarSettings ss = CrmOptions as SugarSettings;
                string sugarLicenseUri = "";
                // Trailing spaces and slashes are trimmed from the address so exactly one slash
                // separates it from the file name; an address ending in "/ " gives the same URI as
                // one without.
                sugarLicenseUri = ss.GetAddress().TrimEnd(new char[]{' ','/'}) + "/" + licenseFileName;
                ll = new LicenseLocation();
                ll.AllowedScope = LicenseFile.Scope.anyone;
                ll.Uri = new Uri(sugarLicenseUri);
                ll.LocationPriority = LicenseLocation.LLPriority.high;
                ll.LocationType = LicenseLocation.LLType.remote;
                lm.AddLocation(ll);
                sugarLicenseUri = ss.GetAddress().TrimEnd(new char[] { ' ', '/' }) + "/custom/" + licenseFileName;
                ll = new LicenseLocation();
                ll.AllowedScope = LicenseFile.Scope.anyone;
                ll.Uri = new Uri(sugarLicenseUri);
                ll.LocationPriority = LicenseLocation.LLPriority.high;
                ll.LocationType = LicenseLocation.LLType.remote;
                lm.AddLocation(ll);
                GMLicenseManager.SharedInstance.LoadLicenses(false);
            }
            catch (Exception)
            {
                //Sugar is not loaded yet - licenses are reloaded upon connect to it
            }
        }

        /// <summary>
        /// Repository descriptions are reloaded on every call, even when already connected; when
        /// not connected, the result is the connection state after the connect attempt, with silent
        /// passed through.
        /// </summary>
        public override bool InitConnections (bool silent)
        {
            SugarWrapperImplSoap sw = SugarWrapper.Impl as SugarWrapperImplSoap;
            RepositoryInfo.knownRepositories["Outlook"] = RepositoryInfo.Load(this, "Outlook");
            RepositoryInfo.knownRepositories["Sugar"] = RepositoryInfo.Load(this, "Sugar");
            if (!sw.IsConnected())
            {
                log.Debug("Initializing connections");
                (AddInWrapper as SugarOfficeAddIn).Connect(null, silent);
                return sw.IsConnected();
            }
            else
            {
                log.Debug("Connections already initialized");
                return true;
            }
        }
        #region trial license step 1 related
        /// <summary>
        /// Login and Url read the user name and address straight from the loaded settings.
        /// </summary>
        public override string Login
        {
            get
            {
                return (this.CrmOptions as SugarSettings).name;
            }
        }
        public override string Url
        {
            get
            {
                return (this.CrmOptions as SugarSettings).address;
            }
        }
        #endregion
    }
}
