using System;

namespace VALRABEX.Common
{
    /// <summary>
    /// Holds what a tool works with: the CRM and mail wrappers, the add-in and the option sets.
    /// </summary>
    public abstract class ToolContext
    {
        public delegate void LicenseMissingEvent(ToolContext tc, string msg);

        /// <summary>
        /// Raised when a licensed feature is used without a licence.
        /// </summary>
        public static event LicenseMissingEvent OnLicenseMissing;

        public static void LicenseMissing(ToolContext tc, string msg)
        {
            if (OnLicenseMissing != null)
                OnLicenseMissing(tc, msg);
        }

        public CrmWrapper CrmWrapper { get; set; }
        public BackendWrapper MailWrapper { get; set; }
        public AddInWrapper AddInWrapper { get; set; }
        public Options CrmOptions { get; set; }
        /// <summary>
        /// Setting it applies its culture (ResMgr.SetCulture).
        /// </summary>
        public Options AddInOptions
        {
            get { return addInOptions; }
            set { addInOptions = value; ResMgr.CultureOptions = value; ResMgr.SetCulture(); }
        }
        Options addInOptions;
        public Options MailOptions { get; set; }
        /// <summary>
        /// A type of the assembly that holds the tool's resources.
        /// </summary>
        public Type ResourceWrapper { get; set; }

        public abstract bool InitConnections(bool silent);
        public abstract string Login { get; }
        public abstract string Url { get; }

        /// <summary>
        /// The first option set that has the option answers.
        /// </summary>
        Options Holder(string name)
        {
            foreach (Options o in new Options[] { CrmOptions, AddInOptions, MailOptions })
                if (o != null && o.ContainsKey(name))
                    return o;
            return null;
        }

        public bool AnyOptionB(string name)
        {
            Options o = Holder(name);
            return o != null && o.B(name);
        }

        public string AnyOptionS(string name)
        {
            Options o = Holder(name);
            return o == null ? null : o.S(name);
        }
    }
}
