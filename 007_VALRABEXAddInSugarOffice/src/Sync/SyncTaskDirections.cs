/*
 * Two sync directions: from Outlook to Sugar, or from Sugar to Outlook.
 */
namespace VALRABEX.AddIn.Sugar.Office.Sync
{
    public enum SyncTaskDirections { STD_Outlook2Sugar, STD_Sugar2Outlook };
}
