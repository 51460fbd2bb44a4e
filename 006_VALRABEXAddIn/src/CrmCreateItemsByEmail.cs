/*
 * Builds a tabbed panel with one new CRM record per configured module, each filled from an e-mail
 * and editable in a property grid, then creates the records the user ticks. Init must run before
 * SaveSelected. Init keeps each record in its tab info, and the tab's check box carries that info
 * as Tag. SaveSelected walks those check boxes, saves dependencies first and collects the results
 * in createdItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;

namespace VALRABEX.AddIn
{
    /// <summary>
    /// One tab per module of vardefs\CreateTabs.xml (but Emails, which ArchiveEmail edits itself)
    /// with a new record filled from the mail. SaveSelected creates the ticked records and lists
    /// them in createdItems.
    /// </summary>
    public class CrmCreateItemsByEmail : System.Windows.Forms.UserControl
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private System.Windows.Forms.TabControl tabControlModules;
        /// <summary>
        /// One per tab; its Tag is the tab's CreateNewTabInfo, whose tag is the new CrmItem.
        /// </summary>
        private List<CheckBox> checks = new List<CheckBox>();

        /// <summary>
        /// The CrmItemInfo of each record SaveSelected created.
        /// </summary>
        public ArrayList createdItems = new ArrayList();

        public ToolContext ToolContext
        {
            get { return AddInUtils.AddInImpl.ToolContext; }
        }

        public CrmCreateItemsByEmail()
        {
            InitializeComponent();
            Loc.Localize(this, this.GetType().Name);
        }

        public void Init(MailItemInfo mail)
        {
            CreateNewTabs tabs = CreateNewTabs.Load();
            // Without a tab file no tab is added, so SaveSelected later creates nothing.
            if (tabs == null)
                return;
            List<CreateNewTabInfo> infos = new List<CreateNewTabInfo>(tabs.tabs);
            // A copy is sorted by tabOrder, so the tabs show in that order, and records with no
            // dependencies are saved in that order too.
            infos.Sort((a, b) => a.tabOrder.CompareTo(b.tabOrder));
            foreach (CreateNewTabInfo ti in infos)
            {
                CrmItem item = new CrmItem(ToolContext, ti.module, null);
                // Emails is skipped, and so is any item whose module comes back null.
                if (ti.module == "Emails" || item.module == null)
                    continue;
                item.Load();
                ToolContext.MailWrapper.InitCrmItemFromEmail(item, mail);
                // SaveSelected finds the record here, through the check box's Tag.
                ti.tag = item;

                CheckBox check = new CheckBox();
                check.Dock = DockStyle.Top;
                check.Text = ml.ml_string("CreateNewItem", "Create ") + ti.tabName;
                check.Tag = ti;
                checks.Add(check);
                System.Windows.Forms.PropertyGrid grid = new System.Windows.Forms.PropertyGrid();
                grid.Dock = DockStyle.Fill;
                grid.HelpVisible = false;
                grid.ToolbarVisible = false;
                grid.PropertySort = PropertySort.Alphabetical;
                grid.SelectedObject = new VALRABEX.Common.Model.PropertyGrid.CrmItemPropertyGridAdapter(item);
                TabPage page = new TabPage(ti.tabName);
                // Docking is laid out from the last added control back. The check box, added
                // second, takes the top strip first and the grid fills the rest.
                page.Controls.Add(grid);
                page.Controls.Add(check);
                tabControlModules.TabPages.Add(page);
            }
        }

        /// <summary>
        /// Creates the ticked records; a record another one depends on is created first.
        /// </summary>
        public void SaveSelected()
        {
            // Each call reports only its own records, and the new table stops a module from being
            // saved twice in this run.
            createdItems.Clear();
            Hashtable created = new Hashtable();
            foreach (CheckBox check in checks)
                Save(check, created);
        }

        /// <summary>
        /// Each AutoAssignment sets this record's thisField to moduleField of the record created
        /// for module, e.g. a contact's account_id to the new account's id.
        /// </summary>
        private void Save(CheckBox check, Hashtable created)
        {
            CreateNewTabInfo ti = (CreateNewTabInfo)check.Tag;
            if (!check.Checked || created.ContainsKey(ti.module))
                return;
            CrmItem item = (CrmItem)ti.tag;
            // The module is marked before its dependencies are followed, so a cycle returns at
            // once instead of recursing forever.
            created[ti.module] = item;
            foreach (CreateNewTabDependency d in ti.depends ?? new CreateNewTabDependency[0])
            {
                CheckBox other = checks.Find(c => ((CreateNewTabInfo)c.Tag).module == d.module);
                // An unticked dependency is never saved and leaves nothing in created, so the
                // field keeps the value taken from the mail.
                if (other != null)
                    Save(other, created);
                CrmItem parent = created[d.module] as CrmItem;
                // For example, a ticked contact that depends on Accounts gets account_id set to
                // the id of the account saved just before it. A parent with no id yet is skipped.
                if (parent != null && parent.id != null)
                    item[d.thisField] = d.moduleField == "id" ? parent.id : parent[d.moduleField];
            }
            string id = item.Save();
            // String.Concat turns a null name into "", so records without a name, such as
            // contacts, fall back to first and last name.
            string name = String.Concat(item["name"]);
            if (name.Length == 0)
                name = (item["first_name"] + " " + item["last_name"]).Trim();
            log.Debug("Created " + ti.module + ": " + id + " " + name);
            createdItems.Add(new CrmItemInfo(id, name, ti.module));
        }

        private void InitializeComponent()
        {
            this.tabControlModules = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // tabControlModules
            // 
            this.tabControlModules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlModules.Location = new System.Drawing.Point(0, 0);
            this.tabControlModules.Name = "tabControlModules";
            this.tabControlModules.Size = new System.Drawing.Size(501, 558);
            this.tabControlModules.TabIndex = 0;
            // 
            // CrmCreateItemsByEmail
            // 
            this.Controls.Add(this.tabControlModules);
            this.Name = "CrmCreateItemsByEmail";
            this.Size = new System.Drawing.Size(501, 558);
            this.ResumeLayout(false);
        }
    }
}
