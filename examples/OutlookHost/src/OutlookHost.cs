// Example host of the Office add-in Connector.Connect: it does Outlook's part on the Outlook
// stand-in (stubs/Office). It puts a few items into the stand-in's store, loads the add-in
// (IDTExtensibility2), takes its ribbon markup (IRibbonExtensibility) and calls the callbacks the
// markup names, shows the explorer with the add-in's button and a window for each opened item.
// With --no-ribbon it is an Outlook without ribbon: the add-in adds command-bar buttons instead.
// With --word FILE, --excel FILE or --access FILE it is that program (stand-in) with FILE open:
// a window with the document's name and the add-in's button.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using Access = Microsoft.Office.Interop.Access;

namespace OutlookHost
{
    /// <summary>The explorer window (or the document's); also the ribbon the add-in gets in its onLoad callback.</summary>
    class Host : Form, IRibbonUI
    {
        /// <summary>
        /// Set only by the Outlook constructor and null in a Word, Excel or Access window;
        /// ItemWindow reads host.app, and item windows are opened only from the Outlook inspector
        /// event.
        /// </summary>
        readonly Outlook.Application app;
        /// <summary>
        /// The single add-in instance: LoadAddIn connects it, and Callback reaches its ribbon
        /// callbacks by reflection.
        /// </summary>
        readonly Connector.Connect addIn = new Connector.Connect();
        /// <summary>
        /// Exists only in the Outlook window; the list's selection is copied into it so the
        /// explorer's selection matches what is highlighted.
        /// </summary>
        readonly Outlook.Explorer explorer;
        /// <summary>
        /// The explorer's bars in Outlook, the application's otherwise. Without a ribbon, Label and
        /// Press use the first CommandBarButton on its "Standard" bar as the add-in's button.
        /// </summary>
        readonly CommandBars bars;
        readonly ListBox list = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, FormattingEnabled = true };
        readonly Button button = new Button { Dock = DockStyle.Top, Height = 32 };
        /// <summary>
        /// The first button element of the ribbon markup. It stays null when loaded without a
        /// ribbon, and that null switches Label, Press and InvalidateControl over to the command
        /// bars.
        /// </summary>
        XElement ribbonButton;
        /// <summary>
        /// One empty array, passed by ref to every IDTExtensibility2 call from connect to
        /// disconnect.
        /// </summary>
        Array custom = new object[0];

        [STAThread]
        static void Main(string[] args)
        {
            bool ribbon = !args.Contains("--no-ribbon");
            // The flag must be followed by the file path, which is read from args[i + 1].
            // Substring(2) drops the dashes, so "--excel book.xlsx" gives kind "excel" and file
            // "book.xlsx".
            int i = Array.FindIndex(args, a => a == "--word" || a == "--excel" || a == "--access");
            Application.Run(i < 0 ? new Host(ribbon) : new Host(args[i].Substring(2), args[i + 1], ribbon));
        }

        /// <summary>Word, Excel or Access (kind) with the file open: its name and the add-in's button.</summary>
        Host(string kind, string file, bool ribbon)
        {
            object application;
            // Only "word" and "excel" are tested; any other kind found by Main is "access" and
            // takes the last branch.
            if (kind == "word")
            {
                Word.Application word = new Word.Application();
                // Word's Open takes all its parameters by ref, so the file name is boxed once and
                // Missing fills the fifteen optional ones.
                object name = file, m = System.Reflection.Missing.Value;
                word.Documents.Open(ref name, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
                application = word; bars = word.CommandBars;
            }
            else if (kind == "excel")
            {
                Excel.Application excel = new Excel.Application();
                excel.Workbooks.Open(file);
                application = excel; bars = excel.CommandBars;
            }
            else
            {
                Access.Application access = new Access.Application();
                access.OpenCurrentDatabase(file);
                application = access; bars = access.CommandBars;
            }
            // Capitalises the kind for the title and the ribbon id, e.g. "excel" gives "Excel" and
            // the ribbon id "Microsoft.Excel.Workbook".
            string program = char.ToUpper(kind[0]) + kind.Substring(1);
            Text = Path.GetFileName(file) + " - " + program + " (example host)";
            Width = 480; Height = 160;
            LoadAddIn(application, "Microsoft." + program + (kind == "word" ? ".Document" : kind == "excel" ? ".Workbook" : ".Database"), ribbon);
            // After a press, the label is asked for again only if the add-in invalidated the
            // ribbon; ShowButton without draw keeps the label already shown.
            button.Click += (s, e) => { Press(bars); ShowButton(); };
            Controls.AddRange(new Control[] { new Label { Dock = DockStyle.Fill, Text = Path.GetFullPath(file) }, button });
        }

        Host(bool ribbon)
        {
            app = new Outlook.Application();
            Text = "Inbox - Outlook (example host)";
            Width = 560; Height = 360;
            Outlook.NameSpace ns = app.GetNamespace("MAPI");
            ns.SetProfileUser("Tom Hall <tom.hall@example.com>");
            AddItems(ns);
            // The explorer and its bars must exist before LoadAddIn, because LoadAddIn ends with
            // ShowButton(true), which reads bars.
            explorer = app.Explorers.Add(ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox));
            explorer.Activate();
            bars = explorer.CommandBars;
            LoadAddIn(app, "Microsoft.Outlook.Explorer", ribbon);
            // BeginInvoke queues the window for the form's message loop instead of building it
            // inside the event. Show(this) makes the window owned, so Invalidate can reach it
            // through OwnedForms.
            app.Inspectors.NewInspector += i => BeginInvoke((Action)(() => new ItemWindow(this, i).Show(this)));

            Button newMail = new Button { Dock = DockStyle.Bottom, Text = "New mail" };
            newMail.Click += (s, e) => ((Outlook.MailItem)app.CreateItem(Outlook.OlItemType.olMailItem)).Display();
            // Shows the folder name, the topic and the categories in brackets when there are any,
            // e.g. "Inbox: Order 1042".
            list.Format += (s, e) => { var i = (Outlook.OutlookItem)e.ListItem; e.Value = i.Parent.Name + ": " + i.ConversationTopic + (i.Categories == "" ? "" : "  [" + i.Categories + "]"); };
            // The explorer's selection is rebuilt from scratch to match the list before the label
            // is refreshed.
            list.SelectedIndexChanged += (s, e) => { explorer.ClearSelection(); foreach (object o in list.SelectedItems) explorer.AddToSelection(o); ShowButton(); };
            list.DoubleClick += (s, e) => (list.SelectedItem as Outlook.OutlookItem)?.Display();
            // Reload rereads every folder after the add-in's action, then refreshes the label.
            button.Click += (s, e) => { Press(bars); Reload(); };
            Controls.AddRange(new Control[] { list, button, newMail });
            // LoadAddIn subscribed its own FormClosing handler earlier, and handlers run in
            // subscription order, so the add-in is shut down and disconnected before Outlook
            // quits.
            FormClosing += (s, e) => app.Quit();
            Reload();
        }

        /// <summary>Loads the add-in (OnConnection, the ribbon unless without, OnStartupComplete); unloads it on close.</summary>
        void LoadAddIn(object application, string ribbonId, bool ribbon)
        {
            // The add-in is connected as at startup with the host's application object; AddInInst
            // is null.
            addIn.OnConnection(application, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            if (ribbon)
            {
                // Asks for the markup of this window type. First throws if the markup has no
                // button element.
                XElement ui = XElement.Parse(((IRibbonExtensibility)addIn).GetCustomUI(ribbonId));
                ribbonButton = ui.Descendants().First(e => e.Name.LocalName == "button");
                // The onLoad attribute names the add-in's method, which gets this form as its
                // IRibbonUI; the form's Invalidate methods redraw the labels.
                Callback((string)ui.Attribute("onLoad"), this);
            }
            addIn.OnStartupComplete(ref custom);
            // The label is first asked for only after OnStartupComplete, once the add-in has set
            // up its ribbon or command-bar button.
            ShowButton(true);
            // Unloads in host order: OnBeginShutdown first, then OnDisconnection with the
            // host-shutdown mode.
            FormClosing += (s, e) => { addIn.OnBeginShutdown(ref custom); addIn.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom); };
        }

        /// <summary>A received mail with an attachment from a contact, the contact, a task, a call and a meeting.</summary>
        static void AddItems(Outlook.NameSpace ns)
        {
            // Items.Add on a default folder gives that folder's item type, so the casts here match
            // the folder: mail in Inbox, contact in Contacts and so on.
            Outlook.MailItem mail = (Outlook.MailItem)ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Items.Add();
            mail.Subject = "Order 1042"; mail.Body = "Hello,\nplease find our order 1042 attached.\nAnna";
            mail.SenderName = "Anna Berg"; mail.SenderEmailAddress = "anna.berg@example.com"; mail.To = "Sales <sales@example.com>";
            // Marked as sent and received two hours ago; Sent being true makes ItemWindow show
            // this mail read-only with its sender and attachments.
            mail.Sent = true; mail.SentOn = mail.ReceivedTime = DateTime.Now.AddHours(-2);
            // The attachment is written to the temporary folder first, because Attachments.Add
            // takes a file path.
            string file = Path.Combine(Path.GetTempPath(), "order-1042.txt");
            File.WriteAllText(file, "10 x pallet wrap\n2 x label printer\n");
            mail.Attachments.Add(file);
            mail.Save();
            Outlook.ContactItem c = (Outlook.ContactItem)ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Add();
            c.FirstName = "Anna"; c.LastName = "Berg"; c.Email1Address = "anna.berg@example.com"; c.CompanyName = "Berg Logistics"; c.BusinessTelephoneNumber = "+46 8 555 0142";
            c.Save();
            Outlook.TaskItem t = (Outlook.TaskItem)ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderTasks).Items.Add();
            t.Subject = "Confirm order 1042"; t.Body = "Check stock, then confirm to Anna."; t.DueDate = DateTime.Today.AddDays(2);
            t.Save();
            Outlook.MAPIFolder cal = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
            // Each string is "subject|categories". The second has empty categories, so the list
            // shows no brackets for it. Both meetings start tomorrow at 10:00 and last 30 minutes.
            foreach (string s in new[] { "Call Anna about delivery|Phone Calls", "Delivery planning with Berg Logistics|" })
            {
                Outlook.AppointmentItem a = (Outlook.AppointmentItem)cal.Items.Add();
                a.Subject = s.Split('|')[0]; a.Categories = s.Split('|')[1];
                a.Start = DateTime.Today.AddDays(1).AddHours(10); a.Duration = 30;
                a.Save();
            }
        }

        /// <summary>The explorer lists Inbox, Sent Items, Contacts, Tasks and Calendar.</summary>
        void Reload()
        {
            // The selected objects are remembered before the list is cleared and reselected
            // afterwards only if the same objects are listed again.
            object[] selected = list.SelectedItems.Cast<object>().ToArray();
            list.Items.Clear();
            foreach (var f in new[] { Outlook.OlDefaultFolders.olFolderInbox, Outlook.OlDefaultFolders.olFolderSentMail, Outlook.OlDefaultFolders.olFolderContacts,
                Outlook.OlDefaultFolders.olFolderTasks, Outlook.OlDefaultFolders.olFolderCalendar })
                foreach (object o in app.Session.GetDefaultFolder(f).Items) list.Items.Add(o);
            foreach (object o in selected.Where(list.Items.Contains)) list.SetSelected(list.Items.IndexOf(o), true);
            ShowButton();
        }

        /// <summary>Calls the add-in's method that the ribbon markup names.</summary>
        internal object Callback(string name, params object[] args) => addIn.GetType().GetMethod(name).Invoke(addIn, args);

        /// <summary>
        /// The button's label: with a ribbon, getLabel's answer when it is drawn (new, or invalidated),
        /// else the label shown; without, the caption of the add-in's command-bar button.
        /// </summary>
        internal string Label(CommandBars bars, string shown, bool draw) => ribbonButton == null
            ? bars["Standard"].Controls.OfType<CommandBarButton>().Select(b => b.Caption).FirstOrDefault() ?? ""
            : draw ? (string)Callback((string)ribbonButton.Attribute("getLabel"), (object)null) : shown;

        /// <summary>Presses the add-in's button: its onAction with a ribbon, else a click on its command-bar button.</summary>
        internal void Press(CommandBars bars)
        {
            // onAction is called with a null control. Without a ribbon, Execute raises the
            // button's Click, and nothing happens when there is no button.
            if (ribbonButton != null) Callback((string)ribbonButton.Attribute("onAction"), (object)null);
            else bars["Standard"].Controls.OfType<CommandBarButton>().FirstOrDefault()?.Execute();
        }

        /// <summary>
        /// Without draw, a ribbon label keeps the current button text, so a redraw happens only on
        /// load or when the add-in invalidates.
        /// </summary>
        void ShowButton(bool draw = false) { button.Text = Label(bars, button.Text, draw); }

        /// <summary>
        /// Redraws the window's own label and that of every open item window, since they all show
        /// the same add-in button.
        /// </summary>
        public void Invalidate() { ShowButton(true); foreach (ItemWindow w in OwnedForms.OfType<ItemWindow>()) w.ShowButton(true); }
        /// <summary>
        /// Redraws only when the id matches the ribbon button's id attribute; other control ids are
        /// ignored.
        /// </summary>
        public void InvalidateControl(string ControlID) { if (ControlID == (string)ribbonButton?.Attribute("id")) Invalidate(); }

        /// <summary>An inspector: the item's fields, the add-in's button and, for an unsent mail, Send.</summary>
        class ItemWindow : Form
        {
            readonly Host host;
            readonly Outlook.Inspector inspector;
            readonly Button button = new Button { Dock = DockStyle.Top, Height = 32 };

            public ItemWindow(Host host, Outlook.Inspector inspector)
            {
                this.host = host; this.inspector = inspector;
                Outlook.OutlookItem item = (Outlook.OutlookItem)inspector.CurrentItem;
                Outlook.MailItem mail = item as Outlook.MailItem;
                // The title is the subject, or "Untitled" when it is empty, followed by "Message"
                // for mail or the item's MessageClass otherwise.
                Text = (item.Subject == "" ? "Untitled" : item.Subject) + " - " + (mail == null ? item.MessageClass : "Message");
                StartPosition = FormStartPosition.Manual; Left = 600; Width = 480; Height = 320;
                // Only an unsent mail can be edited; every other item, including the received
                // mail, opens read-only.
                bool edit = mail != null && !mail.Sent;
                TextBox to = new TextBox { Dock = DockStyle.Top, Text = mail?.To ?? "", ReadOnly = !edit, TabIndex = 0 }, subject = new TextBox { Dock = DockStyle.Top, Text = item.Subject, ReadOnly = !edit, TabIndex = 1 };
                // A multiline TextBox breaks lines only at "\r\n", so the "\n" line breaks in
                // stored bodies are converted first.
                TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true, Text = item.Body.Replace("\n", "\r\n"), ReadOnly = !edit, TabIndex = 2 };
                Button close = new Button { Dock = DockStyle.Bottom, Text = "Close" };
                close.Click += (s, e) => Close();
                Label info = new Label { Dock = DockStyle.Top, Text = mail == null ? "" : edit ? "To, subject and text:" : "From: " + mail.SenderName + " <" + mail.SenderEmailAddress + ">   Attachments: "
                    + string.Join(", ", mail.Attachments.Cast<Outlook.Attachment>().Select(a => a.FileName)) };
                // The body, docked to fill, comes first in the collection; WinForms docks the
                // later controls first, so the body takes the room the others leave.
                Controls.AddRange(new Control[] { body, subject, to, info, button, close });
                // Writes the edited fields back into the mail, and only when the window is
                // editable. It runs before Send and before a press, so the mail holds the text on
                // screen at that moment.
                Action apply = () => { if (edit) { mail.To = to.Text; mail.Subject = subject.Text; mail.Body = body.Text; } };
                if (edit)
                {
                    Button send = new Button { Dock = DockStyle.Bottom, Text = "Send" };
                    send.Click += (s, e) => { apply(); mail.Send(); Close(); };
                    Controls.Add(send);
                }
                // Presses with the inspector's own command bars, then refreshes this label and the
                // main list.
                button.Click += (s, e) => { apply(); host.Press(inspector.CommandBars); ShowButton(); host.Reload(); };
                // Closes the inspector with saving only while Outlook still lists it, then reloads
                // the main list so saved or sent items show.
                FormClosed += (s, e) => { if (host.app.Inspectors.Cast<Outlook.Inspector>().Contains(inspector)) inspector.Close(Outlook.OlInspectorClose.olSave); host.Reload(); };
                ShowButton(true);
            }

            /// <summary>
            /// Works like Host.ShowButton, but reads the inspector's command bars when there is no
            /// ribbon.
            /// </summary>
            public void ShowButton(bool draw = false) { button.Text = host.Label(inspector.CommandBars, button.Text, draw); }
        }
    }
}
