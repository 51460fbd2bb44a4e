/*
 * Names the four modules for sync tasks: contacts, tasks, meetings and calls.
 */
namespace VALRABEX.AddIn.Sugar.Office.Sync
{
    public enum SyncTaskModules { STM_Contacts, STM_Tasks, STM_Meetings, STM_Calls };
}
