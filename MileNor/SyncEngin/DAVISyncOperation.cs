using System;

namespace MileNor.SyncEngin
{
    /// <summary>
    /// One queued sync job (upload, download, update, delete, rename, create folder) as the
    /// operation list and the task manager window see it.
    /// </summary>
    public interface DAVISyncOperation
    {
        Guid OperationID { get; set; }
        string OperationTitle { get; }
        string IconPath { get; }
        DAVSyncConstant.FileSyncType FileSyncType { get; set; }
        DAVSyncConstant.SyncOperationState SyncOperationState { get; set; }
        DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent { get; set; }
        double ProgressBarValue { get; set; }
        double ProgressBarMaximum { get; set; }
        void StartOperation();
        void KillOperation();
        void PauseOperation();
    }
}
