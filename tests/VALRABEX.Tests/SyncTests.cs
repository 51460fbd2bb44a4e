/*
 * Runs synchronisation end to end, each test against its own CrmServer and a fresh Outlook store
 * folder. NewFolder builds the folder tree, and WithSettings stores the CRM login and points the
 * saved sync settings at that folder. The test body then drives the command-line Main through
 * reflection, buttons on the synchronizer window, the scheduler, or the adapters and Synchronizer
 * directly. Results are read back from the CRM with Crm and from the Outlook subfolders. Each sync
 * runs inside WithSettings, which restores the settings file and clears the static Outlook context
 * on exit, even when the test fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvteRen;
using VALRABEX.AddIn.Sugar.Office;
using VALRABEX.AddIn.Sugar.Office.Sync;
using VALRABEX.B.Sugar;
using VALRABEX.Common.Model;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace VALRABEX.Tests
{
    /// <summary>
    /// Synchronisation (EvteRen's window and command line) and the scheduled synchronisation. Each
    /// test syncs its own Outlook folder (a store folder with Contacts, Tasks and Calendar below it,
    /// chosen as the sync folder) with its own CRM, and puts the stored settings back afterwards.
    /// </summary>
    public class SyncTests
    {
        static Outlook.MAPIFolder NewFolder()
        {
            // The GUID in "N" format gives each call a top-level folder name of its own, so
            // earlier runs' folders cannot collide with it.
            Outlook.MAPIFolder root = new Outlook.Application().Session.Folders.Add("Sync " + Guid.NewGuid().ToString("N"));
            // The subfolders are created with their default item types, so items added under them
            // are contacts, tasks and appointments, as the casts in the tests expect.
            root.Folders.Add("Contacts", Outlook.OlDefaultFolders.olFolderContacts);
            root.Folders.Add("Tasks", Outlook.OlDefaultFolders.olFolderTasks);
            root.Folders.Add("Calendar", Outlook.OlDefaultFolders.olFolderCalendar);
            return root;
        }

        /// <summary>Runs the test with settings for the server and the folder; the stored settings are put back after.</summary>
        static void WithSettings(CrmServer crm, Outlook.MAPIFolder root, Action<SugarSettings> set, Action<SugarOfficeContext> test)
        {
            // The current file text is kept, or null when there is no file. The finally block can
            // then write back exactly what was there, or delete the file if none existed.
            string file = SugarSettings.SettingsFile, kept = File.Exists(file) ? File.ReadAllText(file) : null;
            OutlookAdapter.outlookContext = null; // the sync runs on the test's thread, as in EvteRen
            try
            {
                // The server's settings are stored before Load, so the settings loaded next start
                // from them.
                crm.StoreSettings("admin");
                SugarSettings ss = new SugarSettings();
                ss.Load();
                ss.outlookSynchFolderEntryId = root.EntryID;
                ss.outlookSynchFolderStoreId = root.StoreID;
                ss.outlookSynchFolderPath = root.FolderPath;
                // Category filters and scheduled tasks are emptied and full sync is turned off, so
                // leftovers in the stored settings cannot filter items or start syncs. The test's
                // own set action runs afterwards and may override any of these.
                ss.synchOutlookCategories = ss.synchSugarCategories = ss.synchSugarSkipCategories = ss.autoSyncTasks = "";
                ss.forceFullSync = false;
                set(ss);
                // Saved before the context is created, because NewContext builds from the settings
                // stored at that moment.
                ss.Save();
                SugarOfficeContext ctx = TestUtil.NewContext();
                // A failed login stops the test here instead of surfacing later inside a sync.
                Assert.True(ctx.InitConnections(true));
                test(ctx);
            }
            finally
            {
                // The scheduler test assigns a control here. Clearing it returns later tests to
                // the same-thread path.
                OutlookAdapter.outlookContext = null;
                if (kept == null) File.Delete(file); else File.WriteAllText(file, kept);
            }
        }

        static List<DataItem> Crm(SugarOfficeContext ctx, string module)
        {
            // Reads a module's items from the CRM through the context's wrapper. The tests call it
            // after each sync to count and inspect what arrived.
            return ctx.SugarWrapper.GetItems(module, null, 0, 100, DateTime.MinValue, false, "", "");
        }

        static Outlook.ContactItem Contact(Outlook.MAPIFolder root, string first, string last, string company)
        {
            // Items.Add on this subfolder yields a contact because the folder was created with the
            // contacts type.
            Outlook.ContactItem c = (Outlook.ContactItem)root.Folders["Contacts"].Items.Add();
            c.FirstName = first;
            c.LastName = last;
            c.CompanyName = company;
            c.Save();
            return c;
        }

        static ContactSynchronizerForm Shown()
        {
            // The window is shown modeless, so the test can set its controls and click its buttons
            // one after another.
            ContactSynchronizerForm f = new ContactSynchronizerForm();
            f.Show();
            return f;
        }

        /// <summary>EvteRen's Main with the arguments; its exit code, and what it printed in out.</summary>
        static int Main(string[] args, out string output)
        {
            // Console output goes to a StringWriter for the call. The finally block restores the
            // console and fills output even if Main throws.
            TextWriter console = Console.Out;
            StringWriter w = new StringWriter();
            Console.SetOut(w);
            try
            {
                // Main is a static non-public method, found by reflection. Its integer return is
                // the exit code the test checks.
                return (int)typeof(ContactSynchronizerForm).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
                output = w.ToString();
            }
        }

        [Fact]
        public void TheCommandLineSyncsTheModuleInTheDirectionAndWrongArgumentsGiveTheUsageAndAnErrorCode()
        {
            using (CrmServer crm = new CrmServer())
            {
                Outlook.MAPIFolder root = NewFolder();
                Outlook.TaskItem t = (Outlook.TaskItem)root.Folders["Tasks"].Items.Add();
                t.Subject = "Write the report";
                t.DueDate = new DateTime(2030, 3, 5, 17, 0, 0);
                t.Importance = Outlook.OlImportance.olImportanceHigh;
                t.Save();
                WithSettings(crm, root, ss => { }, ctx =>
                {
                    string output;
                    Assert.Equal(0, Main(new[] { "-module:Tasks", "-dir:o2s" }, out output));
                    Assert.Contains("Synchronizer finished", output);
                    DataItem task = Crm(ctx, "Tasks").Single();
                    Assert.Equal("Write the report", task.Name);
                    // High importance in Outlook arrives as the CRM priority "High".
                    Assert.Equal("High", task["priority"]);
                    // The CRM holds the due date in UTC with second precision, so the expected
                    // text converts the local time to UTC before formatting.
                    Assert.Equal(new DateTime(2030, 3, 5, 17, 0, 0).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"), task["date_due"]);

                    // The cases are: only a module, only a direction, an option given without a
                    // value, an unknown option, and an unknown direction. Each must give a
                    // non-zero code and print the usage text.
                    foreach (string[] wrong in new[] { new[] { "-module:Tasks" }, new[] { "-dir:s2o" }, new[] { "-module:Tasks", "-dir:s2o", "-s:forceFullSync" }, new[] { "-module:Tasks", "-dir:s2o", "-s:noSuchOption=1" }, new[] { "-module:Tasks", "-dir:sideways" } })
                    {
                        Assert.NotEqual(0, Main(wrong, out output));
                        Assert.Contains("Command Line usage instructions", output);
                    }
                    // Several failed runs name the Sugar-to-Outlook direction. The folder still
                    // holding only its one task shows that none of them synced anything.
                    Assert.Single(root.Folders["Tasks"].Items.Cast<object>());
                });
            }
        }

        [Fact]
        public void ContactsGoToTheCrmAndBackFromTheWindowWithPairsRemembered()
        {
            using (CrmServer crm = new CrmServer())
            {
                Outlook.MAPIFolder root = NewFolder();
                Outlook.ContactItem ann = Contact(root, "Ann", "Alpha", "Acme");
                WithSettings(crm, root, ss => { }, ctx =>
                {
                    ContactSynchronizerForm f = Shown();
                    Assert.Equal(root.FolderPath, TestUtil.Field<Label>(f, "labelOutlookFolder").Text);
                    // SelectedIndex is set from the enum value, so the combo box items must stay
                    // in the enum's order.
                    TestUtil.Field<ComboBox>(f, "comboBoxSynchWhat").SelectedIndex = (int)SugarSettings.SynchContacts.All;
                    TestUtil.Field<ComboBox>(f, "comboBoxSynchContactsAccounts").SelectedIndex = (int)SugarSettings.SynchContactsAccounts.FindOrCreateAccount;
                    TestUtil.Click(f, "buttonSynchContactsOutlook2Sugar");
                    DataItem crmAnn = Crm(ctx, "Contacts").Single();
                    Assert.Equal("Alpha", crmAnn["last_name"]);
                    // Find-or-create made an account from the company name and linked it through
                    // account_id.
                    Assert.Equal("Acme", Crm(ctx, "Accounts").Single(a => a.Id == (string)crmAnn["account_id"]).Name);

                    // a CRM contact comes to the folder; Ann, already paired, is not copied back
                    ctx.SugarWrapper.SaveItem("Contacts", new Hashtable { { "first_name", "Carl" }, { "last_name", "Gamma" }, { "email1", "carl@gamma.example" } });
                    TestUtil.Click(f, "buttonSynchContactsSugar2Outlook");
                    Outlook.Items items = root.Folders["Contacts"].Items;
                    // Sorting the full names makes the comparison independent of the folder's item
                    // order.
                    Assert.Equal(new[] { "Ann Alpha", "Carl Gamma" }, items.Cast<Outlook.ContactItem>().Select(c => c.FullName).OrderBy(n => n));

                    // only the changed one goes again: Ann is updated, Carl stays as he was
                    string carlModified = (string)Crm(ctx, "Contacts").Single(c => c.Name == "Carl Gamma")["date_modified"];
                    // Waiting over a second gives Ann's change a later time than the previous sync
                    // at whole-second precision, so it is seen as changed.
                    System.Threading.Thread.Sleep(1100);
                    ann.JobTitle = "CEO";
                    ann.Save();
                    TestUtil.Click(f, "buttonSynchContactsOutlook2Sugar");
                    List<DataItem> all = Crm(ctx, "Contacts");
                    Assert.Equal(2, all.Count);
                    Assert.Equal("CEO", all.Single(c => c.Id == crmAnn.Id)["title"]);
                    // An unchanged date_modified shows Carl was not written to the CRM again.
                    Assert.Equal(carlModified, all.Single(c => c.Name == "Carl Gamma")["date_modified"]);
                    f.Close();
                });
            }
        }

        [Fact]
        public void ASyncThatFailsInTheWindowShowsItsErrorInTheStatusBar()
        {
            using (CrmServer crm = new CrmServer())
            {
                WithSettings(crm, NewFolder(), ss => { }, ctx =>
                {
                    ContactSynchronizerForm f = Shown();
                    // The window was logged in by WithSettings, so the next sync tries to reach a
                    // server that is gone.
                    crm.Dispose(); // the CRM goes away after the login
                    StatusBar status = TestUtil.Field<StatusBar>(f, "statusBar");
                    // the click's error, handed on as the message loop hands an event handler's error on
                    Exception error = Assert.ThrowsAny<Exception>(() => TestUtil.Click(f, "buttonSynchTasksSugar2Outlook"));
                    // PerformClick lets the handler's exception escape directly. Passing it to
                    // OnThreadException takes the path the message loop would take, and the
                    // window's handler must put the message into the status bar.
                    Application.OnThreadException(error);
                    Assert.Contains("Connection refused", status.Text);
                    f.Close();
                });
            }
        }

        [Fact]
        public void AStoredSchedulerTaskIsRunBySyncSchedulerAtStartup()
        {
            using (CrmServer crm = new CrmServer())
            {
                Outlook.MAPIFolder root = NewFolder();
                Outlook.AppointmentItem meeting = (Outlook.AppointmentItem)root.Folders["Calendar"].Items.Add();
                meeting.Subject = "Kickoff";
                meeting.Start = new DateTime(2030, 4, 1, 10, 0, 0);
                meeting.Duration = 90;
                meeting.Recipients.Add("Zoe Zeta <zoe@zeta.example>");
                meeting.Save();
                // A second appointment carries the call category. The single Meetings item
                // asserted later shows it does not become a meeting.
                Outlook.AppointmentItem call = (Outlook.AppointmentItem)root.Folders["Calendar"].Items.Add();
                call.Subject = "Call Zoe";
                call.Categories = "Phone Calls";
                call.Save();
                // Attendees not found in the CRM are to be created as contacts.
                WithSettings(crm, root, ss => ss.synchAttendeesO2SMode = SugarSettings.SynchAttendeesO2SEnum.FindOrCreateContacts, ctx =>
                {
                    AutoSyncSettings dlg = new AutoSyncSettings();
                    dlg.Show();
                    // Adding Meetings with the dialog's defaults stores an Outlook-to-CRM startup
                    // task. It is saved as the comma-joined text asserted below.
                    TestUtil.Field<ComboBox>(dlg, "comboBoxModule").SelectedIndex = (int)SyncTaskModules.STM_Meetings;
                    TestUtil.Click(dlg, "buttonAdd");
                    TestUtil.Click(dlg, "buttonOK");
                    SugarSettings stored = new SugarSettings();
                    stored.Load();
                    Assert.Equal("STM_Meetings,STD_Outlook2Sugar,STSO_Startup", stored.autoSyncTasks);

                    // as the add-in starts it: the sync runs in the background, Outlook is reached on this thread
                    OutlookAdapter.outlookContext = new Control();
                    // Creating the handle lets background work be marshalled onto this thread
                    // through the control.
                    OutlookAdapter.outlookContext.CreateControl();
                    SyncScheduler scheduler = new SyncScheduler();
                    scheduler.Start();
                    string attendees = null;
                    try
                    {
                        // Polls every 100 ms for up to 60 seconds until the meeting's Attendees
                        // field is filled, because the scheduler syncs in the background.
                        for (DateTime end = DateTime.Now.AddSeconds(60); string.IsNullOrEmpty(attendees) && DateTime.Now < end; System.Threading.Thread.Sleep(100))
                        {
                            // DoEvents pumps this thread's messages so that work marshalled
                            // through the control can run while the loop waits.
                            Application.DoEvents();
                            DataItem m = Crm(ctx, "Meetings").SingleOrDefault();
                            attendees = m == null ? null : (string)new SugarAdapter(ctx).GetItemById("Meetings", m.Id)["Attendees"];
                        }
                    }
                    finally
                    {
                        // Stopped in finally, so a timeout or a failed read does not leave the
                        // scheduler running into later tests.
                        scheduler.Stop();
                    }
                    DataItem kickoff = Crm(ctx, "Meetings").Single();
                    Assert.Equal("Kickoff", kickoff.Name);
                    Assert.Equal("30", kickoff["duration_minutes"]);
                    DataItem zoe = Crm(ctx, "Contacts").Single();
                    Assert.Equal("Zoe Zeta", zoe.Name);
                    // The attendee text joins three parts with "|": the name with spaces written
                    // as "+", the address, and the id of the contact just created.
                    Assert.Equal("Zoe+Zeta|zoe@zeta.example|" + zoe.Id, attendees);
                });
            }
        }

        [Fact]
        public void WithoutALicenceTheSyncStopsAfterTheThirdItemAndShowsTheLicenceDialog()
        {
            using (CrmServer crm = new CrmServer())
            {
                Outlook.MAPIFolder root = NewFolder();
                // Four contacts, one more than the three items the free version allows.
                for (int i = 1; i <= 4; i++)
                    Contact(root, "P" + i, "Person", "");
                WithSettings(crm, root, ss => { }, ctx =>
                {
                    ContactSynchronizerForm f = Shown();
                    List<string> shown = new List<string>();
                    // The limit dialog is modal. Answering records each message it shows and
                    // closes it so the click can finish.
                    TestUtil.Answering(() => TestUtil.Click(f, "buttonSynchContactsOutlook2Sugar"),
                        d => { shown.Add(TestUtil.Field<Label>(d, "labelMessage").Text); d.Close(); });
                    // Exactly three of the four contacts reached the CRM before the sync stopped.
                    Assert.Equal(3, Crm(ctx, "Contacts").Count);
                    Assert.NotEmpty(shown);
                    Assert.All(shown, m => Assert.StartsWith("In free version synchronization is limited to 3 items", m));
                    f.Close();
                });
            }
        }

        [Fact]
        public void TheAdvancedCategoriesChooseWhatGoesToTheCrmAndTagWhatComesToOutlook()
        {
            using (CrmServer crm = new CrmServer())
            {
                Outlook.MAPIFolder root = NewFolder();
                Contact(root, "Ann", "Alpha", "").Categories = "Work";
                Contact(root, "Bob", "Beta", "").Categories = "Work, Private";
                Contact(root, "Cid", "Gamma", "");
                // Categories were assigned after Contact had already saved, so each contact is
                // saved again to store them.
                foreach (Outlook.ContactItem c in root.Folders["Contacts"].Items)
                    c.Save();
                WithSettings(crm, root, ss => { }, ctx =>
                {
                    ContactSynchronizerForm f = Shown();
                    TestUtil.Field<ComboBox>(f, "comboBoxSynchWhat").SelectedIndex = (int)SugarSettings.SynchContacts.All;
                    // The advanced dialog is modal, so its fields are filled and OK is clicked
                    // from the timer. The fields set the tag for items coming to Outlook, the
                    // category to send, and the category to skip.
                    TestUtil.Answering(() => TestUtil.Click(f, "buttonAdvanced"), d =>
                    {
                        TestUtil.Field<TextBox>(d, "textBoxOutlook").Text = "CRM";
                        TestUtil.Field<TextBox>(d, "textBoxSugar").Text = "Work";
                        TestUtil.Field<TextBox>(d, "textBoxSugarSkip").Text = "Private";
                        TestUtil.Click(d, "buttonOk");
                    });
                    TestUtil.Click(f, "buttonSynchContactsOutlook2Sugar");
                    // Only Ann goes. Bob carries Work but also Private, and the skip category
                    // wins; Cid has no category at all.
                    Assert.Equal(new[] { "Ann Alpha" }, Crm(ctx, "Contacts").Select(c => c.Name));

                    ctx.SugarWrapper.SaveItem("Contacts", new Hashtable { { "first_name", "Dan" }, { "last_name", "Delta" } });
                    TestUtil.Click(f, "buttonSynchContactsSugar2Outlook");
                    Outlook.ContactItem dan = root.Folders["Contacts"].Items.Cast<Outlook.ContactItem>().Single(c => c.FirstName == "Dan");
                    // A contact coming from the CRM is tagged with the Outlook category set in the
                    // dialog.
                    Assert.Equal("CRM", dan.Categories);
                    // The three original contacts plus Dan. None of the Outlook contacts was
                    // duplicated by the return sync.
                    Assert.Equal(4, root.Folders["Contacts"].Items.Count);
                    f.Close();
                });
            }
        }

        [Fact]
        public void WithTheCallCategoriesClearedMeetingsStayMeetingsWithEveryAttendee()
        {
            using (CrmServer crm = new CrmServer())
            {
                Outlook.MAPIFolder root = NewFolder();
                Outlook.AppointmentItem meeting = (Outlook.AppointmentItem)root.Folders["Calendar"].Items.Add();
                meeting.Subject = "Review";
                meeting.Start = new DateTime(2030, 4, 2, 10, 0, 0);
                meeting.Recipients.Add("Bo (Sales) Beta <bo@beta.example>");
                meeting.Recipients.Add("Zoe Zeta <zoe@zeta.example>");
                meeting.Save();
                // a skip list that ends in a separator skips only its own category
                WithSettings(crm, root, ss => { ss.synchAttendeesO2SMode = SugarSettings.SynchAttendeesO2SEnum.FindOrCreateContacts; ss.synchSugarSkipCategories = "Private;"; }, ctx =>
                {
                    ContactSynchronizerForm f = Shown();
                    // With the call categories empty, no appointment counts as a call. The calls
                    // sync creates nothing and the appointment goes as a meeting.
                    TestUtil.Field<TextBox>(f, "textBoxCallCategories").Text = "";
                    TestUtil.Click(f, "buttonSynchCallsOutlook2Sugar");
                    Assert.Empty(Crm(ctx, "Calls"));
                    TestUtil.Click(f, "buttonSynchMeetingsOutlook2Sugar");
                    Assert.Equal("Review", Crm(ctx, "Meetings").Single().Name);
                    // Both attendees become contacts, including the one whose display name holds
                    // parentheses.
                    Assert.Equal(new[] { "Bo (Sales) Beta", "Zoe Zeta" }, Crm(ctx, "Contacts").Select(c => c.Name).OrderBy(n => n));
                    f.Close();
                });
            }
        }

        [Fact]
        public void OneOutlookAdapterGivesCallCategoriesToCallsOnlyAndKnowsDeletedItems()
        {
            using (CrmServer crm = new CrmServer())
            {
                Outlook.MAPIFolder root = NewFolder();
                WithSettings(crm, root, ss => { }, ctx =>
                {
                    // One call and one meeting are created in the CRM at the same start time and
                    // assigned to the logged-in user.
                    foreach (string module in new[] { "Calls", "Meetings" })
                        ctx.SugarWrapper.SaveItem(module, new Hashtable { { "name", module + " J9" }, { "date_start", "2030-04-01 09:00:00" },
                            { "duration_hours", "1" }, { "duration_minutes", "0" }, { "assigned_user_id", ctx.SugarWrapper.Impl.UserId } });
                    OutlookAdapter oa = new OutlookAdapter();
                    SugarAdapter sa = new SugarAdapter(ctx);
                    // One OutlookAdapter serves both CRM-to-Outlook syncs, so the categories seen
                    // below come from the same instance.
                    foreach (string module in new[] { "Calls", "Meetings" })
                        new Synchronizer(RepositoryInfo.Get("Sugar"), sa, RepositoryInfo.Get("Outlook"), oa).Synch(module);
                    Outlook.AppointmentItem[] calendar = root.Folders["Calendar"].Items.Cast<Outlook.AppointmentItem>().ToArray();
                    Assert.Equal("Phone Calls", calendar.Single(a => a.Subject == "Calls J9").Categories);
                    // Only the call gets the call category; the meeting arrives with none.
                    Assert.Equal("", calendar.Single(a => a.Subject == "Meetings J9").Categories);

                    // a task in Deleted Items is deleted; one deleted for good syncs nothing
                    Outlook.TaskItem kept = (Outlook.TaskItem)root.Folders["Tasks"].Items.Add(), gone = (Outlook.TaskItem)root.Folders["Tasks"].Items.Add();
                    kept.Save();
                    gone.Save();
                    // The first Delete moves the item to Deleted Items, where IsItemDeleted
                    // already reports it deleted.
                    gone.Delete();
                    Assert.True(oa.IsItemDeleted(gone.EntryID));
                    Assert.False(oa.IsItemDeleted(kept.EntryID));
                    // The second Delete removes the item from Deleted Items for good.
                    gone.Delete();
                    string id;
                    // Syncing an item that no longer exists still returns true, with a null id and
                    // nothing created in the CRM.
                    Assert.True(new Synchronizer(RepositoryInfo.Get("Outlook"), oa, RepositoryInfo.Get("Sugar"), sa).Synch(oa.GetItemById("Tasks", gone.EntryID), null, out id));
                    Assert.Null(id);
                    Assert.Empty(Crm(ctx, "Tasks"));
                    // Finish is called once, after the last use of the adapter.
                    oa.Finish();
                });
            }
        }

        [Fact]
        public void HtmlToTextKeepsWordsApartAtSourceLineBreaks()
        {
            // The CRLF inside the paragraph becomes a space and the br becomes a newline, so the
            // words on either side stay apart.
            Assert.Equal("Hello world\nsecond line", SyncUtils.ConvertHTMLToText("<p>Hello\r\nworld<br>second line</p>"));
        }
    }
}
