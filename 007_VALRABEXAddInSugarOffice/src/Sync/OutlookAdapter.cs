/*
 * Connects to a running or newly started Outlook through COM and lets the sync layer list, read,
 * save and check Outlook items as DataItems. The constructor calls Init, which binds olApp and the
 * MAPI namespace olNs through InitOutlook and then parses the category lists from the settings.
 * GetItemsByType locates a folder with getFolderFor and filters its items through GetFolderItems,
 * while GetItemById and SaveItem reach single items by EntryID and copy properties by late-bound
 * reflection. Most public entry points first move onto the outlookContext thread, and all methods
 * share olApp, olNs, the category arrays and the itemProps cache.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using log4net;

using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using System.Collections.Generic;

using Redemption;

namespace VALRABEX.AddIn.Sugar.Office.Sync
{
	/// <summary>
	/// Connector to synchronize Sugar info with Outlook
	/// </summary>
	public class OutlookAdapter: SynchAdapter
	{
		/// <summary>
		/// Record shape for a found folder item; FindFolderItems returns a list holding one of
		/// these per item its Find loop visits.
		/// </summary>
		public struct FoundFolderItem
		{
			public string id ;
			public string categories;
			public string lastModificationTime;
			public string name;
		}
		/// <summary>
		/// Logger keyed by the declaring type, so every message of this adapter appears under one
		/// logger name.
		/// </summary>
		private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Set by InitOutlook: true when no application or no MAPI namespace could be obtained,
		/// false after a successful bind.
		/// </summary>
		bool _errors= false;
		private string _errorText="";
		/// <summary>
		/// COM references shared by every method; InitOutlook may replace them and Finish releases
		/// them.
		/// </summary>
		Microsoft.Office.Interop.Outlook._Application olApp;
		Microsoft.Office.Interop.Outlook._NameSpace olNs;
		/// <summary>
		/// Category names from outlookCallsCategories, split by Init; appointments carrying one of
		/// them count as calls in GetFolderItems, and SaveItem appends them to call items.
		/// </summary>
		string[] callsCats;
		/// <summary>
		/// Raw category string from synchOutlookCategories ("" when the setting is null); SaveItem
		/// splits it and merges it into every saved item.
		/// </summary>
		private string outlookCats;
		/// <summary>
		/// When non-empty, GetFolderItems reads only items that carry at least one of these
		/// categories; empty means no restriction.
		/// </summary>
		private string[] sugarCats;
		/// <summary>
		/// Items carrying any of these categories are skipped by GetFolderItems, before the
		/// sugarCats check.
		/// </summary>
		private string[] sugarSkipCats;
		/// <summary>
		/// Static control whose thread is used for Outlook calls; when it is set and InvokeRequired
		/// is true, the public methods run themselves again on that thread through Invoke.
		/// </summary>
		public static System.Windows.Forms.Control outlookContext = null;

		//caches support
		Hashtable itemProps= new Hashtable();

		public override string RepositoryName {
			get { return "Outlook"; }
		}
		public bool HasErrors {
			get { return _errors; }
        }
        
		public string ErrorText {
			get { return _errorText; }
		}

		/// <summary>
		/// Cast with as, so the value is null when ToolContext.CrmOptions holds any other options
		/// type.
		/// </summary>
		public VALRABEX.B.Sugar.SugarSettings SugarSettings {
			get { return ToolContext.CrmOptions as VALRABEX.B.Sugar.SugarSettings; }
		}

		/// <summary>
		/// Creating an adapter runs the full connect-and-init path of the constructor.
		/// </summary>
		public static void Test()
		{
			OutlookAdapter test=new OutlookAdapter();
		}

		/// <summary>
		/// Binds olApp and olNs and sets _errors/_errorText. An existing olApp is kept when a
		/// GetNamespace probe still works; otherwise three ways are tried in turn: VB GetObject,
		/// Marshal.GetActiveObject, then a new ApplicationClass.
		/// </summary>
		private void InitOutlook() {

			try{
				// Probe only; the result is discarded and olNs is left as it is when the probe
				// succeeds.
				if (olApp != null) {
					olApp.GetNamespace("MAPI");
					_errors = false;
					return;
				}
			}catch (Exception){
				log.Debug("Outlook is dead. Just re-create it.");
			}
			// Cleared so the null checks below tell whether one of the three attempts succeeded.
			olApp=null;
			// try to get a hold of Outlook			
			// first, try to get an active object. 			
			// this will succeed if Outlook is already running			
			try {				
				log.Debug("Trying to get running instance using GetObject");
				// GetObject with an empty path and a class name returns the already running
				// instance, or throws when none is running.
				olApp = (Microsoft.Office.Interop.Outlook.Application) Microsoft.VisualBasic.Interaction.GetObject("", "Outlook.Application");
				log.Debug("Outlook is already running: "+olApp);
			} catch (Exception e) {
				log.Debug("Error getting active Outlook", e);
			}				
			// check to see if the GetObject call was sucessfull:								
			// If it was unsuccessfull, we'll get an exception, 			
			// and olApp will be null			
			// so, if olApp object is null, we know we need to create a new application			
			if (olApp == null) {					
				try {
					log.Debug("Trying to get running instance using GetActiveObject");
					// Second attempt through the interop marshaller, reached only when GetObject
					// gave nothing.
					olApp=(Microsoft.Office.Interop.Outlook.Application) System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application");
				} catch (Exception e) {
					log.Debug("Error getting active Outlook",e); 
				}
			}
			if (olApp == null) {					
				//create a ApplicationClass object by calling new				
				try {
					// Last resort: starts a new Outlook instance; on failure the thread waits 500
					// ms before logging.
					olApp = new Microsoft.Office.Interop.Outlook.ApplicationClass();
					log.Debug("Outlook application instance created");
				} catch (Exception e) {
					System.Threading.Thread.Sleep(500);
					log.Debug("Expected error creating Outlook.ApplicationClass", e); 
				}
			}
			// All three attempts failed; olNs has not been touched at this point and keeps its
			// previous value.
			if(olApp==null) {
				_errors=true;
				_errorText="Connection error. Please, restart Outlook";
				return;
			}
			// now, get a NameSpace object, retrying a few times
			olNs = null;
			// i-- > 0 starting at 10 allows at most ten GetNamespace calls, with 500 ms after each
			// failure, so about five seconds in the worst case.
			int i=10;
			while (olNs == null && i-- > 0) {
				try {
					olNs = olApp.GetNamespace("MAPI");
				} catch (Exception) {
					System.Threading.Thread.Sleep(500);
				}
			}
			// olApp is known to be non-null here, so success depends only on whether a namespace
			// was obtained.
			if (olApp != null && olNs != null) {
				_errors = false;
				return;
			}
			_errors = true;
			_errorText="Connection error. Please, restart Outlook";;
		}

		/// <summary>
		/// Connects right away; the bool from Init is discarded, so a failed connection is visible
		/// only through HasErrors and ErrorText.
		/// </summary>
		public OutlookAdapter()
		{
			ToolContext=AddInUtils.AddInImpl.ToolContext;
			Init();
		}

		/// <summary>
		/// Returns false only when no application was obtained; a missing namespace still lets the
		/// category parsing run. Lists are split on ',' or ';' with empty entries dropped and no
		/// trimming, e.g. "Call; Phone;;" gives "Call" and " Phone".
		/// </summary>
		public bool Init()
		{
			InitOutlook();
			if(olApp==null)
				return false;
			
			//Init callsCats
			string outlookCalls=this.SugarSettings.outlookCallsCategories;
			log.Debug("Initializing categories for Calls:"+outlookCalls);
			callsCats=outlookCalls.Split(new char[] {',',';'}, StringSplitOptions.RemoveEmptyEntries);
			log.Debug("Total categories for calls:"+callsCats.Length);

			//Init outlook categories
			this.outlookCats=SugarSettings.synchOutlookCategories==null?"":SugarSettings.synchOutlookCategories;
			//Init sugarCats;
			string sugarCategories=SugarSettings.synchSugarCategories==null?"":SugarSettings.synchSugarCategories;
			log.Debug("Initializing categories for Sugar:"+sugarCategories);
			// A setting of only spaces gives an empty array, which GetFolderItems treats as no
			// category restriction.
			if(sugarCategories.Trim().Length>0)
				sugarCats=sugarCategories.Split(new char[] {',',';'}, StringSplitOptions.RemoveEmptyEntries);
			else
				sugarCats=new string[0];
			log.Debug("Total categories for sugar:"+sugarCats.Length);
			//Init skip categories
			string sugarSkipCategories=SugarSettings.synchSugarSkipCategories==null?"":SugarSettings.synchSugarSkipCategories;
			log.Debug("Initializing categories for Skip:"+sugarSkipCategories);
			// Same rule as above: blank or null gives an empty skip list.
			if(sugarSkipCategories.Trim().Length>0)
				sugarSkipCats=sugarSkipCategories.Split(new char[] {',',';'}, StringSplitOptions.RemoveEmptyEntries);
			else
				sugarSkipCats=new string[0];
			log.Debug("Total categories for Skip:"+sugarSkipCats.Length);

			return true;
		}

		/// <summary>
		/// Releases the namespace before the application, each in its own try, so a failure on the
		/// first still lets the second be released.
		/// </summary>
		public void Finish()
		{
			try
			{
				log.Debug("Releasing namespace");
				if(olNs!=null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject (olNs);
			}catch(Exception e)
			{
				log.Debug("Problem releasing namespace: ",e);
			}
			try
			{
				log.Debug("Releasing application");
				if(olApp!=null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject (olApp);
			}catch(Exception e)
			{
				log.Debug("Problem releasing application",e);
			}
		}

		/// <summary>
		/// Parameterless delegate that wraps the closures passed to Control.Invoke in the
		/// thread-switching branches.
		/// </summary>
		private delegate void VoidDelegate();

		/// <summary>
		/// Creates an Outlook item when item.Id is null, or opens the existing one by EntryID. It
		/// then copies the module fields, merges categories and saves, writes EntryID and
		/// LastModificationTime back into the DataItem and sets the attendees. Exceptions are
		/// logged and not rethrown, so a failed creation leaves item.Id null.
		/// </summary>
		public override void SaveItem(VALRABEX.Common.Model.DataItem item)
		{
			// Invoke blocks until the nested call finishes; inside it InvokeRequired is false, so
			// that call takes the normal path.
			if(outlookContext!=null && outlookContext.InvokeRequired)
			{
				log.Debug("Switching Context");
				outlookContext.Invoke(new OutlookAdapter.VoidDelegate(
					delegate()
					{
						this.SaveItem(item);
					}
					));
				return;
			}
			try {
				log.Debug("Saving");
				// Despite the name, this flag only marks call items so that callsCats are appended
				// to their categories further down.
				bool SkipFlag = false;
				//checking if item has type call
				log.Debug("Checking item type");
				ItemTypes itemType=getTypeFor(item.ItemType);
				if (itemType==ItemTypes.Call) {
					SkipFlag=true;
					log.Debug("Item is CALL.");
				}
				object[] objArgs;
				object oItem;
				if(item.Id==null) {
					//Create new object instance
					objArgs=new object[]{getOutlookTypeFor( getTypeFor(item.ItemType)) };
					object folder=getFolderFor(getTypeFor(item.ItemType));
					log.Debug("Creating item: "+olApp);
					
					object folderItems;
					folderItems = folder.GetType().InvokeMember(
						"Items",
						BindingFlags.GetProperty,
						null,
						folder,
						null);
					oItem = folderItems.GetType().InvokeMember(
						"Add",		
						BindingFlags.InvokeMethod,
						null,
						folderItems,
						objArgs);

					// The folder and its Items collection are released right after Add; only the
					// new item oItem stays in use. Release errors are ignored.
					try
					{
						if(folder!=null)
							System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
						if(folderItems!=null)
							System.Runtime.InteropServices.Marshal.ReleaseComObject(folderItems);

					}
					catch (Exception){}

					
				} else {
					//get existing item 
					objArgs= new object[] { item.Id };
					log.Debug("GetItemFromID: "+olNs);
					// Throws when no item has this EntryID; the outer catch logs it and nothing is
					// saved.
					oItem = olNs.GetType().InvokeMember(
									"GetItemFromID",
									BindingFlags.InvokeMethod,
									null,
									olNs,
									objArgs);
				}
				//set properties
				Hashtable itemInfo=GetOutlookFieldsList(getTypeFor(item.ItemType));
				// A field is skipped when its value is null, when it is Attendees (set later by
				// SaveRecipients) or when the Outlook type has no property of that name.
				foreach (ModuleField field in item.Module.fields) {
					if(item[field.name]==null){
						log.Debug("Skipping empty item:"+field.name);
						continue;
					}
					if(field.name=="Attendees") //Skip attendees
						continue;
					string strValue=""+item[field.name];
					log.Debug("Assigning item:"+field.name+" value:"+strValue);
					objArgs=new object[1];
					//set property value according to type
					log.Debug("Getting field list");
					// itemInfo maps property names to CLR type names such as "System.String";
					// fields missing from it are not Outlook properties.
					if(itemInfo[field.name]==null)
						continue;
					string type=itemInfo[field.name].ToString();
					// The three email address properties always get the raw string, whatever type
					// the map lists.
					if(field.name.Equals("Email1Address") || field.name.Equals("Email2Address") || field.name.Equals("Email3Address")) {
						objArgs[0]=strValue;
					} else if(type.Equals("System.String")) {
						objArgs[0]= Convert.ToString(strValue);
					} else if(type.Equals("System.DateTime")) {
						// An empty date, or one more than 1000 years before now (e.g. 0001-01-01),
						// is replaced by the fixed date 4501-01-01.
						if(strValue=="")
							objArgs[0]= new DateTime(4501,1,1);
						else
						{
							DateTime d=Convert.ToDateTime(strValue);
							if(d>DateTime.Now.AddYears(-1000))
								objArgs[0]=  d;
							else
								objArgs[0]= new DateTime(4501,1,1);
						}
					} else if(type.Equals("System.Boolean")) {
						// Convert.ToBoolean accepts only "True"/"False" in any case. These
						// conversions sit outside the try below, so a format error ends the whole
						// save in the outer catch.
						objArgs[0]= Convert.ToBoolean(strValue);
					} else if(type.Equals("System.Int32")) {
						objArgs[0]= Convert.ToInt32(strValue);
					} else if(type.IndexOf("Outlook.OlTaskStatus")!=-1) {
						if(strValue.Equals("0"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskNotStarted;
						else if(strValue.Equals("1"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskInProgress;
						else if(strValue.Equals("2"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskComplete;
						else if(strValue.Equals("3"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskWaiting;
						else if(strValue.Equals("4"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlTaskStatus.olTaskDeferred;
					}else if(type.IndexOf("Outlook.OlImportance")!=-1) {
						// Codes: 0 low, 1 normal, 2 high importance; other codes leave objArgs[0]
						// null.
						if(strValue.Equals("1"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
						else if(strValue.Equals("0"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlImportance.olImportanceLow;
						else if(strValue.Equals("2"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlImportance.olImportanceHigh;
					}else if(type.IndexOf("Outlook.OlMeetingStatus")!=-1) {
						// Codes: 0 meeting, 1 canceled, 2 received; other codes leave objArgs[0]
						// null.
						if(strValue.Equals("0"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlMeetingStatus.olMeeting;
						else if(strValue.Equals("1"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlMeetingStatus.olMeetingCanceled;
						else if(strValue.Equals("2"))
							objArgs[0]= Microsoft.Office.Interop.Outlook.OlMeetingStatus.olMeetingReceived;
					}
					// Only the setter is guarded, so one rejected property is logged and the
					// remaining fields are still assigned.
					try
					{
						string parstr="";
						if(objArgs.Length>0)
							parstr+=objArgs[0];
						log.Debug("SetProperty: "+field.name+" to:"+parstr);
						oItem.GetType().InvokeMember(
						field.name,
						BindingFlags.SetProperty,
						null,
						oItem,
						objArgs);
					}catch(Exception e)
					{
						log.Error("Error Assigning item:"+field.name+" to :"+strValue+":",e);
					}
				}
				// The culture's list separator joins categories, e.g. "," for en-US or ";" for
				// many European cultures.
				string sep=System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
				// Local copy, so appending call categories does not change the field for later
				// saves.
				string outlookCats=this.outlookCats;
				if(SkipFlag) {
					log.Debug("Assigning call categories:"+callsCats.Length);
					//Assigning call categories to exiting category info
					foreach(string cat in callsCats) {
						// Example: outlookCats "Sugar", callsCats ["Call"], sep "," gives
						// "Sugar,Call"; with an empty outlookCats it gives ",Call", and the empty
						// entry is dropped by the merge below.
						outlookCats+=sep+cat;
					}
					log.Debug("Outlook categories with calls:"+outlookCats);
				}
				// Categories are written only when there is something to add; otherwise the item's
				// own categories stay untouched.
				if(outlookCats.Length>0)
				{
					try{
						string cats = oItem.GetType().InvokeMember(
															"Categories",
															BindingFlags.GetProperty,
															null,
															oItem,
															null)+"";
						// Existing and configured categories are split on ';', ',' and sep,
						// trimmed, and used as Hashtable keys to drop duplicates, e.g. existing
						// "A; B" plus "B,C" gives A, B and C once each. Hashtable key order is not
						// defined, so the joined order may differ from the input.
						string[] catsArr=cats.Split((";,"+sep).ToCharArray());
						Hashtable allCats=new Hashtable();
						foreach(string cat in catsArr)
							allCats[cat.Trim()]=cat.Trim();
						catsArr=outlookCats.Split((";,"+sep).ToCharArray());
						foreach(string cat in catsArr)
							allCats[cat.Trim()]=cat.Trim();
						string finalCats="";
						string finalsep="";
						foreach(string cat in  allCats.Keys) {
							if(cat.Length>0) {
								finalCats+=finalsep+cat;
								finalsep=sep;
							}
						}
						log.Debug("Setting item category:"+finalCats);
						// Every path above leaves objArgs with exactly one slot, so it can be
						// reused for the setter argument.
						objArgs[0]=finalCats;
						oItem.GetType().InvokeMember(
							"Categories",
							BindingFlags.SetProperty,
							null,
							oItem,
							objArgs);
					}catch(Exception e)
					{
						log.Error("Error setting category:"+outlookCats+":",e);
					}

				}
				//save object
				oItem.GetType().InvokeMember(
					"Save",
					BindingFlags.InvokeMethod,
					null,
					oItem,
					null);
				// Read after Save, since a newly created item has no EntryID before its first
				// save.
				item.Id= oItem.GetType().InvokeMember(
							"EntryID",
							BindingFlags.GetProperty,
							null,
							oItem,
							null)+"";
				log.Debug("Item saved with ID:"+item.Id);

				// A null Attendees value becomes "" through the string concatenation, and
				// SaveRecipients returns at once on "".
				SaveRecipients(oItem, item["Attendees"]+"");

				// The COM date is turned into a string and parsed back under the current culture.
				item.LastModificationTime=Convert.ToDateTime(
											oItem.GetType().InvokeMember(
												"LastModificationTime",
												BindingFlags.GetProperty,
												null,
												oItem,
												null)+"");

				//close outlook object
				try {
					// Closing with olDiscard drops nothing here, because Save has already run; the
					// reference is released afterwards, and errors are ignored.
					objArgs[0]=Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard;
					oItem.GetType().InvokeMember(
										"Close",		
										BindingFlags.InvokeMethod,	null,
										oItem,
										objArgs);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(oItem);
				} catch (Exception){}
			}
			catch (Exception e) {
				log.Error("SaveItem",e);
			}
		}

		/// <summary>
		/// Replaces all recipients of an appointment with the newline-separated list through a
		/// Redemption SafeAppointmentItem, resolves them and saves the item again. Example:
		/// "a@x\n\nb@y" gives two recipients, and the empty line is skipped. Failures are logged;
		/// the finally block releases the wrapper, and a release error (e.g. when the wrapper was
		/// never created) is swallowed.
		/// </summary>
		private void SaveRecipients(object oItem, string recipients)
		{
			if(recipients==null || recipients=="")
				return;
			
			SafeAppointmentItem sOItem=null;

			try{

			try
			{
				sOItem  = RedemptionLoader.new_SafeAppointmentItem();
				sOItem.Item  = oItem;

				// remove all recipients
				while (sOItem.Recipients.Count > 0 )
				{
					// Recipients are 1-based and re-indexed after each removal, so index 1 is
					// removed until the count reaches 0.
					sOItem.Recipients.Remove (1);
				}

				foreach(string rec in recipients.Split('\n'))
					if(rec!="") sOItem.Recipients.Add (rec);

				sOItem.Recipients.ResolveAll();

				oItem.GetType().InvokeMember(
					"Save",		
					BindingFlags.InvokeMethod,	null,
					oItem,
					null);
			}
			catch (Exception e)
			{
				log.Error("Failed to add recipients.",e);
			}
			}finally
			{
				try
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject (sOItem);
				} catch (Exception){}
			}
		}

		/// <summary>
		/// Counts the items in oFolder that match a [LastModificationTime] &gt;= filter built from
		/// the long date string, adding one FoundFolderItem per hit. An empty list comes back when
		/// the folder's default item type differs from the requested type.
		/// </summary>
		private List<FoundFolderItem> FindFolderItems(string strItemType, string category, object oFolder, DateTime updatedSince) {

			List<FoundFolderItem> ret = new List<FoundFolderItem>();
			ItemTypes itemType=getTypeFor(strItemType);
			object folderItems;
			folderItems = oFolder.GetType().InvokeMember(
				"Items",
				BindingFlags.GetProperty,
				null,
				oFolder,
				null);
			object oItem;
			object defType = oFolder.GetType().InvokeMember(
				"DefaultItemType",
				BindingFlags.GetProperty,
				null,
				oFolder,
				null);
			// Example: asking for Task items in a contacts folder returns the empty list without
			// searching.
			if((int) getOutlookTypeFor(itemType) != (int)defType)
				return ret;

			// Start with the first item. 
			object[] param=new object[]{"[LastModificationTime]>=\""+updatedSince.ToLongDateString()+"\""};
			oItem = oFolder.GetType().InvokeMember(
				"Find",		
				BindingFlags.InvokeMethod,	null,
				folderItems,param);
 
			while(oItem!=null) {
				log.Debug("Checking item "+ret.Count);
				ret.Add(new FoundFolderItem());
				// The filter array is reused as the Close argument once Find has consumed the
				// filter.
				param[0]=Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard;
				oItem.GetType().InvokeMember(
					"Close",		
					BindingFlags.InvokeMethod,	null,
					oItem,
					param);
				if (System.Runtime.InteropServices.Marshal.IsComObject(oItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oItem);
				oItem=null;
				oItem = oFolder.GetType().InvokeMember(
					"FindNext",		
					BindingFlags.InvokeMethod,	null,
					folderItems,
					null);
			}
			return ret;

		}

		/// <summary>
		/// Reads oFolder with Find/FindNext and returns a DataItem (EntryID, modification time,
		/// name, Dirty) for each item that passes the category, type, privacy, name and date rules.
		/// A null folder or a folder of another default item type gives an empty list, and a
		/// failing item is logged and skipped.
		/// </summary>
		private ArrayList GetFolderItems(string strItemType, string category,object oFolder, DateTime updatedSince)
		{
			ArrayList itemsArray=new ArrayList();
			if(oFolder==null) return itemsArray;
			try
			{
			ItemTypes itemType=getTypeFor(strItemType);
			object Count;
			object folderItems;
			string firstName=null,lastName=null, fullName=null, companyName=null;
			string skipSubj=null;

			//Read all folder items
			// get the Count property.
			folderItems = oFolder.GetType().InvokeMember(
				"Items",
				BindingFlags.GetProperty,
				null,
				oFolder,
				null);
			Count = folderItems.GetType().InvokeMember(
				"Count",
				BindingFlags.GetProperty,
				null,
				folderItems,
				null);
			object defType = oFolder.GetType().InvokeMember(
				"DefaultItemType",
				BindingFlags.GetProperty,
				null,
				oFolder,
				null);
			if((int) getOutlookTypeFor(itemType) != (int)defType)
				return itemsArray;
			log.Debug("GetFolderItems. Items in folder : "+ (int) Count);

			// Format "g" gives the culture's short date and short time, so seconds are lost; the
			// exact comparison further down filters again.
			string filter="[LastModificationTime] > \""+updatedSince.ToString("g")+"\"";
			object objItem = folderItems.GetType().InvokeMember(
				"Find",		
				BindingFlags.InvokeMethod,	null,
				folderItems,new object[]{filter});

			log.Debug("Filter: "+filter);
	
			// Start with the first item. 
			while(objItem!=null) {
				bool skipFlag = false;
				try {

				// Reset for every item so a value from the previous item is not reused.
				skipSubj = "";
				string categories=objItem.GetType().InvokeMember(
							"Categories",
							BindingFlags.GetProperty,
							null,
							objItem,
							null).ToString();
				// Category matching is a substring test, so "Call" also matches an item
				// categorized "Calls" or "Recall".
				bool hasCallsCat = false;
				foreach(string callCat in callsCats) {
					if (categories.IndexOf(callCat) >=0) {					
						hasCallsCat= true;
						break;
					}
				}
				foreach(string catToSkip in sugarSkipCats) {
					if(categories.IndexOf(catToSkip) >= 0) {
						log.Debug("Item belongs to Skip category: "+catToSkip);
						skipFlag = true;
						break;
					}
				}
				// skip item if SugarCategories is defined and item doesn't belong to these categories
				if(!skipFlag && sugarCats.Length>0) {
					// Whitelist: the item starts as skipped and is kept only if one of sugarCats
					// occurs in its categories.
					skipFlag = true;
					foreach(string catToCharge in sugarCats) {
						if(categories.IndexOf(catToCharge) >= 0) {
							log.Debug("Item belongs to Sugar category: "+catToCharge);
							skipFlag = false;
							break;
						}
					}
				}
					log.Debug("Skip item : "+skipFlag+" categories: "+categories);

				// Calls and meetings share the calendar: an appointment with a calls category is
				// read only as Call, one without only as Meeting.
				if (itemType==ItemTypes.Call  && ( !hasCallsCat) ) {
					skipFlag = true;
				}
				if (itemType==ItemTypes.Meeting  && hasCallsCat!=false) {
					skipFlag = true;
				}
				// Appointments with olPrivate sensitivity are never read, for both meetings and
				// calls.
				if (!skipFlag && (itemType==ItemTypes.Meeting || itemType==ItemTypes.Call)) {
					object sensitivity = objItem.GetType().InvokeMember("Sensitivity", BindingFlags.GetProperty, null,
						objItem, null);
					if ((int)sensitivity == (int)Microsoft.Office.Interop.Outlook.OlSensitivity.olPrivate) {
						skipFlag = true;
						log.Debug("Skip private meeting");
					}
				}
				if (!skipFlag) {
					// Name parts are read for contacts and leads only; they feed the acceptance
					// test further down.
					if ((itemType==ItemTypes.Contact || itemType==ItemTypes.Lead )) {
						firstName = objItem.GetType().InvokeMember("FirstName", BindingFlags.GetProperty, null,
							objItem,null).ToString()??"";
						lastName = objItem.GetType().InvokeMember("LastName", BindingFlags.GetProperty, null,
							objItem,null).ToString()??"";
						companyName = objItem.GetType().InvokeMember("CompanyName", BindingFlags.GetProperty, null,
							objItem,null).ToString()??"";
						fullName = objItem.GetType().InvokeMember("FullName", BindingFlags.GetProperty, null,
							objItem,null).ToString()??"";
						log.Debug("Contact/Account: First name:"+firstName+" LastName:"+lastName+" CompanyName:"+companyName+" FullName:"+fullName);
						try {
							// When LastName is empty, FullName is split on spaces: "First Last"
							// gives First/Last and "First Mid Last" gives First/"Mid Last". Any
							// other count keeps the whole FullName as last name and leaves
							// FirstName as read.
							if(lastName.Equals("")) {
								lastName=fullName;
								if(fullName.Length>0) {
									string[] toks=fullName.Split(' ');
									if(toks.Length==2) {
										firstName=toks[0];
										lastName=toks[1];
									}else if(toks.Length==3) {
										firstName= toks[0];
										lastName=toks[1]+" "+toks[2];
									}
								}
							}
						}
						catch (Exception ex) {
							log.Error("Error constructing contact name:"+ex);
						}
					}
					// Non-appointments are named by their trimmed ConversationTopic; meetings and
					// calls all get the placeholder "---".
					if (itemType!=ItemTypes.Meeting && itemType!=ItemTypes.Call) {
						skipSubj = objItem.GetType().InvokeMember(
							"ConversationTopic",
							BindingFlags.GetProperty,
							null,
							objItem,
							null).ToString();
						skipSubj = skipSubj.Trim();
					} else {
						skipSubj = "---";
					}
					OnStatus("Checking "+itemsArray.Count+" :"+skipSubj);
				
					// A contact needs a first or last name, a lead is taken only when both names
					// are empty and a company name is set, and every other type is always taken.
					if ((itemType==ItemTypes.Contact && (!(firstName.Equals("") && lastName.Equals(""))))
						|| (itemType==ItemTypes.Lead && firstName.Equals("") && lastName.Equals("") && (!companyName.Equals(""))) ||
						( (itemType!=ItemTypes.Lead) && (itemType!=ItemTypes.Contact))) {
							string entryId= objItem.GetType().InvokeMember(
							"EntryID",
							BindingFlags.GetProperty,
							null,
							objItem,
							null)+"";
						DateTime lastModificationTime = (DateTime) objItem.GetType().InvokeMember(
							"LastModificationTime",
							BindingFlags.GetProperty,
							null,
							objItem,
							null);
						log.Debug("entryId:"+entryId+" lastModificationTime:"+lastModificationTime);
						// DateTime.MinValue means a full read. Otherwise the time must be strictly
						// later, e.g. with updatedSince 10:15:30 the "g" filter still returns an
						// item changed at 10:15:10, and this check drops it.
						if (DateTime.MinValue==updatedSince || updatedSince < lastModificationTime) {
						
							// An empty topic falls back to the EntryID so every DataItem has a
							// non-empty name.
							if(skipSubj.Length == 0) //use entryId as name string if it is empty;
							{
								skipSubj = entryId;
							}
							DataItem dataItem = new DataItem(GetInfoFor(itemType),entryId,lastModificationTime);
							dataItem.Name = skipSubj;
							dataItem.Dirty = true;
							itemsArray.Add(dataItem);
						}
						else
							log.Debug("Item is old. No need to synchronize");
					}
				}
				// Each item is closed with olDiscard and released inside the per-item try, so one
				// failing item does not stop the loop.
				objItem.GetType().InvokeMember(
					"Close",		
					BindingFlags.InvokeMethod,	null,
					objItem,
					new object[]{Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard});
				System.Runtime.InteropServices.Marshal.ReleaseComObject(objItem);
				}catch (Exception e) {
					log.Error("Error retrieving Outlook item",e);
				}

				// FindNext is outside the per-item try; if it throws, the outer catch returns the
				// items gathered so far.
				objItem = folderItems.GetType().InvokeMember(
					"FindNext",		
					BindingFlags.InvokeMethod,	null,
					folderItems,
					null);
			}
			System.Runtime.InteropServices.Marshal.ReleaseComObject(folderItems);
			folderItems=null;
			
			}catch (Exception e) {
				log.Error("Error reading Outlook folder",e);
			}
			return itemsArray;
		}

		/// <summary>
		/// Opens Outlook's folder picker through a fresh adapter and returns the chosen folder's
		/// EntryID, StoreID and FolderPath as strings. Cancelling the picker gives a null folder,
		/// so the property reads throw and the method returns false.
		/// </summary>
		public static bool PickFolder(ref string folderEntryId, ref string folderStoreId, ref string folderPath)
		{
			try
			{
				OutlookAdapter adapter=new OutlookAdapter();
				object selItem=adapter.olNs.GetType().InvokeMember(
								"PickFolder",		
								BindingFlags.InvokeMethod,	null,
								adapter.olNs,null);
				folderEntryId= selItem.GetType().InvokeMember(
					"EntryID",
					BindingFlags.GetProperty,
					null,
					selItem,new object[]{})+"";
				folderStoreId= selItem.GetType().InvokeMember(
					"StoreID",
					BindingFlags.GetProperty,
					null,
					selItem,new object[]{})+"";
				folderPath=selItem.GetType().InvokeMember(
					"FolderPath",
					BindingFlags.GetProperty,
					null,
					selItem,new object[]{})+"";
				return true;
			}
			catch (Exception e)
			{
				log.Error("Error in PickFolder",e);
				return false;
			}
		}

		/// <summary>
		/// Returns the FolderPath of the first top-level folder of the namespace, or "" on any
		/// error, and releases the temporary adapter through Finish.
		/// </summary>
		public static string GetDefaultFolderName() {
			try
			{
				OutlookAdapter adapter=new OutlookAdapter();
				object folders=adapter.olNs.GetType().InvokeMember(
								"Folders",		
								BindingFlags.GetProperty,	null,
								adapter.olNs,null);
				object folder= folders.GetType().InvokeMember(
								"GetFirst",		
								BindingFlags.InvokeMethod,	null,
								folders,new object[]{});
				string folderPath = folder.GetType().InvokeMember(
					"FolderPath",
					BindingFlags.GetProperty,
					null,
					folder,new object[]{})+"";
				if (System.Runtime.InteropServices.Marshal.IsComObject(folder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
				adapter.Finish();
				return folderPath;
			}
			catch (Exception e) {
				log.Debug("Error getting default folder name",e);
			}
			return "";
		}

		/// <summary>
		/// Looks up an item by EntryID and returns a DataItem whose name is the EntryID, filled
		/// with ReadItemDetails; returns null on any error.
		/// </summary>
		public override DataItem GetItemById(string itemType, string id) {
			if(outlookContext!=null && outlookContext.InvokeRequired) {
				log.Debug("Switching Context");
				DataItem res=null;
				outlookContext.Invoke(new OutlookAdapter.VoidDelegate(
					delegate()
					{
						res=GetItemById(itemType, id);
					}
					));
				return res;
			}
			object[] args= new object[] { id	};
			try {
				try
				{
					// Probe only: if the namespace call throws, InitOutlook reconnects before the
					// lookup.
					olApp.GetNamespace("MAPI");
				}catch (Exception){
						log.Debug("Outlook is dead. Just re-create it.");
						InitOutlook();
					}
				object oItem = olNs.GetType().InvokeMember(
								"GetItemFromID",
								BindingFlags.InvokeMethod,
								null,
								olNs,
								args);
				string entryId= oItem.GetType().InvokeMember(
					"EntryID",
					BindingFlags.GetProperty,
					null,
					oItem,null)+"";
				DateTime lastModificationTime = (DateTime) oItem.GetType().InvokeMember(
					"LastModificationTime",
					BindingFlags.GetProperty,
					null,
					oItem,null);

				DataItem item = new DataItem(GetInfoFor(itemType),entryId,lastModificationTime);
				item.Name = entryId;

				// ReadItemDetails yields one entry for every field of the module, "" where nothing
				// could be read.
				item.Append(ReadItemDetails(ref oItem,getTypeFor(itemType)));
				return item;
			}
			catch (Exception e) {
				log.Error("Error calling GetItemFromID",e);
				return null;
			}
		}
		/// <summary>
		/// True only when the item's parent folder is the default Deleted Items folder; an item in
		/// a subfolder of it, an item not found or any error gives false.
		/// </summary>
		public bool IsItemDeleted(string entryId) {
			try {
				if(outlookContext!=null && outlookContext.InvokeRequired) {
					log.Debug("Switching Context");
					bool res=false;
					outlookContext.Invoke(new OutlookAdapter.VoidDelegate(
						delegate()
						{
							res=IsItemDeleted(entryId);
						}
						));
					return res;
				}
				object[] args= new object[]{Microsoft.Office.Interop.Outlook.OlInspectorClose.olDiscard};
				// Items.Find takes no [EntryID] filter, so the item is read by its id and its folder compared
				object oItem=olNs.GetItemFromID(entryId);
				if(oItem!=null) {
					object folder=oItem.GetType().InvokeMember("Parent",BindingFlags.GetProperty,null,oItem,null);
					// The two folders are compared by their EntryID strings.
					bool deleted=olNs.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderDeletedItems).EntryID==folder.GetType().InvokeMember("EntryID",BindingFlags.GetProperty,null,folder,null)+"";
					oItem.GetType().InvokeMember(
								"Close",BindingFlags.InvokeMethod,	null,
								oItem,
								args);
					if (System.Runtime.InteropServices.Marshal.IsComObject(oItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oItem);
					return deleted;
				}
			}
			catch (Exception e) {
				log.Debug("IsItemDeleted: "+entryId,e);
			}
			return false;
		}

		#region ISoapAdapter Members

		/// <summary> Get items by type and category </summary>
		public override ArrayList GetItemsByType(string strItemType, string category, DateTime updatedSince)
		{
			// Start time for the duration logged at the end.
			DateTime now=DateTime.Now;
			if(outlookContext!=null && outlookContext.InvokeRequired)
			{
				log.Debug("Switching Context");
				ArrayList resArray=null;
				outlookContext.Invoke(new OutlookAdapter.VoidDelegate(
					delegate()
						   {
							   resArray=this.GetItemsByType(strItemType,category,updatedSince);
						   }
					));
				return resArray;
			}
			log.Debug("GetItemsByType: type:"+strItemType+" category:"+category);
			ArrayList items=new ArrayList();
			try
			{
				ItemTypes itemType=getTypeFor(strItemType);
				// Reads the folder from getFolderFor and then its direct subfolders only; deeper
				// levels are not visited.
				object defFolder = getFolderFor(itemType);
				items.AddRange(GetFolderItems(strItemType, category, defFolder, updatedSince));
				object subFolders = defFolder.GetType().InvokeMember(
					"Folders",
					BindingFlags.GetProperty,
					null,
					defFolder,null);
				// GetFirst plus Count calls to GetNext: with 3 subfolders the loop gets #2, #3 and
				// then null, hence the null check. A null first subfolder is harmless, since
				// GetFolderItems returns empty for null.
				object Count = subFolders.GetType().InvokeMember(
					"Count",
					BindingFlags.GetProperty,
					null,
					subFolders,null);
				//Search on default folder's subfolders
				object subFolder = subFolders.GetType().InvokeMember(
					"GetFirst",		
					BindingFlags.InvokeMethod,	null,
					subFolders,
					new object[]{});
				items.AddRange(GetFolderItems(strItemType, category, subFolder, updatedSince));
				for (int i = 1; i <= (int) Count; i++) {
					subFolder = subFolders.GetType().InvokeMember(
						"GetNext",		
						BindingFlags.InvokeMethod,	null,
						subFolders,
						new object[]{});
					if(subFolder != null) {
						items.AddRange(GetFolderItems(strItemType, category, subFolder, updatedSince));
						if (System.Runtime.InteropServices.Marshal.IsComObject(subFolder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(subFolder);
					}
				}
			}
			catch (Exception e)
			{
				log.Error("GetItemsByType",e);
			}
			log.Debug("Read Outlook folder items in : "+(DateTime.Now-now));
			return items;
		}

		/// <summary>
		/// Depth-first search for the first folder, starting with oFolder itself, whose
		/// DefaultItemType equals itemType. A folder that does not match is released before its
		/// children are searched. Returns null when nothing matches or on error.
		/// </summary>
		private object getSubFolderByType(object oFolder, int itemType) {
			try {
				if(oFolder==null) return null;
				object name = oFolder.GetType().InvokeMember(
					"Name",
					BindingFlags.GetProperty,
					null,
					oFolder,null);
				object defType = oFolder.GetType().InvokeMember(
					"DefaultItemType",
					BindingFlags.GetProperty,
					null,
					oFolder,null);
				log.Debug("Checking folder: "+name+" item type:"+defType);
				if(itemType == (int)defType)
				{
					log.Debug("Found!");
					return oFolder;
				}
				object folders=oFolder.GetType().InvokeMember(
					"Folders",
					BindingFlags.GetProperty,
					null,
					oFolder,null);
				// The non-matching folder is released here; only its Folders collection is used
				// from now on.
				if (System.Runtime.InteropServices.Marshal.IsComObject(oFolder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oFolder);

				object Count = folders.GetType().InvokeMember(
					"Count",
					BindingFlags.GetProperty,
					null,
					folders,null);
				object folder = folders.GetType().InvokeMember(
					"GetFirst",		
					BindingFlags.InvokeMethod,	null,
					folders,
					new object[]{});
				if(folder!=null) {
					object ret=getSubFolderByType( folder,itemType);
					if(ret!=null)
						return ret;
				}
				// Same GetFirst/GetNext walk as in GetItemsByType; the first match found in any
				// subtree ends the search.
				for (int i = 1; i <= (int) Count; i++) {
					folder = folders.GetType().InvokeMember(
						"GetNext",		
						BindingFlags.InvokeMethod,	null,
						folders,
						new object[]{});
					if(folder!=null) {
						object ret=getSubFolderByType( folder, itemType);
						if(ret!=null)
							return ret;
					}
				}
			} catch(Exception e)
			{
				log.Error("getSubFolderByType",e);
			}
			// Logged for every subtree without a match, including each recursive call, not only
			// for the top call.
			log.Error("Everything checked, nothing found");
			return null;
		}

		/// <summary>
		/// Chooses the folder for a type. First the configured sync folder (EntryID plus StoreID),
		/// searched for a subfolder of the matching type. For contacts and leads, the public
		/// folders are tried next when publicContactsFolder is set. Otherwise, or when these fail,
		/// the default folder is used.
		/// </summary>
		private object getFolderFor(ItemTypes itemType)
		{
			if(!string.IsNullOrEmpty(SugarSettings.outlookSynchFolderEntryId))
			{
				try
				{
					object comFolder=olNs.GetType().InvokeMember(
						"GetFolderFromID",
						BindingFlags.InvokeMethod,
						null,
						olNs,new object[]{SugarSettings.outlookSynchFolderEntryId,SugarSettings.outlookSynchFolderStoreId});
					if(comFolder!=null)
					{
						comFolder=getSubFolderByType(comFolder,(int)getOutlookTypeFor(itemType));
						if(comFolder!=null)
							return comFolder;
					}else{
						log.Debug("Folder not found:  "+SugarSettings.outlookSynchFolderPath+"\nEntryID: "
							+SugarSettings.outlookSynchFolderEntryId
							+" \nStoreId:"+SugarSettings.outlookSynchFolderStoreId);
					}
				}
				catch (Exception e) {
					log.Error("Error getting Outlook Synch folder: EntryId: "+SugarSettings.outlookSynchFolderEntryId
						+" \nStoreId:"+SugarSettings.outlookSynchFolderStoreId,e);
				}
			}
			// Default folders: Lead and Contact use Contacts, Task uses Tasks, Meeting and Call
			// use Calendar.
			object[] args;
			args=new object[1];
			if(itemType==ItemTypes.Lead || itemType==ItemTypes.Contact) {
					args[0]=Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts;
				if(SugarSettings.publicContactsFolder) {
					log.Debug("Searching for public contacts folder");
					args[0]=Microsoft.Office.Interop.Outlook.OlDefaultFolders.olPublicFoldersAllPublicFolders;
					try {
						object comFolder=	olNs.GetType().InvokeMember(
							"GetDefaultFolder",
							BindingFlags.InvokeMethod,
							null,
							olNs,args);
						if(comFolder!=null) {
							comFolder=getSubFolderByType(comFolder,(int)getOutlookTypeFor(itemType));
							if(comFolder!=null)
								return comFolder;
						}
					}catch(Exception e) {
						log.Debug("Error accessing public folder",e);
					}
					log.Debug("Public contacts folder NOT found. Using default folder");
					args[0]=Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts;
				}
			}else if(itemType==ItemTypes.Task)
				args[0]=Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks;
			else if(itemType==ItemTypes.Meeting || itemType==ItemTypes.Call)
				args[0]=Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderCalendar;
			object defFolder = olNs.GetType().InvokeMember(
				"GetDefaultFolder",
				BindingFlags.InvokeMethod,
				null,
				olNs,
				args);
			return defFolder;
		}

		/// <summary>
		/// Lead and Contact map to contact items, Task to task items, Meeting and Call to
		/// appointment items; any other value falls back to the contact item type.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private Microsoft.Office.Interop.Outlook.OlItemType getOutlookTypeFor(ItemTypes itemType) {
			Microsoft.Office.Interop.Outlook.OlItemType type=Microsoft.Office.Interop.Outlook.OlItemType.olContactItem;
			if(itemType==ItemTypes.Lead || itemType==ItemTypes.Contact) {
				type=Microsoft.Office.Interop.Outlook.OlItemType.olContactItem;
			}else if(itemType==ItemTypes.Task) {
				type=Microsoft.Office.Interop.Outlook.OlItemType.olTaskItem;
			}else if(itemType==ItemTypes.Meeting) {
				type=Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem;
			}else if(itemType==ItemTypes.Call) {
				type=Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem;
			}
			return type;
		}

		/// <summary>
		/// Returns an empty array in every case; the arguments are not used.
		/// </summary>
		public override string[] FindItems(string itemType, Hashtable searchValues, int maxItems) {
			return new string[0];
		}

		/// <summary>
		/// Builds, once per ItemTypes value, a map of Outlook interface property names to CLR type
		/// names by reflection, and caches it in itemProps. Example: Subject maps to
		/// "System.String", and a task's Status maps to a name containing "Outlook.OlTaskStatus",
		/// which SaveItem matches with IndexOf. Email1–3EntryID are left out.
		/// </summary>
		Hashtable GetOutlookFieldsList(ItemTypes itemType)
		{
			Hashtable fields=(Hashtable) itemProps[itemType];
			if(fields==null) {
				fields=new Hashtable();
				Type conType=null;
				if (itemType == ItemTypes.Contact || itemType==ItemTypes.Lead)
					conType = typeof(Microsoft.Office.Interop.Outlook._ContactItem);
				else if (itemType == ItemTypes.Task)
					conType = typeof(Microsoft.Office.Interop.Outlook._TaskItem);
				else if (itemType == ItemTypes.Meeting || itemType==ItemTypes.Call)
					conType = typeof(Microsoft.Office.Interop.Outlook._AppointmentItem);
				for (int i=0; i < conType.GetProperties().Length; i++ ) {
					string prop=conType.GetProperties()[i].Name;
					if(prop.Equals("Email1EntryID")|| 
					   prop.Equals("Email2EntryID")||
					   prop.Equals("Email3EntryID"))
						continue;
					fields[prop]=conType.GetProperties()[i].PropertyType.ToString();
				}
				itemProps[itemType]=fields;
			}
			return fields;
		}

		/// <summary>
		/// Searches the default Contacts folder for an item whose Email1, Email2 or Email3 address
		/// equals email and returns the first match's EntryID. Returns null when nothing matches or
		/// on error.
		/// </summary>
		public string GetContactByEmail(string email) {
			if(outlookContext!=null && outlookContext.InvokeRequired) {
				log.Debug("Switching Context");
				string res=null;
					outlookContext.Invoke(new OutlookAdapter.VoidDelegate(
						delegate()
						{
							res=GetContactByEmail(email);
						}
						));
				return res;
			}
			try {
				Microsoft.Office.Interop.Outlook.OlDefaultFolders[] defFolderType={Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts};
				object defFolder = olNs.GetType().InvokeMember(
					"GetDefaultFolder",
					BindingFlags.InvokeMethod,
					null,
					olNs,new object[]{defFolderType[0]});
				object folderItems=defFolder.GetType().InvokeMember(
					"Items",
					BindingFlags.GetProperty,
					null,
					defFolder,null);
				string sFind="[Email1Address] = '"+email+"' Or [Email2Address] = '"+email+"' Or [Email3Address] = '"+email+"'";
				// The late-bound result must be the typed Items interface so that Find can be
				// called directly.
				if(!(folderItems is Microsoft.Office.Interop.Outlook.Items))
				{
					if (System.Runtime.InteropServices.Marshal.IsComObject(defFolder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(defFolder);
					return null;
				}
				object oItem = (folderItems as Microsoft.Office.Interop.Outlook.Items).Find(sFind);
				if(oItem==null){
					if (System.Runtime.InteropServices.Marshal.IsComObject(folderItems)) System.Runtime.InteropServices.Marshal.ReleaseComObject(folderItems);
					if (System.Runtime.InteropServices.Marshal.IsComObject(defFolder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(defFolder);
					return null;
				}
				object eid=oItem.GetType().InvokeMember(
					"EntryID",
					BindingFlags.GetProperty,
					null,
					oItem,
					null);
							
				if (System.Runtime.InteropServices.Marshal.IsComObject(oItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oItem);
				if (System.Runtime.InteropServices.Marshal.IsComObject(folderItems)) System.Runtime.InteropServices.Marshal.ReleaseComObject(folderItems);
				if (System.Runtime.InteropServices.Marshal.IsComObject(defFolder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(defFolder);
				if(eid==null)
					return null;
				return eid.ToString();

			} catch(Exception e) {
				log.Error("Error in GetContactByEmail(\""+email+"\"): ", e);
			}
			return null;
		}

		/// <summary>
		/// Builds a field-name to string map for every field of the module: email addresses come
		/// from the OfficeSupport helpers, Body from Redemption safe wrappers and dates formatted
		/// with culture. Attendees become a recipient list, and other properties become strings. A
		/// property that cannot be read is logged and left "".
		/// </summary>
		private Hashtable ReadItemDetails(ref object oItem, ItemTypes itemType) {

			Hashtable h=new Hashtable();
			// This local map hides the itemProps cache field of the class.
			Hashtable itemProps=GetOutlookFieldsList(itemType);
			Type objType=oItem.GetType();
			ModuleInfo mi=GetInfoFor(itemType);
			foreach(ModuleField field in mi.fields) {
				string name=field.name;
				string data="";
				if(itemProps[name]!=null) {
					string type=itemProps[name].ToString();
					try {
						//email fields
					if(name == "Email1Address" && oItem is Microsoft.Office.Interop.Outlook.ContactItem) {
						// Each email address is read through an OfficeSupport helper instead of
						// the plain property.
						data=VALRABEX.B.Office.OfficeSupport.getEmail1Address(oItem as Microsoft.Office.Interop.Outlook.ContactItem);
					} else if(name == "Email2Address" && oItem is Microsoft.Office.Interop.Outlook.ContactItem) {
						data=VALRABEX.B.Office.OfficeSupport.getEmail2Address(oItem as Microsoft.Office.Interop.Outlook.ContactItem);
					} else if(name == "Email3Address" && oItem is Microsoft.Office.Interop.Outlook.ContactItem) {
						data=VALRABEX.B.Office.OfficeSupport.getEmail3Address(oItem as Microsoft.Office.Interop.Outlook.ContactItem);
					}else if(name=="Body" && oItem is Microsoft.Office.Interop.Outlook.ContactItem)	
					{
						// Body is read through the matching Redemption safe item (contact,
						// appointment or task) that wraps the Outlook item.
						SafeContactItem sOItem  = RedemptionLoader.new_SafeContactItem();
						sOItem.Item  = oItem as Microsoft.Office.Interop.Outlook.ContactItem;
						data=sOItem.Body;
					}else if(name=="Body" && oItem is Microsoft.Office.Interop.Outlook.AppointmentItem)	
					{
						SafeAppointmentItem sOItem  = RedemptionLoader.new_SafeAppointmentItem();
						sOItem.Item  = oItem as Microsoft.Office.Interop.Outlook.AppointmentItem;
						data=sOItem.Body;
					}else if(name=="Body" && oItem is Microsoft.Office.Interop.Outlook.TaskItem)	
					{
						SafeTaskItem sOItem  = RedemptionLoader.new_SafeTaskItem();
						sOItem.Item  = oItem as Microsoft.Office.Interop.Outlook.TaskItem;
						data=sOItem.Body;
					}else if(type.Equals("System.DateTime")) {
							// Dates go through a string round trip and are then written with the
							// culture member, the same for every type and field.
							object dateValue = objType.InvokeMember(
								name,BindingFlags.GetProperty, null,
								oItem,null);
							if(itemType==ItemTypes.Lead && name.Equals("Birthday"))
								data = Convert.ToDateTime(dateValue+"").ToString(culture);
							else
								data = Convert.ToDateTime(dateValue+"").ToString(culture);
							if(System.Runtime.InteropServices.Marshal.IsComObject(dateValue)){
								System.Runtime.InteropServices.Marshal.ReleaseComObject(dateValue);
								dateValue=null;
							}
					} else {
							data=oItem.GetType().InvokeMember(name,BindingFlags.GetProperty, null,oItem,null)+"";
						}
				}catch (Exception ex){
					log.Debug("Cannot read Outlook item property :"+name+" ex:"+ex.Message);
				}
				}
				if(name=="Attendees" && oItem is Microsoft.Office.Interop.Outlook.AppointmentItem) {
					try {
						SafeAppointmentItem sOItem  = RedemptionLoader.new_SafeAppointmentItem();
						sOItem.Item  = oItem as Microsoft.Office.Interop.Outlook.AppointmentItem;
						foreach (SafeRecipient rc in sOItem.Recipients)
						{
							string recEmail=VALRABEX.B.Office.OfficeSupport.getRecipientEmailAddress(rc);
                            if(recEmail=="") {
								data+=rc.Name+"||-\n";
							}
							else {
								string contactID=GetContactByEmail(recEmail);
								string recName;
								if(contactID!=null) {
									DataItem contact=GetItemById("Contacts",contactID);
									string firstName= contact["FirstName"] as string;
									string lastName=contact["LastName"] as string;
									recName=firstName+"+"+lastName;
								} else
								{
									recName=rc.Name;
									// only an address in brackets at the end, as in "Zoe Zeta (zoe@zeta.example)", is cut off
									bool removeEmail=recName.IndexOfAny(new char[] { '(', '<', '[' })>-1 && recName.EndsWith(recEmail+recName[recName.Length-1], StringComparison.OrdinalIgnoreCase);
									recName=recName.Substring(0,recName.Length-(removeEmail?1+1+recEmail.Length:0)).Trim();
								}
									data+=recName+"|"+recEmail+"|"+contactID+"\n";
							}
							try
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject (rc);
							} catch (Exception){}
						}
						if(data.Length>0)
							data=data.Substring(0,data.Length-1);
						//removing '\n' on the last position
					}
					catch (Exception ex)
					{
						log.Error("Failed to retrieve recipients.",ex);
					}
				}
				// Every module field gets a key, so callers can index the result without null
				// checks on the key.
				h[name]=data;
			}
			return h;
		}
		#endregion
	}
}
