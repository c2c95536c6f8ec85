/*
 * Runs a cloud delete of a local path as a queued sync job shown in the operations list, with
 * title, icon and progress properties for binding. StartOperation records the attempt in
 * SyncHistory and calls the cloud delete on the mapped path. On success it clears that file's
 * history, and then it removes the job from SyncOperationList. If an exception is thrown, the job
 * goes to SyncOperations.RestartOperation instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MileNor.DataAccess;
using MileNor.DB;

namespace MileNor.SyncEngin
{
    internal class DAVCloudDeleteEngin : ViewModelBase, DAVISyncOperation
    {

        private DAVSyncConstant.FileSyncType FileSyncType_ = DAVSyncConstant.FileSyncType.CloudDelete;
        public DAVSyncConstant.SyncOperationState SyncOperationState_;
        private DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent_;
        private Double ProgressBarMaximum_;
        private Double ProgressBarValue_;
        /// <summary>
        /// Count of restarts so far. It is passed to RestartOperation before being incremented, so
        /// the first restart passes 0.
        /// </summary>
        private int Restarts;
        public DAVCloudDeleteEngin(string LocalResource)
        {
            OperationID = Guid.NewGuid();
            this.LocalResource = LocalResource;
            // Sets the backing field directly, so unlike the progress value no ProgressBarMaximum
            // change notice is raised.
            ProgressBarMaximum_ = 100;
            ProgressBarValue = 0;
        }


        #region Column
        public Guid OperationID { get; set; }
        public String OperationTitle
        {
            get
            {
                return LocalResource;

            }

        }
        public string LocalResource { get; set; }
        /// <summary>
        /// Component resource path of the icon shown beside the job in the list.
        /// </summary>
        public string IconPath
        {
            get
            {
                return "/MileNor;component/Resources/Delete.png";
            }
        }
        public DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent
        {
            get
            {
                return SyncOnCompleteEvent_;
            }

            set
            {
                SyncOnCompleteEvent_ = value;
            }
        }
        public DAVSyncConstant.FileSyncType FileSyncType
        {
            get
            {
                return FileSyncType_;
            }

            set
            {
                FileSyncType_ = value;
            }
        }
        public DAVSyncConstant.SyncOperationState SyncOperationState
        {
            get
            {
                return SyncOperationState_;
            }

            set
            {
                SyncOperationState_ = value;

            }
        }
        public double ProgressBarMaximum
        {
            get
            {
                return ProgressBarMaximum_;
            }

            set
            {
                ProgressBarMaximum_ = value;
                OnPropertyChanged("ProgressBarMaximum");
            }
        }
        public double ProgressBarValue
        {
            get
            {
                return ProgressBarValue_;
            }

            set
            {
                ProgressBarValue_ = value;
                OnPropertyChanged("ProgressBarValue");
            }
        }


        #endregion

        #region methods
        /// <summary>
        /// Each run opens its own context and first records a Failed row keyed by the file's
        /// FileID. After a successful delete it removes every history row for that FileID,
        /// including earlier rename or failed entries. On an exception it is logged and the whole
        /// method runs again, a few times at most, which inserts a new Failed row each time. The
        /// job leaves the queue whether or not the delete succeeded.
        /// </summary>
        public async void StartOperation()
        {
            // The context lives only for this run and is disposed when the method finishes, after
            // all awaited saves.
            using (SyncDBContext db = new SyncDBContext())
            {
                var sh = new SyncHistory();
                sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                sh.ActionDate = DateTime.Now;
                sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudDelete;
                sh.FilePathByName = LocalResource;
                sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                // FileID links this row to the file's other history rows. OfSameFile falls back to
                // matching by path when this value is null.
                sh.FileID=FileIdentifier.GetFileID(LocalResource);
                // The Failed row is saved before the delete is tried, so a stop in mid-operation
                // leaves it behind.
                db.SyncHistory.Add(sh);await db.SaveChangesAsync();
              
                try
                {
                    if (await DAVSyncEngin.DA.Delete(LocalResource.MapToCloud()))
                    {
                        SyncOperationState = DAVSyncConstant.SyncOperationState.Done;
                        OnPropertyChanged("SyncOperationState");
                        // The query matches this run's own row as well as older ones. For example,
                        // a rename and two failed deletes with the same FileID all go in one save.
                        db.SyncHistory.RemoveRange(db.SyncHistory.Where(SyncHistory.OfSameFile(sh)));
                        await db.SaveChangesAsync();
                        ProgressBarMaximum_ = 100;
                        ProgressBarValue = 100;
                    }
                    // Also reached when Delete returns false. In that case the job leaves the list
                    // with its state and history unchanged, so the Failed row stays.
                    this.KillOperation();
                }
                catch (Exception ex)
                {
                    WebExceptionHandel.AddToLogFile(ex, "DAVCloudDeleteEngin  object ");
                    SyncOperations.RestartOperation(this, Restarts++);
                }
            }
        }
        public void KillOperation()
        {
            try
            {
                // Removing the job from the shared list is what takes it off the queue. Any
                // exception here is logged and swallowed.
                SyncOperations.SyncOperationList.Remove(this);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudupdateEngin  object ");
            }
        }
        public void PauseOperation()
        {

        }


        #endregion

    }
}
