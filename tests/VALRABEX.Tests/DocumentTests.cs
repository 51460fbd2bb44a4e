/*
 * Tests the Documents list and the TemplateContacts dialog against a running CrmServer process,
 * with Word and Outlook reached through interop. Seeded stores an account, a contact linked to it,
 * and documents whose text files are archived to the server. Tests then open, preview or fill
 * templates and read the result from Word's active document through WordDocument. Placeholders
 * come in the {{...}} and $... forms. The assertions cover filled text, the saved and mailed
 * copies, list sorting, and the five-replacement limit without a licence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VALRABEX.AddIn;
using VALRABEX.AddIn.DTP;
using VALRABEX.AddIn.Sugar.Office;
using VALRABEX.B.Office;
using VALRABEX.Common.Model;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace VALRABEX.Tests
{
    /// <summary>Documents and Templates: the CRM's documents, filling a template for a record, saving and sending it.</summary>
    public class DocumentTests
    {
        /// <summary>Connects; stores the account Acme Corp, its contact Jane Doe, and the documents (name, category, template, text).</summary>
        static SugarOfficeContext Seeded(CrmServer crm, out string jane, params string[][] docs)
        {
            crm.StoreSettings("admin");
            SugarOfficeContext ctx = TestUtil.NewContext();
            Assert.True(ctx.InitConnections(true));
            // The billing city Hamburg is what $account.billing_address_city in the Offer template
            // turns into.
            string acme = ctx.SugarWrapper.SaveItem("Accounts", new Hashtable { { "name", "Acme Corp" }, { "billing_address_city", "Hamburg" } });
            // The birthdate and call_at values are later formatted by the D., T. and DT. prefixes.
            // Jane is tied to Acme both by account_id and by the RelateTo call below.
            jane = ctx.SugarWrapper.SaveItem("Contacts", new Hashtable { { "first_name", "Jane" }, { "last_name", "Doe" }, { "email1", "jane@example.com" },
                { "birthdate", "1980-04-23" }, { "call_at", "2024-05-06 14:30:00" }, { "account_id", acme } });
            string err;
            ctx.SugarWrapper.RelateTo("Contacts", jane, "Accounts", acme, out err);
            foreach (string[] d in docs)
            {
                // Each docs row holds the name, the category, is_template ("1" or "0") and the
                // text. The text file, named after the document with spaces turned into
                // underscores, is archived to the document record.
                string id = ctx.SugarWrapper.SaveItem("Documents", new Hashtable { { "document_name", d[0] }, { "category_id", d[1] }, { "is_template", d[2] } });
                string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, d[0].Replace(' ', '_') + ".txt");
                File.WriteAllText(file, d[3]);
                ctx.SugarWrapper.ArchiveFile(new FileInfo(file), new CrmItemInfo(id, d[0], "Documents"), d[0], null);
            }
            return ctx;
        }

        static ListView List(Documents d) { return TestUtil.Field<ListView>(d, "listViewDocuments"); }

        /// <summary>
        /// Returns the text of one column for every row. Column 3 holds "+" for a template and is
        /// empty otherwise.
        /// </summary>
        static string[] Column(Documents d, int column) { return List(d).Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray(); }

        static void Select(Documents d, string name) { List(d).Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true; }

        /// <summary>Searches the template dialog's selector (Contacts ticked) for the word and ticks the first contact found.</summary>
        static void Pick(TemplateContacts t, string word)
        {
            CrmItemSelector s = TestUtil.Field<CrmItemSelector>(t, "sugarItemSelector");
            TestUtil.Field<ListView>(s, "listViewModules").Items.Cast<ListViewItem>().First(i => ((CrmSearchInfo)i.Tag).module == "Contacts").Checked = true;
            TestUtil.Field<TextBox>(s, "textBoxSearch").Text = word;
            TestUtil.Click(s, "buttonSearch");
            // Ticks the first Contacts result, so the word must match the intended contact first.
            TestUtil.Field<TreeView>(s, "treeViewSearch").Nodes.Cast<TreeNode>().First(n => ((CrmSearchInfo)n.Tag).module == "Contacts").Nodes[0].Checked = true;
        }

        /// <summary>
        /// Walks every descendant control depth-first. The save dialog's parts are found this way
        /// by their text.
        /// </summary>
        static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))); }

        /// <summary>
        /// Each read asks Word for its active document, which is the one the last fill or preview
        /// opened.
        /// </summary>
        static Word.Document WordDocument { get { return new Word.Application().ActiveDocument; } }

        [Fact]
        public void ATemplateFromTheListIsFilledForThePickedContactSavedAndSent()
        {
            using (CrmServer crm = new CrmServer())
            {
                string jane;
                // The Offer template mixes {{contact.first_name}}, the underscore form
                // {{contact_last_name}}, $account.name and the date prefix D. so that a single
                // fill checks each form.
                SugarOfficeContext ctx = Seeded(crm, out jane, new[] { "Offer", "Sales", "1", "Dear {{contact.first_name}} {{contact_last_name}}, $account.name, born {{D.contact.birthdate}}.\nCity: $account.billing_address_city\n" },
                    new[] { "Prices", "Sales", "0", "Widget 10 EUR" });
                Documents d = new Documents();
                d.Show();
                Assert.Equal(new[] { "Offer", "Prices" }, Column(d, 0));
                Assert.Equal(new[] { "+", "" }, Column(d, 3));
                Select(d, "Offer");
                string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt"), filled = null, template = null;
                Outlook.Items drafts = new Outlook.Application().Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDrafts).Items;
                // The drafts are counted before the flow, so exactly one new mail can be proved
                // afterwards.
                int mails = drafts.Count;
                bool answered = false;
                string[] data = null;
                TestUtil.Answering(() => TestUtil.Click(d, "buttonOpen"), f =>
                {
                    // The callback may be handed other forms or the same form again; the answered
                    // flag makes the whole flow run only once.
                    if (!(f is TemplateContacts) || answered)
                        return;
                    answered = true;
                    Pick((TemplateContacts)f, "Jane");
                    // ? lists the record's data with its account's and the user's
                    TestUtil.Answering(() => TestUtil.Click(f, "buttonData"), v =>
                    {
                        // Each data row becomes "key=value", for example "account.name=Acme Corp".
                        data = TestUtil.Field<ListView>(v, "listViewData").Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray();
                        v.Close();
                    });
                    TestUtil.Click(f, "buttonFill");
                    // Word shows the filled document; the user saves it there
                    Word.Document doc = WordDocument;
                    // The file on disk still starts with the placeholders, while the open document
                    // holds the filled text. The fill changes the open document, and only Word's
                    // Save writes it.
                    template = File.ReadAllText(doc.FullName);
                    filled = doc.Content.Text;
                    doc.Save();
                    // Save asks where to, and copies the file there
                    TestUtil.Answering(() => TestUtil.Click(f, "buttonSave"), dlg =>
                    {
                        // The file name box is found by its current text, the document's file
                        // name, and is overwritten with the target path.
                        All(dlg).OfType<ComboBox>().First(c => c.Text == Path.GetFileName(doc.FullName)).Text = saved;
                        All(dlg).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                    });
                    // Send creates the draft mail checked after the dialog closes.
                    TestUtil.Click(f, "buttonSend");
                    f.Close();
                });
                d.Close();
                Assert.Contains("contact.first_name=Jane", data);
                Assert.Contains("account.name=Acme Corp", data);
                Assert.Contains("user.user_name=admin", data);
                Assert.StartsWith("Dear {{contact.first_name}}", template);
                // The birthdate is formatted with the current culture's short date: 1980-04-23
                // gives "4/23/1980" under en-US.
                string expected = "Dear Jane Doe, Acme Corp, born " + new DateTime(1980, 4, 23).ToString("d") + ".\nCity: Hamburg\n";
                Assert.Equal(expected, filled);
                Assert.Equal(expected, File.ReadAllText(saved));
                // the mail to the contact, linked to her, with the filled file attached
                Assert.Equal(mails + 1, drafts.Count);
                Outlook.MailItem mail = (Outlook.MailItem)drafts[drafts.Count];
                Assert.Equal("jane@example.com", mail.Recipients[1].Address);
                // The attachment is named Request.doc, although the filled file came from a .txt
                // template.
                Assert.Equal("Request.doc", mail.Attachments[1].DisplayName);
                string sent = Path.GetTempFileName();
                mail.Attachments[1].SaveAsFile(sent);
                Assert.Equal(expected, File.ReadAllText(sent));
                // The mail carries the properties SugarId and SugarType, which link it to Jane's
                // contact record.
                Assert.Equal(jane, MailItemUtils.GetProperty(ctx, mail, "SugarId"));
                Assert.Equal("Contacts", MailItemUtils.GetProperty(ctx, mail, "SugarType"));
            }
        }

        [Fact]
        public void WithoutALicenceAFillReplacesFivePlaceholdersAndShowsTheLicenceMessage()
        {
            using (CrmServer crm = new CrmServer())
            {
                string jane;
                Seeded(crm, out jane);
                string file = Path.GetTempFileName();
                // Seven placeholders, four in braces and then three with $. The expected text
                // replaces the first five in order, the four brace ones and $contact.first_name,
                // and leaves $contact.last_name and $account.name as they are.
                File.WriteAllText(file, "{{contact.first_name}} {{contact.last_name}} {{contact.email1}} {{account.name}} $contact.first_name $contact.last_name $account.name");
                TemplateContacts t = new TemplateContacts(file, new CrmItemInfo[0], true);
                t.Show();
                Pick(t, "Jane");
                List<string> shown = new List<string>();
                // Every form shown during the fill has its message recorded and is then closed.
                // Each one must carry the free-version text.
                TestUtil.Answering(() => TestUtil.Click(t, "buttonFill"), f => { shown.Add(TestUtil.Field<Label>(f, "labelMessage").Text); f.Close(); });
                t.Close();
                Assert.Equal("Jane Doe jane@example.com Acme Corp Jane $contact.last_name $account.name", WordDocument.Content.Text);
                Assert.NotEmpty(shown);
                Assert.All(shown, m => Assert.Equal("Free version makes replace for up to 5 entries", m));
            }
        }

        [Fact]
        public void PlaceholdersTakeFieldsOfTheRecordItsAccountRelatedRecordsAndTheUserInEitherForm()
        {
            using (CrmServer crm = new CrmServer())
            {
                string jane;
                SugarOfficeContext ctx = Seeded(crm, out jane);
                TemplateContacts t = new TemplateContacts(Path.GetTempFileName(), new CrmItemInfo[0], true);
                // The returned table is keyed "module.field"; its "account.id" is used to load the
                // account's data.
                Hashtable data = t.getTemplateDataById("Contacts", jane);
                // The "" + turns the id object into a string.
                Hashtable acme = t.getTemplateDataById("Accounts", "" + data["account.id"]);
                DateTime call = new DateTime(2024, 5, 6, 14, 30, 0);
                // Each case is a data table, a template and the expected text. The plural module
                // name and "contacts:accounts" reach the account. D., T. and DT. give short date,
                // short time and general format: 2024-05-06 14:30. An unknown field, fax, keeps
                // its placeholder, with a space inserted after "{{" or "$".
                foreach (object[] c in new[] {
                    new object[] { data, "{{contacts.first_name}} $contact_last_name, {{contacts:accounts.name}}.", "Jane Doe, Acme Corp." },
                    new object[] { data, "{{D.contact.call_at}} {{T.contact.call_at}} {{DT.contact.call_at}}", call.ToString("d") + " " + call.ToString("t") + " " + call.ToString("g") },
                    new object[] { data, "By $user.user_name on {{template.today}}; {{contact.fax}} $contact.fax", "By admin on " + DateTime.Now.ToString("D") + "; {{ contact.fax}} $ contact.fax" },
                    // an account's contacts: numbered, and their count
                    new object[] { acme, "{{account.name}}: {{accounts:[0]contacts.first_name}} ({{accounts:contacts!count}})", "Acme Corp: Jane (1)" } })
                {
                    string file = Path.GetTempFileName();
                    File.WriteAllText(file, (string)c[1]);
                    // The file is filled into Word's active document, which is then compared with
                    // the expected text.
                    new OfficeSupport().doWinwordTemplateReplace(ctx, file, (Hashtable)c[0]);
                    Assert.Equal((string)c[2], WordDocument.Content.Text);
                }
                // the header, the footer and a text box are filled as the body is; a picture (a shape without text) is passed over
                string stories = Path.GetTempFileName();
                // Form feeds split the file into five parts. The assertions read the first as the
                // body, the second as the header, the third as the footer and the fifth as shape
                // 2; the empty fourth part is not read.
                File.WriteAllText(stories, "Dear $contact.first_name\f$account.name\f{{contact.last_name}} $contact.email1\f\fCall $contact.first_name");
                new OfficeSupport().doWinwordTemplateReplace(ctx, stories, data);
                Word.Document doc = WordDocument;
                // Shapes.Range takes its index by ref as an object, hence the boxed 2.
                object box = 2;
                Assert.Equal(new[] { "Dear Jane", "Acme Corp", "Doe jane@example.com", "Call Jane" },
                    new[] { doc.Content.Text, doc.Sections[0].Headers[0].Range.Text, doc.Sections[0].Footers[0].Range.Text, doc.Shapes.Range(ref box).TextFrame.TextRange.Text });
            }
        }

        [Fact]
        public void HeadersSortTheListAndPreviewOpensADocumentReadOnly()
        {
            using (CrmServer crm = new CrmServer())
            {
                string jane;
                Seeded(crm, out jane, new[] { "Beta", "Sales", "0", "Beta text" }, new[] { "Alpha", "Support", "1", "x" }, new[] { "Gamma", "Admin", "0", "y" });
                Documents d = new Documents();
                d.Show();
                // The column click handler is invoked through reflection with
                // ColumnClickEventArgs, as a header click would raise it.
                MethodInfo click = typeof(Documents).GetMethod("listViewDocuments_ColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // The categories are Beta Sales, Alpha Support and Gamma Admin. A first click on
                // column 1 sorts them ascending (Admin, Sales, Support), giving Gamma, Beta,
                // Alpha; the second click reverses the order.
                click.Invoke(d, new object[] { List(d), new ColumnClickEventArgs(1) });
                Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, Column(d, 0));
                click.Invoke(d, new object[] { List(d), new ColumnClickEventArgs(1) });
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Column(d, 0));
                // Clicking a different column, the name, starts ascending again; clicking it once
                // more turns the order to descending.
                click.Invoke(d, new object[] { List(d), new ColumnClickEventArgs(0) });
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Column(d, 0));
                click.Invoke(d, new object[] { List(d), new ColumnClickEventArgs(0) });
                Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, Column(d, 0));

                Select(d, "Beta");
                // Preview opens the selected Beta document in Word; the test reads its text and
                // its read-only flag.
                TestUtil.Click(d, "buttonShow");
                d.Close();
                Word.Document doc = WordDocument;
                Assert.Equal("Beta text", doc.Content.Text);
                Assert.True(doc.ReadOnly);
            }
        }
    }
}
