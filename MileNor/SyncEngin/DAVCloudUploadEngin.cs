/*
 * Uploads one local file to a WebDAV folder on the configured cloud server and records the outcome
 * in the sync history database. The constructor saves a history row marked Failed straight away.
 * StartOperation then blocks downloads of the same path and streams the file to the resource's
 * cloud path; on success it rewrites that row as Done. Progress reports drive the bar properties
 * that bindings observe, and KillOperation closes the shared stream and takes the object off the
 * operation list. A failed upload restarts the whole run after a pause, up to a limit; otherwise
 * the run ends by clearing the download block after a delay.
 */
using DecaTec.WebDav;
using MileNor.DB;
using MileNor.DataAccess;
using BelleLia.Helper;
using MileNor.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace MileNor.SyncEngin
{ 
    class DAVCloudUploadEngin:ViewModelBase,DAVISyncOperation
    {
       
        /// <summary>
        /// One context per operation, used both by the constructor and by the history rewrite after
        /// a successful upload.
        /// </summary>
        SyncDBContext db = new SyncDBContext();
        private DAVSyncConstant.FileSyncType FileSyncType_ = DAVSyncConstant.FileSyncType.Upload;
        public DAVSyncConstant.SyncOperationState SyncOperationState_;
        private DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent_;
        private double ProgressBarMaximum_;
        private double ProgressBarValue_;
        private SyncHistory sh;
        /// <summary>
        /// Public and shared so that KillOperation can close the file that StartOperation is
        /// reading, and so the restart test can see whether it was already cleared.
        /// </summary>
        public Stream stream;
        /// <summary>
        /// Counts restarts across the repeated StartOperation runs on this same object and is never
        /// reset.
        /// </summary>
        private int Restarts;
        public DAVCloudUploadEngin(DAVLocalResourceModel LocalResource)
        {
            OperationID = Guid.NewGuid();
            this.LocalResource = LocalResource;
            // These are placeholders until the first progress report replaces the maximum with the
            // file's byte count.
            ProgressBarMaximum = 100;
            ProgressBarValue = 0;
            sh = new SyncHistory();
            sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
            sh.ActionDate = DateTime.Now;
            sh.FileSyncType = DAVSyncConstant.FileSyncType.Upload;
            sh.FilePathByName = LocalResource.LocalPath;
            // The row stays Failed unless the upload succeeds, so a crash, an error or a false
            // result from the server all leave Failed on record.
            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
            // GetFileID gives the NTFS file index as text, the ID stored for a file that no longer
            // exists, or null.
            sh.FileID = FileIdentifier.GetFileID(LocalResource.LocalPath);

            db.SyncHistory.Add(sh);
            // The row is written before the constructor returns, and a failed write reaches the
            // caller.
            db.SaveChanges();

        }





        public DAVLocalResourceModel LocalResource { get; set; }
        /// <summary>
        /// Marks OperationID as the key for frameworks that read data annotations.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]

        public Guid OperationID { get; set; }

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

        /// <summary>
        /// The setter raises no change notification, so StartOperation and the progress handler
        /// announce the state themselves.
        /// </summary>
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

        public string OperationTitle
        {
            get
            {
                return LocalResource.LocalPath;
            }
        }

        public string IconPath
        {
            get
            {
                return "/MileNor;component/Resources/CloudUpload.png";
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
                ProgressBarMaximum_ = value; OnPropertyChanged("ProgressBarMaximum");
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
                ProgressBarValue_ = value; OnPropertyChanged("ProgressBarValue");
            }
        }

         
        /// <summary>
        /// Async void, so callers cannot await it; the outcome is visible only through
        /// SyncOperationState, the history row and the operation list.
        /// </summary>
        public async void StartOperation()
        { try { 
            var httpClientHandler = new HttpClientHandler() { Credentials = Credentials.GetNetworkCredential() }; 
                
           using (var webDavSession = new WebDavSession(new Uri(Properties.Settings.Default.CloudUrl + "/remote.php/webdav"), httpClientHandler, true))
            {


                    

                    // With no time limit, a long upload of a large file is not cut off by the
                    // client's default timeout.
                    webDavSession.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                    webDavSession.DefaultRequestHeaders.Add("Authorization", Credentials.GetHeaderAuthorization());



   
                // Progress<T> raises ProgressChanged on the synchronization context it was created
                // on, so the bar updates run on the caller's thread when one exists.
                Progress<WebDavProgress> webDavProgress = new Progress<WebDavProgress>();
                    webDavProgress.ProgressChanged += Progress_ProgressChanged;



                    try
                    {
                        if (File.Exists(LocalResource.LocalPath) == true)
                        {


                            FileOpearationBlockEngin.BlockDownload(LocalResource.LocalPath);
                            // FileShare.Read lets other readers open the file but keeps writers
                            // out while it is being sent.
                            using (stream = new FileStream(LocalResource.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))

                            {
                                try { 

                                // The check keeps repeated restarts from adding the same path
                                // again.
                                if (!SystemWatcher.BlockedAction.ToList().Any(x => x == LocalResource.LocalPath))
                                {
                                      SystemWatcher.BlockedAction.Add(LocalResource.LocalPath);
                                }
                            // A false result skips the history update and falls through to the
                            // final cleanup, leaving the state and the row unchanged.
                            if (await webDavSession.UploadFileWithProgressAsync(LocalResource.VirtualCloudPath, stream, MimeTypeMap.GetMimeType(Path.GetExtension(LocalResource.LocalPath)), webDavProgress, CancellationToken.None))
                                {

                                        SyncOperationState = DAVSyncConstant.SyncOperationState.Done;
                                        OnPropertyChanged("SyncOperationState");
                                        // Earlier rows with the same file number are removed first
                                        // and then this row is re-added as Done, so each file
                                        // keeps a single history entry even if it was renamed in
                                        // between. Without a file number the rows go by this path.
                                        db.SyncHistory.RemoveRange(db.SyncHistory.Where(SyncHistory.OfSameFile(sh))); await db.SaveChangesAsync();
                                        sh.SyncState = DAVSyncConstant.SyncOperationState.Done;
                                        db.SyncHistory.Add(sh); await db.SaveChangesAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WebExceptionHandel.AddToLogFile(ex, "DAVCloudUploadEngin object");
                                    // A killed upload finds its stream already closed and cleared by
                                    // KillOperation, and ends with the cleanup below, as does one
                                    // that has been restarted a few times already.
                                    if (stream != null && Restarts++ < DAVSyncConstant.RestartLimit)
                                    {
                                    // This closes and clears the stream and removes the object
                                    // from the list, so the new run starts without an open file.
                                    try
                                    {
                                        KillOperation();
                                    }
                                    catch (Exception ex0)
                                    {
                                        WebExceptionHandel.AddToLogFile(ex0, "DAVCloudupdateEngin  object ");
                                    }

                                    // Any other failure restarts the whole upload from the beginning
                                    // after a pause, after logging and removing itself from the
                                    // operation list; the new run owns the stream and the cleanup.
                                    await Task.Delay(5000);
                                    // Restarts is raised after it is compared, so with a limit of
                                    // 3 the upload is retried after the first three failures and
                                    // the fourth failure goes to cleanup.
                                    StartOperation();
                                    // Returning here skips the final cleanup, so the download
                                    // block stays in place for the restarted run.
                                    return;
                                    }
                                }
                            }


                            
                        }
                }
                catch (Exception ex)
                {
                    // This mainly catches errors from BlockDownload or from opening the file,
                    // which happen before the inner handler is entered.
                    WebExceptionHandel.AddToLogFile(ex, "DAVCloudUploadEngin object");
                    KillOperation();
                        webDavSession.Dispose();
                    }

            }
            // Reached after success, a false result, a missing file, a caught error or the last
            // failed retry.
            try
            {
                KillOperation();
                    // The download block stays in place for another 15 seconds after the upload
                    // ends and only then is cleared.
                    Task.Delay(15000).Wait();
                    FileOpearationBlockEngin.ClearDownloadBlock(LocalResource.LocalPath);
            }
            catch (Exception ex0)
            {
                WebExceptionHandel.AddToLogFile(ex0, "DAVCloudupdateEngin  object ");
            }
           
        }
       

        catch (Exception ex)
            {
                // This catches errors from building the handler, credentials or session, which
                // occur before any download block is set.
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudUploadEngin object");
                KillOperation();
            }
        }



        /// <summary>
        /// Each report maps bytes sent onto the bar. For example, 2,000 of 8,000 bytes sets the
        /// maximum to 8,000 and the value to 2,000, a quarter full.
        /// </summary>
        private async void Progress_ProgressChanged(object sender, WebDavProgress e)
        {
            try
            {

                // Each report updates the bar, so the completion report fills it.
                ProgressBarMaximum = e.TotalBytes;

                ProgressBarValue = e.Bytes;

                // The completion report also announces the state.
                if (e.TotalBytes == e.Bytes)
                {
                                        OnPropertyChanged("SyncOperationState");

                }



            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudUploadEngin  object / Progress_ProgressChanged");
            }
        }

        
      
         /// <summary>
         /// Safe to call more than once, because the null check closes the stream only on the first
         /// call.
         /// </summary>
         public void KillOperation()
        {
           


           
            try
            {
                // Closing the local file that StartOperation uploads from stops the transfer.
                if (stream != null)
                {
                    stream.Dispose();
                    stream.Close();
                    stream = null;
                }
               
                SyncOperations.SyncOperationList.Remove(this);
            }
            catch (Exception ex0)
            {
                WebExceptionHandel.AddToLogFile(ex0, "DAVCloudupdateEngin  object ");
            }
        }
        public void PauseOperation()
        {

        }
    }
}
