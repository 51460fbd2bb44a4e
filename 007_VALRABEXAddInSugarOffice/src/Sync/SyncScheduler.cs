using System;
using System.Collections.Generic;
using System.Threading;
using VALRABEX.Common;
using VALRABEX.Common.Model;
using VALRABEX.B.Sugar;

namespace VALRABEX.AddIn.Sugar.Office.Sync
{
    /// <summary>
    /// One scheduled sync, stored in SugarSettings.autoSyncTasks as
    /// "STM_Contacts,STD_Outlook2Sugar,STSO_15Minutes"; tasks are separated by ';'.
    /// </summary>
    public class SyncTask
    {
        public SyncTaskModules Module;
        public SyncTaskDirections Direction;
        public SyncTaskSchedule Schedule;

        /// <summary>The module name the Synchronizer takes, e.g. "Contacts".</summary>
        public string ModuleName { get { return Module.ToString().Substring("STM_".Length); } }

        public override string ToString()
        {
            return Module + "," + Direction + "," + Schedule;
        }

        public static List<SyncTask> Parse(string tasks)
        {
            List<SyncTask> res = new List<SyncTask>();
            foreach (string task in (tasks ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = task.Split(',');
                res.Add(new SyncTask
                {
                    Module = (SyncTaskModules)Enum.Parse(typeof(SyncTaskModules), p[0]),
                    Direction = (SyncTaskDirections)Enum.Parse(typeof(SyncTaskDirections), p[1]),
                    Schedule = (SyncTaskSchedule)Enum.Parse(typeof(SyncTaskSchedule), p[2])
                });
            }
            return res;
        }
    }

    /// <summary>
    /// Runs the stored sync tasks in the background: the startup ones once when started, the
    /// others every 15, 30 or 60 minutes, one task after the other, until Stop.
    /// </summary>
    public class SyncScheduler
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private const int Period = 15 * 60 * 1000;

        private Timer timer;
        private List<SyncTask> tasks;
        private int tick;
        private volatile bool stopped = true;
        private readonly object running = new object();

        /// <summary>
        /// Reads the tasks from the settings and starts the timer; the first tick, at once, runs
        /// the startup tasks. Needs AddInUtils.AddInImpl set up.
        /// </summary>
        public void Start()
        {
            Stop();
            tasks = SyncTask.Parse((AddInUtils.AddInImpl.ToolContext.CrmOptions as SugarSettings).autoSyncTasks);
            log.Debug("Scheduled sync tasks: " + tasks.Count);
            if (tasks.Count == 0)
                return;
            tick = 0;
            stopped = false;
            timer = new Timer(Tick, null, 0, Period);
        }

        /// <summary>
        /// Stops the timer. A task already running finishes its module; no further task starts.
        /// </summary>
        public void Stop()
        {
            stopped = true;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void Tick(object state)
        {
            int n = tick++;
            // A tick that comes while the previous run is still busy is skipped.
            if (!Monitor.TryEnter(running))
                return;
            try
            {
                foreach (SyncTask task in tasks)
                {
                    if (stopped)
                        break;
                    if (IsDue(task.Schedule, n))
                        Run(task);
                }
            }
            finally
            {
                Monitor.Exit(running);
            }
        }

        /// <summary>
        /// Tick n is at n * 15 minutes after the start.
        /// </summary>
        private static bool IsDue(SyncTaskSchedule schedule, int n)
        {
            switch (schedule)
            {
                case SyncTaskSchedule.STSO_Startup: return n == 0;
                case SyncTaskSchedule.STSO_15Minutes: return n > 0;
                case SyncTaskSchedule.STSO_30Minutes: return n > 0 && n % 2 == 0;
                default: return n > 0 && n % 4 == 0;
            }
        }

        /// <summary>
        /// Synchronises the task's module in its direction, as the synchroniser's buttons do,
        /// without asking the user for connection settings.
        /// </summary>
        private void Run(SyncTask task)
        {
            log.Info("Scheduled sync: " + task);
            try
            {
                ToolContext tc = AddInUtils.AddInImpl.ToolContext;
                if (!tc.InitConnections(true))
                {
                    log.Error("Scheduled sync: connection error");
                    return;
                }
                OutlookAdapter outlookAdapter = new OutlookAdapter();
                if (outlookAdapter.HasErrors)
                {
                    log.Error("Scheduled sync: " + outlookAdapter.ErrorText);
                    outlookAdapter.Finish();
                    return;
                }
                SugarAdapter sugarAdapter = new SugarAdapter(tc);
                outlookAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(Status);
                sugarAdapter._OnStatus += new VALRABEX.Common.Sync.SynchAdapter.StatusEvent(Status);
                Synchronizer synchronizer = task.Direction == SyncTaskDirections.STD_Outlook2Sugar
                    ? new Synchronizer(RepositoryInfo.Get("Outlook"), outlookAdapter, RepositoryInfo.Get("Sugar"), sugarAdapter)
                    : new Synchronizer(RepositoryInfo.Get("Sugar"), sugarAdapter, RepositoryInfo.Get("Outlook"), outlookAdapter);
                synchronizer._OnStatus += new Synchronizer.StatusEvent(Status);
                synchronizer.Synch(task.ModuleName);
                outlookAdapter.Finish();
            }
            catch (Exception e)
            {
                log.Error("Scheduled sync failed: " + task, e);
            }
        }

        private static bool Status(string text)
        {
            log.Info(text);
            return true;
        }
    }
}
