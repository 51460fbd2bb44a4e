using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace VALRABEX.Common.License
{
    /// <summary>
    /// Reads the licences of every location; the last one created is the shared instance.
    /// </summary>
    public class GMLicenseManager
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(typeof(GMLicenseManager));

        public static GMLicenseManager SharedInstance { get; private set; }

        /// <summary>A licence counts only when its product ends with this suffix.</summary>
        public string ProdSuffix { get; private set; }
        List<LicenseLocation> locations = new List<LicenseLocation>();
        List<LicenseFile> licenses = new List<LicenseFile>();

        public GMLicenseManager(string prodSuffix)
        {
            ProdSuffix = prodSuffix ?? "";
            SharedInstance = this;
        }

        public void AddLocation(LicenseLocation ll)
        {
            locations.Add(ll);
        }

        /// <summary>
        /// Reads every location, higher priority first; a location without a licence (missing
        /// file, 404, unreachable server) adds none. A file that cannot be read is reported when
        /// showErrors is set, else only logged.
        /// </summary>
        public void LoadLicenses(bool showErrors)
        {
            List<LicenseFile> found = new List<LicenseFile>();
            foreach (LicenseLocation ll in locations.OrderBy(l => l.LocationPriority))
            {
                string xml = Read(ll);
                if (xml == null)
                    continue;
                try
                {
                    LicenseFile lf = LicenseFile.Parse(xml);
                    if (lf.LicenseScope >= ll.AllowedScope && lf.Product.EndsWith(ProdSuffix))
                        found.Add(lf);
                }
                catch (Exception ex)
                {
                    log.Warn("Bad license file at " + (ll.Uri != null ? ll.Uri.ToString() : ll.LocalPath), ex);
                    if (showErrors)
                        MessageBox.Show("Bad license file: " + ex.Message);
                }
            }
            licenses = found;
        }

        static string Read(LicenseLocation ll)
        {
            try
            {
                if (ll.LocationType == LicenseLocation.LLType.local)
                    return File.Exists(ll.LocalPath) ? File.ReadAllText(ll.LocalPath) : null;
                WebRequest req = WebRequest.Create(ll.Uri);
                req.Timeout = 10000;
                using (WebResponse resp = req.GetResponse())
                using (StreamReader r = new StreamReader(resp.GetResponseStream()))
                    return r.ReadToEnd();
            }
            catch (Exception ex)
            {
                log.Debug("No license at " + (ll.Uri != null ? ll.Uri.ToString() : ll.LocalPath) + ": " + ex.Message);
                return null;
            }
        }

        List<LicenseFile> Valid(string server, string user)
        {
            return licenses.Where(l => l.IsValidFor(server, user)).ToList();
        }

        public static bool IsFeatureMissing(ToolContext tc, ProductFeature feature)
        {
            return SharedInstance == null
                || !SharedInstance.Valid(tc == null ? null : tc.Url, tc == null ? null : tc.Login).Any(l => l.Features.Contains(feature));
        }

        /// <summary>
        /// Days left of the longest valid licence for either server/user pair (int.MaxValue for
        /// one without expiry); -1 when there is none, so only the free features are there.
        /// </summary>
        public static int GetDaysToExpire(string server, string user, string server2, string user2)
        {
            if (SharedInstance == null)
                return -1;
            List<LicenseFile> valid = SharedInstance.Valid(server, user).Concat(SharedInstance.Valid(server2, user2)).ToList();
            if (valid.Count == 0)
                return -1;
            return valid.Max(l => l.Expires == DateTime.MaxValue ? int.MaxValue : (int)(l.Expires - DateTime.Today).TotalDays);
        }
    }
}
