using System;
using System.Threading.Tasks;
using MileNor.DataAccess;
using MileNor.DB;

namespace MileNor.SyncEngin
{
    /// <summary>
    /// Queued job that creates a folder on the cloud drive, with progress bound to the UI.
    /// </summary>
    internal class DAVCloudCreateFolderEngin : ViewModelBase, DAVISyncOperation
    {

        private SyncHistory sh;
        private DAVSyncConstant.FileSyncType FileSyncType_ = DAVSyncConstant.FileSyncType.CloudCreateFolder;
        public DAVSyncConstant.SyncOperationState SyncOperationState_;
        private DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent_;
        private Double ProgressBarMaximum_;
        private Double ProgressBarValue_;
        /// <summary>
        /// Each instance has its own context, so sh stays tracked by this context for later
        /// updates.
        /// </summary>
        private SyncDBContext db = new SyncDBContext();
        private int Restarts;

        /// <summary>
        /// Writes a history row marked Failed as soon as the job is created. If the app stops
        /// before the folder is created, the row remains as a record of the unfinished job.
        /// The insert is finished before the constructor returns, so StartOperation has the context
        /// to itself.
        /// </summary>
        public DAVCloudCreateFolderEngin(string CreatedFolder)
        {
            OperationID = Guid.NewGuid();
            ProgressBarMaximum = 100;
            ProgressBarValue = 0;
            this.CreatedFolder = CreatedFolder;
            sh = new SyncHistory();
            sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
            sh.ActionDate = DateTime.Now;
            sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudCreateFolder;
            sh.FilePathByName = CreatedFolder;
            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
            db.SyncHistory.Add(sh); db.SaveChanges();
        }


        #region Column
        public Guid OperationID { get; set; }
        public String OperationTitle
        {
            get
            {
                return CreatedFolder;

            }

        }
        public string CreatedFolder { get; set; }
        public string IconPath
        {
            get
            {
                return "/MileNor;component/Resources/Folder.png";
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
        /// On success the history row is deleted, so only jobs that did not finish stay in history.
        /// The job leaves SyncOperationList whether or not the create succeeded. On an exception
        /// the error is logged and the whole operation runs again, a few times at most.
        /// </summary>
        public async void StartOperation()
        {
            try
            {
                // MapToCloud turns the local folder path into its cloud path before the WebDAV
                // create.
                if (await DAVSyncEngin.DA.CreateDirectory((CreatedFolder).MapToCloud()))
                {
                    sh.SyncState = DAVSyncConstant.SyncOperationState.Done;
                    db.SyncHistory.Remove(sh);
                    await db.SaveChangesAsync();
                    ProgressBarMaximum = 100;
                    ProgressBarValue = 100;
                    SyncOperationState = DAVSyncConstant.SyncOperationState.Done;
                    // The SyncOperationState setter does not raise a change notification, so it is
                    // raised here explicitly.
                    OnPropertyChanged("SyncOperationState");
                }
                KillOperation();
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudCreateFolderEngin / object ");
                SyncOperations.RestartOperation(this, Restarts++);
            }
        }
        /// <summary>
        /// Removes this job from SyncOperationList, which drops it from the queue.
        /// </summary>
        public void KillOperation()
        {
            try
            {
                SyncOperations.SyncOperationList.Remove(this);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudCreateFolderEngin / object ");
            }
        }
        public void PauseOperation()
        {

        }


        #endregion

    }
}
