/*
 * A WinForms user control for searching CRM modules for a word and collecting the found items into
 * a selection list. On Load, LoadTree connects through the add-in, asks the CRM wrapper which
 * modules can be searched, and builds three parallel views from that list: a checkable module
 * list, one top-level tree node per module, and one context-menu entry per module. A search runs
 * FindItems for each ticked module and hangs the results under that module's node. Ticking an item
 * node calls SelectItem and unticking calls UnselectItem, and each call raises SelectionChanged.
 * The bottom list view, listViewSelected, is the single record of the selection: SelectedItems,
 * SelectedCount and IsItemSelected all read it, and the tree's check marks are kept in step with
 * it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using VALRABEX.AddIn;
using log4net;

namespace VALRABEX.AddIn
{
	/// <summary>
	/// This control is used to select Sugar CRM items
	/// </summary>
	public class CrmItemSelector: System.Windows.Forms.UserControl
	{
        /// <summary>
        /// One logger for the whole class, named after the declaring type.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// This overload takes plain integers and is used to switch tree repainting off and on with
        /// WM_SETREDRAW.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
        /// <summary>
        /// This overload takes pointers so that TreeItemHideCheckbox can pass the address of an
        /// unmanaged TVITEM block.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg,
            IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// WM_SETREDRAW with wParam 0 stops the window repainting, and with wParam 1 lets it
        /// repaint again. FillTree wraps its node inserts in this pair.
        /// </summary>
        private const int WM_SETREDRAW = 0x000B;


        /// <summary>
        /// Counts every entry in the bottom list, reserved entries included.
        /// </summary>
        [Category("User Defined"), Description("Count of selected items")]
        public int SelectedCount
        {
            get
            {
                return listViewSelected.Items.Count;
            }
        }
        /// <summary>
        /// Returns the selection in list order, built fresh from the list entries' Tags on each
        /// read.
        /// </summary>
        public Common.Model.CrmItemInfo[] SelectedItems
        {
            get
            {
                log.Debug("get_SelectedItems");
                
                List<Common.Model.CrmItemInfo> l = new List<Common.Model.CrmItemInfo>();

                for (int i = 0; i < listViewSelected.Items.Count; i++)
                {
                    // The `as` cast gives null for an entry whose Tag is not a CrmItemInfo, so
                    // such an entry shows up as a null element.
                    l.Add(listViewSelected.Items[i].Tag as Common.Model.CrmItemInfo);
                }

                log.Debug("get_SelectedItems: returning");
                return l.ToArray();                
            }
        }
		#region Delegates and Events

		/// <summary>
		/// The removing argument is true when an entry was taken out of the selection and false
		/// when one was added.
		/// </summary>
		public delegate void SelectionChangedEvent (object sender, bool removing);

		/// <summary>
		/// Backing field for the SelectionChanged event accessors.
		/// </summary>
		private SelectionChangedEvent selectionChanged;
        #endregion

        /// <summary>
        /// Items that ShowAutoItemsImpl places under the Contacts node and selects. The caller
        /// fills this list before calling ShowAutoItems.
        /// </summary>
        public List<Common.Model.CrmItemInfo> AutoItems = new List<Common.Model.CrmItemInfo>();

        private System.ComponentModel.IContainer components;
        private Panel p_ListViews;
        private ListView listViewSelected;
        private ProgressBar pb_Search;
        private Label labelStatus;
        private Splitter splitter;
        /// <summary>
        /// Rebuilt by LoadTree with a single Copy entry and attached to the selected-items list.
        /// </summary>
        private ContextMenu contextMenuSelectedItems = new ContextMenu();
        private ArrayList treeSugarItems = new ArrayList();
        /// <summary>
        /// Holds one "&lt;module&gt;..." entry per module node, in node order, followed by a
        /// separator and Copy. OnContextMenu depends on that order.
        /// </summary>
        private ContextMenu contextMenuFindRelated;
        /// <summary>
        /// When true, SelectItem drops every non-reserved entry before it adds a new one.
        /// </summary>
        private bool singleSelection;
        private Label labelSearchDescr;
        private Label labelSearch;
        private Button buttonSearch;
        private ImageList imageListSugarIcons;
        private ListView listViewModules;
        private TreeView treeViewSearch;
        private TextBox textBoxSearch;
        private Button buttonSettings;
        public ImageList imageListLorroRia;
        /// <summary>
        /// Read each time LoadTree and buttonSearch_Click run. Setting it after load changes
        /// searches at once, but the tree changes only at the next LoadTree.
        /// </summary>
        private bool allowDocuments;
        private bool allowContactsOnly;

        public void InitializeResources()
        {
        }

		/// <summary>
		/// InitializeComponent must run first, so that the controls exist before localization and
		/// focus touch them.
		/// </summary>
		public CrmItemSelector ()
		{
			InitializeComponent();

            VALRABEX.Common.Locale.Loc.Localize(this, this.GetType().Name);
            // set focus
            this.textBoxSearch.Focus();
		}
        /// <summary>
        /// The container disposes the two image lists, because they were created with
        /// this.components as their owner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Clean up any resources being used.
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }
		#region Control Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
            // Owns the image lists built below, so that Dispose can release them.
            this.components = new System.ComponentModel.Container();
            // Reads the image streams stored with this control's resources.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrmItemSelector));
            this.labelSearchDescr = new System.Windows.Forms.Label();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.labelSearch = new System.Windows.Forms.Label();
            this.imageListSugarIcons = new System.Windows.Forms.ImageList(this.components);
            this.listViewModules = new System.Windows.Forms.ListView();
            this.treeViewSearch = new System.Windows.Forms.TreeView();
            this.contextMenuFindRelated = new System.Windows.Forms.ContextMenu();
            this.buttonSettings = new System.Windows.Forms.Button();
            this.imageListLorroRia = new System.Windows.Forms.ImageList(this.components);
            this.p_ListViews = new System.Windows.Forms.Panel();
            this.listViewSelected = new System.Windows.Forms.ListView();
            this.labelStatus = new System.Windows.Forms.Label();
            this.splitter = new System.Windows.Forms.Splitter();
            this.pb_Search = new System.Windows.Forms.ProgressBar();
            // Layout is suspended while dozens of properties are set, and resumed once at the end.
            this.p_ListViews.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSearchDescr
            // 
            this.labelSearchDescr.AutoSize = true;
            this.labelSearchDescr.BackColor = System.Drawing.Color.Transparent;
            this.labelSearchDescr.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelSearchDescr.Location = new System.Drawing.Point(0, 8);
            this.labelSearchDescr.Name = "labelSearchDescr";
            this.labelSearchDescr.Size = new System.Drawing.Size(301, 13);
            this.labelSearchDescr.TabIndex = 0;
            this.labelSearchDescr.Text = "Select which SugarCRM modules to search for specified word:";
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSearch.Location = new System.Drawing.Point(0, 89);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(408, 20);
            this.textBoxSearch.TabIndex = 0;
            // KeyDown starts a search when Enter is pressed. KeyPress only swallows the Enter
            // character itself.
            this.textBoxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxSearch_KeyDown);
            this.textBoxSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxSearch_KeyPress);
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearch.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonSearch.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonSearch.Location = new System.Drawing.Point(416, 88);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(75, 22);
            this.buttonSearch.TabIndex = 1;
            this.buttonSearch.Text = "Search";
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // labelSearch
            // 
            this.labelSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSearch.BackColor = System.Drawing.Color.Transparent;
            this.labelSearch.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelSearch.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelSearch.Location = new System.Drawing.Point(0, 112);
            this.labelSearch.Name = "labelSearch";
            this.labelSearch.Size = new System.Drawing.Size(497, 28);
            this.labelSearch.TabIndex = 0;
            this.labelSearch.Text = "You may use wildcard character (%). For example, searching for \'%ter\' finds both " +
                "\'Diter\' and \'Peter\'";
            // 
            // imageListSugarIcons
            // 
            this.imageListSugarIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSugarIcons.ImageStream")));
            this.imageListSugarIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListSugarIcons.Images.SetKeyName(0, "");
            this.imageListSugarIcons.Images.SetKeyName(1, "");
            this.imageListSugarIcons.Images.SetKeyName(2, "");
            this.imageListSugarIcons.Images.SetKeyName(3, "");
            this.imageListSugarIcons.Images.SetKeyName(4, "");
            this.imageListSugarIcons.Images.SetKeyName(5, "");
            this.imageListSugarIcons.Images.SetKeyName(6, "");
            this.imageListSugarIcons.Images.SetKeyName(7, "");
            this.imageListSugarIcons.Images.SetKeyName(8, "");
            this.imageListSugarIcons.Images.SetKeyName(9, "");
            // 
            // listViewModules
            // 
            this.listViewModules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewModules.AutoArrange = false;
            this.listViewModules.BackColor = System.Drawing.SystemColors.Control;
            this.listViewModules.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // Ticking a module here saves it as selected in the add-in settings (see
            // listViewModules_ItemCheck). buttonSearch_Click and EnableControls read that saved
            // state.
            this.listViewModules.CheckBoxes = true;
            this.listViewModules.Location = new System.Drawing.Point(0, 31);
            this.listViewModules.Name = "listViewModules";
            this.listViewModules.Size = new System.Drawing.Size(488, 56);
            this.listViewModules.SmallImageList = this.imageListSugarIcons;
            this.listViewModules.TabIndex = 0;
            this.listViewModules.UseCompatibleStateImageBehavior = false;
            this.listViewModules.View = System.Windows.Forms.View.List;
            this.listViewModules.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewModules_ItemCheck);
            // 
            // treeViewSearch
            // 
            this.treeViewSearch.CheckBoxes = true;
            this.treeViewSearch.ContextMenu = this.contextMenuFindRelated;
            this.treeViewSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.treeViewSearch.ImageIndex = 0;
            this.treeViewSearch.ImageList = this.imageListSugarIcons;
            this.treeViewSearch.Indent = 19;
            this.treeViewSearch.ItemHeight = 16;
            this.treeViewSearch.Location = new System.Drawing.Point(0, 0);
            this.treeViewSearch.Name = "treeViewSearch";
            this.treeViewSearch.SelectedImageIndex = 0;
            this.treeViewSearch.Size = new System.Drawing.Size(496, 236);
            this.treeViewSearch.TabIndex = 2;
            // AfterCheck adds or removes the item according to the node's check state.
            this.treeViewSearch.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSearch_AfterCheck);
            // AfterSelect is routed to the same handler. Selecting a node therefore re-applies its
            // current check state: for a ticked node SelectItem returns early if the item is
            // already listed, and for an unticked one UnselectItem returns early if it is not.
            this.treeViewSearch.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewSearch_AfterCheck);
            // A right click selects the node under the mouse before the context menu appears, so
            // the menu handlers act on that node.
            this.treeViewSearch.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewSearch_MouseDown);
            // 
            // buttonSettings
            // 
            this.buttonSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonSettings.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonSettings.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonSettings.Location = new System.Drawing.Point(465, 3);
            this.buttonSettings.Name = "buttonSettings";
            this.buttonSettings.Size = new System.Drawing.Size(26, 26);
            this.buttonSettings.TabIndex = 4;
            this.buttonSettings.Text = "...";
            this.buttonSettings.Click += new System.EventHandler(this.buttonSettings_Click);
            // 
            // imageListLorroRia
            // 
            this.imageListLorroRia.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLorroRia.ImageStream")));
            this.imageListLorroRia.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListLorroRia.Images.SetKeyName(0, "");
            // 
            // p_ListViews
            // 
            this.p_ListViews.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            // Docked controls are laid out from the last one added to the first. So the tree takes
            // the top, then come the splitter and the status label, and listViewSelected fills
            // what is left, matching the design-time locations 0, 236, 240 and 256.
            this.p_ListViews.Controls.Add(this.listViewSelected);
            this.p_ListViews.Controls.Add(this.labelStatus);
            this.p_ListViews.Controls.Add(this.splitter);
            this.p_ListViews.Controls.Add(this.treeViewSearch);
            this.p_ListViews.Location = new System.Drawing.Point(0, 144);
            this.p_ListViews.Name = "p_ListViews";
            this.p_ListViews.Size = new System.Drawing.Size(496, 336);
            this.p_ListViews.TabIndex = 2;
            // 
            // listViewSelected
            // 
            this.listViewSelected.BackColor = System.Drawing.SystemColors.Control;
            this.listViewSelected.CheckBoxes = true;
            this.listViewSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewSelected.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewSelected.Location = new System.Drawing.Point(0, 256);
            this.listViewSelected.Name = "listViewSelected";
            this.listViewSelected.Size = new System.Drawing.Size(496, 80);
            this.listViewSelected.SmallImageList = this.imageListSugarIcons;
            this.listViewSelected.TabIndex = 3;
            this.listViewSelected.UseCompatibleStateImageBehavior = false;
            this.listViewSelected.View = System.Windows.Forms.View.SmallIcon;
            this.listViewSelected.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewSelected_ItemCheck);
            // 
            // labelStatus
            // 
            this.labelStatus.BackColor = System.Drawing.Color.Transparent;
            this.labelStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelStatus.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelStatus.Location = new System.Drawing.Point(0, 240);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(496, 16);
            this.labelStatus.TabIndex = 7;
            this.labelStatus.Text = "Archive to";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // splitter
            // 
            this.splitter.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.splitter.Location = new System.Drawing.Point(0, 236);
            // The splitter cannot shrink the tree, or the area below it, to less than 40 pixels.
            this.splitter.MinExtra = 40;
            this.splitter.MinSize = 40;
            this.splitter.Name = "splitter";
            this.splitter.Size = new System.Drawing.Size(496, 4);
            this.splitter.TabIndex = 6;
            this.splitter.TabStop = false;
            // 
            // pb_Search
            // 
            this.pb_Search.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            // The progress bar sits exactly over the Search button. EnableControls shows one and
            // hides the other.
            this.pb_Search.Location = new System.Drawing.Point(416, 88);
            this.pb_Search.Name = "pb_Search";
            this.pb_Search.Size = new System.Drawing.Size(75, 22);
            this.pb_Search.TabIndex = 9;
            this.pb_Search.Visible = false;
            // 
            // CrmItemSelector
            // 
            this.Controls.Add(this.p_ListViews);
            this.Controls.Add(this.labelSearchDescr);
            this.Controls.Add(this.textBoxSearch);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.listViewModules);
            this.Controls.Add(this.buttonSettings);
            this.Controls.Add(this.labelSearch);
            this.Controls.Add(this.pb_Search);
            this.Name = "CrmItemSelector";
            this.Size = new System.Drawing.Size(496, 480);
            // Load triggers LoadTree, which connects to the CRM and builds the module views.
            this.Load += new System.EventHandler(this.SugarItemSelector_Load);
            this.p_ListViews.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Passes through the add-in's shared tool context.
        /// </summary>
        public Common.ToolContext ToolContext
        {
            get { return AddInUtils.AddInImpl.ToolContext; }
        }


        /// <summary>
        /// Scans only top-level nodes and matches a module name against each node whose Tag is
        /// exactly a CrmSearchInfo, not a subclass. It returns the first match, or null when no
        /// module node has that name.
        /// </summary>
        private TreeNode FindModuleNode(string module)
        {
            for (int i = 0; i < this.treeViewSearch.Nodes.Count; i++)
            {
                TreeNode tn = this.treeViewSearch.Nodes[i];
                object o = tn.Tag;
                if (o != null &&
                    o.GetType() == typeof(Common.Model.CrmSearchInfo) &&
                    ((Common.Model.CrmSearchInfo)o).module == module)
                {
                    return tn;
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the module node by name with the same test as FindModuleNode and fills it. If
        /// LoadTree filtered that module out, no node matches and the items are dropped.
        /// </summary>
        private void FillTree(List<Common.Model.CrmItemInfo> sugarItems,string module)
        {
            for (int i = 0; i < this.treeViewSearch.Nodes.Count; i++)
            {
                TreeNode tn = this.treeViewSearch.Nodes[i];
                object o = tn.Tag;
                if (o != null &&
                    o.GetType() == typeof(Common.Model.CrmSearchInfo) &&
                    ((Common.Model.CrmSearchInfo)o).module == module)
                {
                    FillTree(sugarItems, tn);
                    return;
                }
            }
        }

        #region Code for going through the contacts at first start
        /// <summary>
        /// Must run on the UI thread, which is why ShowAutoItems invokes it. BeginUpdate on both
        /// views stops repainting while many items are added. Any exception is logged and
        /// swallowed, and the finally block always ends both updates, so the views repaint even
        /// after a failure.
        /// </summary>
        private void ShowAutoItemsImpl()
        {
            try
            {
                log.Debug("ShowAutoItemsImpl: Begin");

                listViewSelected.BeginUpdate();
                treeViewSearch.BeginUpdate();

                // Adds to whatever the Contacts node already holds, such as the last-selected
                // items added by LoadTree. If the Contacts module was filtered out, nothing
                // reaches the tree, but the items are still selected below.
                FillTree(this.AutoItems, "Contacts");

                // SelectItem skips items that are already listed, so an auto item that is already
                // in the selection is not added twice.
                foreach (Common.Model.CrmItemInfo sii in AutoItems)
                {
                    // SelectItem raises SelectionChanged itself.
                    SelectItem(sii);
                }

                log.Debug("Done");

            }
            catch (Exception e)
            {
                log.Debug("Problem in ShowAutoItemsImpl:", e);
            }
            finally
            {
                treeViewSearch.EndUpdate();
                listViewSelected.EndUpdate();
            }


            log.Debug("ShowAutoItemsImpl: End");
        }

        /// <summary>
        /// Can be called from a worker thread. Invoke blocks until ShowAutoItemsImpl has run on the
        /// thread that owns the tree's window. If Invoke throws, for example because the window
        /// handle does not exist yet, the calling thread sleeps two seconds and tries once more. A
        /// second failure is swallowed, and the items then stay unshown.
        /// </summary>
        public void ShowAutoItems()
        {
            log.Debug("ShowAutoItems: Begin");
            try
            {
                this.treeViewSearch.Invoke(new ShowAutoItemsDelegate(ShowAutoItemsImpl));
            }
            catch (Exception)
            {
                // Warning: 2nd attempt may fail too for unknown reasons...
                log.Debug("ShowAutoItems: 2nd attempt");
                Thread.Sleep(2000);
                try
                {
                    this.treeViewSearch.Invoke(new ShowAutoItemsDelegate(ShowAutoItemsImpl));                    
                }catch(Exception)
                {
                }
            }
            log.Debug("ShowAutoItems: Done");
        }





        /// <summary>
        /// Signature used to marshal ShowAutoItemsImpl onto the UI thread.
        /// </summary>
        public delegate void ShowAutoItemsDelegate();

        #endregion

        /// <summary>
        /// Managed copy of the native tree-view item structure. Its field order and types must
        /// match the native layout, because TreeItemHideCheckbox copies it byte for byte into
        /// unmanaged memory.
        /// </summary>
        public struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        };
        /// <summary>
        /// TVIF_STATE tells the control that only the state and stateMask fields are meant.
        /// TVIS_STATEIMAGEMASK selects the state-image bits, where the checkbox image index is
        /// kept.
        /// </summary>
        public const int TVIF_STATE = 8;
        public const int TVIS_STATEIMAGEMASK = 0xF000;

        public const int TV_FIRST = 0x1100;
        /// <summary>
        /// 0x1100 + 63 gives 0x113F, the set-item message sent by TreeItemHideCheckbox.
        /// </summary>
        public const int TVM_SETITEM = (TV_FIRST + 63);


        /// <summary>
        /// Appends one child node for each item whose itemType equals the parent module's name. It
        /// does not remove existing children: ClearTree and OnContextMenu clear first. Each new
        /// node is ticked when the item is already in the selection, so the tree reflects the
        /// current choice.
        /// </summary>
        private void FillTree(List<Common.Model.CrmItemInfo> sugarItems, TreeNode parent)
        {
            // We're filling so stop repainting //                                
            CrmItemSelector.SendMessage(this.treeViewSearch.Handle, WM_SETREDRAW, 0, 0);


            int foundCount = 0;
            // The parent must be a module node. Its Tag is cast to CrmSearchInfo, which throws for
            // an item node.
            string foundModule = ((Common.Model.CrmSearchInfo)parent.Tag).module;
            
            string module_localized = ((Common.Model.CrmSearchInfo)parent.Tag).module_localized;
            int iconInd = ((Common.Model.CrmSearchInfo)parent.Tag).icon_index;
            for (int i = 0; i < sugarItems.Count; i++)
            {
                Common.Model.CrmItemInfo sii = sugarItems[i];
                // Items from other modules in the same list are skipped. This is what lets
                // LoadTree pass the full last-selected list to every module node.
                if (sii.itemType.Equals(foundModule))
                {
                    TreeNode tn = new TreeNode(sii.name, iconInd, iconInd);
                    tn.Tag = sii;
                    tn.Checked = IsItemSelected(sii);
                    parent.Nodes.Add(tn);
                    foundCount++;
                }
            }
            // The count covers only nodes added by this call. For example, three matching contacts
            // turn "Contacts" into "Contacts (3)" and expand the node, while zero matches restore
            // the bare localized name.
            if (foundCount > 0)
            {
                parent.Text = module_localized + " (" + foundCount + ")";
                parent.Expand();
            }
            else
            {
                parent.Text = module_localized;
            }


            // Resume
            CrmItemSelector.SendMessage(this.treeViewSearch.Handle, WM_SETREDRAW, 1, 0);
            this.Refresh();
        }

        /// <summary>
        /// Empties every module node and drops the "(n)" count from its text. The cast relies on
        /// every top-level node carrying the CrmSearchInfo that LoadTree set.
        /// </summary>
        private void ClearTree()
        {
            log.Debug("ClearTree");
            for (int i = 0; i < treeViewSearch.Nodes.Count; i++)
            {
                treeViewSearch.Nodes[i].Nodes.Clear();
                treeViewSearch.Nodes[i].Text = ((Common.Model.CrmSearchInfo)treeViewSearch.Nodes[i].Tag).module_localized;
            }
            log.Debug("ClearTree: done");
        }
        /// <summary>
        /// Rebuilds all module-driven views from scratch. It runs on Load and again after the
        /// settings dialog. Without an add-in instance, as in a designer, it does nothing. The same
        /// Documents and Contacts-only filters are applied to the module list, the tree and the
        /// menu, which keeps menu index i pointing at tree node i for OnContextMenu.
        /// </summary>
        private void LoadTree()
        {
            if (AddInUtils.AddInImpl == null)
                return;

            log.Debug("LoadTree");
            // The status goes into the search box and is painted before the blocking connect.
            SetStatus(Common.Locale.ml.ml_string(82, "Connecting..."));
            // We shall always connect before doing something //
            AddInUtils.AddInImpl.Connect(this, false);


            // remove all nodes
            treeViewSearch.Nodes.Clear();
            listViewModules.Items.Clear();
            contextMenuFindRelated.MenuItems.Clear();
            this.contextMenuSelectedItems.MenuItems.Clear();
            // The menu is cleared and refilled each time, so a repeated LoadTree does not pile up
            // duplicate Copy entries.
            this.contextMenuSelectedItems.MenuItems.Add("Copy",new EventHandler(OnListItemCopy));
            this.listViewSelected.ContextMenu = contextMenuSelectedItems;
            SetStatus(Common.Locale.ml.ml_string(83, "Initializing..."));

            // GetSearchInfo is asked again by buttonSearch_Click, and both places filter it the
            // same way.
            Common.Model.CrmSearchInfo[] sio = AddInUtils.AddInImpl.ToolContext.CrmWrapper.GetSearchInfo();

            for (int i = 0; i < sio.Length; i++)
            {
                if (!AllowDocuments && sio[i].module.Equals("Documents"))
                    continue;
                if (AllowContactsOnly && !sio[i].module.Equals("Contacts"))
                    continue;

                ListViewItem lvw = new ListViewItem(sio[i].module_localized, sio[i].icon_index);
                lvw.Tag = sio[i];
                // Both the module list and the tree take their tick from the add-in's saved module
                // selection.
                lvw.Checked = AddInUtils.AddInImpl.IsModuleSelected(sio[i].module);
                listViewModules.Items.Add(lvw);

                contextMenuFindRelated.MenuItems.Add(sio[i].module_localized + "...", new EventHandler(OnContextMenu));

                // Add top level item
                TreeNode nd = new TreeNode(sio[i].module_localized, sio[i].icon_index, sio[i].icon_index);
                nd.Tag = sio[i];
                nd.Checked = AddInUtils.AddInImpl.IsModuleSelected(sio[i].module);
                treeViewSearch.Nodes.Add(nd);
                // The checkbox can only be removed once the node has been added to the tree,
                // because TVM_SETITEM needs the node's native handle.
                TreeItemHideCheckbox(treeViewSearch, nd);                
                // Each module node starts out holding the last selected items of its type, ticked
                // if they are still in the current selection.
                FillTree(AddInUtils.AddInImpl.GetLastSelectedItems(), nd);
            }
            // The separator and Copy are added after the loop, so their menu indexes lie past the
            // last module node.
            contextMenuFindRelated.MenuItems.Add("-");
            contextMenuFindRelated.MenuItems.Add("Copy", new EventHandler(OnTreeItemCopy));
            // Clears the status text from the search box once loading is finished.
            SetStatus("");
            if (treeViewSearch.Nodes.Count > 0)
                treeViewSearch.Nodes[0].EnsureVisible();

            log.Debug("LoadTree: Done");
        }

        /// <summary>
        /// Puts the item's name on the clipboard as text. Passing true keeps the data there after
        /// the application exits. A null item is ignored.
        /// </summary>
        private void ClipboardCopyItem(Common.Model.CrmItemInfo sii)
        {
            if (sii != null)
            {
                System.Windows.Forms.Clipboard.SetDataObject(sii.name, true); // copy content
            }
        }

        /// <summary>
        /// Acts only when exactly one list entry is highlighted. The entry's check mark plays no
        /// part here.
        /// </summary>
        public void OnListItemCopy(object sender, EventArgs ea)
        {
            log.Debug("Context menu clicked: " + sender + " : " + ea);

            if(this.listViewSelected.SelectedItems.Count == 1)
            {
                object o = this.listViewSelected.SelectedItems[0].Tag;
                if(o is Common.Model.CrmItemInfo)
                {
                    Common.Model.CrmItemInfo sii = o as Common.Model.CrmItemInfo;
                    ClipboardCopyItem(sii);
                }
            }            
        }
        /// <summary>
        /// Module nodes carry a CrmSearchInfo rather than a CrmItemInfo, so Copy on a module node
        /// does nothing.
        /// </summary>
        public void OnTreeItemCopy(object sender, EventArgs ea)
        {
            log.Debug("Context menu clicked: " + sender + " : " + ea);

            TreeNode tn = this.treeViewSearch.SelectedNode;
            if(tn != null)
            {
                object o = tn.Tag;
                if(o is Common.Model.CrmItemInfo)
                {
                    Common.Model.CrmItemInfo sii = o as Common.Model.CrmItemInfo;
                    ClipboardCopyItem(sii);
                }
            }
        }

        /// <summary>
        /// Each module entry is at the same index as its module node, so mi.Index picks the target
        /// module. The highlighted tree node must be an item node; for a module node nothing
        /// happens. For example, with a contact highlighted, choosing "Accounts..." clears the
        /// Accounts node and refills it with the accounts related to that contact.
        /// </summary>
        public void OnContextMenu(object sender, EventArgs ea)
        {
            log.Debug("Context menu clicked: " + sender + " : " + ea);
            if (sender is MenuItem)
            {
                MenuItem mi = sender as MenuItem;
                // The menu holds one entry per module node, in the same order, with the separator
                // and Copy entries after them.
                Common.Model.CrmSearchInfo csi = (Common.Model.CrmSearchInfo)this.treeViewSearch.Nodes[mi.Index].Tag;
                // select maching item //
                TreeNode tn = this.treeViewSearch.SelectedNode;
                if (tn != null)
                {
                    object o = tn.Tag;
                    if (o is Common.Model.CrmItemInfo)
                    {
                        Common.Model.CrmItemInfo csii = o as Common.Model.CrmItemInfo;
                        System.Collections.Generic.List<Common.Model.CrmItemInfo> l =
                            AddInUtils.AddInImpl.CrmWrapperAddIn.GetRelatedSearchItems(csii.itemType, csii.id, csi);

                        // Looks the target up again by module name. It normally returns the same
                        // node as the index lookup above.
                        TreeNode mainNode = FindModuleNode(csi.module);
                        if (mainNode != null)
                        {
                            mainNode.Nodes.Clear();
                            FillTree(l, mainNode);
                            mainNode.EnsureVisible();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The search box doubles as the status line. Application.DoEvents processes pending window
        /// messages, so the text paints while the caller keeps the UI thread busy, but other queued
        /// input is handled at that point too. Callers that need the typed word save it first and
        /// restore it afterwards.
        /// </summary>
        public void SetStatus(string status)
        {
            log.Debug("Search status:" + status);
            this.textBoxSearch.Text = status;
            Application.DoEvents();
        }
        private void SugarItemSelector_Load(object sender, System.EventArgs e)
        {
            LoadTree();
        }

        #region TreeItemHideCheckbox
        /// <summary>
        /// Clears the checkbox of one tree node. The TVITEM is copied into freshly allocated
        /// unmanaged memory, sent with TVM_SETITEM, and freed in finally even if sending throws.
        /// Setting state 0 under the state-image mask sets image index 0, which shows no checkbox.
        /// lpszText is left null, and because the mask has no text flag the control ignores it.
        /// </summary>
        private void TreeItemHideCheckbox(TreeView tv, TreeNode item)
        {
            TVITEM tvi = new TVITEM();
            tvi.hItem = item.Handle;
            tvi.mask = TVIF_STATE;
            tvi.stateMask = TVIS_STATEIMAGEMASK;
            tvi.state = 0;
            IntPtr ptrItem = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(tvi));
            try
            {
                // The memory is new and holds no earlier structure, so nothing old needs
                // releasing; hence false.
                System.Runtime.InteropServices.Marshal.StructureToPtr(tvi, ptrItem, false);
                SendMessage(tv.Handle, TVM_SETITEM, IntPtr.Zero, ptrItem);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrItem);
            }
        }
        #endregion

        /// <summary>
        /// Enable/disabled all controls while connecting (searching for items, for example)
        /// </summary>
        /// <param name="state">Enable/Disable</param>
        private void EnableControls(bool state, Common.Model.CrmSearchInfo[] infos)
        {
            this.textBoxSearch.Enabled = state;
            this.pb_Search.Visible = !state;
            this.buttonSearch.Visible = state;
            this.listViewModules.Enabled = state;
            if (!state)
            {
                // The bar's maximum is the number of modules ticked in the settings. With three
                // ticked modules the maximum is 3, and each module searched advances it by one.
                // This count does not apply the Documents and Contacts-only filters.
                int n = 0;
                foreach (Common.Model.CrmSearchInfo c in infos)
                {
                    if (AddInUtils.AddInImpl.IsModuleSelected(c.module))
                    {
                        n++;
                    }
                }
                this.pb_Search.Maximum = n;
                this.pb_Search.Value = 0;
            }
        }

        #region Events

        /// <summary>
        /// Fires when user pressed button "Search for".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSearch_Click(object sender, System.EventArgs e)
        {
            log.Debug("buttonSearch_Click");
            // save searching word
            string w = textBoxSearch.Text;
            try
            {
                ClearTree();
                log.Debug("Searching: " + w);

                // search
                if (w.Length == 0)
                    return;

                Common.Model.CrmSearchInfo[] sio = AddInUtils.AddInImpl.ToolContext.CrmWrapper.GetSearchInfo();

                EnableControls(false, sio);

                for (int i = 0; i < sio.Length; i++)
                {
                    if (!AllowDocuments && sio[i].module.Equals("Documents"))
                        continue;
                    if (AllowContactsOnly && !sio[i].module.Equals("Contacts"))
                        continue;
                    // Modules not ticked in the module list are skipped, even if they pass the
                    // filters above.
                    if (AddInUtils.AddInImpl.IsModuleSelected(sio[i].module) == false)
                        continue;

                    SetStatus(Common.Locale.ml.ml_string(84, "Searching for ") + sio[i].module_localized + "...");

                    // The bar advances before each module's search, so it shows the module being
                    // searched.
                    pb_Search.Increment(1);

                    // Results are routed back to the module node by name.
                    List<Common.Model.CrmItemInfo> l =
                        AddInUtils.AddInImpl.CrmWrapperAddIn.FindItems(sio[i].module, w);

                    log.Debug("Found: " + l.Count + " items");

                    FillTree(l, sio[i].module);
                }
                log.Info("Checking disabled buttons");
            }
            catch (Exception ex)
            {
                // show web error
                log.Error("Error searching for: " + textBoxSearch.Text, ex);
                textBoxSearch.Text = "Error: " + ex.Message;
                Application.DoEvents();
                Thread.Sleep(3000);
            }
            // restore word
            textBoxSearch.Text = w;
            // controls //
            EnableControls(true, null);

            // show first result
            if (treeViewSearch.Nodes.Count > 0)
                treeViewSearch.Nodes[0].EnsureVisible();
            log.Debug("buttonSearch_Click: done");
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so the new state comes from e.NewValue
        /// rather than from the item. The choice is written to the settings at once.
        /// </summary>
        private void listViewModules_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            log.Debug("listViewModules_ItemCheck");
            Common.Model.CrmSearchInfo csi = (Common.Model.CrmSearchInfo)listViewModules.Items[e.Index].Tag;
            AddInUtils.AddInImpl.SelectModule(csi.module, e.NewValue == CheckState.Checked);
            AddInUtils.AddInImpl.SaveSettings();
            
            
            log.Debug("listViewModules_ItemCheck: done: " + csi.module);
        }

        /// <summary>
        /// After the connection settings dialog, the whole module view is rebuilt and reconnected.
        /// The current selection list is not touched.
        /// </summary>
        private void buttonSettings_Click(object sender, System.EventArgs e)
        {
            log.Debug("buttonSettings_Click");
            AddInUtils.AddInImpl.ShowConnectionSettings(this);

            this.LoadTree();
            log.Debug("buttonSettings_Click: done");
        }
        #endregion

        /// <summary>
        /// Scans the bottom list and compares each entry's Tag to the item with Equals. This is the
        /// only membership test that SelectItem, UnselectItem and FillTree use.
        /// </summary>
        private bool IsItemSelected(Common.Model.CrmItemInfo it)
        {
            for (int i = 0; i < listViewSelected.Items.Count; i++)
            {
                ListViewItem lvi = listViewSelected.Items[i];
                if (lvi.Tag == null || !lvi.Tag.Equals(it))
                    continue;

                log.Debug("IsItemSelected: true");
                return true;
            }
            log.Debug("IsItemSelected: false");
            return false;
        }


        /// <summary>
        /// Only nodes whose Tag is exactly a CrmItemInfo act. Module nodes return at once. Errors
        /// are logged and not rethrown, so a failed select or unselect leaves the check mark as the
        /// user set it.
        /// </summary>
        private void treeViewSearch_AfterCheck(object sender, TreeViewEventArgs e)
        {
            log.Debug("treeViewSearch_AfterCheck");
            try
            {
                if (e.Node.Tag == null || e.Node.Tag.GetType() != typeof(Common.Model.CrmItemInfo))
                    return;

                if (e.Node.Checked)
                {

                    SelectItem((Common.Model.CrmItemInfo)e.Node.Tag);
                }
                else
                {
                    UnselectItem((Common.Model.CrmItemInfo)e.Node.Tag);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in treeViewSearch_AfterCheck", ex);
            }
            log.Debug("treeViewSearch_AfterCheck: done");
        }

        /// <summary>
        /// Depth-first search that returns the first node, in pre-order, whose Tag equals the given
        /// object. It calls Equals on each Tag, so it relies on every node having a Tag, as all
        /// nodes built in this class do.
        /// </summary>
        private TreeNode FindTreeNode(TreeNode parent, object tag)
        {
            log.Debug("FindTreeNode parent, tag");
            for (int i = 0; i < parent.Nodes.Count; i++)
            {
                if (parent.Nodes[i].Tag.Equals(tag))
                    return parent.Nodes[i];

                TreeNode tnn = FindTreeNode(parent.Nodes[i], tag);
                if (tnn != null)
                {
                    log.Debug("FindTreeNode parent, tag: done. found.");
                    return tnn;
                }
            }
            log.Debug("FindTreeNode parent, tag: done. not found.");
            return null;
        }
        /// <summary>
        /// Also tests the module nodes themselves, then searches below each one. If the same item
        /// sits under several module nodes, only the first one found is returned.
        /// </summary>
        private TreeNode FindTreeNode(object tag)
        {
            log.Debug("FindTreeNode tag");
            for (int i = 0; i < treeViewSearch.Nodes.Count; i++)
            {
                if (treeViewSearch.Nodes[i].Tag.Equals(tag))
                {
                    log.Debug("FindTreeNode tag: found here");
                    return treeViewSearch.Nodes[i];

                }
                TreeNode tnn = FindTreeNode(treeViewSearch.Nodes[i], tag);
                if (tnn != null)
                {
                    log.Debug("FindTreeNode tag: found sub");
                    return tnn;
                }
            }
            log.Debug("FindTreeNode tag: done. not found.");
            return null;
        }
        /// <summary>
        /// ItemCheck fires before the change. A reserved entry's new value is forced back to
        /// Checked, so it can't be unticked. Unticking any other entry removes it from the
        /// selection through UnselectItem, which also unticks its tree node.
        /// </summary>
        private void listViewSelected_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            try
            {
                ListViewItem lvi = listViewSelected.Items[e.Index];
                if (lvi.Tag != null && lvi.Tag is Common.Model.CrmItemInfo)
                {
                    if (((Common.Model.CrmItemInfo)lvi.Tag).reserved)
                        e.NewValue = CheckState.Checked; // always checked
                }

                log.Debug("listViewSelected_ItemCheck");
                if (e.Index >= listViewSelected.Items.Count)
                {
                    log.Info("No items currently selected. Returning");
                    return;
                }

                if (e.NewValue != CheckState.Checked)
                {
                    log.Info("Item unchecked == deleting it");
                    if (listViewSelected.Items.Count > 0)
                        UnselectItem((Common.Model.CrmItemInfo)listViewSelected.Items[e.Index].Tag);
                }
                log.Debug("listViewSelected_ItemCheck: done");
            }
            catch (Exception ex)
            {
                log.Debug("Error trying to check item:", ex);
            }

        }

        #region Public interface

        /// <summary>
        /// When true, selecting a new item drops every other non-reserved entry first.
        /// </summary>
        [Category("User Defined"), Description("Count of selected items")]
        public bool SingleSelection
        {
            get { return singleSelection; }
            set { singleSelection = value; }
        }

        /// <summary>
        /// When false, the Documents module is left out of the module list, the tree, the context
        /// menu and searches.
        /// </summary>
        [Category("User Defined"), Description("Deal with Documents")]
        public bool AllowDocuments
        {
            get { return allowDocuments; }
            set { allowDocuments = value; }
        }
        /// <summary>
        /// When true, every module except Contacts is left out of the module list, the tree, the
        /// context menu and searches.
        /// </summary>
        [Category("User Defined"), Description("Only show Contacts")]
        public bool AllowContactsOnly
        {
            get { return allowContactsOnly; }
            set { allowContactsOnly = value; }
        }

        /// <summary>
        /// Does nothing when the item is not listed. Reserved entries are passed over, so a
        /// reserved item is never removed. Unticking the tree node raises AfterCheck, which calls
        /// this method again before the entry is removed.
        /// </summary>
        private void UnselectItem(Common.Model.CrmItemInfo sii)
        {
            log.Debug("UnselectItem:" + sii);
            try
            {
                if (IsItemSelected(sii) == false)
                    return;

                ListViewItem itemToRemove = null;
                for (int i = 0; i < listViewSelected.Items.Count; i++)
                {
                    ListViewItem lvi = listViewSelected.Items[i];
                    if (lvi.Tag != null && lvi.Tag is Common.Model.CrmItemInfo && ((Common.Model.CrmItemInfo)lvi.Tag).reserved)
                        continue; // skip reserved items
                    
                    if (lvi.Tag != null && lvi.Tag.Equals(sii))
                    {
                        TreeNode tn = FindTreeNode(lvi.Tag);
                        if (tn != null)
                        {
                            if (tn.Checked)
                                tn.Checked = false;
                        }

                        log.Debug("Removing item:" + lvi);
                        itemToRemove = lvi;
                        break;
                    }
                }
                // When unticking the node re-entered this method, the entry is gone and that call
                // has already notified.
                if (itemToRemove != null && itemToRemove.ListView != null)
                {
                    itemToRemove.Remove();

                    log.Debug("Removed");
                    OnSelectionChanged(true);
                    log.Debug("UnselectItem: done successfully");
                    return;
                }
            }
            catch (Exception ex)
            {
                log.Debug("Exception", ex);
            }

            log.Debug("UnselectItem: done");
        }

        /// <summary>
        /// Adds the item once and returns early if it is already listed. The list entry is added
        /// before the tree node is ticked. The AfterCheck raised by that tick calls SelectItem
        /// again, which then finds the item listed and returns, so the entry is neither duplicated
        /// nor announced twice.
        /// </summary>
        public void SelectItem(Common.Model.CrmItemInfo sii)
        {
            log.Debug("SelectItem:" + sii);
            if (IsItemSelected(sii))
                return;

            // unselect all others in case of single selection //
            if (singleSelection)
            {
                // Each listed entry is handed to UnselectItem, which removes it from this same
                // list while the loop runs, so the loop runs from the end; reserved entries stay.
                for (int i = listViewSelected.Items.Count - 1; i >= 0; i--)
                {
                    ListViewItem lvi = listViewSelected.Items[i];
                    UnselectItem((Common.Model.CrmItemInfo)lvi.Tag);
                }
            }

            // Add list element
            ListViewItem newItem = new ListViewItem(sii.name, sii.GetItemTypeInd(AddInUtils.AddInImpl.ToolContext));
            newItem.Tag = sii;
            newItem.Checked = true;
            listViewSelected.Items.Add(newItem);

            // Select proper node on tree view
            TreeNode tn = FindTreeNode(sii);
            if (tn != null)
            {
                tn.Checked = true;
            }

            // Raised once for each item actually added. Items already listed returned above
            // without notifying.
            OnSelectionChanged(false);
            log.Debug("SelectItem: done");
        }


        /// <summary>
        /// Calls SelectItem for each item in array order. With SingleSelection on, only the last
        /// item, plus any reserved entries, is left. A null array throws when its length is read.
        /// </summary>
        public void SelectItems(Common.Model.CrmItemInfo[] sii)
        {
            log.Debug("SelectItems:" + sii.Length);
            for (int i = 0; i < sii.Length; i++)
            {
                SelectItem(sii[i]);
            }
            log.Debug("SelectItems: done");
        }
        #endregion


        #region Events
        /// <summary>
        /// Event fires when selection is changed
        /// </summary>
        [Category("User Defined"), Description("SelectionChanged")]
        public event SelectionChangedEvent SelectionChanged
        {
            // Handlers are kept in the private selectionChanged delegate field.
            add { this.selectionChanged += value; }
            remove { this.selectionChanged -= value; }
        }

        /// <summary>
        /// Calls the handlers synchronously on the current thread, which for the callers shown is
        /// the UI thread, while the list and tree already reflect the change.
        /// </summary>
        private void OnSelectionChanged(bool removing)
        {
            log.Debug("OnSelectionChanged");
            if (this.selectionChanged != null)
            {
                this.selectionChanged(this, removing);
            }
            log.Debug("OnSelectionChanged: done");
        }
        #endregion

        private void textBoxSearch_KeyPress(object sender, KeyPressEventArgs e)
        {
            // The search itself is started from KeyDown; here the Enter character is only marked
            // handled.
            if(e.KeyChar == '\r') // '\r' eq 13 but 13 char look like '\r' :(
            {
                e.Handled = true; // stop parent processing
            }
            
        }

        /// <summary>
        /// Enter runs the same code as clicking Search.
        /// </summary>
        private void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
            {
                log.Debug("Searching due to Enter in search field");
                buttonSearch_Click(sender, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Lets the host place the caret in the search box when it shows the control.
        /// </summary>
        public void InitFocus()
        {
            // set focus
            this.textBoxSearch.Select();
        }

        private void treeViewSearch_MouseDown(object sender, MouseEventArgs e)
        {
            // Select tree view item when made right mouse button click //
            if (e.Button == MouseButtons.Right)
            {
                // GetNodeAt returns null over empty space, which clears the selection. Copy and
                // the related-item entries then do nothing.
                TreeNode tn = this.treeViewSearch.GetNodeAt(e.X, e.Y);
                treeViewSearch.SelectedNode = tn;
            }
        }
    }

}
