/*
 * Tests drive the add-in Connector.Connect through its host lifecycle against an in-process
 * Outlook or Word application and a CrmServer that each test creates and disposes. Each test first
 * calls Seed, which stores server settings, writes add-in options and creates one contact under an
 * address used only by that test. It then acts through Host, Received and the button callbacks,
 * and checks the results with Records and the wrapper's relationship queries. Dialogs opened by an
 * action are handled by the callbacks given to TestUtil.Answering, which record each form's title
 * and close it or click its buttons. Tests that give Seed archiving categories or winmail
 * protection write the defaults back with Options("", false).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Win32;
using VALRABEX.AddIn;
using VALRABEX.AddIn.Sugar.Office;
using VALRABEX.AddIn.Sugar.Office.Sync;
using VALRABEX.B.Office;
using VALRABEX.B.Sugar;
using VALRABEX.Common.Model;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace VALRABEX.Tests
{
    /// <summary>The Office add-in Connector.Connect joined to the Outlook stand-in as Outlook joins it.</summary>
    public class AddInTests
    {
        /// <summary>Outlook's part: loads the add-in, with or without ribbon; it is also the ribbon.</summary>
        sealed class Host : IRibbonUI, IDisposable
        {
            public readonly Outlook.Application App = new Outlook.Application();
            public readonly Connector.Connect AddIn;
            public readonly Outlook.Explorer Explorer;
            public readonly string Markup;
            /// <summary>
            /// Control ids the add-in asks to redraw through IRibbonUI; a call to Invalidate, which
            /// redraws every control, is recorded as "*".
            /// </summary>
            public readonly List<string> Invalidated = new List<string>();
            /// <summary>
            /// Empty array handed by reference to each lifecycle call as the host's custom
            /// arguments.
            /// </summary>
            Array custom = new object[0];

            /// <summary>
            /// Steps run in this order: a profile user and an active inbox explorer exist before
            /// OnConnection, and GetCustomUI and OnRibbonUILoaded come after OnConnection and
            /// before OnStartupComplete. With ribbon false, Markup stays null and the add-in never
            /// gets this object as its IRibbonUI.
            /// </summary>
            public Host(bool ribbon)
            {
                App.Session.SetProfileUser("Sales <sales@example.com>");
                Explorer = App.Explorers.Add(App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox));
                Explorer.Activate();
                AddIn = new Connector.Connect();
                AddIn.OnConnection(App, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
                if (ribbon)
                {
                    // Requests the explorer ribbon by its id; Job13 parses the markup kept here.
                    Markup = ((IRibbonExtensibility)AddIn).GetCustomUI("Microsoft.Outlook.Explorer");
                    AddIn.OnRibbonUILoaded(this);
                }
                AddIn.OnStartupComplete(ref custom);
            }

            public SugarOfficeContext Context { get { return AddIn.SugarOfficeContext; } }
            /// <summary>
            /// Calls the getLabel callback with a null control; it gives the same text that the
            /// command-bar button shows as its caption in Job13.
            /// </summary>
            public string Label { get { return AddIn.GetCustomButtonLabel(null); } }
            /// <summary>
            /// Calls the ribbon button's action callback directly, with a null control.
            /// </summary>
            public void Press() { AddIn.OnLorroRiaButton(null); }

            /// <summary>
            /// Replaces the whole explorer selection; the label tests show the add-in's text
            /// following it.
            /// </summary>
            public void Select(params object[] items)
            {
                Explorer.ClearSelection();
                foreach (object i in items) Explorer.AddToSelection(i);
            }

            public void Invalidate() { Invalidated.Add("*"); }
            public void InvalidateControl(string ControlID) { Invalidated.Add(ControlID); }

            /// <summary>
            /// Shutdown in the host's order: OnBeginShutdown, then OnDisconnection for host
            /// shutdown, then the explorer closes. App keeps running, so a test can still use it
            /// after Dispose.
            /// </summary>
            public void Dispose()
            {
                AddIn.OnBeginShutdown(ref custom);
                AddIn.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                Explorer.Close();
            }
        }

        /// <summary>
        /// Load first, then overwrite only the archiving categories and winmail protection before
        /// saving, so the other saved settings are kept. Passing "" and false sets the defaults
        /// that tests write back at the end.
        /// </summary>
        static void Options(string categories, bool winmail)
        {
            SugarSettings ss = new SugarSettings();
            ss.Load();
            ss.assignArchivingCategories = categories;
            ss.winmailProtection = winmail;
            ss.Save();
        }

        /// <summary>Settings for the server (plus the given add-in options) and the contact Anna Berg (own address per test).</summary>
        static string Seed(CrmServer crm, string email, string categories = "", bool winmail = false)
        {
            // Order matters: server settings first, then add-in options, then a new context that
            // must log in before the contact can be saved. Returns the id SaveItem gives the
            // contact; tests compare it with link properties and relationships.
            crm.StoreSettings("admin");
            Options(categories, winmail);
            SugarOfficeContext ctx = TestUtil.NewContext();
            Assert.True(ctx.InitConnections(true));
            return ctx.SugarWrapper.SaveItem("Contacts", new Hashtable { { "first_name", "Anna" }, { "last_name", "Berg" }, { "email1", email } });
        }

        /// <summary>
        /// Adds an inbox mail from the given address to the profile user, marked as sent and
        /// received one hour ago. Its body comes from the subject, so two mails with the same
        /// subject and sender have the same content, which the winmail test needs.
        /// </summary>
        static Outlook.MailItem Received(Outlook.Application app, string subject, string from, string attachment)
        {
            Outlook.MailItem m = (Outlook.MailItem)app.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items.Add();
            m.Subject = subject; m.Body = "Order text of " + subject; m.SenderName = "Anna Berg"; m.SenderEmailAddress = from;
            // SentOn and ReceivedTime are given the same instant.
            m.To = "sales@example.com"; m.Sent = true; m.SentOn = m.ReceivedTime = DateTime.Now.AddHours(-1);
            if (attachment != null)
            {
                // The attachment is a file in the temp folder with fixed text, attached by its
                // path; a later run overwrites it under the same name.
                string path = Path.Combine(Path.GetTempPath(), attachment);
                File.WriteAllText(path, "contents of " + attachment);
                m.Attachments.Add(path);
            }
            m.Save();
            return m;
        }

        /// <summary>
        /// Runs act answering its dialogs: ArchiveEmail, once the contacts found from the mail are
        /// ticked, with Archive E-Mail; any other is closed. Returns what was shown.
        /// </summary>
        static List<string> Archiving(Action act, string status = null)
        {
            List<string> shown = new List<string>();
            // Counts the calls that found the dialog open with no contact ticked yet.
            int waits = 0;
            TestUtil.Answering(act, f =>
            {
                ArchiveEmail ae = f as ArchiveEmail;
                // Any other form, such as the add-in's message boxes, is recorded by its title and
                // closed with OK.
                if (ae == null) { shown.Add(f.Text); f.DialogResult = DialogResult.OK; return; }
                // Returning leaves the dialog open until the callback's next call, so the contact
                // search has time to tick the sender. On the 75th call with nothing ticked,
                // ++waits gives 75, the test fails, and the code goes on to click cancel.
                if (ae.sugarItemSelector.SelectedCount == 0 && ++waits < 75) return;
                shown.Add("ArchiveEmail");
                // The status is written after the contact is ticked and before the click, so it is
                // part of the archived e-mail.
                if (status != null) ae.EmailPropsItem["status"] = status;
                TestUtil.Click(ae, ae.sugarItemSelector.SelectedCount > 0 ? "archive" : "cancel");
            });
            return shown;
        }

        /// <summary>
        /// Lists the module's records that match the condition in query; tests call Single on the
        /// result, so a missing or duplicate record fails them.
        /// </summary>
        static List<DataItem> Records(SugarOfficeContext ctx, string module, string query)
        {
            return ctx.SugarWrapper.GetItems(module, null, 0, 100, DateTime.MinValue, false, query, "");
        }

        [Fact]
        public void Job6ArchivesTheSelectedMailToTheContactFoundFromItsSender()
        {
            using (CrmServer crm = new CrmServer())
            {
                // "CRM Archived" is the category the mail must carry once it is archived.
                string anna = Seed(crm, "anna.j6@example.com", "CRM Archived");
                using (Host h = new Host(true))
                {
                    Outlook.MailItem mail = Received(h.App, "J6 order", "anna.j6@example.com", "j6-order.txt");
                    h.Select(mail);
                    // The mail has no link yet, so the label shows "----" where a record name
                    // goes.
                    Assert.Equal("<>Sugar [----]", h.Label);
                    // Only the ArchiveEmail dialog appears; no message box follows the archive.
                    Assert.Equal(new[] { "ArchiveEmail" }, Archiving(h.Press));

                    // The e-mail record is found by subject and must be unique; its sender,
                    // contact relationship and attachment note are then checked one by one.
                    DataItem email = Records(h.Context, "Emails", "name = 'J6 order'").Single();
                    Assert.Equal("anna.j6@example.com", email["from_addr"]);
                    Assert.Equal(new[] { anna }, h.Context.SugarWrapper.Impl.GetRelationships("Emails", email.Id, "Contacts", ""));
                    // The attachment becomes a Notes record whose parent is the e-mail record.
                    Assert.Equal("j6-order.txt", Records(h.Context, "Notes", "parent_id = '" + email.Id + "'").Single()["filename"]);
                    // the mail remembers its link and gets the archiving category; the button shows the link
                    Assert.Equal(anna, MailItemUtils.GetProperty(h.Context, mail, "SugarId"));
                    Assert.Contains("CRM Archived", mail.Categories);
                    Assert.Contains("lorroRiaButton", h.Invalidated);
                    Assert.Equal("<>Sugar [Anna Berg]", h.Label);
                }
                Options("", false);
            }
        }

        [Fact]
        public void Job7LinksAMailInItsWindowAndArchivesItWhenSent()
        {
            using (CrmServer crm = new CrmServer())
            {
                string anna = Seed(crm, "anna.j7@example.com");
                using (Host h = new Host(true))
                {
                    // A new, unsent mail shown in its own window; GetActiveItem must return it so
                    // that the button acts on that window.
                    Outlook.MailItem mail = (Outlook.MailItem)h.App.CreateItem(Outlook.OlItemType.olMailItem);
                    mail.To = "Anna Berg <anna.j7@example.com>"; mail.Subject = "J7 delivery"; mail.Body = "We deliver on Friday.";
                    mail.Display();
                    Assert.NotNull(h.AddIn.GetActiveItem());
                    // Pressing only links the draft: the label names the contact, but no Emails
                    // record exists until the mail is sent.
                    Assert.Equal(new[] { "ArchiveEmail" }, Archiving(h.Press));
                    Assert.Equal("<>Sugar [Anna Berg]", h.Label);
                    Assert.Empty(Records(h.Context, "Emails", "name = 'J7 delivery'"));

                    // Sending archives it. The only form shown is a box titled "LorroRia Add-In",
                    // closed with OK, and the record's sender is the profile user.
                    Assert.Equal(new[] { "LorroRia Add-In" }, Archiving(mail.Send));
                    DataItem email = Records(h.Context, "Emails", "name = 'J7 delivery'").Single();
                    Assert.Equal("sales@example.com", email["from_addr"]);
                    Assert.Equal(new[] { anna }, h.Context.SugarWrapper.Impl.GetRelationships("Emails", email.Id, "Contacts", ""));
                    // After sending the mail is in Sent Items and no active item remains.
                    Assert.Equal("Sent Items", mail.Parent.Name);
                    Assert.Null(h.AddIn.GetActiveItem());
                }
            }
        }

        /// <summary>
        /// Runs one Outlook item through a Synchronizer from the Outlook repository to the CRM
        /// repository without going through the button. Synch must succeed; Finish is called on the
        /// adapter afterwards, and the CRM id that Synch gives is returned.
        /// </summary>
        static string SyncedBehindTheCheck(SugarOfficeContext ctx, string module, string entryId)
        {
            OutlookAdapter oa = new OutlookAdapter();
            Synchronizer s = new Synchronizer(RepositoryInfo.Get("Outlook"), oa, RepositoryInfo.Get("Sugar"), new SugarAdapter(ctx));
            string id;
            Assert.True(s.Synch(oa.GetItemById(module, entryId), null, out id));
            oa.Finish();
            return id;
        }

        [Fact]
        public void Job8SynchronisesOutlookItemsBehindTheLicenceCheckAndRelatesThem()
        {
            using (CrmServer crm = new CrmServer())
            {
                Seed(crm, "anna.j8@example.com");
                using (Host h = new Host(true))
                {
                    Outlook.TaskItem task = (Outlook.TaskItem)h.App.CreateItem(Outlook.OlItemType.olTaskItem);
                    task.Subject = "J8 task"; task.DueDate = DateTime.Today.AddDays(2); task.Save();
                    Outlook.AppointmentItem call = (Outlook.AppointmentItem)h.App.CreateItem(Outlook.OlItemType.olAppointmentItem);
                    // The call starts at 9:00 tomorrow and lasts 15 minutes; the meeting starts
                    // two hours later, at 11:00, and lasts 60, so the two do not overlap.
                    call.Subject = "J8 call"; call.Categories = "Phone Calls"; call.Start = DateTime.Today.AddDays(1).AddHours(9); call.Duration = 15; call.Save();
                    Outlook.AppointmentItem meeting = (Outlook.AppointmentItem)h.App.CreateItem(Outlook.OlItemType.olAppointmentItem);
                    meeting.Subject = "J8 meeting"; meeting.Start = call.Start.AddHours(2); meeting.Duration = 60; meeting.Save();

                    // without a licence the button shows the licence dialog and nothing reaches the CRM
                    h.Select(task, call, meeting);
                    List<string> messages = new List<string>();
                    // Every form shown is recorded and closed: the licence dialog by its
                    // labelMessage text, any other by its title. Each text must mention
                    // email_archiving.
                    TestUtil.Answering(h.Press, f => { messages.Add(f is LicenseInfo ? TestUtil.Field<Label>(f, "labelMessage").Text : f.Text); f.Close(); });
                    Assert.NotEmpty(messages);
                    Assert.All(messages, m => Assert.Contains("email_archiving", m));
                    // Nothing reached the server: there is no Tasks record with the task's name.
                    Assert.Empty(Records(h.Context, "Tasks", "name = 'J8 task'"));

                    // behind the check: each item is synchronised, then related to the picked account
                    SynchronizedActivityInfoList infos = new SynchronizedActivityInfoList();
                    // Each tuple pairs a module with its item; infos keeps that order, so infos[1]
                    // is the call and infos[2] the meeting.
                    foreach (var (module, item) in new (string, Outlook.OutlookItem)[] { ("Tasks", task), ("Calls", call), ("Meetings", meeting) })
                        infos.Add(new SynchronizedActivityInfo(SyncedBehindTheCheck(h.Context, module, item.EntryID), item.EntryID, item, module));
                    Assert.Equal("J8 call", h.Context.SugarWrapper.GetItem("Calls", infos[1].SugarId).Name);
                    Assert.Equal("J8 meeting", h.Context.SugarWrapper.GetItem("Meetings", infos[2].SugarId).Name);

                    string acme = h.Context.SugarWrapper.SaveItem("Accounts", new Hashtable { { "name", "J8 Acme" } });
                    List<string> boxes = new List<string>();
                    bool related = false;
                    TestUtil.Answering(() => SynchronizedItemArchiver.DoArchiveSynchronizedItems("3 synchronised", infos), f =>
                    {
                        if (!(f is SynchronizedItemArchiver)) { boxes.Add(f.Text); f.DialogResult = DialogResult.OK; return; }
                        // The archiver dialog may reach the callback more than once; related makes
                        // the account pick and the click happen only on the first time.
                        if (related) return;
                        related = true;
                        TestUtil.Field<CrmItemSelector>(f, "sugarItemSelector").SelectItems(new[] { new CrmItemInfo(acme, "J8 Acme", "Accounts") });
                        // Queued with BeginInvoke so this callback returns before the archive
                        // handler runs and opens its message box.
                        f.BeginInvoke((Action)(() => TestUtil.Click(f, "archive"))); // its message box is answered by the next ticks
                    });
                    // The only other form is the box titled "LorroRia Synchronizer", closed with
                    // OK.
                    Assert.Equal(new[] { "LorroRia Synchronizer" }, boxes);
                    // The account must be related to each synchronised item in that item's own
                    // module.
                    foreach (SynchronizedActivityInfo i in infos)
                        Assert.Equal(new[] { i.SugarId }, h.Context.SugarWrapper.Impl.GetRelationships("Accounts", acme, i.SugarItemType, ""));
                }
            }
        }

        [Fact]
        public void Job4TheButtonInWordArchivesTheOpenDocumentAsANoteToItsLinkedRecord()
        {
            using (CrmServer crm = new CrmServer())
            {
                string anna = Seed(crm, "anna.j4@example.com");
                string file = Path.Combine(Path.GetTempPath(), "j4-offer.doc");
                File.WriteAllText(file, "Offer J4 for Anna");
                // Word as the example host plays it: the document open, the add-in loaded, no ribbon
                Word.Application word = new Word.Application();
                // Word's interop Open takes every parameter by reference, so the path and
                // Missing.Value are boxed once; Missing.Value fills each parameter left at its
                // default.
                object name = file, m = Missing.Value;
                Word.Document doc = word.Documents.Open(ref name, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
                // These three custom properties link the document to the seeded contact, and the
                // button caption below shows that contact's name.
                foreach (var p in new[] { ("SugarItem", "Anna Berg"), ("SugarId", anna), ("SugarType", "Contacts") })
                    OfficeSupport.setPropertyWord(doc, p.Item1, p.Item2);
                Connector.Connect addIn = new Connector.Connect();
                Array custom = new object[0];
                addIn.OnConnection(word, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
                addIn.OnStartupComplete(ref custom);
                // With no ribbon, the add-in adds exactly one button to the Standard command bar;
                // Single fails if there are none or several.
                CommandBarButton b = word.CommandBars["Standard"].Controls.OfType<CommandBarButton>().Single();
                Assert.Equal("<>Sugar [Anna Berg]", b.Caption);

                List<string> shown = new List<string>();
                // Forms other than ArchiveDocument are recorded by title and closed with OK.
                // ArchiveDocument gets one queued click on archive, so shown must read "archive"
                // and then "Finished archiving".
                TestUtil.Answering(b.Execute, f =>
                {
                    if (!(f is ArchiveDocument)) { shown.Add(f.Text); f.DialogResult = DialogResult.OK; }
                    else if (!shown.Contains("archive")) { shown.Add("archive"); f.BeginInvoke((Action)(() => TestUtil.Click(f, "archive"))); }
                });
                Assert.Equal(new[] { "archive", "Finished archiving" }, shown);
                DataItem note = Records(addIn.SugarOfficeContext, "Notes", "parent_id = '" + anna + "'").Single();
                // The note is named after the file without its extension: j4-offer.doc gives
                // j4-offer.
                Assert.Equal("j4-offer", note.Name);
                // The server keeps the upload in the folder named after its database path plus
                // ".upload", in a file named by the note's id, with the document's text.
                Assert.Equal("Offer J4 for Anna", File.ReadAllText(Path.Combine(crm.Db + ".upload", note.Id)));
                addIn.OnBeginShutdown(ref custom);
                addIn.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                // Disconnecting removes the button the add-in added.
                Assert.Empty(word.CommandBars["Standard"].Controls);
            }
        }

        [Fact]
        public void Job13RibbonLabelFollowsTheSelectionLegacyButtonAndReconnectAfterResume()
        {
            using (CrmServer crm = new CrmServer())
            {
                Seed(crm, "anna.j13@example.com");
                Outlook.MailItem linked, plain;
                using (Host h = new Host(true))
                {
                    // The markup must declare the button lorroRiaButton, and each callback it
                    // names must be a public method of Connector.Connect, since GetMethod without
                    // binding flags finds only public ones and the ribbon binds callbacks by name.
                    XElement ui = XElement.Parse(h.Markup);
                    XElement button = ui.Descendants().Single(e => e.Name.LocalName == "button");
                    Assert.Equal("lorroRiaButton", (string)button.Attribute("id"));
                    foreach (string callback in new[] { (string)ui.Attribute("onLoad"), (string)button.Attribute("onAction"), (string)button.Attribute("getLabel"), (string)button.Attribute("getImage") })
                        Assert.NotNull(typeof(Connector.Connect).GetMethod(callback));
                    Assert.NotNull(h.AddIn.GetButtonImage(null));

                    linked = Received(h.App, "J13 linked", "x@example.com", null);
                    plain = Received(h.App, "J13 plain", "y@example.com", null);
                    // Only linked is tied to a record, an account; plain stays unlinked.
                    MailItemUtils.SetMailItemsItem(h.Context, linked, new[] { new CrmItemInfo("1", "Acme", "Accounts") }, null, "");
                    h.Select(linked);
                    Assert.Equal("<>Sugar [Acme]", h.Label);
                    // Selecting both, with only one of them linked, gives "----" again.
                    h.Select(linked, plain);
                    Assert.Equal("<>Sugar [----]", h.Label);
                    // With a ribbon loaded, the add-in adds no command-bar button.
                    Assert.Empty(h.Explorer.CommandBars["Standard"].Controls);

                    // after the machine resumes, an open session is dropped and opened anew
                    Assert.True(h.Context.InitConnections(true));
                    string session = h.Context.SugarWrapper.Impl.Session;
                    // The private power-mode handler is called by reflection with a Resume event
                    // and a null sender; afterwards the wrapper must be connected with a different
                    // session id.
                    typeof(Connector.Connect).GetMethod("SystemEvents_PowerModeChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(h.AddIn, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Resume) });
                    Assert.True(h.Context.SugarWrapper.IsConnected());
                    Assert.NotEqual(session, h.Context.SugarWrapper.Impl.Session);
                }

                // a host without ribbon: the command-bar button, captioned from the selection, removed at shutdown
                Host old = new Host(false);
                CommandBarButton b = old.Explorer.CommandBars["Standard"].Controls.OfType<CommandBarButton>().Single();
                Assert.Equal("LorroRia", b.Tag);
                Assert.Equal("<>Sugar [----]", b.Caption);
                // Asked directly, the add-in connected without a ribbon returns empty markup.
                Assert.Equal("", ((IRibbonExtensibility)old.AddIn).GetCustomUI("Microsoft.Outlook.Explorer"));
                old.Select(linked);
                Assert.Equal("<>Sugar [Acme]", b.Caption);
                // Every form the button opens is closed; the caption keeps showing the linked
                // account afterwards.
                TestUtil.Answering(b.Execute, f => f.Close());
                Assert.Equal("<>Sugar [Acme]", b.Caption);
                old.Dispose();
                Assert.Empty(old.Explorer.CommandBars["Standard"].Controls);
            }
        }

        [Fact]
        public void ShutdownWithTheRibbonCompletesAndLeavesOpenedMailsAlone()
        {
            using (CrmServer crm = new CrmServer())
            {
                Seed(crm, "anna.sd@example.com");
                // Disposed before any mail is opened, so the add-in's shutdown has already run; a
                // mail displayed afterwards must not become its active item.
                Host h = new Host(true);
                h.Dispose();
                ((Outlook.MailItem)h.App.CreateItem(Outlook.OlItemType.olMailItem)).Display();
                Assert.Null(h.AddIn.GetActiveItem());
                // Closes every window still open and discards the unsaved draft.
                foreach (Outlook.Inspector i in h.App.Inspectors) i.Close(Outlook.OlInspectorClose.olDiscard);
            }
        }

        [Fact]
        public void EmailPropertyFieldsSetInTheDialogReachTheEmailRecord()
        {
            using (CrmServer crm = new CrmServer())
            {
                Seed(crm, "anna.props@example.com");
                using (Host h = new Host(true))
                {
                    Outlook.MailItem mail = Received(h.App, "Props order", "anna.props@example.com", null);
                    h.Select(mail);
                    // Archives with the status set to "replied" in the dialog; that value must
                    // reach both the e-mail record and the mail's own property.
                    Archiving(h.Press, "replied");
                    Assert.Equal("replied", Records(h.Context, "Emails", "name = 'Props order'").Single()["status"]);
                    Assert.Equal("replied", MailItemUtils.GetProperty(h.Context, mail, "status"));
                }
            }
        }

        [Fact]
        public void UntickingOneOfTwoPickedRecordsLeavesArchiveEnabled()
        {
            using (CrmServer crm = new CrmServer())
            {
                Seed(crm, "anna.ut@example.com");
                using (Host h = new Host(true))
                {
                    h.Select(Received(h.App, "Untick order", "anna.ut@example.com", "ut-order.txt"));
                    // Stays null until the dialog has been handled once; the guard below then
                    // ignores any later calls.
                    List<bool> enabled = null;
                    int waits = 0;
                    TestUtil.Answering(h.Press, f =>
                    {
                        // Cast without a check: ArchiveEmail must be the only form that reaches
                        // this callback.
                        ArchiveEmail ae = (ArchiveEmail)f;
                        CrmItemSelector s = ae.sugarItemSelector;
                        TreeView tree = TestUtil.Field<TreeView>(s, "treeViewSearch");
                        // Acts once, and only after the search tree has nodes. While nothing is
                        // ticked it waits, but only through 74 such calls; on the 75th it goes on.
                        if (enabled != null || tree.Nodes.Count == 0 || s.SelectedCount == 0 && ++waits < 75) return;
                        enabled = new List<bool>();
                        // an account picked besides the contact found from the sender, who is searched for and unticked
                        s.SelectItem(new CrmItemInfo("1", "Acme", "Accounts"));
                        // Ticking the Contacts module makes the search cover contacts.
                        TestUtil.Field<ListView>(s, "listViewModules").Items.Cast<ListViewItem>().First(i => ((CrmSearchInfo)i.Tag).module == "Contacts").Checked = true;
                        TestUtil.Field<TextBox>(s, "textBoxSearch").Text = "Anna";
                        TestUtil.Click(s, "buttonSearch");
                        // The contact must be the only ticked child node after the search.
                        // Unticking it leaves Acme as the one pick, and both archive buttons must
                        // stay enabled.
                        tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Checked).Checked = false;
                        enabled.Add(TestUtil.Field<Button>(ae, "archive").Enabled);
                        enabled.Add(TestUtil.Field<Button>(ae, "archiveAttachmentsBtn").Enabled);
                        TestUtil.Click(ae, "cancel");
                    });
                    Assert.Equal(new[] { true, true }, enabled);
                }
            }
        }

        [Fact]
        public void SavingTheCreateTabsWhereTheirFolderIsMissingFails()
        {
            // Save runs in a new, empty temp directory, where the folder it writes to does not
            // exist, and must throw IOException or a subclass of it. The working directory is
            // restored in finally, so other tests run from the usual one.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                Assert.ThrowsAny<IOException>(() => new CreateNewTabs().Save());
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void WithWinmailProtectionLinksLiveInTheLocalStoreAndACopyOfTheMailFindsThem()
        {
            using (CrmServer crm = new CrmServer())
            {
                string anna = Seed(crm, "anna.wm@example.com", "", true);
                try
                {
                    // A context and an Outlook application of the test's own, with no Host, so no
                    // add-in is loaded.
                    SugarOfficeContext ctx = TestUtil.NewContext();
                    Outlook.Application app = new Outlook.Application();
                    Outlook.MailItem mail = Received(app, "Winmail order", "anna.wm@example.com", null);
                    MailItemUtils.SetMailItemsItem(ctx, mail, new[] { new CrmItemInfo(anna, "Anna Berg", "Contacts") }, null, "");
                    // With winmail protection the link is not written to the mail's user
                    // properties, which stay at 0, but GetProperty still returns it.
                    Assert.Equal(0, mail.UserProperties.Count);
                    Assert.Equal(anna, MailItemUtils.GetProperty(ctx, mail, "SugarId"));

                    Thread.Sleep(1100); // another creation time: only the content hash can find the copy
                    // The copy has the same subject, sender and body as the original, so
                    // GetProperty finds it linked, while a mail with another subject gets an empty
                    // SugarItem.
                    Outlook.MailItem copy = Received(app, "Winmail order", "anna.wm@example.com", null);
                    Assert.Equal("Anna Berg", MailItemUtils.GetProperty(ctx, copy, "SugarItem"));
                    Assert.Equal("", MailItemUtils.GetProperty(ctx, Received(app, "Winmail other", "anna.wm@example.com", null), "SugarItem"));
                }
                finally
                {
                    // Turns winmail protection off again even when an assertion above fails.
                    Options("", false);
                }
            }
        }
    }
}
