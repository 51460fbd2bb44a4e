/*
 * Tests logging in and data access against a running CrmServer process. A silent Connect succeeds
 * or fails depending on the stored password, and the ConnectionSettings dialog is first driven to
 * a refused connect and then to a good one. SugarWrapper is checked to write and read contacts,
 * find them by email and search values that contain a quote. Stored re-reads the persisted
 * settings; Connected stores admin settings, then builds and connects a context.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using VALRABEX.AddIn.Sugar.Office;
using VALRABEX.B.Sugar;
using VALRABEX.Common.Model;
using Xunit;

namespace VALRABEX.Tests
{
    public class ConnectionTests
    {
        static SugarSettings Stored()
        {
            SugarSettings ss = new SugarSettings();
            ss.Load();
            return ss;
        }

        static SugarOfficeContext Connected(CrmServer crm)
        {
            crm.StoreSettings("admin");
            SugarOfficeContext ctx = TestUtil.NewContext();
            Assert.True(ctx.InitConnections(true));
            return ctx;
        }

        [Fact]
        public void SilentConnectLogsInWithTheStoredPasswordOnly()
        {
            using (CrmServer crm = new CrmServer())
            {
                crm.StoreSettings("admin");
                SugarOfficeContext ctx = TestUtil.NewContext();
                // Connect(null, true) uses the password stored just before; with "admin" it logs
                // in.
                Assert.True((ctx.AddInWrapper as SugarOfficeAddIn).Connect(null, true));
                Assert.True(ctx.CrmWrapper.IsConnected());

                // The same silent call after storing "wrong" returns false and leaves the wrapper
                // disconnected.
                crm.StoreSettings("wrong");
                ctx = TestUtil.NewContext();
                Assert.False((ctx.AddInWrapper as SugarOfficeAddIn).Connect(null, true));
                Assert.False(ctx.CrmWrapper.IsConnected());
            }
        }

        [Fact]
        public void SettingsDialogKeepsTheStoredSettingsOnAWrongPasswordAndSavesOnTheRightOne()
        {
            using (CrmServer crm = new CrmServer())
            {
                crm.StoreSettings("admin");
                SugarOfficeContext ctx = TestUtil.NewContext();
                ConnectionSettings f = new ConnectionSettings();
                f.Show();
                Assert.Equal(crm.Address, TestUtil.Field<TextBox>(f, "textBoxURL").Text);
                // Port 1 on the loopback address refuses the connection, so the first connect
                // attempt fails.
                TestUtil.Field<TextBox>(f, "textBoxURL").Text = new UriBuilder(crm.Address) { Port = 1 }.ToString(); // nothing listens there
                TestUtil.Field<TextBox>(f, "textBoxPassword").Text = "bad";
                TestUtil.Field<CheckBox>(f, "checkBoxWinmailDat").Checked = true;
                // a refused connect opens the dialog once more (modal): the user cancels it
                Timer t = new Timer { Interval = 200 };
                t.Tick += (s, e) =>
                {
                    foreach (Form g in Application.OpenForms.Cast<Form>().Where(g => g is ConnectionSettings && g != f).ToList())
                        TestUtil.Click(g, "buttonCancel");
                };
                t.Start();
                TestUtil.Click(f, "buttonConnect");
                // The timer is stopped as soon as the click returns, so it cannot cancel any later
                // dialog.
                t.Stop();
                Assert.NotEqual(DialogResult.OK, f.DialogResult);
                // After the refused connect, the context still holds the admin password and
                // winmailProtection false, in CrmOptions and in AddInOptions: the ticked box and
                // the bad password were not applied.
                SugarSettings now = (SugarSettings)ctx.CrmOptions;
                Assert.Equal("admin", now.PlainPassword());
                Assert.False(now.winmailProtection);
                Assert.False(ctx.AddInOptions.B("winmailProtection"));
                // the next call logs in again with the stored settings, and goes to their address
                Assert.Equal(0, ctx.CrmWrapper.GetItemsCount("Contacts", DateTime.MinValue, false, ""));
                Assert.Equal("admin", Stored().PlainPassword());
                Assert.False(Stored().winmailProtection);

                TestUtil.Field<TextBox>(f, "textBoxURL").Text = crm.Address.Replace("http://", "").TrimEnd('/');
                TestUtil.Field<TextBox>(f, "textBoxPassword").Text = "admin";
                TestUtil.Click(f, "buttonConnect");
                Assert.Equal(DialogResult.OK, f.DialogResult);
                Assert.True(ctx.CrmWrapper.IsConnected());
                Assert.Equal(crm.Address, Stored().address);
                Assert.True(Stored().winmailProtection);
            }
        }

        [Fact]
        public void ARecordWrittenIsReadBackAndFoundByItsEmail()
        {
            using (CrmServer crm = new CrmServer())
            {
                SugarWrapper sw = (SugarWrapper)Connected(crm).CrmWrapper;
                // Ann has only email1 and Bob only email2. Both are found by email, so the search
                // covers both fields.
                string id = sw.SaveItem("Contacts", new Hashtable { { "first_name", "Ann" }, { "last_name", "Lee" }, { "email1", "ann@example.com" } });
                sw.SaveItem("Contacts", new Hashtable { { "first_name", "Bob" }, { "email2", "bob@example.com" } });

                DataItem d = sw.GetItem("Contacts", id);
                Assert.Equal("Lee", d["last_name"]);
                // Name is built from the first and the last name: Ann and Lee give "Ann Lee".
                Assert.Equal("Ann Lee", d.Name);
                Assert.Equal(new[] { id }, sw.SearchCrmItemsByEmail("Contacts", "ann@example.com"));
                Assert.Single(sw.SearchCrmItemsByEmail("Contacts", "bob@example.com"));
                Assert.Empty(sw.SearchCrmItemsByEmail("Contacts", "nobody@example.com"));
            }
        }

        [Fact]
        public void AQuoteInASearchedValueFindsTheRecord()
        {
            using (CrmServer crm = new CrmServer())
            {
                SugarWrapper sw = (SugarWrapper)Connected(crm).CrmWrapper;
                // The apostrophe sits in both the last name and the email. Olga Obermann also
                // starts with "Ob" but has no apostrophe, so "O'B" has to match the quote itself
                // and finds Sean alone.
                string id = sw.SaveItem("Contacts", new Hashtable { { "first_name", "Sean" }, { "last_name", "O'Brien" }, { "email1", "sean.o'brien@example.com" } });
                sw.SaveItem("Contacts", new Hashtable { { "first_name", "Olga" }, { "last_name", "Obermann" } });

                Assert.Equal(new[] { id }, sw.SearchCrmItemsByEmail("Contacts", "sean.o'brien@example.com"));
                Assert.Equal(new[] { "Sean O'Brien" }, sw.FindItems("Contacts", "O'B").Select(i => i.name));
            }
        }
    }
}
