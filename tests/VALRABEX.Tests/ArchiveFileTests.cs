/*
 * Drives the archive dialog, the CRM item selector inside it, the template contacts dialog and the
 * features dialog against a running CrmServer process. Controls are reached by field name through
 * TestUtil.Field, and buttons are pressed through TestUtil.Click. A typical test seeds the server
 * with Seeded, builds an ArchiveDocument over temporary files from NewFile, shows it with Shown,
 * then searches, ticks results and archives. Message boxes are answered by AnsweringYes. Notes
 * reads the stored notes back from the server's upload folder, so each test checks both what the
 * dialog shows and what the server kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SugarArchiveFile;
using VALRABEX.AddIn;
using VALRABEX.AddIn.DTP;
using VALRABEX.AddIn.Sugar.Office;
using VALRABEX.B.Sugar;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using Xunit;

namespace VALRABEX.Tests
{
    /// <summary>Archive File: the archive dialog with its CRM item selector, and the features dialog.</summary>
    public class ArchiveFileTests
    {
        /// <summary>Connects to the server and stores the accounts Acme, Acorn, Beta Corp and the contact Ace Smith.</summary>
        static SugarOfficeContext Seeded(CrmServer crm)
        {
            // Settings are stored before the context is created, so the new context connects to
            // this server as admin. InitConnections(true) is asserted, so a failed login stops the
            // test here instead of failing later in a dialog.
            crm.StoreSettings("admin");
            SugarOfficeContext ctx = TestUtil.NewContext();
            Assert.True(ctx.InitConnections(true));
            // Two of the three account names start with "Ac", so the search "Ac%" returns exactly
            // Acme and Acorn and leaves Beta Corp out. The contact Ace Smith would also match
            // "Ac%", which is what makes the unticked Contacts module a real check.
            foreach (string n in new[] { "Acme", "Acorn", "Beta Corp" })
                ctx.SugarWrapper.SaveItem("Accounts", new Hashtable { { "name", n } });
            ctx.SugarWrapper.SaveItem("Contacts", new Hashtable { { "first_name", "Ace" }, { "last_name", "Smith" } });
            return ctx;
        }

        static FileInfo NewFile(string name, string text)
        {
            // Each file gets its own new directory named by a GUID, so equal file names never
            // collide. The returned FileInfo keeps the exact given name, and the note is named
            // after it without the extension: inv01.txt becomes the note inv01.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, name), text);
            return new FileInfo(Path.Combine(dir, name));
        }

        /// <summary>Shows the archive dialog for the files (it connects and lists the modules); its selector.</summary>
        static CrmItemSelector Shown(ArchiveDocument d)
        {
            d.Show();
            // The selector is read only after Show, so the modules listed on showing are already
            // in place.
            return TestUtil.Field<CrmItemSelector>(d, "sugarItemSelector");
        }

        static void Search(CrmItemSelector s, string word)
        {
            // Types the word into the search box and clicks the button, as a user would. A "%" in
            // the word acts as a wildcard, as the "Ac%" search shows.
            TestUtil.Field<TextBox>(s, "textBoxSearch").Text = word;
            TestUtil.Click(s, "buttonSearch");
        }

        static TreeNode Module(CrmItemSelector s, string module)
        {
            // Picks a top-level node by the module in its CrmSearchInfo tag. First throws when the
            // module has no node, so a missing module fails the test right here.
            return TestUtil.Field<TreeView>(s, "treeViewSearch").Nodes.Cast<TreeNode>().First(n => ((CrmSearchInfo)n.Tag).module == module);
        }

        /// <summary>Runs the action answering Yes to each message box it shows; returns their captions.</summary>
        static List<string> AnsweringYes(Action act)
        {
            List<string> captions = new List<string>();
            TestUtil.Answering(act, f =>
            {
                // A form that already carries a result has been answered. It is skipped so that
                // its caption is not recorded twice.
                if (f.DialogResult != DialogResult.None)
                    return;
                captions.Add(f.Text);
                f.DialogResult = DialogResult.Yes;
            });
            return captions;
        }

        /// <summary>"name: file contents" of the item's notes, as the server stored them.</summary>
        static string[] Notes(CrmServer crm, SugarOfficeContext ctx, string parentId)
        {
            // Notes are found by parent_id, with the id passed through SugarWrapper.Quote. Each
            // note's content is the file in the folder next to the database, named by the note id.
            // The lines are sorted, so the assertions do not depend on the order the server
            // returns.
            return ctx.SugarWrapper.GetItems("Notes", null, 0, 100, DateTime.MinValue, false, "parent_id = " + SugarWrapper.Quote(parentId), "")
                .Select(n => n.Name + ": " + File.ReadAllText(Path.Combine(crm.Db + ".upload", n.Id))).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void SearchFindsTheMatchingRecordsOfTheTickedModulesAndTickingSelectsOne()
        {
            using (CrmServer crm = new CrmServer())
            {
                Seeded(crm);
                ArchiveDocument d = new ArchiveDocument(new[] { NewFile("a.txt", "a") }, null, null, null, true);
                CrmItemSelector s = Shown(d);
                // an unticked module is remembered and not searched
                TestUtil.Field<ListView>(s, "listViewModules").Items.Cast<ListViewItem>()
                    .First(i => ((CrmSearchInfo)i.Tag).module == "Contacts").Checked = false;
                // The untick is stored at once: a SugarSettings freshly loaded from storage
                // already reports Contacts as not selected.
                SugarSettings stored = new SugarSettings();
                stored.Load();
                Assert.False(stored.IsModuleSelected("Contacts"));

                // Only the Accounts node gets children. Contacts stays empty even though "Ac%"
                // would match Ace Smith, because the module is unticked.
                Search(s, "Ac%");
                Assert.Equal(new[] { "Acme", "Acorn" }, Module(s, "Accounts").Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(x => x));
                Assert.Empty(Module(s, "Contacts").Nodes);

                // ticking a result selects it; one selection only, so the next tick replaces it
                Module(s, "Accounts").Nodes[0].Checked = true;
                // Ticking node 1 after node 0 leaves a single selected item, node 1, and clears
                // node 0's tick.
                Module(s, "Accounts").Nodes[1].Checked = true;
                Assert.Equal(Module(s, "Accounts").Nodes[1].Text, s.SelectedItems.Single().name);
                Assert.False(Module(s, "Accounts").Nodes[0].Checked);
                Assert.True(TestUtil.Field<Button>(d, "archive").Enabled);
                d.Close();
            }
        }

        /// <summary>Selects the node and clicks the entry of the selector's context menu.</summary>
        static string[] Related(CrmItemSelector s, TreeNode node, string entry)
        {
            // The node is made the selected one first, and the context menu entry is then clicked.
            // The helper always returns the Contacts module's names, whatever entry was clicked.
            TestUtil.Field<TreeView>(s, "treeViewSearch").SelectedNode = node;
            TestUtil.Field<ContextMenu>(s, "contextMenuFindRelated").MenuItems.Cast<MenuItem>().First(m => m.Text == entry).PerformClick();
            return Module(s, "Contacts").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void RelatedRecordsFromTheContextMenuFillTheModuleOfTheClickedEntry()
        {
            using (CrmServer crm = new CrmServer())
            {
                SugarOfficeContext ctx = Seeded(crm);
                // Bo and Cy are related to each other, Contacts to Contacts, so the second half
                // can find Cy starting from Bo.
                string err, bo = ctx.SugarWrapper.SaveItem("Contacts", new Hashtable { { "first_name", "Bo" }, { "last_name", "Lund" } });
                string cy = ctx.SugarWrapper.SaveItem("Contacts", new Hashtable { { "first_name", "Cy" }, { "last_name", "Lund" } });
                ctx.SugarWrapper.RelateTo("Contacts", bo, "Contacts", cy, out err);
                ArchiveDocument d = new ArchiveDocument(new[] { NewFile("a.txt", "a") }, null, null, null, true);
                CrmItemSelector s = Shown(d);
                Search(s, "Acme");
                TreeNode acme = Module(s, "Accounts").Nodes[0];
                // Acme is related to Bo only after the search has run. Bo still shows up, so the
                // related records come from a query made when the entry is clicked, not from the
                // search results.
                ctx.SugarWrapper.RelateTo("Accounts", ((CrmItemInfo)acme.Tag).id, "Contacts", bo, out err);
                Assert.Equal(new[] { "Bo Lund" }, Related(s, acme, "Contacts..."));
                d.Close();

                // a plain document's selector shows Contacts alone, and its one entry asks for Contacts
                TemplateContacts t = new TemplateContacts(NewFile("b.txt", "b").FullName, new CrmItemInfo[0], false);
                t.Show();
                s = TestUtil.Field<CrmItemSelector>(t, "sugarItemSelector");
                // Contacts is item 0 of this dialog's module list. It is ticked before searching,
                // since unticked modules get no results.
                TestUtil.Field<ListView>(s, "listViewModules").Items[0].Checked = true;
                Search(s, "Bo");
                // Searching "Bo" finds Bo Lund. His related contacts are Cy Lund alone, not Bo
                // himself.
                Assert.Equal(new[] { "Cy Lund" }, Related(s, Module(s, "Contacts").Nodes[0], "Contacts..."));
                t.Close();
            }
        }

        [Fact]
        public void TwoFilesBecomeTwoNotesAndTheSameNoteNameAsksBeforeItOverwrites()
        {
            using (CrmServer crm = new CrmServer())
            {
                SugarOfficeContext ctx = Seeded(crm);
                // Two files to one account give two notes, each named after its file without the
                // extension.
                FileInfo inv = NewFile("inv01.txt", "Invoice one"), ord = NewFile("order02.txt", "Order two");
                ArchiveDocument d = new ArchiveDocument(new[] { inv, ord }, null, null, null, true);
                CrmItemSelector s = Shown(d);
                Search(s, "Acme");
                Module(s, "Accounts").Nodes[0].Checked = true;
                // The id of the ticked Acme item is kept, so the stored notes can be read back by
                // parent.
                string acme = s.SelectedItems[0].id;
                // New notes raise no question, so the only box shown is the closing one.
                Assert.Equal(new[] { "Finished archiving" }, AnsweringYes(() => TestUtil.Click(d, "archive")));
                Assert.Equal(new[] { "inv01: Invoice one", "order02: Order two" }, Notes(crm, ctx, acme));

                // again, to the item offered from the last selections: asked, and Yes overwrites the note
                File.WriteAllText(inv.FullName, "Invoice one, corrected");
                // A new dialog over the same file: before any search, its tree already holds Acme
                // under Accounts, taken from the last selection.
                d = new ArchiveDocument(new[] { inv }, null, null, null, true);
                s = Shown(d);
                Assert.Equal("Acme", Module(s, "Accounts").Nodes[0].Text);
                Module(s, "Accounts").Nodes[0].Checked = true;
                // The note name inv01 already exists on Acme, so "Rewrite a note" is asked first.
                // Answering Yes replaces its content and leaves order02 untouched, so the account
                // still has two notes.
                Assert.Equal(new[] { "Rewrite a note", "Finished archiving" }, AnsweringYes(() => TestUtil.Click(d, "archive")));
                Assert.Equal(new[] { "inv01: Invoice one, corrected", "order02: Order two" }, Notes(crm, ctx, acme));
            }
        }

        [Fact]
        public void SendToCheckBoxCreatesAndDeletesTheShortcut()
        {
            // A context is created even though no server runs; this test touches only the Send To
            // folder.
            TestUtil.NewContext();
            string lnk = Path.Combine(Util.SendToFolder, "Archive to SugarCRM.lnk");
            SugarArchiveFileFeatures f = new SugarArchiveFileFeatures();
            f.Show();
            TestUtil.Field<CheckBox>(f, "checkBoxSendTo").Checked = true;
            // Ticking writes the shortcut at once. Its text is searched for the TargetPath of the
            // assembly that holds SugarArchiveFileFeatures.
            Assert.Contains("TargetPath=" + typeof(SugarArchiveFileFeatures).Assembly.Location, File.ReadAllText(lnk));
            f.Close();

            // the next start shows it ticked; unticking deletes it
            f = new SugarArchiveFileFeatures();
            f.Show();
            CheckBox box = TestUtil.Field<CheckBox>(f, "checkBoxSendTo");
            Assert.True(box.Checked);
            box.Checked = false;
            // Unticking removes the shortcut file right away, before the dialog closes.
            Assert.False(File.Exists(lnk));
            f.Close();
        }
    }
}
