/*
 * Copies records of one module from a source adapter to a target adapter. A local SQLite table
 * pairs source and target ids with their modification times and stores the last update time per
 * sync name. The module-level Synch fetches items changed since that time and skips unchanged
 * pairs. It applies the conversion rules in two passes around a save, registers the pair and
 * recurses into children through the single-item Synch. The constructor also sets the static
 * SyncUtils adapters, and progress text goes out through OnStatus to an optional handler.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Sync;
using VALRABEX.AddIn.Sugar.Office;

using VALRABEX.B.Sugar;
using VALRABEX.Common.License;

using VALRABEX.B.Sugar.Soap;
using VALRABEX.AddIn.Sugar.Office.Sync;


namespace VALRABEX.AddIn.Sugar.Office.Sync
{
    public class Synchronizer
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so it holds whichever instance last ran a by-id or module-level Synch.
        /// </summary>
        public static Synchronizer currentSynchronizer = null;

        public ToolContext ToolContext
        {
            get { return AddInUtils.AddInImpl.ToolContext; }
        }
        public SugarSettings SugarSettings
        {
            get { return ToolContext.CrmOptions as SugarSettings; }
        }
        public static string SayHello()
        {
            return "Hello";
        }
        /// <summary>
        /// Exact, case-sensitive match on four module names; any other name, including null, is not
        /// an activity module.
        /// </summary>
        public static bool IsActivityModule(string modName)
        {
            if (modName == "Tasks" || modName == "Calls" || modName == "Meetings" || modName == "Appointments")
                return true;
            return false;
        }
        /// <summary>
        /// Starting point when nothing is stored: activity modules begin at the configured
        /// synchActivitiesMinDate, all others at DateTime.MinValue so every item qualifies.
        /// </summary>
        public DateTime GetDefaultLastUpdate(string modName)
        {
            if (IsActivityModule(modName))
                return SugarSettings.synchActivitiesMinDate;
            return DateTime.MinValue;
        }

        public SynchAdapter fromAdapter;
        public SynchAdapter toAdapter;
        public RepositoryInfo fromRepos;
        public RepositoryInfo toRepos;

        public Synchronizer(RepositoryInfo from, SynchAdapter fromAdapter, RepositoryInfo to, SynchAdapter toAdapter)
        {
            fromRepos = from;
            toRepos = to;
            // Static assignment shared by every Synchronizer, so the most recently constructed
            // one's adapters are the ones SyncUtils sees.
            SyncUtils.SrcAdapter = fromAdapter;
            SyncUtils.DstAdapter = toAdapter;

            this.fromAdapter = fromAdapter;
            this.toAdapter = toAdapter;
        }

        /// <summary>
        /// Syncs one item and its children; with a null item it only reports status and returns
        /// true without writing anything. Child calls pass the new target item as parent.
        /// </summary>
        public bool Synch(DataItem fromItem, DataItem toParentItem, out string toItemId)
        {
            toItemId = null;
            string modName = fromItem == null ? null : fromItem.Module.name;
            log.Debug("Single Synch for module:" + modName);
            string repName = fromAdapter.RepositoryName + "2" + toAdapter.RepositoryName;
            // The sync name keys the stored state: module, source repository and modifier, "2",
            // target repository and modifier. For repositories named A and B with empty modifiers,
            // module Calls gives "CallsA2B".
            string sname = modName + fromAdapter.RepositoryName + fromAdapter.GetSynchModifier(true) + "2" + toAdapter.RepositoryName + toAdapter.GetSynchModifier(false);
            log.Debug("Synch name:" + sname);

            OnStatus("Synchronizing single item " + modName + " from " + fromAdapter.RepositoryName + " to " + toAdapter.RepositoryName);

            ModuleInfo fromModule = fromRepos[modName];
            ModuleInfo toModule = toRepos[modName];

            ConversionInfo ci = ConversionInfo.Init(ToolContext);
            ConversionRules cr = ci[modName, repName];

            SQLiteAdapter l_SQLiteAdapter = new SQLiteAdapter();
            try
            {
                DateTime MaxTime = l_SQLiteAdapter.GetLastUpdate(sname);


                OnStatus("Updating " + toAdapter.RepositoryName);

                if (fromItem != null)
                {
                    DateTime old_modif = new DateTime();
                    DateTime new_modif = new DateTime();
                    string toItemIdTmp = l_SQLiteAdapter.FindPair(fromItem.Id, ref old_modif, ref new_modif);

                    DataItem toItem = null;

                    // A stored pair whose target no longer exists is dropped, and a fresh target
                    // item is created below.
                    if (toItemIdTmp != null && toItemIdTmp.Length > 0)
                    {
                        toItem = toAdapter.GetItemById(modName, toItemIdTmp);
                        if (toItem == null)
                            l_SQLiteAdapter.DeleteId(toItemIdTmp);
                    }
                    if (toItem == null)
                        toItem = new DataItem(toModule, null, DateTime.Now);


                    // Fields that need the target's Id are applied only after SaveItem, since a
                    // newly created item has no Id until it is saved.
                    foreach (DestinationField df in cr.forFields)
                    {
                        if (!df.requiresId)
                            df.rule.Apply(df, toItem, fromItem);
                    }
                    // The parent is set before saving so the target is stored under its parent
                    // item.
                    toItem.parent = toParentItem;
                    toAdapter.SaveItem(toItem);

                    foreach (DestinationField df in cr.forFields)
                    {
                        if (df.requiresId)
                            df.rule.Apply(df, toItem, fromItem);
                    }

                    /*children*/
                    toItemId = toItem.Id;
                    string chitem;
                    if (fromItem.HasChildren())
                        foreach (DataItem di in fromItem.children)
                        {
                            Synch(di, toItem, out chitem);
                        }
                    /*children*/

                    l_SQLiteAdapter.RegisterPair(fromItem.Id, fromItem.LastModificationTime, toItem.Id, toItem.LastModificationTime);
                    log.Debug("Item synchronized:" + fromItem.Id + "/" + toItem.Id);

                }
            }
            finally
            {
                // Runs even when an exception escapes, so the SQLite adapter is always finished.
                l_SQLiteAdapter.Finish();
            }
            OnStatus(modName + " synchronization finished");
            return true;
        }

        /// <summary>
        /// Обработать отдельную запись
        /// </summary>
        /// <param name="moduleType">Тип объекта</param>
        /// <param name="fromId">Id записи в источнике</param>
        public bool Synch(string moduleType, string fromId, out string toId)
        {
            toId = null;
            if (LicenseFile.WarnIfMissing(ToolContext, ProductFeature.email_archiving))
                return false;

            currentSynchronizer = this;

            DataItem fromItem = fromAdapter.GetItemById(moduleType, fromId);
            return Synch(fromItem, null, out toId);
        }

        public bool Synch(string moduleType)
        {
            // Uses the same module on both sides and the action "2", so its sync name has the same
            // form the single-item overload builds.
            return this.Synch(moduleType, moduleType, "2");
        }

        public bool Synch(string moduleFor, string moduleTo, string action)
        {
            currentSynchronizer = this;
            log.Debug("Synch for module:" + moduleFor);

            string modName = moduleFor;
            string repName = fromAdapter.RepositoryName + "2" + toAdapter.RepositoryName;
            string sname = moduleFor + fromAdapter.RepositoryName + fromAdapter.GetSynchModifier(true) + action + toAdapter.RepositoryName + toAdapter.GetSynchModifier(false);
            log.Debug("Synch name:" + sname);

            OnStatus("Synchronizing " + moduleFor + " from " + fromAdapter.RepositoryName + " to " + moduleTo + " " + toAdapter.RepositoryName);

            ModuleInfo fromModule = fromRepos[moduleFor];
            ModuleInfo toModule = toRepos[moduleTo];

            ConversionInfo ci = ConversionInfo.Init(ToolContext);
            ConversionRules cr = ci[moduleFor, moduleTo, repName, action];

            SQLiteAdapter l_SQLiteAdapter = new SQLiteAdapter();
            // Default start time; it is passed to GetLastUpdate unless full sync is forced, and it
            // stays in effect if reading the stored time throws.
            DateTime MaxTime = GetDefaultLastUpdate(moduleFor);
            try
            {

                try
                {
                    if (!SugarSettings.forceFullSync)
                    {
                        MaxTime = l_SQLiteAdapter.GetLastUpdate(sname, MaxTime);
                    }
                    else
                    {
                        log.Debug("fullsync mode is ON");
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error reading last update time", ex);
                }


                // Pumps pending UI messages so the host window stays responsive while the sync
                // runs.
                Application.DoEvents();
                // Taken before the changed items are fetched and recorded at the end, so items
                // changed while this run is in progress fall after the stored time.
                DateTime UpdStarts = DateTime.Now;
            
                log.Debug("Last update:" + MaxTime + " update start:" + UpdStarts);

                ArrayList changedItems = null;

                changedItems = fromAdapter.GetItemsByType(moduleFor, "", MaxTime);

                OnStatus("Updating " + toAdapter.RepositoryName);
                int i = 0;
                DataItem fromItem = null;
                foreach (DataItem di in changedItems)
                {
                    fromItem = di;
                    i++;
                    OnStatus("Synchronizing " + i + " of " + changedItems.Count);
                
                    DateTime old_modif = new DateTime();
                    DateTime new_modif = new DateTime();

                    string toItemId = l_SQLiteAdapter.FindPair(fromItem.Id, ref old_modif, ref new_modif);

                    DataItem toItem = null;

                    // The license check is consulted only from the fourth item on; when the
                    // warning fires the loop stops and the items already processed keep their
                    // results.
                    if (i > 3 && LicenseFile.WarnIfMissing(ToolContext, ProductFeature.email_archiving, "In free version synchronization is limited to 3 items only. Request trial or permanent license to proceed.\n\nYou can request trial license by using 'Request Trial License...' button in the 'Settings' dialog."))
                        break;

                    if (toItemId != null && toItemId.Length > 0)
                    {
                        toItem = toAdapter.GetItemById(moduleTo, toItemId);
                        // An item is skipped only when its pair exists, the target still exists
                        // and the source has not changed since the stored time. For example,
                        // stored 10:00 and source 10:00 skip, while source 10:05 syncs; full sync
                        // disables skipping.
                        if (!SugarSettings.forceFullSync && toItem != null && fromItem.LastModificationTime <= old_modif)
                        {
                            log.Debug("Item didn't change since last update. Skipping (" + fromItem.LastModificationTime + "<" + old_modif + ")");
                            continue;
                        }
                        if (toItem == null)
                            l_SQLiteAdapter.DeleteId(toItemId);
                    }
                    if (toItem == null)
                        toItem = new DataItem(toModule, null, DateTime.Now);

                    // Items flagged Dirty are reloaded from the source by id before the rules read
                    // them.
                    if (fromItem.Dirty)
                    {
                        fromItem = fromAdapter.GetItemById(moduleFor, fromItem.Id);
                    }
                
                    // Two passes around SaveItem: rules that need the target Id run after the
                    // save, when a new target has one.
                    foreach (DestinationField df in cr.forFields)
                    {
                        if (!df.requiresId)
                            df.rule.Apply(df, toItem, fromItem);
                    }
                    toAdapter.SaveItem(toItem);

                    foreach (DestinationField df in cr.forFields)
                    {
                        if (df.requiresId)
                            df.rule.Apply(df, toItem, fromItem);
                    }

                    // The pair is registered only when both ids are non-empty, so items without
                    // ids are synced but not tracked and will be processed again on the next run.
                    if ((fromItem.Id ?? "").Length > 0) {
                        if ((toItem.Id ?? "").Length > 0)
                        {
                            l_SQLiteAdapter.RegisterPair(fromItem.Id, fromItem.LastModificationTime, toItem.Id, toItem.LastModificationTime);
                        }
                    }
                    log.Debug("Item synchronized:" + fromItem.Id + "/" + toItem.Id);
                    string chitem;
                    // Children go through the single-item overload, which creates its own
                    // SQLiteAdapter and uses the module-2-module sync name.
                    if (fromItem.HasChildren())
                        foreach (DataItem child in fromItem.children)
                        {
                            Synch(child, toItem, out chitem);    
                        }
                    Application.DoEvents();
                }

                // The last update time is stored only when the email archiving feature is
                // licensed, so an unlicensed run is repeated from the same start time next time.
                if (!GMLicenseManager.IsFeatureMissing(ToolContext, ProductFeature.email_archiving))
                {
                            l_SQLiteAdapter.SetLastUpdate(UpdStarts, sname);
                }
            }
            finally
            {
                l_SQLiteAdapter.Finish();
            }
            OnStatus(modName + " synchronization finished");
            return true;
        }

        public delegate bool StatusEvent(string txt);
        public event StatusEvent _OnStatus;
        /// <summary>
        /// Returns true when no handler is attached, otherwise the handler's result; the calls in
        /// this class ignore it.
        /// </summary>
        public bool OnStatus(string txt)
        {
            log.Debug("OnStatus:" + txt);
            bool res = true;
            if (_OnStatus != null)
                res = _OnStatus(txt);
            log.Debug("OnStatus: done:" + res);
            return res;
        }

    }
}
