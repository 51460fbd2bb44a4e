/*
 * Schedule choices for sync tasks: at startup, every 15 minutes, every 30 minutes or every hour.
 */
namespace VALRABEX.AddIn.Sugar.Office.Sync
{
    public enum SyncTaskSchedule { STSO_Startup, STSO_15Minutes, STSO_30Minutes, STSO_OneHour };
}
