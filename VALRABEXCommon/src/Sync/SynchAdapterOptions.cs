namespace VALRABEX.Common.Sync
{
    /// <summary>
    /// Options of one side of a synchronization (SyncUtils.SrcOptions / DstOptions); no option is
    /// read yet.
    /// </summary>
    public class SynchAdapterOptions
    {
    }
}
