using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace VALRABEX.Common.License
{
    /// <summary>
    /// One licence: product, scope (server address and user), expiry date and features, signed by
    /// the maker. It counts only when its signature verifies, it is in scope and not expired.
    /// Form: &lt;License&gt;&lt;Product/&gt;&lt;Scope/&gt;&lt;Server/&gt;&lt;User/&gt;&lt;Expires&gt;yyyy-MM-dd&lt;/Expires&gt;
    /// &lt;Features&gt;&lt;Feature/&gt;...&lt;/Features&gt;&lt;Signature&gt;base64&lt;/Signature&gt;&lt;/License&gt;; the
    /// signature is RSA/SHA-256 over the UTF-8 outer XML of License without its Signature element.
    /// </summary>
    public class LicenseFile
    {
        public enum Scope { anyone, server, user }

        /// <summary>
        /// The maker's RSA public key (XML form). These sources do not hold it, so no licence verifies.
        /// </summary>
        const string PublicKeyXml = "";

        public string Product { get; private set; }
        public Scope LicenseScope { get; private set; }
        public string Server { get; private set; }
        public string User { get; private set; }
        /// <summary>DateTime.MaxValue for a licence without an expiry date.</summary>
        public DateTime Expires { get; private set; }
        public List<ProductFeature> Features { get; } = new List<ProductFeature>();
        public bool SignatureValid { get; private set; }

        public static LicenseFile Parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            LicenseFile lf = new LicenseFile();
            lf.Product = Text(root, "Product");
            lf.LicenseScope = (Scope)Enum.Parse(typeof(Scope), Text(root, "Scope") == "" ? "anyone" : Text(root, "Scope"));
            lf.Server = Text(root, "Server");
            lf.User = Text(root, "User");
            lf.Expires = Text(root, "Expires") == "" ? DateTime.MaxValue
                : DateTime.ParseExact(Text(root, "Expires"), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            foreach (XmlNode n in root.SelectNodes("Features/Feature"))
            {
                ProductFeature f;
                if (Enum.TryParse(n.InnerText.Trim(), out f))
                    lf.Features.Add(f);
            }
            XmlNode sig = root.SelectSingleNode("Signature");
            if (sig != null)
            {
                root.RemoveChild(sig);
                lf.SignatureValid = Verify(Encoding.UTF8.GetBytes(root.OuterXml), sig.InnerText.Trim());
            }
            return lf;
        }

        static string Text(XmlElement root, string name)
        {
            XmlNode n = root.SelectSingleNode(name);
            return n == null ? "" : n.InnerText.Trim();
        }

        static bool Verify(byte[] data, string signature)
        {
            if (string.IsNullOrEmpty(PublicKeyXml))
                return false;
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKeyXml);
                    return rsa.VerifyData(data, "SHA256", Convert.FromBase64String(signature));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        static string Norm(string s)
        {
            return (s ?? "").Trim(' ', '/').ToLowerInvariant();
        }

        public bool InScope(string server, string user)
        {
            if (LicenseScope == Scope.anyone)
                return true;
            if (Norm(Server) != Norm(server))
                return false;
            return LicenseScope == Scope.server || Norm(User) == Norm(user);
        }

        public bool IsValidFor(string server, string user)
        {
            return SignatureValid && DateTime.Today <= Expires && InScope(server, user);
        }

        public static bool WarnIfMissing(ToolContext tc, ProductFeature f)
        {
            return WarnIfMissing(tc, f, "This feature (" + f + ") needs a license. Request trial or permanent license to use it.");
        }

        /// <summary>
        /// When the feature is missing raises ToolContext.OnLicenseMissing with the message and
        /// returns true; otherwise returns false.
        /// </summary>
        public static bool WarnIfMissing(ToolContext tc, ProductFeature f, string message)
        {
            if (!GMLicenseManager.IsFeatureMissing(tc, f))
                return false;
            ToolContext.LicenseMissing(tc, message);
            return true;
        }
    }
}
