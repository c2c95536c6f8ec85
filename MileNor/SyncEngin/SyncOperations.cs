/*
 * Keeps the process-wide list of running sync jobs and acts on them by OperationID: it counts them
 * by type and kills, pauses or restarts them. Jobs also remove themselves from the list in
 * KillOperation, so removals here may find the entry already gone. An ID that matches no job shows
 * a message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MileNor.SyncEngin
{
    static class SyncOperations
    {
        /// <summary>
        /// A plain public List; the jobs shown remove themselves from it directly in KillOperation.
        /// </summary>
        public static List<DAVISyncOperation> SyncOperationList = new List<DAVISyncOperation>();
        public static int TotalSyncOperationCount
        {
            get
            {
                return SyncOperationList.Count;
            }
        }
        public static int TotalUploadOperationCount
        {
            get
            {
                return SyncOperationList.Where(x => x.FileSyncType == DAVSyncConstant.FileSyncType.Upload).ToList().Count;
            }
        }
        public static int TotalDownloadOperationCount
        {
            get
            {
                return SyncOperationList.Where(x => x.FileSyncType == DAVSyncConstant.FileSyncType.Download).ToList().Count;
            }
        }
        public static int TotalActionOperationCount
        {
            get
            {
                // A CloudUpdate job counts here, while a Download or Upload job does not.
                return SyncOperationList.Where(x => x.FileSyncType != DAVSyncConstant.FileSyncType.Download && x.FileSyncType != DAVSyncConstant.FileSyncType.Upload).ToList().Count;
            }
        }
        public static void AddOperation(DAVISyncOperation DAVISyncOperation)
        {
            SyncOperationList.Add(DAVISyncOperation);
        }
        public static void RemoveOperation(Guid OperationID)
        {
            if (SyncOperationList.Any(x => x.OperationID == OperationID))
            {
                // Find on a copy returns the first match. KillOperation in the jobs shown already
                // takes the entry off the list, so the second lookup can find null, and Remove
                // then returns false.
                SyncOperationList.ToList().Find(x => x.OperationID == OperationID).KillOperation();
                SyncOperationList.Remove(SyncOperationList.ToList().Find(x => x.OperationID == OperationID));
            }
            else
            {
                // An unknown ID only shows a message box; nothing is thrown.
                MessageBox.Show("This operation not exist.", "RenraRio");
            }
        }
        /// <summary>
        /// Starts a failed operation again after a pause, while it has been restarted fewer than
        /// RestartLimit times; past that it is killed.
        /// </summary>
        public static async void RestartOperation(DAVISyncOperation operation, int restarts)
        {
            // With RestartLimit 3, a call with restarts 2 waits 5 seconds and starts the job
            // again, while restarts 3 kills it.
            if (restarts < DAVSyncConstant.RestartLimit)
            {
                await Task.Delay(5000);
                // StartOperation is not awaited, so the restarted job runs on by itself.
                operation.StartOperation();
            }
            else
                operation.KillOperation();
        }
        public static void RemoveAllOperations()
        {
            // Iterates a copy, because KillOperation and Remove change the list, and that would
            // make ForEach on the list itself throw.
            SyncOperationList.ToList().ForEach(o => {
                o.KillOperation();
                SyncOperationList.Remove(o);
            });
        }
        public static void PauseOperation(Guid OperationID)
        {
            if (SyncOperationList.Any(x => x.OperationID == OperationID))
            {
                SyncOperationList.ToList().Find(x => x.OperationID == OperationID).PauseOperation();
            }
            else
            {
                MessageBox.Show("This operation not exist.", "RenraRio");
            }
        }
        public static void PauseAllOperation(Guid OperationID)
        {
            // Calls PauseOperation on each listed job, using a copy of the list.
            SyncOperationList.ToList().ForEach(o => o.PauseOperation());
        }
    }
}
