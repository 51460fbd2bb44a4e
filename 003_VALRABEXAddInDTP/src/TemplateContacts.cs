/*
 * Fills a Word document with data from one chosen CRM record, or mails it. Templates get Fill and
 * the "?" data view, while other documents get only Send, with the selector limited to contacts.
 * getTemplateDataById gathers the record, its configured relationships and any linked account and
 * contact into a Hashtable keyed like "contact.first_name". fillDocument passes that table to
 * doWinwordTemplateReplace on the file, then enables Save and Send. sendDoc and buttonData_Click
 * read the same table.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
using VALRABEX.AddIn.Sugar;
using System.Reflection;
using log4net;
using VALRABEX.B.Office;


namespace VALRABEX.AddIn.DTP
{
	/// <summary>
	/// Dialog for selecting a Contact.
	/// </summary>
	public class TemplateContacts : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The path handed to the template replacement, the save dialog and the e-mail attachment.
		/// </summary>
		private string strDocPath = null;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonFill;
		private System.Windows.Forms.Button buttonSend;
		private CrmItemSelector sugarItemSelector;
		private System.Windows.Forms.Label labelTemplateFill;
		private System.Windows.Forms.Button buttonData;
		private bool isTemplate = true;

		public ToolContext ToolContext
		{ 
			get
			{
				return AddInUtils.AddInImpl.ToolContext;
			}
		}

		public TemplateContacts(string strDocPath, CrmItemInfo[] selectedContacts, bool isTemplate)
		{
			Cursor.Current = Cursors.WaitCursor;
			this.strDocPath = strDocPath;
			this.isTemplate = isTemplate;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Loc.Localize(this, this.GetType().Name);
			
			buttonSend.Enabled = !isTemplate;
			buttonFill.Enabled = isTemplate;
			buttonData.Enabled = isTemplate;
			sugarItemSelector.AllowContactsOnly = !isTemplate;

			// Save stays off until fillDocument succeeds.
			buttonSave.Enabled = false;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// sugarItemSelector is single-selection, so SelectedItems[0] is the one chosen record in
		/// every method below.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplateContacts));
			this.sugarItemSelector = new CrmItemSelector();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonFill = new System.Windows.Forms.Button();
			this.buttonSend = new System.Windows.Forms.Button();
			this.labelTemplateFill = new System.Windows.Forms.Label();
			this.buttonData = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// sugarItemSelector
			// 
			this.sugarItemSelector.AllowContactsOnly = false;
			this.sugarItemSelector.AllowDocuments = false;
			this.sugarItemSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sugarItemSelector.Location = new System.Drawing.Point(8, 40);
			this.sugarItemSelector.Name = "sugarItemSelector";
			this.sugarItemSelector.SingleSelection = true;
			this.sugarItemSelector.Size = new System.Drawing.Size(496, 480);
			this.sugarItemSelector.TabIndex = 0;
			this.sugarItemSelector.SelectionChanged += new VALRABEX.AddIn.CrmItemSelector.SelectionChangedEvent(this.sugarItemSelector_SelectionChanged);
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonSave.Location = new System.Drawing.Point(8, 536);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(144, 23);
			this.buttonSave.TabIndex = 1;
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonFill
			// 
			this.buttonFill.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonFill.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonFill.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonFill.Location = new System.Drawing.Point(200, 536);
			this.buttonFill.Name = "buttonFill";
			this.buttonFill.Size = new System.Drawing.Size(75, 23);
			this.buttonFill.TabIndex = 2;
			this.buttonFill.Text = "Fill";
			this.buttonFill.Click += new System.EventHandler(this.buttonFill_Click);
			// 
			// buttonSend
			// 
			this.buttonSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSend.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSend.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonSend.Location = new System.Drawing.Point(358, 536);
			this.buttonSend.Name = "buttonSend";
			this.buttonSend.Size = new System.Drawing.Size(141, 23);
			this.buttonSend.TabIndex = 3;
			this.buttonSend.Text = "Send E-Mail";
			this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
			// 
			// labelTemplateFill
			// 
			this.labelTemplateFill.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelTemplateFill.Location = new System.Drawing.Point(8, 8);
			this.labelTemplateFill.Name = "labelTemplateFill";
			this.labelTemplateFill.Size = new System.Drawing.Size(488, 23);
			this.labelTemplateFill.TabIndex = 4;
			this.labelTemplateFill.Text = "Select a Contact for filling a template:";
			// 
			// buttonData
			// 
			this.buttonData.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonData.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonData.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonData.Location = new System.Drawing.Point(280, 536);
			this.buttonData.Name = "buttonData";
			this.buttonData.Size = new System.Drawing.Size(16, 23);
			this.buttonData.TabIndex = 2;
			this.buttonData.Text = "?";
			this.buttonData.Click += new System.EventHandler(this.buttonData_Click);
			// 
			// TemplateContacts
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 565);
			this.Controls.Add(this.buttonData);
			this.Controls.Add(this.labelTemplateFill);
			this.Controls.Add(this.buttonSend);
			this.Controls.Add(this.buttonFill);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.sugarItemSelector);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "TemplateContacts";
			this.Text = "Template Processing";
			this.ResumeLayout(false);

		}

		private void fillDocument()
		{
			log.Debug( "fillDocument");
			if (sugarItemSelector.SelectedItems.Length == 0)
				return;

			VALRABEX.B.Office.OfficeSupport support = new VALRABEX.B.Office.OfficeSupport();
			
			Cursor.Current = Cursors.WaitCursor;
			// The data is fetched before the try, so errors here leave this method. Inside the
			// try, a failure is only logged and the buttons stay as they were. On success, Fill
			// and "?" turn off until the selection changes again.
			Hashtable replacements = getTemplateDataById(sugarItemSelector.SelectedItems[0].itemType, sugarItemSelector.SelectedItems[0].id);
			try
			{
				// The chosen record is stored as the last selected item and the settings are saved
				// before the replacement runs.
				AddInUtils.AddInImpl.SetLastSelectedItem(sugarItemSelector.SelectedItems[0]);
				AddInUtils.AddInImpl.SaveSettings();
				support.doWinwordTemplateReplace(ToolContext, strDocPath, replacements);
				buttonSave.Enabled = true;
				buttonSend.Enabled = true;
				buttonFill.Enabled = false;
				buttonData.Enabled = false;
			}
			catch (Exception e)
			{
				log.Debug("Error filling document:" + e.Message, e);
			}
			log.Debug( "fillDocument: done");
		}
		
		private void sendDoc()
		{
			log.Debug( "sendDoc");
			try
			{				
				Cursor.Current = Cursors.WaitCursor;
				// Recipient, display name and contact id come from the contact keys, and appending
				// "" turns a missing key's null into text. For example, a record with no contact
				// data gives address "" and name " ". Templates are attached as Request.doc, other
				// documents under their own file name.
				Hashtable replacements = getTemplateDataById(sugarItemSelector.SelectedItems[0].itemType, sugarItemSelector.SelectedItems[0].id);
				String filename = strDocPath;
				try
				{
					// If FileInfo rejects the path, the full path stays as the attachment name.
					filename = new FileInfo(strDocPath).Name;
				}
				catch (Exception)
				{
				}
				((VALRABEX.B.Office.OfficeWrapper)ToolContext.MailWrapper).ComposeEmail(
					ToolContext,
					replacements["contact.email1"]+"",
					replacements["contact.first_name"]+" "+replacements["contact.last_name"],
					"", "", strDocPath, isTemplate?"Request.doc":filename,
					sugarItemSelector.SelectedItems,
					replacements["contact.id"]+""
				);
			}
			catch (Exception e)
			{
				log.Debug("Error sending document:" + e.Message, e);
			}
			log.Debug( "sendDoc: done");
		}

		private void saveFile()
		{
			log.Debug("saveFile");
			Util.SaveFileDlg(ml.ml_string(44, "Saving attachment (file)"), strDocPath);
			log.Debug("saveFile: done");
		}

		private void buttonFill_Click(object sender, System.EventArgs e)
		{
			log.Debug( "buttonFill_Click");
			fillDocument();
			log.Debug( "buttonFill_Click done");
		}

		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			log.Debug( "buttonSave_Click");
			saveFile();
			log.Debug( "buttonSave_Click done");
		}

		private void buttonSend_Click(object sender, System.EventArgs e)
		{
			log.Debug( "buttonSend_Click");
			sendDoc();
			log.Debug( "buttonSend_Click done");
		}

		private void sugarItemSelector_SelectionChanged(object sender, bool removing)
		{
			// During a removal the count is compared with 1, so the item being removed is not
			// counted. For example, SelectedCount 1 with removing true gives 1 > 1, false, and the
			// buttons are disabled. Fill turns on only for templates, while "?" turns on for any
			// selection.
			if (sugarItemSelector.SelectedCount > (removing?1:0))
			{
				buttonFill.Enabled = isTemplate;
				buttonData.Enabled = true;
				sugarItemSelector.SetStatus("Selected:");
			}
			else
			{
				buttonFill.Enabled = false;
				buttonData.Enabled = false;
				sugarItemSelector.SetStatus("Nothing selected");
			}
		}

		private void buttonData_Click(object sender, System.EventArgs e)
		{
			log.Debug( "sendDoc");
			try
			{				
				Cursor.Current = Cursors.WaitCursor;
				Hashtable replacements = getTemplateDataById(sugarItemSelector.SelectedItems[0].itemType, sugarItemSelector.SelectedItems[0].id);
				Hashtable userdata = ToolContext.CrmWrapper.GetUserInfo();
				// User info overwrites record entries with the same key, because the indexer
				// replaces where Add would throw.
				foreach (string key in userdata.Keys)
				{
					replacements[key] = userdata[key];
				}

				HashTableView dlgview = new HashTableView(replacements);
				dlgview.ShowDialog(this);
				dlgview.Dispose();
			}
			catch (Exception ex)
			{
				log.Debug("Error sending document:" + ex.Message, ex);
			}
			log.Debug( "sendDoc: done");
		}

		/// <summary>
		/// Adds fields of related records under a prefix built from the module and relationship.
		/// Example: module "Accounts" with a non-single Contacts relationship and two ids gives
		/// prefixes "accounts:[0]contacts" and "accounts:[1]contacts", plus
		/// "accounts:contacts!count" = "2". A single relationship uses "accounts:contacts" for
		/// every id.
		/// </summary>
		public void GetRelatedTemplateItems(Hashtable result, String module, String id, CrmSearchRelationshipInfo sri)
		{
			String[] itemids = AddInUtils.AddInImpl.CrmWrapperDocuments.GetRelatedTemplateItems(module, id, sri);
			int rlCount = 0;
			// relName, when set, replaces relModule in the key only; records are still fetched
			// from relModule.
			String nm = sri.relModule.ToLower();
			if (!string.IsNullOrEmpty(sri.relName))
			{
				nm = sri.relName.ToLower();
			}
			foreach (String itemid in itemids)
			{
				Hashtable ritem = ToolContext.CrmWrapper.GetItem(sri.relModule, itemid);
				String nmi = module.ToLower()+":";
				if (!sri.relSingle)
				{
					nmi = module.ToLower()+":["+rlCount+"]";
					rlCount++;
				}
				this.appendTemplateFields(nmi+nm, result, ritem);
			}

			if (!sri.relSingle)
			{
				result[module.ToLower()+":"+nm+"!count"] = ""+rlCount;
			}
		}
		
		public Hashtable getTemplateDataById( String itemMod, String itemid)
		{
			Hashtable itemdata = ToolContext.CrmWrapper.GetItem(itemMod, itemid);
			Hashtable replacements = new Hashtable();
			
			string mod = itemMod.ToLower();
			
			// The record's own fields are added first, so they win over later duplicates, because
			// Add throws on an existing key.
			appendTemplateFields(mod, replacements, itemdata);
			
			CrmSearchInfo csi = ToolContext.CrmWrapper.GetSearchInfo(itemMod);
			if (csi != null)
			{
				foreach (CrmSearchRelationshipInfo sri in csi.relationships)
				{
					GetRelatedTemplateItems(replacements, itemMod, itemid, sri);
				}
			}
			// Account and contact fields are added as in appendTemplateFields: a key already
			// produced, such as "account.name" for an Accounts record, keeps its value, and a null
			// value skips only that field.
			if (itemdata["account_id"] != null && (""+itemdata["account_id"]).Length>0)
			{
				Hashtable accountdata = ToolContext.CrmWrapper.GetItem("Accounts", ""+itemdata["account_id"]);
				
				foreach (DictionaryEntry se in accountdata)
				{
					try {
						replacements.Add("account."+se.Key, Util.HtmlDecode(se.Value.ToString()));
						replacements.Add("account_"+se.Key, Util.HtmlDecode(se.Value.ToString()));
					}
					catch (Exception)
					{
					}
				}
			}
			if (itemdata["contact_id"] != null && (""+itemdata["contact_id"]).Length>0)
			{
				Hashtable contactdata = ToolContext.CrmWrapper.GetItem("Contacts", ""+itemdata["contact_id"]);
				
				
				foreach (DictionaryEntry se in contactdata)
				{
					try {
						replacements.Add("contact."+se.Key, Util.HtmlDecode(se.Value.ToString()));
						replacements.Add("contact_"+se.Key, Util.HtmlDecode(se.Value.ToString()));
					}
					catch (Exception)
					{
					}
				}
			}
			return replacements;
		}

		/// <summary>
		/// The prefixes listed below are also added in singular form. Example: "contacts" with
		/// field email1 adds "contact.email1", "contact_email1", "contacts.email1" and
		/// "contacts_email1". A null value or an existing key throws inside the try, which skips
		/// that field's remaining adds and keeps any earlier value.
		/// </summary>
		void appendTemplateFields(String moditem, Hashtable result, Hashtable citem)
		{
			String moditemorg = moditem;
			if (moditem == "contacts") moditem = "contact";
			if (moditem == "accounts") moditem = "account";
			if (moditem == "cases") moditem = "case";
			if (moditem == "leads") moditem = "lead";
			if (moditem == "opportunities") moditem = "opportunity";
			if (moditem == "projects") moditem = "project";
			if (moditem == "contracts") moditem = "contract";
			foreach (DictionaryEntry se in citem)
			{
				try {
					result.Add(moditem + "." + se.Key, Util.HtmlDecode(se.Value.ToString()));
					result.Add(moditem + "_" + se.Key, Util.HtmlDecode(se.Value.ToString()));
					if (moditemorg != moditem)
					{
						result.Add(moditemorg + "." + se.Key, Util.HtmlDecode(se.Value.ToString()));
						result.Add(moditemorg + "_" + se.Key, Util.HtmlDecode(se.Value.ToString()));
					}
				}
				catch (Exception)
				{
				}
			}
		}
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
