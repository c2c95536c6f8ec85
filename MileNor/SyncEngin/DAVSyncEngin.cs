/*
 * Keeps a local offline folder and a WebDAV cloud folder in step on a repeating timer.
 * SyncScheduleStart reads the interval and direction from user settings. On each tick with a
 * network connection it first replays failed offline actions kept in the sync history database,
 * then runs the download pass, the upload pass, or both. The download pass walks the cloud tree,
 * creates missing local folders and queues downloads. The upload pass walks the local tree,
 * creates missing cloud folders, queues uploads and sets synced or not-synced folder icons. Every
 * transfer is an operation object added to the shared SyncOperations list and started at once, and
 * errors are logged per item so one bad file does not stop a pass.
 */
using DecaTec.WebDav;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MileNor.DataAccess;
using System.IO;
using MileNor.Constants; 
using MileNor.DB;
using System.Diagnostics;
using MileNor.Helper;

namespace MileNor.SyncEngin
{
    /// <summary>
    /// Holds only static members, so every caller shares one data-access client and one schedule
    /// timer; the methods can be called from timer threads as well as from the caller's thread.
    /// </summary>
    class DAVSyncEngin
    {
        /// <summary>
        /// Shared data-access object for all passes: its _dav client does every PROPFIND listing,
        /// and its Exists and CreateDirectory are used for subfolders in the upload pass.
        /// </summary>
        public static DAVDataAccess DA = new DAVDataAccess(); 
        /// <summary>
        /// The one schedule timer; SyncScheduleStart replaces it after stopping the old one, and
        /// SyncScheduleStope disposes it and sets it back to null.
        /// </summary>
        private static System.Threading.Timer ScheduleTimer;
        /// <summary>
        /// Start sync all dav folder from cloud to local
        /// </summary>
        public static async void StartSync()
        {
            // Hands straight over to SyncScheduleStart, which reads the settings and builds the
            // timer; with a non-zero interval the first pass begins at once because the timer's
            // due time is zero.
            await SyncScheduleStart();
        }
        /// <summary>
        /// Download data form root dir
        /// </summary>
        /// <returns></returns>
        public static async Task DownLoadCloud(String ResourcePathUri = null)
        {
            // With no argument the walk starts at the WebDAV root under the CloudUrl setting: a
            // CloudUrl with no trailing slash simply gets "/remote.php/webdav" appended. Recursive
            // calls pass a folder's absolute URI instead, so the default is used only for the top
            // call.
            ResourcePathUri = ResourcePathUri ?? Properties.Settings.Default.CloudUrl + "/remote.php/webdav";
            // Errors thrown while starting the listing reach the outer catch and are logged;
            // nothing is rethrown, so the caller never sees a failure from this method.
            try
            {
                // check offline root path
                if (SyncPaths.OfflineFolderRoot.Trim() != "")
                {
                    // The listing asks for all properties so each entry carries IsFolder,
                    // LastModified and ContentLength, which the checks below read. The
                    // continuation handles the result in two passes: folders first, then files. A
                    // blank offline root skips the whole walk with no message.
                    await DA._dav.ListAsync(ResourcePathUri,
                   DecaTec.WebDav.WebDavArtifacts.PropFind.CreatePropFindAllProp(),
                   UriKind.Absolute)
                   .ContinueWith(async (x) =>
                   {
                       // sync folder
                       try
                       {
                           // Reading x.Result rethrows a failed listing; the catch after this loop
                           // logs it, and the file pass below then meets the same error and logs
                           // it again.
                           foreach (var file in x.Result.Where(r => r.IsFolder == true))
                           {
                               // Each folder has its own try, so a failure for one folder is
                               // logged and the remaining folders of this level are still handled.
                               try
                               {
                                   // create folder if not extist
                                   #region folder level
                                   String folder_ = file.Uri.ToString().MapToLocal();
                                   // MapToLocal turns the cloud URI into the matching path under
                                   // the offline root; the same mapping is used for files below,
                                   // so local and cloud paths line up one to one.
                                   if (!Directory.Exists(folder_))
                                   {
                                       // The folder is made before the recursive call, so the
                                       // subtree walk starts with its local folder in place;
                                       // subfolders are started before the files of the current
                                       // level are looked at.
                                       Directory.CreateDirectory(folder_);
                                   }
                                   #endregion

                                   //go go gooooooooo :D
                                   await DownLoadCloud(file.Uri.ToString());
                               }
                               catch (Exception ex)
                               {
                                   // A failure while mapping, creating or walking one folder is
                                   // logged under the download tag and the loop moves on to the
                                   // next folder.
                                   MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "DownloadCloud() func");
                               }
                           }
                       }
                       catch (Exception ex)
                       {
                           // Reached when the listing itself failed or could not be enumerated; no
                           // folder of this level was handled.
                           MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "DownloadCloud() func");
                       }
                       // sync files
                       try
                       {
                           // The file pass goes over the whole listing again; folders are skipped
                           // by the IsFolder test inside, after their local path has been worked
                           // out.
                           foreach (var file in x.Result)
                           {
                               // Per-entry try: an error for one file is logged and the next entry
                               // is checked.
                               try
                               {
                                   #region files
                                   // The local path is computed for every entry, folders included,
                                   // before the IsFolder test; the mapping must succeed even for
                                   // entries that are then skipped.
                                   String file_ = file.Uri.ToString().MapToLocal();
                                   if (file.IsFolder == false)
                                   {
                                       //if file not exist Download.
                                       if (!File.Exists(file_))
                                       {
                                           // A file missing locally is queued for download unless
                                           // a download in the Waitting state already has this
                                           // local path as its title, so repeated passes do not
                                           // stack the same download while the first is still
                                           // waiting.
                                           if (!SyncOperations.SyncOperationList.Any(l => l.FileSyncType == DAVSyncConstant.FileSyncType.Download &&
                                             l.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                             l.OperationTitle == file_))
                                           {
                                               // The engine is given the cloud URI, and
                                               // AddOperation registers it in the shared list
                                               // before it starts.
                                               DAVCloudDownloadEngin ECD = new DAVCloudDownloadEngin(file.Uri.ToString());
                                               SyncOperations.AddOperation(ECD);
                                               ECD.StartOperation();
                                               // continue skips the update test for a file just
                                               // queued. When a waiting download already exists,
                                               // control falls through instead, and the update test
                                               // finds no local file and does nothing.
                                               continue;
                                           }
                                       }

                                       // if file Deleted we do not update file

                                       // ----Update file----
                                       // if file exist make sure that not open and came from cloud
                                       if (File.Exists(file_) && SystemWatcher.FileIsReady(file_))
                                       {
                                           // check last modified time
                                           if (file.LastModified > new FileInfo(file_).LastWriteTime.ToLocalTime() &&
                                               new FileInfo(file_).Length != file.ContentLength)
                                           {
                                               // go go go
                                               DAVCloudDownloadEngin ECD = new DAVCloudDownloadEngin(file.Uri.ToString());
                                               // An update download needs both a newer cloud time
                                               // and a different length. Example: cloud 10:05 with
                                               // 2048 bytes against local 10:00 with 2048 bytes is
                                               // left alone; the same times with 2050 bytes in the
                                               // cloud queue a download. A null LastModified makes
                                               // the time test false, so nothing is queued for that
                                               // entry.
                                               SyncOperations.AddOperation(ECD);
                                               ECD.StartOperation();
                                           }
                                       }
                                   }
                                   #endregion
                               }
                               catch (Exception ex)
                               {
                                   // Errors for one file, such as a FileInfo read failing on a
                                   // file that just vanished, are logged and the next entry is
                                   // checked.
                                   MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "DownloadCloud() func");
                               }
                           }
                       }
                       catch (Exception ex)
                       {
                           // Reached when the listing result cannot be read for the file pass;
                           // logged with the same tag as the folder pass.
                           MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "DownloadCloud() func");
                       }
                   });
                }

            }
            catch (Exception ex)
            {
                // Last stop for errors from this level; the method returns normally after logging.
                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "DownloadCloud() func");
            }

        }
        /// <summary>
        /// ----UploadData
        /// </summary>
        /// <returns></returns>
        public static async Task UploadLocal()
        {
            // Any error not handled by an inner catch ends the upload pass here and is logged; the
            // icons set so far stay as they are.
            try
            {
                // A blank offline root means no offline folder is set up, so the pass is skipped
                // with no message; a root that is set but does not exist shows a message box
                // instead.
                if (SyncPaths.OfflineFolderRoot.Trim() != "")
                {
                    #region Sync Process  
                    // check root dirictory
                    if (Directory.Exists(SyncPaths.OfflineFolderRoot))
                    {
                        // get root files
                        var RootfileArray = Directory.GetFiles(SyncPaths.OfflineFolderRoot)
                            .Where(o => !o.Contains("desktop.ini"))
                            .ToArray();
                        // Root files whose path contains "desktop.ini" were dropped just above.
                        // The cloud root is listed by mapping the offline root to its cloud URL;
                        // if this listing throws, the outer catch logs it and no subfolder or icon
                        // is handled on that run.
                        var VirtualCloudRootFiles = await DA._dav.ListAsync(SyncPaths.OfflineFolderRoot.MapToCloud(),
                                                    DecaTec.WebDav.WebDavArtifacts.PropFind.CreatePropFindAllProp(),
                                                    UriKind.Absolute);

                        // if root available
                        if (VirtualCloudRootFiles != null)
                        {
                            // Starts true and is cleared by any upload started, any cloud folder
                            // created, or any cloud file missing locally, in the root or in any
                            // subfolder; it picks the root icon at the end.
                            bool IsRootSynced = true;
                             
                            // sync all root files 
                            foreach (var file in RootfileArray)
                            {
                                // Per-file try: an error for one root file is logged and the loop
                                // goes on with the next file.
                                try
                                {
                                    // A file is taken only when it still exists, the blacklist
                                    // accepts it, it is ready, and uploads for it are not blocked;
                                    // a file failing any test is skipped for this run and changes
                                    // no flag.
                                    if (File.Exists(file) &&
                                        SystemWatcherBlackList.AcceptedFile(new FileInfo(file)) &&
                                        SystemWatcher.FileIsReady(file) && !FileOpearationBlockEngin.ISUploadBlocked(file))
                                    {
                                        // The lambda runs on a pool task that is awaited before
                                        // the next file, so root files are handled one at a time
                                        // and the captured IsRootSynced is written before the next
                                        // file starts.
                                        await Task.Factory.StartNew(() =>
                                        {
                                            // if file not in eding wait list 
                                            if (!SyncOperations.SyncOperationList.Where(x => x is DAVCloudUploadEngin)
                                                .Any(x => ((DAVCloudUploadEngin)x).LocalResource.LocalPath == file &&
                                                x.OperationTitle.Trim() == file.Trim() &&
                                                x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                x.FileSyncType == DAVSyncConstant.FileSyncType.Upload))
                                            {
                                                // if file not in updatelist
                                                if (!SyncOperations.SyncOperationList.Where(x => x is DAVCloudUpdateEngin)
                                                .Any(x => ((DAVCloudUpdateEngin)x).LocalResource.LocalPath == file &&
                                                x.OperationTitle.Trim() == file.Trim() &&
                                                x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                x.FileSyncType == DAVSyncConstant.FileSyncType.CloudUpdate))
                                                {

                                                    // The two lookups above skip a file when an upload
                                                    // or an update is already waiting for it, matching
                                                    // both the engine's LocalResource path and the
                                                    // trimmed title.
                                                    try
                                                    {
                                                        //--- if root file not frond in Cloud (new file)
                                                        if (!VirtualCloudRootFiles.Any(x => x.Uri.ToString().MapToLocal() == file))
                                                        {
                                                            // No cloud entry maps back to this path, so the file
                                                            // is new: the root is marked not synced, the upload
                                                            // is listed, and a "localcreate:" entry is added to
                                                            // BlockedAction before the upload starts.
                                                            IsRootSynced = false;
                                                            DAVCloudUploadEngin ECU = new DAVCloudUploadEngin(new DAVLocalResourceModel(file));
                                                            SyncOperations.SyncOperationList.Add(ECU);
                                                            SystemWatcher.BlockedAction.Add("localcreate:" + file);
                                                            ECU.StartOperation();
                                                        }

                                                        //--- If file edited in local
                                                        else if (VirtualCloudRootFiles.Any(x => x.Uri.ToString().MapToLocal() == file))
                                                        {
                                                            // get single file data
                                                            DateTime lastModefiedate = new FileInfo(file).LastWriteTime.ToLocalTime();
                                                            long filesize = new FileInfo(file).Length;
                                                            // Single expects exactly one listing entry mapping
                                                            // to this path; if two did, it throws and the catch
                                                            // below logs the file instead of uploading it.
                                                            DateTime? lastUploadedtime = VirtualCloudRootFiles.Where(x => x.Uri.ToString().MapToLocal() == file).Single().LastModified;
                                                            // Size is tested before time. Example: local 2049
                                                            // bytes written at 11:00 against cloud 2048 bytes at
                                                            // 10:30 starts an upload; equal sizes start nothing
                                                            // whatever the times; a null cloud time makes the
                                                            // time test false, so nothing is uploaded.
                                                            long? lastUploadedfilesize = VirtualCloudRootFiles.Where(x => x.Uri.ToString().MapToLocal() == file).Single().ContentLength;
                                                            // check if file content not identical 
                                                            if (filesize != lastUploadedfilesize)
                                                            {
                                                                // check local date > cloud date so its local edit file
                                                                if (lastModefiedate > lastUploadedtime)
                                                                {
                                                                    // to supress upload when get the list
                                                                    SystemWatcher.BlockedAction.Add("localchange:" + file);
                                                                    IsRootSynced = false;
                                                                    // go go go
                                                                    DAVCloudUploadEngin ECU = new DAVCloudUploadEngin(new DAVLocalResourceModel(file));
                                                                    SyncOperations.SyncOperationList.Add(ECU);
                                                                    ECU.StartOperation();
                                                                }
                                                            }
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // An error while deciding or starting the upload for
                                                        // this root file is logged under the upload tag; the
                                                        // flags keep whatever was set before the error.
                                                        MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func");
                                                    }
                                                }
                                            }
                                        }); 
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Errors from the readiness, blacklist or block checks, or
                                    // rethrown by the awaited task, are logged here and the next
                                    // root file is tried.
                                    MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func");
                                }

                            }

                        // loop all fles and sub folder files
                        foreach (string item in Directory.GetDirectories(SyncPaths.OfflineFolderRoot, "*", SearchOption.AllDirectories))
                        {
                            // Every folder below the offline root, at any depth, comes through
                            // this loop on its own; an error for one folder is logged by the catch
                            // at its end and the next folder follows.
                            try
                            {
                                // Per-folder flag that picks this folder's icon; every place that
                                // clears it also clears IsRootSynced, so one unsynced subfolder
                                // marks the root as not synced too.
                                bool IsFolderSynced = true;
                                // The existence check and the creation block on the data-access
                                // tasks with Result and Wait inside a pool task; that task is
                                // awaited, so the listing below only runs after the create attempt
                                // has finished.
                                await Task.Factory.StartNew(() =>
                                {
                                    // if fodler not exist on cloud set not synced and created on cloud
                                    if (!DA.Exists(item.MapToCloud()).Result)
                                    {
                                        IsFolderSynced = false;
                                        IsRootSynced = false;

                                        DA.CreateDirectory(item.MapToCloud()).Wait();
                                    }
                                });
                                // The folder listing feeds both the upload checks for local files
                                // and the missing-locally check for cloud files below.
                                var VirtualCloudSubFiles = await DA._dav.ListAsync(item.MapToCloud(),
                                   DecaTec.WebDav.WebDavArtifacts.PropFind.CreatePropFindAllProp(),
                                   UriKind.Absolute);
                                // get all files in folder


                                // loop all sub folder 
                                if (Directory.Exists(item))
                                {
                                    // If the folder no longer exists locally, its files are
                                    // skipped but the cloud check and the icon step below still
                                    // run.
                                    var fileArray = Directory.GetFiles(item).ToArray();
                                    // loop all files
                                    foreach (var file in fileArray)
                                    {
                                        try
                                        {
                                            // The same four tests as for root files decide whether
                                            // a file is looked at.
                                            if (File.Exists(file) &&
                                                 SystemWatcherBlackList.AcceptedFile(new FileInfo(file)) &&
                                                SystemWatcher.FileIsReady(file) && !FileOpearationBlockEngin.ISUploadBlocked(file))
                                            {
                                                // Awaited like the root pass, so files in a folder
                                                // are handled one at a time and the captured flags
                                                // are updated in order.
                                                await Task.Run(() =>
                                                {
                                                    // if file not in eding wait list 
                                                    if (!SyncOperations.SyncOperationList.Where(x => x is DAVCloudUploadEngin)
                                                        .Any(x => ((DAVCloudUploadEngin)x).LocalResource.LocalPath == file &&
                                                        x.OperationTitle.Trim() == file.Trim() &&
                                                        x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.Upload))
                                                    {
                                                        // if file not in updatelist
                                                        if (!SyncOperations.SyncOperationList.Where(x => x is DAVCloudUpdateEngin)
                                                        .Any(x => ((DAVCloudUpdateEngin)x).LocalResource.LocalPath == file &&
                                                        x.OperationTitle.Trim() == file.Trim() &&
                                                        x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.CloudUpdate))
                                                        {
                                                            //-- if file not frond in Cloud (new file)
                                                            if (!VirtualCloudSubFiles.Any(x => x.Uri.ToString().MapToLocal() == file))
                                                            {
                                                                // A file with no matching cloud entry is new: both
                                                                // flags are cleared, the upload is listed and
                                                                // started, and return ends the lambda so the edit
                                                                // branch is not reached.
                                                                IsFolderSynced = false;
                                                                IsRootSynced = false;

                                                                DAVCloudUploadEngin ECU = new DAVCloudUploadEngin(new DAVLocalResourceModel(file));
                                                                SyncOperations.SyncOperationList.Add(ECU);
                                                                ECU.StartOperation();
                                                                return;
                                                            }

                                                            // -- If file edited in local
                                                            else
                                                            {
                                                                // get single file data
                                                                DateTime lastModefiedate = new FileInfo(file).LastWriteTime.ToLocalTime();
                                                                // The local write time is compared with the cloud
                                                                // LastModified only when the sizes differ, exactly
                                                                // as for root files.
                                                                long filesize = new FileInfo(file).Length;
                                                                // As for root files, Single throws when more than
                                                                // one listing entry maps to this path; the catch for
                                                                // this file logs it.
                                                                DateTime? lastUploadedtime = VirtualCloudSubFiles.Where(x => x.Uri.ToString().MapToLocal() == file).Single().LastModified;
                                                                long? lastUploadedfilesize = VirtualCloudSubFiles.Where(x => x.Uri.ToString().MapToLocal() == file).Single().ContentLength;
                                                                // check if file content not identical 
                                                                if (filesize != lastUploadedfilesize)
                                                                {
                                                                    // check local date > cloud date so its local edit file
                                                                    if (lastModefiedate > lastUploadedtime)
                                                                    {

                                                                        IsFolderSynced = false;
                                                                        IsRootSynced = false;
                                                                        // to supress upload when get the list
                                                                        // go go go
                                                                        DAVCloudUploadEngin ECU = new DAVCloudUploadEngin(new DAVLocalResourceModel(file));
                                                                        SyncOperations.SyncOperationList.Add(ECU);
                                                                        // An edit adds "localchange:", as in the root edit
                                                                        // branch, before it starts.
                                                                        SystemWatcher.BlockedAction.Add("localchange:" + file);
                                                                        ECU.StartOperation();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }); 
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // An error for one file in this folder is logged and
                                            // the next file is checked.
                                            MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func");
                                        }
                                    }
                                }

                                // Separate try, so a failure in the icon step is logged under its
                                // own tag and does not undo the uploads already started above.
                                try
                                {
                                    // A cloud file with no local copy also counts as not synced,
                                    // even though this pass queues nothing for it; it only marks
                                    // the folder and the root.
                                    foreach (var file in VirtualCloudSubFiles.Where(x => x.IsFolder == false))
                                    {
                                        // if local file not exist / sync is requsted
                                        if (!File.Exists(file.Uri.ToString().MapToLocal()))
                                        {
                                            IsFolderSynced = false;
                                            IsRootSynced = false;
                                        }
                                    }
                                    // if cloud / local all file is identical
                                    if (IsFolderSynced)
                                    {
                                        // SetICON gets the local folder path and the synced icon
                                        // when nothing was created, uploaded or found missing
                                        // here; the else branch sets the not-synced icon.
                                        FolderICON.SetICON(item, FolderICON.GETSyncedFolderICON());
                                    }
                                    else
                                    {
                                        FolderICON.SetICON(item, FolderICON.GETNotSyncedFolderICON());
                                    }
                                }
                                // if local file not exist sync is requsted
                                catch (Exception ex)
                                {
                                    // A failure while checking cloud files or setting this
                                    // folder's icon is logged; the folder's uploads are not
                                    // affected.
                                    MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func / set Sub folder icon");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors from the cloud create step or the folder listing are
                                // logged; that folder's files and icon are skipped for this run.
                                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func");
                            }
                        }

                        // check if all root Files Exist.
                        try
                        {
                            // Same missing-locally check for cloud root files; it runs after the
                            // subfolder loop, so IsRootSynced already holds the result from every
                            // subfolder.
                            foreach (var file in VirtualCloudRootFiles.Where(x => x.IsFolder == false))
                            {
                                // if local file not exist / sync is requsted
                                if (!File.Exists(file.Uri.ToString().MapToLocal()))
                                {
                                    IsRootSynced = false;
                                }
                            }
                            if (IsRootSynced)
                            {
                                // The root icon is set last, after all subfolders have been
                                // checked.
                                FolderICON.SetICON(SyncPaths.OfflineFolderRoot, FolderICON.GETSyncedFolderICON());
                            }
                            else
                            {
                                FolderICON.SetICON(SyncPaths.OfflineFolderRoot, FolderICON.GETNotSyncedFolderICON());
                            }
                        }
                        // if local file not exist sync is requsted
                        catch (Exception ex)
                        {
                            MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func / set root folder icon");
                        }
                        }
                    } 
                    else
                    {
                        // Shown when the offline root setting names a folder that does not exist;
                        // the pass then does nothing else.
                        System.Windows.MessageBox.Show("The offline root Directory not exist!", "RenraRio");
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-item handlers, including a failed root listing,
                // and logs them.
                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func");
            }
        }
        /// <summary>
        /// Commit offline actions if there is 
        /// </summary>
        /// <returns></returns>
        public static async Task CommitOfflineSync()
        {          
            // Replays actions recorded as failed while offline. It runs only with a set, existing
            // offline root and a working connection; with no network it returns quietly so the
            // next tick can try again.
            try
            {
                if (SyncPaths.OfflineFolderRoot.Trim() != "")
                {
                    if (Directory.Exists(SyncPaths.OfflineFolderRoot.Trim()))
                    {
                        // The failed upload-direction rows are loaded into memory with ToList
                        // before grouping, so GroupBy and the date ordering run in memory, one
                        // group per FileID, oldest action first.
                        if (WebRequestClient.CheckNet())
                        {
                            // ---- Commit action
                            using (var db = new MileNor.DB.SyncDBContext())
                            {
                                // return last action with distinct id
                                var groups = db.SyncHistory
                                                .Where(x => 
                                                          x.SyncDirection == DAVSyncConstant.SyncDirection.Upload && 
                                                          x.SyncState== DAVSyncConstant.SyncOperationState.Failed)
                                                .Distinct()
                                                .ToList()
                                                .GroupBy(x => x.FileID)
                                                .Select(g => g.OrderBy(x => x.ActionDate));
                                // loop it each peer
                                foreach (var item in groups)
                                {
                                    // item.Last() is the newest failed action for the file. The
                                    // branches below are tried in a fixed order: newest action a
                                    // delete, then any failed update, then any failed upload, then
                                    // any rename, then any failed folder create; only the first
                                    // match runs.
                                    try
                                    {
                                        // its the same file 
                                        String fileid = item.Last().FileID;

                                        #region Operations Actions
                                        // A delete is replayed only when it is the newest failed
                                        // action; an older delete in the group leaves the decision
                                        // to the later branches.
                                        if (item.Last().FileSyncType == DAVSyncConstant.FileSyncType.CloudDelete)
                                        {
                                            try
                                            {
                                                // oldValue is the cloud path to delete. With a
                                                // rename in the group: the newest Done row's path if
                                                // a Done rename exists, else the earliest failed
                                                // row's name before rename. Without one: the newest
                                                // Done row's path, else the earliest failed row's
                                                // path. Example: a.txt uploaded, renamed offline to
                                                // b.txt, then deleted; with no Done rename, the
                                                // earliest failed row is the rename and gives a.txt.
                                                String oldValue = null;

                                                //chech if rename the deleted
                                                if (item.Any(x => x.FileSyncType == DAVSyncConstant.FileSyncType.CloudRename))
                                                {
                                                    // check if rename its not download event an rename is deleted
                                                    if (db.SyncHistory.Any(x =>
                                                        x.FileID == fileid &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.CloudRename &&
                                                        x.SyncState == DAVSyncConstant.SyncOperationState.Done))
                                                    {
                                                        // return rename actions
                                                        oldValue = db.SyncHistory.Where(x => x.FileID == fileid && x.SyncState == DAVSyncConstant.SyncOperationState.Done)
                                                                                        .ToList().OrderBy(x => x.ActionDate).Last().FilePathByName;
                                                    }
                                                    else
                                                    {
                                                        // or defult return rename actions
                                                        oldValue = db.SyncHistory.Where(x => x.FileID == fileid && x.SyncState == DAVSyncConstant.SyncOperationState.Failed)
                                                                                         .ToList().OrderBy(x => x.ActionDate).First().OldNameBeforRename;
                                                    }
                                                }
                                                else
                                                {
                                                    // check if dp op its not download event an rename is deleted
                                                    if (db.SyncHistory.Any(x =>
                                                      x.FileID == fileid &&
                                                      x.SyncState == DAVSyncConstant.SyncOperationState.Done))
                                                    {
                                                        // check if rename its not download event an rename is deleted
                                                        oldValue = db.SyncHistory.Where(x => x.FileID == fileid && x.SyncState == DAVSyncConstant.SyncOperationState.Done)
                                                                                        .ToList().OrderBy(x => x.ActionDate).Last().FilePathByName;
                                                    }
                                                    else
                                                    {
                                                        // or defult return action
                                                        oldValue = db.SyncHistory.Where(x => x.FileID == fileid && x.SyncState == DAVSyncConstant.SyncOperationState.Failed)
                                                                                        .ToList().OrderBy(x => x.ActionDate).First().FilePathByName;
                                                    }
                                                }
                                                //start
                                                if (oldValue.Trim() != "")
                                                {
                                                    // Nothing is deleted when oldValue is empty or
                                                    // blank; otherwise the delete operation is listed
                                                    // and started.
                                                    DAVCloudDeleteEngin ECD = new DAVCloudDeleteEngin(oldValue);
                                                    SyncOperations.SyncOperationList.Add(ECD);
                                                    ECD.StartOperation();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // An error while choosing or deleting the cloud path
                                                // is logged; the rows are still handled by the
                                                // clean-up step below.
                                                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "CommitOfflineSync() func / delete");
                                            }
                                        }
                                        else if (item.Any(x => x.FileSyncType == DAVSyncConstant.FileSyncType.CloudUpdate &&
                                                x.SyncState == DAVSyncConstant.SyncOperationState.Failed))
                                        {
                                            // lastFilePath is the newest failed row's trimmed
                                            // path; the update only runs when it is an existing
                                            // file, not a folder, so an update recorded for a file
                                            // removed since is dropped.
                                            string lastFilePath = item.Last().FilePathByName.Trim();
                                            // if udpate is file
                                            if (!(SystemWatcher.ISFolder(lastFilePath)) &&
                                                File.Exists(lastFilePath))
                                            {
                                                // add delete version if exist
                                                if (db.SyncHistory.Any(x =>
                                                        x.FileID == fileid &&
                                                        x.SyncState == DAVSyncConstant.SyncOperationState.Done))
                                                {
                                                    // return rename actions
                                                    string deletedfile = db.SyncHistory.Where(x => x.FileID == fileid && x.SyncState == DAVSyncConstant.SyncOperationState.Done)
                                                                                    .ToList().OrderBy(x => x.ActionDate).Last().FilePathByName;
                                                    // When the file has a Done row, the newest Done
                                                    // row's path is deleted in the cloud first, and the
                                                    // update is started after it; an empty path skips
                                                    // the delete.
                                                    if (deletedfile.Trim() != "")
                                                    {
                                                        DAVCloudDeleteEngin ECD = new DAVCloudDeleteEngin(deletedfile); 
                                                        SyncOperations.SyncOperationList.Add(ECD);
                                                        ECD.StartOperation();
                                                    }
                                                }

                                                // start update
                                                try
                                                {
                                                    // The update runs only for an accepted, ready file
                                                    // with no upload or update already waiting under the
                                                    // same title.
                                                    if (SystemWatcherBlackList.AcceptedFile(new System.IO.FileInfo(lastFilePath)) &&
                                                        SystemWatcher.FileIsReady(lastFilePath) &&
                                                        !SyncOperations.SyncOperationList.Any(x =>
                                                        x.OperationTitle.Trim() == lastFilePath &&
                                                        x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.Upload) &&
                                                        !SyncOperations.SyncOperationList.Any(x =>
                                                        x.OperationTitle.Trim() == lastFilePath &&
                                                        x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.CloudUpdate))
                                                    {
                                                        // The update engine gets the local path; it is
                                                        // listed before it starts, so later passes see it in
                                                        // the waiting checks.
                                                        DAVCloudUpdateEngin ECU = new DAVCloudUpdateEngin(new DAVLocalResourceModel(lastFilePath));
                                                        SyncOperations.SyncOperationList.Add(ECU);
                                                        ECU.StartOperation();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // An error while checking or starting the update is
                                                    // logged; the delete above, if started, is not
                                                    // undone.
                                                    MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "CommitOfflineSync() func / Update file");
                                                }
                                            }
                                        }
                                        else if (item.Any(x => x.FileSyncType == DAVSyncConstant.FileSyncType.Upload &&
                                                x.SyncState == DAVSyncConstant.SyncOperationState.Failed))
                                        {
                                            // check if its folder
                                            string lastFilePath = item.Last().FilePathByName.Trim();
                                            // check if file waitting
                                            if (SystemWatcher.ISFolder(lastFilePath))
                                            {
                                                // A folder is recreated in the cloud only if it
                                                // still exists locally and no download operation, in
                                                // any state, has the same title.
                                                try
                                                {
                                                    if (Directory.Exists((item.Last().FilePathByName)) &&
                                                        !SyncOperations.SyncOperationList.Any(x =>
                                                        x.OperationTitle.Trim() == lastFilePath &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.Download))
                                                    {
                                                        DAVCloudCreateFolderEngin ECD = new DAVCloudCreateFolderEngin(lastFilePath);
                                                        SyncOperations.SyncOperationList.Add(ECD);
                                                        ECD.StartOperation();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // An error while creating the folder is logged; the
                                                    // group is still removed below, since File.Exists is
                                                    // false for a folder path.
                                                    MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "CommitOfflineSync() func / Create folder");
                                                } 
                                            }
                                            // if its file
                                            else if (File.Exists(item.Last().FilePathByName))
                                            {
                                                try
                                                {
                                                    // A file is uploaded again only under the same tests
                                                    // as the update branch: accepted, ready, and no
                                                    // waiting upload or update with this title.
                                                    if (SystemWatcherBlackList.AcceptedFile(new System.IO.FileInfo(lastFilePath)) &&
                                                        SystemWatcher.FileIsReady(lastFilePath) &&
                                                        !SyncOperations.SyncOperationList.Any(x =>
                                                        x.OperationTitle.Trim() == lastFilePath &&
                                                        x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.Upload) &&
                                                        !SyncOperations.SyncOperationList.Any(x =>
                                                        x.OperationTitle.Trim() == lastFilePath &&
                                                        x.SyncOperationState == DAVSyncConstant.SyncOperationState.Waitting &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.CloudUpdate))
                                                    {
                                                        DAVCloudUploadEngin ECU = new DAVCloudUploadEngin(new DAVLocalResourceModel(lastFilePath));
                                                        SyncOperations.SyncOperationList.Add(ECU);
                                                        ECU.StartOperation();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // An error while checking or starting the upload is
                                                    // logged and the next group is handled.
                                                    MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "CommitOfflineSync() func / Upload file");
                                                }
                                            }
                                        }
                                            else if (item.Any(x => x.FileSyncType == DAVSyncConstant.FileSyncType.CloudRename))
                                        {
                                            // chech if any upload degru its notr files or opretion waitting

                                            if (!item.Any(x => x.FileSyncType == DAVSyncConstant.FileSyncType.Upload && x.SyncState == DAVSyncConstant.SyncOperationState.Failed))
                                            {
                                                if (!item.Any(x => x.FileSyncType == DAVSyncConstant.FileSyncType.CloudUpdate && x.SyncState == DAVSyncConstant.SyncOperationState.Failed))
                                                {
                                                    // oldValue is the cloud name to rename from: the
                                                    // newest Done row's path for this file, or, if none
                                                    // is Done, the earliest failed row's name before
                                                    // rename. Example: a.txt synced, then renamed
                                                    // offline to b.txt and to c.txt; the Done row gives
                                                    // a.txt, so the two renames become one rename from
                                                    // a.txt to c.txt.
                                                    String oldValue = null;

                                                    //chech if rename the deleted
                                                    if (db.SyncHistory.Any(x =>
                                                        x.FileID == fileid &&
                                                        x.SyncState == DAVSyncConstant.SyncOperationState.Done))
                                                    {
                                                        // return rename actions
                                                        oldValue = db.SyncHistory.Where(x => x.FileID == fileid && x.SyncState == DAVSyncConstant.SyncOperationState.Done)
                                                                                        .ToList().OrderBy(x => x.ActionDate).Last().FilePathByName;
                                                    }
                                                    else
                                                    {
                                                        // or the name before the first failed rename
                                                        oldValue = db.SyncHistory.Where(x => x.FileID == fileid && x.SyncState == DAVSyncConstant.SyncOperationState.Failed)
                                                                                        .ToList().OrderBy(x => x.ActionDate).First().OldNameBeforRename;
                                                    }
                                                    // check if its folder
                                                    if (SystemWatcher.ISFolder(item.Last().FilePathByName))
                                                    {
                                                        // The rename runs only when the target still exists
                                                        // locally, as a folder here or as a file in the else
                                                        // branch.
                                                        if (Directory.Exists(item.Last().FilePathByName))
                                                        {
                                                            try
                                                            {
                                                                if (oldValue.Trim() != "")
                                                                {
                                                                    // The rename engine gets the old cloud name and the
                                                                    // newest local path; an empty oldValue starts
                                                                    // nothing.
                                                                    DAVCloudRenameEngin ECR = new DAVCloudRenameEngin(oldValue, item.Last().FilePathByName);
                                                                    SyncOperations.SyncOperationList.Add(ECR);
                                                                    ECR.StartOperation();
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // An error while renaming the folder is logged; its
                                                                // rows are still removed below.
                                                                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "CommitOfflineSync() func / rename folder");
                                                            }
                                                        }
                                                    }
                                                    // if its file
                                                    else
                                                    {
                                                        // The file must still exist under its newest name; a
                                                        // file removed after the rename starts no rename,
                                                        // and its rows are cleaned up below.
                                                        if (File.Exists(item.Last().FilePathByName))
                                                        {
                                                            try
                                                            {
                                                                #region Download sunc rename file
                                                                // if there no upload regerd this file
                                                                if (oldValue.Trim() != "")
                                                                {
                                                                    DAVCloudRenameEngin ECR = new DAVCloudRenameEngin(oldValue, item.Last().FilePathByName);
                                                                    SyncOperations.SyncOperationList.Add(ECR);
                                                                    ECR.StartOperation();
                                                                }
                                                                #endregion
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // An error while renaming the file is logged; the
                                                                // clean-up step still runs for the group.
                                                                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "CommitOfflineSync() func / rename file");
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }

                                        else if (item.Any(x => x.FileSyncType == DAVSyncConstant.FileSyncType.CloudCreateFolder &&
                                                x.SyncState == DAVSyncConstant.SyncOperationState.Failed))
                                        {
                                            // create new action
                                            SyncHistory SH = new SyncHistory();
                                            // define
                                            SH.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                                            // The new row stands for a fresh attempt. It is saved
                                            // only when the retry cannot start, and the old group
                                            // rows are removed below, so a folder that fails again
                                            // leaves one current failed row.
                                            SH.ActionDate = DateTime.Now;
                                            SH.FileSyncType = DAVSyncConstant.FileSyncType.CloudCreateFolder;
                                            SH.FilePathByName = item.Last().FilePathByName;
                                            // The file ID is worked out again from the current
                                            // path rather than copied from the group rows.
                                            SH.FileID = FileIdentifier.GetFileID(item.Last().FilePathByName);
                                            try
                                            {
                                                if (MileNor.DataAccess.WebRequestClient.CheckNet())
                                                {
                                                    // The "localcreate:" entry is added before the
                                                    // duplicate check, so it is added even when a
                                                    // create-folder operation with this title already
                                                    // exists and none is started.
                                                    SystemWatcher.BlockedAction.Add("localcreate:" + item.Last().FilePathByName);
                                                    if (!SyncOperations.SyncOperationList.Any(x =>
                                                        x.OperationTitle.Trim() == item.Last().FilePathByName.Trim() &&
                                                        x.FileSyncType == DAVSyncConstant.FileSyncType.CloudCreateFolder))
                                                    {
                                                        DAVCloudCreateFolderEngin ECD = new DAVCloudCreateFolderEngin(item.Last().FilePathByName);
                                                        SyncOperations.SyncOperationList.Add(ECD);
                                                        ECD.StartOperation();
                                                    }
                                                }
                                                else
                                                {
                                                    // No connection at this point: the attempt is stored
                                                    // as failed so the next commit picks it up again.
                                                    SH.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                                    // -- Save data
                                                    db.SyncHistory.Add(SH);
                                                    await db.SaveChangesAsync(); 
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Any error while starting the create also stores
                                                // the attempt as failed.
                                                SH.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                                // -- Save data
                                                db.SyncHistory.Add(SH);
                                                await db.SaveChangesAsync();
                                            }
                                        } 
                                        #endregion
                                        //// -- clean the rows handed on above. A job or a failed retry
                                        // keeps its own row, and a file still in use keeps its rows.
                                        if (!File.Exists(item.Last().FilePathByName) || SystemWatcher.FileIsReady(item.Last().FilePathByName))
                                        {
                                            // A folder path fails File.Exists, so folder groups
                                            // are always removed; a file's group is kept only
                                            // while the file exists and is not ready.
                                            db.SyncHistory.RemoveRange(item);
                                            db.SaveChanges();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors for one group are logged under the upload tag and
                                        // the next group is handled.
                                        MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "UploadCloud() func");
                                    }
                                }
                            } 
                        }
                    }
                    else
                    {
                        // Shown when the offline root setting names a folder that does not exist;
                        // nothing is committed.
                        System.Windows.MessageBox.Show("The offline root Directory not exist!", "RenraRio");
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors outside the per-group handlers, such as opening the database, are logged
                // and the method returns.
                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "CommitOfflineSync() func");
            }
        }

        /// <summary>
        /// Check network connection
        /// </summary>
        public static async void CheckSynced()
        {
            WebRequestClient.CheckNet();
            
        }
         
        /// <summary>
        /// Start or schedule  sync process
        /// </summary>
        public static async Task SyncScheduleStart()
        {
            // Example: CheckSyncEveryMinutes "30" gives a 30-minute period; an empty or
            // non-numeric value gives 15; "0" stops any running schedule. A negative value makes
            // the Timer constructor throw, which is logged after the old timer has already been
            // stopped.
            try
            {
                // get operation time while syncing. 
                if(!int.TryParse(MileNor.DataAccess.UserSettings.GetSetting("CheckSyncEveryMinutes").Trim(), out int ScheduleDelay))
                {
                    // defult for 15 mins
                    ScheduleDelay = 15;
                }
                // if diable should be set on user settings to zero
                if (ScheduleDelay != 0)
                { 
                    // set operation ticks
                    TimeSpan delay = TimeSpan.Zero;
                    // Due time zero runs the first tick at once on a thread-pool thread, then one
                    // tick every period.
                    TimeSpan period = TimeSpan.FromMinutes(ScheduleDelay);
                    // A running schedule is stopped first, so only one timer fires.
                    SyncScheduleStope();
                    // System.Threading.Timer does not wait for one tick to finish before firing
                    // the next, so a pass longer than the period can overlap the next one.
                    ScheduleTimer = new System.Threading.Timer(async (e) =>
                    {
                        // With no connection the tick does nothing and waits for the next period.
                        if (WebRequestClient.CheckNet())
                        {
                            // get Sync Direction
                            string syncDirectionSetting = MileNor.DataAccess.UserSettings.GetSetting("SyncDirection").Trim();
                            // An empty SyncDirection setting falls back to "1". Any other text
                            // that is not an integer skips this tick.
                            if (!int.TryParse(syncDirectionSetting == "" ? "1" : syncDirectionSetting, out int syncDirectionValue)) return;
                            // A value matching none of Download, Upload or Merge still runs the
                            // offline commit but no transfer pass.
                            var syncDirection = (DAVSyncConstant.SyncDirection)syncDirectionValue;

                            // commit offline actions, to their end, before the transfers
                            await Task.Factory.StartNew(() => CommitOfflineSync()).Unwrap();

                            // Unwrap above makes the commit finish before any transfer pass
                            // begins, so replayed actions are listed before new ones are queued.
                            if (syncDirection == DAVSyncConstant.SyncDirection.Download)
                            {
                                // StartNew around an async method yields a task of a task;
                                // awaiting it without Unwrap only waits until DownLoadCloud has
                                // returned its task. In Merge the same holds, so the upload pass
                                // can begin while the download pass is still running.
                                await Task.Factory.StartNew(() => DownLoadCloud());
                            }
                            else if (syncDirection == DAVSyncConstant.SyncDirection.Upload)
                            {
                                // The upload pass also creates missing cloud folders and sets the
                                // folder icons.
                                await Task.Factory.StartNew(() => UploadLocal());
                            }
                            else if (syncDirection == DAVSyncConstant.SyncDirection.Merge)
                            {
                                // start parrell download
                                await Task.Factory.StartNew(() => DownLoadCloud());
                                // start parrell upload
                                await Task.Factory.StartNew(() => UploadLocal());
                            }
                        }
                        
                    }, null, delay, period);
                }
                else
                {
                    // stop
                    SyncScheduleStope();
                }
            }
            catch (Exception ex)
            {
                // Errors while reading the settings or building the timer are logged, not
                // rethrown.
                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex, "SyncScheduleStart() func");
            }

        }
        /// <summary>
        ///  Stop schdule 
        /// </summary>
        public static void SyncScheduleStope()
        {
            try
            {
                // The null-conditional call makes stopping with no timer a no-op; setting the
                // field to null means the next start or stop sees no timer.
                ScheduleTimer?.Dispose();
                ScheduleTimer = null;
            } catch(Exception ex)
            {
                // A failure while disposing is logged and the method returns normally.
                MileNor.DataAccess.WebExceptionHandel.AddToLogFile(ex,"SyncScheduleStope() func");
            }
        }
    }
}
