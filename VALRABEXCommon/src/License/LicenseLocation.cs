using System;

namespace VALRABEX.Common.License
{
    /// <summary>
    /// A place a licence file is read from: a local file or a remote address.
    /// </summary>
    public class LicenseLocation
    {
        public enum LLPriority { high, normal, low }
        public enum LLType { local, remote }

        /// <summary>The narrowest scope a licence read from here may have (anyone accepts every scope).</summary>
        public LicenseFile.Scope AllowedScope { get; set; }
        public string LocalPath { get; set; }
        public Uri Uri { get; set; }
        public LLPriority LocationPriority { get; set; }
        public LLType LocationType { get; set; }
    }
}
