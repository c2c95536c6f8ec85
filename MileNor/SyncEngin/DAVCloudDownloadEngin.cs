/*
 * Downloads one cloud file through WebDAV into its mapped place under the offline folder, and
 * reports progress to bound UI through property change events. The constructor saves an
 * UnderProgress history row. StartOperation checks the mapped path, blocks uploads of that local
 * path, replaces the local file with the download, and on success removes the history rows tied to
 * that row. A failed download restarts itself on the same instance up to RestartLimit times.
 * Otherwise the job kills itself, keeps the upload block for 15 more seconds, lifts it and
 * disposes its database context.
 */
using DecaTec.WebDav;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using MileNor.DB;
using System.ComponentModel.DataAnnotations;
using MileNor.SyncEngin;
using System.Threading;
using MileNor.DataAccess;

namespace MileNor.SyncEngin
{
    /// <summary>
    /// One instance serves one download; Restarts, the history row and the context carry over
    /// across its restarts.
    /// </summary>
    class DAVCloudDownloadEngin : ViewModelBase, DAVISyncOperation, IDisposable
    {
        public Guid OperationID { get; set; }
        SyncHistory sh;
        /// <summary>
        /// One context per job, used for the constructor's insert and the success cleanup, and
        /// disposed once StartOperation finishes without restarting.
        /// </summary>
        SyncDBContext db = new SyncDBContext();
        private DAVSyncConstant.FileSyncType FileSyncType_ = DAVSyncConstant.FileSyncType.Download;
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
        /// Starts at the enum's zero value, UnderProgress. In this class only a successful download
        /// changes it, to Done.
        /// </summary>
        public DAVSyncConstant.SyncOperationState SyncOperationState_;
        public DAVSyncConstant.SyncOperationState SyncOperationState
        {
            get
            {
                return this.SyncOperationState_;
            }
            // The setter raises no change event, so StartOperation raises "SyncOperationState"
            // itself after setting the state.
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
                // Computed on each read from FullPath, so the title is the local path the file is
                // written to.
                return FullPath.MapToLocal();
            }
        }
        public string IconPath
        {
            get
            {
                return "/MileNor;component/Resources/CloudDownLoad.png";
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
        string FullPath;
        /// <summary>
        /// Public so KillOperation and the restart test can see whether a transfer is open;
        /// KillOperation sets it to null.
        /// </summary>
        public Stream stream;
        /// <summary>
        /// Counts restarts across the recursive StartOperation calls of this instance. With
        /// RestartLimit 3 the values 0, 1 and 2 each allow a restart, so a fourth failure ends the
        /// job.
        /// </summary>
        private int Restarts;
        public DAVCloudDownloadEngin(string FullPath)
        {
            this.OperationID = System.Guid.NewGuid();
            this.FullPath = FullPath;
            this.ProgressBarMaximum_ = 100;
            this.ProgressBarValue = 0;
            // The row is saved at once, before any transfer, with state UnderProgress.
            sh = new SyncHistory();
            sh.SyncDirection = DAVSyncConstant.SyncDirection.Download;
            sh.ActionDate = DateTime.Now;
            sh.FileSyncType = DAVSyncConstant.FileSyncType.Download;
            sh.FilePathByName = FullPath;
            sh.SyncState = DAVSyncConstant.SyncOperationState.UnderProgress;
            db.SyncHistory.Add(sh);
            db.SaveChanges();
        }
        public async void StartOperation()
        {
            try
            {
                try
                {
                    // A mapped path with a dots-only segment such as ".." is rejected before the
                    // upload block is set, so this case leaves no block to clear. The exception
                    // goes to the outermost catch.
                    if (HasParentSegment(FullPath.MapToLocal()))
                    {
                        throw new InvalidOperationException("Cloud path does not map into the offline folder: " + FullPath);
                    }
                    HttpClientHandler handler = new HttpClientHandler
                    {
                        Credentials = Credentials.GetNetworkCredential()
                    };
                    // From here on the local path stays blocked for uploads until ClearUploadBlock
                    // runs after the session.
                    FileOpearationBlockEngin.BlockUpload(FullPath.MapToLocal());
                    // Session which will be reused for all actions 
                    using (WebDavSession webDavSession = new WebDavSession(new Uri(Properties.Settings.Default.CloudUrl + "/remote.php/webdav"), handler, true))
                    {
                        // No client timeout, so a long transfer is never cut off by the session
                        // itself.
                        webDavSession.Timeout = Timeout.InfiniteTimeSpan;
                        // This header goes with every request of the session, in addition to the
                        // handler's network credentials.
                        webDavSession.DefaultRequestHeaders.Add("Authorization", Credentials.GetHeaderAuthorization());

                        // Progress<T> raises ProgressChanged through the synchronization context
                        // that is current when it is created.
                        var progress = new Progress<WebDavProgress>();
                        progress.ProgressChanged += Progress_ProgressChanged;

                        try
                        {
                            // OpenOrCreate does not truncate, so without this delete a shorter new
                            // file would keep the old file's trailing bytes.
                            if (File.Exists(FullPath.MapToLocal()))
                            {
                                File.Delete(FullPath.MapToLocal());
                            }
                            using (stream = new FileStream(FullPath.MapToLocal(), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                            {
                                try
                                {
                                    // A false result skips the Done branch; the file stays as
                                    // written and the job ends through KillOperation below.
                                    if (await webDavSession.DownloadFileWithProgressAsync(FullPath, stream, progress))
                                    {
                                        // Pins the maximum to the last reported byte count so the
                                        // bar shows full.
                                        this.ProgressBarMaximum = this.ProgressBarValue;
                                        this.SyncOperationState = DAVSyncConstant.SyncOperationState.Done;
                                        OnPropertyChanged("SyncOperationState");
                                        // history filter
                                        db.SyncHistory.RemoveRange(db.SyncHistory.Where(x => x.OperationID == sh.OperationID));
                                        // Every row with sh's OperationID is removed, so a
                                        // finished download keeps no history row.
                                        await db.SaveChangesAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WebExceptionHandel.AddToLogFile(ex, "DAVCloudDownloadEngin");
                                    // The retry, a pause later and a few times at most, needs the
                                    // file closed to replace it, and then owns the stream and the
                                    // cleanup. A killed download has no stream and is not retried.
                                    if (stream != null && Restarts++ < DAVSyncConstant.RestartLimit)
                                    {
                                        stream.Dispose();
                                        await Task.Delay(5000);
                                        // StartOperation is async void, so the restarted run goes
                                        // on by itself and this call returns at its first await.
                                        StartOperation(); //For Download Resume
                                        return;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            WebExceptionHandel.AddToLogFile(ex, "DAVCloudDownloadEngin  object ");
                            // ToList copies BlockedAction before the search; the local path is
                            // then taken off it if present.
                            if (SystemWatcher.BlockedAction.ToList().Any(x => x == FullPath.MapToLocal()))
                            {
                                SystemWatcher.BlockedAction.Remove(FullPath.MapToLocal());
                            }

                            try
                            {
                                // KillOperation runs again after the session. A second call finds
                                // stream null and the list entry gone, so it changes nothing more.
                                KillOperation();
                            }
                            catch (Exception ex2)
                            {
                                WebExceptionHandel.AddToLogFile(ex2, "DAVCloudDownloadEngin  object ");
                            }
                        }

                    }
                    // Reached after success, a false result, a last failed restart or a handled
                    // file error.
                    KillOperation();
                }
                catch (WebException ex)
                {
                    WebExceptionHandel.AddToLogFile(ex, "DAVCloudDownloadEngin  object ");
                    KillOperation();
                }
                // Blocks the thread running this continuation for 15 seconds while the upload
                // block is still set.
                Task.Delay(15000).Wait();
                FileOpearationBlockEngin.ClearUploadBlock(FullPath.MapToLocal());
                // The job has ended, so its history context is released.
                Dispose();
            }
            catch (Exception ex)
            {
                // Any other exception, such as the rejected path, ends here; the job is killed,
                // but ClearUploadBlock and Dispose do not run.
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudDownloadEngin  object ");
                KillOperation();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: later calls find stream null, and the list entry is already
        /// gone.
        /// </summary>
        public void KillOperation()
        {
            try
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream.Close();
                    stream = null;
                }
                // List.Remove returns false and does nothing when this instance is no longer
                // listed.
                SyncOperations.SyncOperationList.Remove(this);
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudDownloadEngin  object / KillOperation");
            }
        }

        /// <summary>
        /// Pausing has no effect on a download.
        /// </summary>
        public void PauseOperation()
        {
        }

        private static bool HasParentSegment(string localPath)
        {
            // Splits on both separators and flags a segment that contains ".." and is made only of
            // dots and spaces. "C:\x\..\a.txt" and "C:\x\ ... \a" match, while "a..b" and ". ." do
            // not.
            return localPath.Split('\\', '/').Any(s => s.Contains("..") && s.Trim(' ', '.').Length == 0);
        }

        private void Progress_ProgressChanged(object sender, WebDavProgress e)
        {
            try
            {
                // Each report sets the bar, so the last one fills it.
                this.ProgressBarMaximum = e.TotalBytes;
                // With TotalBytes 2000 and Bytes 500, the bar stands at a quarter.
                this.ProgressBarValue = e.Bytes;
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "DAVCloudDownloadEngin  object / Progress_ProgressChanged");
            }

        }

        public void Dispose()
        {
            // Releases only the history context; the file stream is released through
            // KillOperation.
            db.Dispose();
        }
    }
}
