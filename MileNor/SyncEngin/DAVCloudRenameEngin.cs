/*
 * Carries a local rename over to the cloud as a queued sync job bound to the operations view. The
 * constructor saves a Failed SyncHistory row through the job's own context. StartOperation marks
 * the old path in SystemWatcher.BlockedAction and calls the cloud move with both paths mapped. On
 * success it rewrites the file's history down to this job's row marked Done. The constructor and
 * StartOperation share the same sh entity and context, so the row saved at construction is the one
 * changed later.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MileNor.DataAccess;
using MileNor.DB;

namespace MileNor.SyncEngin
{
    internal class DAVCloudRenameEngin : ViewModelBase, DAVISyncOperation
    {

        /// <summary>
        /// The history row made in the constructor. StartOperation updates, deletes and then
        /// re-adds this same instance.
        /// </summary>
        private SyncHistory sh;
        private DAVSyncConstant.FileSyncType FileSyncType_ = DAVSyncConstant.FileSyncType.CloudRename;
        public DAVSyncConstant.SyncOperationState SyncOperationState_;
        private DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent_;
        private Double ProgressBarMaximum_;
        private Double ProgressBarValue_;
        private SyncDBContext db = new SyncDBContext();
        private int Restarts;

        /// <summary>
        /// Records the rename as Failed at creation, keyed by the FileID of the new path. The
        /// insert is finished before the constructor returns.
        /// </summary>
        public DAVCloudRenameEngin(string OldPath, string NewPath)
        {
            OperationID = Guid.NewGuid();
            ProgressBarMaximum = 100;
            ProgressBarValue = 0;
            this.NewPath = NewPath;
            this.OldPath = OldPath;
            sh = new SyncHistory();
            sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
            sh.ActionDate = DateTime.Now;
            sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudRename;
            sh.FilePathByName = NewPath;
            sh.OldNameBeforRename = OldPath;
            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
            // Keyed by the new path's FileID. OfSameFile later matches rows with that FileID or,
            // if it is null, rows with no FileID at NewPath.
            sh.FileID = FileIdentifier.GetFileID(NewPath);
            db.SyncHistory.Add(sh); db.SaveChanges();
        }


        #region Column
        public Guid OperationID { get; set; }
        public String OperationTitle
        {
            get
            {
                return NewPath;

            }

        }
        public string OldPath { get; set; }
        public string NewPath { get; set; }
        public string IconPath
        {
            get
            {
                return "/MileNor;component/Resources/Edit.png";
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
        public async void StartOperation()
        {
            try
            {
                // Adds OldPath only when it is not already listed, so runs repeated after a
                // restart add no duplicate. ToList searches a copy of the collection.
                if (!SystemWatcher.BlockedAction.ToList().Any(x => x == OldPath))
                {
                    SystemWatcher.BlockedAction.Add(OldPath);
                }
                // When Move reports false, the Failed row from the constructor is left as it is
                // and the job still leaves the list.
                if (await DAVSyncEngin.DA.Move(OldPath.MapToCloud(), NewPath.MapToCloud()))
                {
                    // Writes Done to the job's existing row before the cleanup below.
                    sh.SyncState = DAVSyncConstant.SyncOperationState.Done;                   
                    await db.SaveChangesAsync();                   
                    ProgressBarMaximum = 100;
                    ProgressBarValue = 100;
                    // The query also returns sh itself, so this deletes the job's own row along
                    // with older rows for the file, such as a failed delete or an earlier rename.
                    db.SyncHistory.RemoveRange(db.SyncHistory.Where(SyncHistory.OfSameFile(sh)));
                    await db.SaveChangesAsync();
                    sh.SyncState = DAVSyncConstant.SyncOperationState.Done;
                    // Adding the same object again inserts it as the only remaining history row
                    // for the file, marked Done.
                    db.SyncHistory.Add(sh); await db.SaveChangesAsync();

                    SyncOperationState = DAVSyncConstant.SyncOperationState.Done;
                    OnPropertyChanged("SyncOperationState");


                }
                // The job leaves the queue whether or not the move succeeded. On an exception the
                // error is logged and the whole operation runs again, a few times at most.
                this.KillOperation();
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudRenameEngin  object ");
                // Restarts is passed before it is incremented, so the first retry receives 0.
                SyncOperations.RestartOperation(this, Restarts++);
            }
        }
        public void KillOperation()
        {
            try
            {
                SyncOperations.SyncOperationList.Remove(this);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudRenameEngin  object ");
            }
        }
        public void PauseOperation()
        {

        }


        #endregion

    }
}
