/*
 * Uploads a changed local file to its mapped cloud path through WebDAV, with the same progress
 * properties as the download job. The constructor saves a history row marked Failed, together with
 * the file's identifier. StartOperation opens the file for reading, adds its path to
 * SystemWatcher.BlockedAction and uploads it with a MIME type from its extension. On success the
 * rows OfSameFile selects for that row are deleted and the row is inserted again as Done, so a
 * failed or refused upload keeps the Failed row. Every outcome ends in KillOperation, and no
 * restart is attempted.
 */
using DecaTec.WebDav;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using MileNor.DB;
using MileNor.DataAccess;
using System.Threading;
using MileNor.Helper;

namespace MileNor.SyncEngin
{
    class DAVCloudUpdateEngin : ViewModelBase, DAVISyncOperation
    {
        /// <summary>
        /// The file to upload; its LocalPath and VirtualCloudPath drive the transfer and the title.
        /// </summary>
        public DAVLocalResourceModel LocalResource { get; set; }


        /// <summary>
        /// Marked as a data-annotation key; the constructor sets it to a new Guid.
        /// </summary>
        [Key]
        public Guid OperationID { get; set; }
        SyncHistory sh;
        /// <summary>
        /// The local file being uploaded; KillOperation closes it to stop the transfer.
        /// </summary>
        public Stream stream;
        SyncDBContext db = new SyncDBContext();
        private DAVSyncConstant.FileSyncType FileSyncType_ = DAVSyncConstant.FileSyncType.CloudUpdate;
        public DAVSyncConstant.FileSyncType FileSyncType
        {
            get
            {
                return this.FileSyncType_;
            }
            set
            {
                FileSyncType_ = value;
            }
        }
        /// <summary>
        /// Stays UnderProgress, the enum's zero value, until a successful upload sets Done. The
        /// setter raises no change event, so StartOperation raises it.
        /// </summary>
        public DAVSyncConstant.SyncOperationState SyncOperationState_;
        public DAVSyncConstant.SyncOperationState SyncOperationState
        {
            get
            {
                return this.SyncOperationState_;
            }
            set
            {
                this.SyncOperationState_ = value;
            }
        }
        DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent_;
        public DAVSyncConstant.SyncOnCompleteEvent SyncOnCompleteEvent
        {
            get
            {
                return this.SyncOnCompleteEvent_;
            }
            set
            {
                this.SyncOnCompleteEvent_ = value;
            }
        }
        public string OperationTitle
        {
            get
            {
                // Reads LocalResource on each call, so a null LocalResource throws a
                // NullReferenceException here.
                return LocalResource.LocalPath;
            }
        }
        public string IconPath
        {
            get
            {
                return "/MileNor;component/Resources/Edit.png";
            }
        }
        double ProgressBarMaximum_;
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
        double ProgressBarValue_;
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
        public DAVCloudUpdateEngin(DAVLocalResourceModel LocalResource)
        {
            this.OperationID = System.Guid.NewGuid();
            this.LocalResource = LocalResource;
            this.ProgressBarMaximum = 100;
            this.ProgressBarValue = 0;
            this.sh = new SyncHistory();
            this.sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
            this.sh.ActionDate = DateTime.Now;
            this.sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudUpdate;
            this.sh.FilePathByName = LocalResource.LocalPath;
            // Saved as Failed up front, so any run that does not reach the Done branch leaves a
            // Failed row.
            this.sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
            // The row also records the identifier FileIdentifier returns for the local path.
            this.sh.FileID = FileIdentifier.GetFileID(LocalResource.LocalPath);
            db.SyncHistory.Add(sh);
            // The row is written before StartOperation uses the same context; the Done path saves
            // the context again.
            db.SaveChanges();
        }

        public async void StartOperation()
        {
            try
            {
                HttpClientHandler handler = new HttpClientHandler
                {
                    Credentials = Credentials.GetNetworkCredential()
                };
                // Session which will be reused for all actions 
                using (WebDavSession webDavSession = new WebDavSession(new Uri(Properties.Settings.Default.CloudUrl + "/remote.php/webdav"), handler, true))
                {
                    // No client timeout, so a large upload is not cut off by the session.
                    webDavSession.Timeout = Timeout.InfiniteTimeSpan;
                    webDavSession.DefaultRequestHeaders.Add("Authorization", Credentials.GetHeaderAuthorization());

                    var progress = new Progress<WebDavProgress>();
                    progress.ProgressChanged += Progress_ProgressChanged;

                    // The file is opened read-only with FileShare.ReadWrite, so other programs may
                    // keep it open for reading and writing during the upload.
                    try
                    {
                        // Upload operation
                        using (stream = new FileStream(this.LocalResource.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            try
                            {
                                // The path is added only when absent, so repeated updates leave
                                // one entry; this class never takes it off.
                                if (!SystemWatcher.BlockedAction.ToList().Any(x => x == LocalResource.LocalPath))
                                {
                                    SystemWatcher.BlockedAction.Add(LocalResource.LocalPath);

                                }
                                // A false result skips the history update and leaves the Failed
                                // row. Path.GetExtension returns the extension with its leading
                                // dot for the MIME lookup.
                                if (await webDavSession.UploadFileWithProgressAsync(this.LocalResource.VirtualCloudPath, stream, BelleLia.Helper.MimeTypeMap.GetMimeType(Path.GetExtension(this.LocalResource.LocalPath)), progress))
                                {
                                    this.SyncOperationState = DAVSyncConstant.SyncOperationState.Done;
                                    OnPropertyChanged("SyncOperationState");
                                    // history for filter file id
                                    db.SyncHistory.RemoveRange(db.SyncHistory.Where(SyncHistory.OfSameFile(sh)));
                                    // The delete is saved on its own. If sh is among the deleted
                                    // rows, the next save inserts it again, now as Done.
                                    await db.SaveChangesAsync();
                                    // history insert
                                    sh.SyncState = DAVSyncConstant.SyncOperationState.Done;
                                    db.SyncHistory.Add(sh);
                                    await db.SaveChangesAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                WebExceptionHandel.AddToLogFile(ex, "DAVCloudUpdateEngin  object ");
                                try
                                {
                                    // KillOperation disposes the stream inside its using block;
                                    // the second dispose at the block's end does nothing for a
                                    // FileStream.
                                    KillOperation();
                                }
                                catch (Exception ex2)
                                {
                                    WebExceptionHandel.AddToLogFile(ex2, "DAVCloudDownloadEngin  object ");
                                }
                            }

                        }
                        try
                        {
                            // Runs after every outcome of the using block, even after an earlier
                            // KillOperation. A repeat call only disposes the closed stream again
                            // and finds nothing to remove.
                            KillOperation();
                        }
                        catch (Exception ex2)
                        {
                            WebExceptionHandel.AddToLogFile(ex2, "DAVCloudDownloadEngin  object ");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when the file cannot be opened, for example when it is missing
                        // or held without sharing by another process.
                        WebExceptionHandel.AddToLogFile(ex, "DAVCloudUpdateEngin  object ");
                        KillOperation();
                    }

                }




            }
            catch (Exception ex)
            {
                // Catches failures outside the inner handlers, such as while setting up the
                // handler or the session.
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudUpdateEngin  object ");
                KillOperation();
            }
        }

        private async void Progress_ProgressChanged(object sender, WebDavProgress e)
        {
            try
            {
                // Each report updates the bar, so the final one fills it.
                this.ProgressBarMaximum = e.TotalBytes;
                // With TotalBytes 4000 and Bytes 1000, the bar stands at a quarter.
                this.ProgressBarValue = e.Bytes;

            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudUpdateEngin  object ");
            }
        }

        /// <summary>
        /// The stream reference is kept after disposal, so each later call disposes it again.
        /// </summary>
        public void KillOperation()
        {
            try
            {
                try
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                        stream.Close();
                    }
                    SyncOperations.SyncOperationList.Remove(this);
                }
                catch (Exception ex)
                {
                    WebExceptionHandel.AddToLogFile(ex, "DAVCloudupdateEngin  object ");
                }
            }
            catch (Exception ex2)
            {
                WebExceptionHandel.AddToLogFile(ex2, "DAVCloudDownloadEngin  object ");
            }
        }

        /// <summary>
        /// Pausing has no effect on an update.
        /// </summary>
        public void PauseOperation()
        {
        }
    }
}
