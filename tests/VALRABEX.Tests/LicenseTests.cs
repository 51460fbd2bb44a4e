/*
 * Checks the add-in's licence handling in two ways. One test writes or removes the licence file in
 * the settings folder before building a fresh context, so each context reads the licence state
 * just set. It asserts that features stay missing with no file, with an unsigned file and with a
 * badly signed one. The other test clicks the licence dialog's trial-request button in a live
 * Outlook session and reads the mail back from Sent Items.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VALRABEX.AddIn;
using VALRABEX.AddIn.Sugar.Office;
using VALRABEX.B.Sugar;
using VALRABEX.Common;
using VALRABEX.Common.License;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace VALRABEX.Tests
{
    public class LicenseTests
    {
        const string AllFeatures = "<Features><Feature>email_archiving</Feature><Feature>mailmerge</Feature><Feature>ArchiveFile</Feature></Features>";

        /// <summary>Places a licence file where the add-in looks for it and starts the context.</summary>
        static ToolContext WithLicenseFile(string xml)
        {
            string path = Path.Combine(ResMgr.SettingsFolder, "LorroRiaLicense.xml");
            Directory.CreateDirectory(ResMgr.SettingsFolder);
            // A null argument deletes the file. This is how both the first case and the finally
            // block return to the no-licence state.
            if (xml == null) File.Delete(path); else File.WriteAllText(path, xml);
            return TestUtil.NewContext();
        }

        [Fact]
        public void FeaturesAreMissingWithoutALicenseAndWithAnUnsignedOrBadlySignedOne()
        {
            try
            {
                Assert.True(GMLicenseManager.IsFeatureMissing(WithLicenseFile(null), ProductFeature.ArchiveFile));
                Assert.True(GMLicenseManager.IsFeatureMissing(WithLicenseFile("<License><Product>AddIn</Product>" + AllFeatures + "</License>"), ProductFeature.ArchiveFile));
                // Every feature is listed and a signature element is present, yet mailmerge is
                // still reported missing. The days-to-expire figure for this context's server and
                // login is also negative.
                ToolContext tc = WithLicenseFile("<License><Product>AddIn</Product>" + AllFeatures + "<Signature>c2lnbmVk</Signature></License>");
                Assert.True(GMLicenseManager.IsFeatureMissing(tc, ProductFeature.mailmerge));
                Assert.True(GMLicenseManager.GetDaysToExpire(tc.Url, tc.Login, tc.Url, tc.Login) < 0);
            }
            finally
            {
                // Removing the file again keeps the written licences from affecting later tests
                // that build contexts.
                WithLicenseFile(null);
            }
        }

        [Fact]
        public void RequestTrialSendsTheRequestMailThroughOutlook()
        {
            ToolContext tc = TestUtil.NewContext();
            Outlook.Application app = new Outlook.Application();
            Outlook.Items sent = app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail).Items;
            // The Sent Items count is taken first, so the check below can expect exactly one new
            // mail rather than a fixed total.
            int before = sent.Count;
            // The dialog reaches Outlook through this static field. The finally block clears it so
            // later code does not keep this application.
            SugarOfficeAddIn.g_currentOutlookApp = app;
            try
            {
                LicenseInfo dlg = new LicenseInfo(tc, "http://crm.example/", "jane");
                dlg.Show();
                // The click opens a modal window, which Answering closes from its timer so that
                // the click can return.
                TestUtil.Answering(() => TestUtil.Click(dlg, "buttonRequestTrial"), f => f.Close());
                dlg.Close();
            }
            finally
            {
                SugarOfficeAddIn.g_currentOutlookApp = null;
            }
            Assert.Equal(before + 1, sent.Count);
            // Outlook collections are 1-based, so index Count is the last item, which is taken as
            // the request mail.
            Outlook.MailItem mail = (Outlook.MailItem)sent[sent.Count];
            Assert.Equal("support@vendor.example", mail.Recipients[1].Address);
            Assert.Equal("Request Trial License", mail.Subject);
            // The body gives server and user on separate lines joined by a bare newline.
            Assert.Contains("Server:http://crm.example/\nUser:jane", mail.Body);
        }
    }
}
