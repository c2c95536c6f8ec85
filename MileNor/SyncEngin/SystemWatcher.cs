/*
 * Watches the local offline folder and turns file and folder events into cloud sync operations or
 * into failed history rows. StartWatch builds a FileSystemWatcher on SyncPaths.OfflineFolderRoot,
 * but only for the Merge or Upload directions, and hooks four handlers. Each handler filters the
 * path by folder test, SystemWatcherBlackList, FileIsReady and block flags from
 * FileOpearationBlockEngin or BlockedAction. When CheckNet succeeds, it then adds an operation to
 * the shared SyncOperations.SyncOperationList and starts it. When offline, or when queuing throws,
 * it saves a SyncHistory row marked Failed. The handlers are async void, so each catches and logs
 * its own exceptions rather than letting them reach the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.AccessControl;
using System.Threading.Tasks;
using MileNor.DataAccess;
using MileNor.DB;

namespace MileNor.SyncEngin
{
    class SystemWatcher
    {
        /// <summary>
        /// The one active watcher. StartWatch replaces it, and leaves it null when the sync
        /// direction needs no local watching.
        /// </summary>
        public static FileSystemWatcher watcher;
        /// <summary>
        /// Markers of the form prefix plus full path, for example "cloudrename:" + path. OnRenamed
        /// and OnDeleted look up and remove "cloudrename:" and "clouddelete:" entries, and the
        /// create handlers add "localcreate:" entries. The list is shared by handlers running on
        /// different threads.
        /// </summary>
        public static List<string> BlockedAction = new List<string>();

        /// <summary>
        /// A running watcher is replaced: every handler is unhooked before it is disposed. Then a
        /// new watcher is built, or, for a non-upload direction, it is left null.
        /// </summary>
        public static Boolean StartWatch()
        {
            try
            {
                if (watcher != null)
                {
                    // Events are switched off before the handlers are unhooked and the watcher is
                    // disposed.
                    watcher.EnableRaisingEvents = false;
                    watcher.Deleted -= OnDeleted;
                    watcher.Changed -= OnChanged;
                    watcher.Created -= OnCreated;
                    watcher.Renamed -= OnRenamed;
                    watcher.Dispose();
                    watcher = null;
                }
                // An empty setting falls back to "1" before the cast. So "" parses as 1 and "2"
                // casts as 2. Text that is not a number makes int.Parse throw, and the catch below
                // then returns false.
                string Dir = UserSettings.GetSetting("SyncDirection").Trim();
                DAVSyncConstant.SyncDirection SyncDir = (DAVSyncConstant.SyncDirection)(int.Parse(Dir == "" ? "1" : Dir));
                // Only Merge and Upload watch local changes. Any other direction leaves no
                // watcher, the running one having been disposed above.
                if (SyncDir == DAVSyncConstant.SyncDirection.Merge || SyncDir == DAVSyncConstant.SyncDirection.Upload)
                {
                    watcher = new FileSystemWatcher();
                    watcher.Filter = "*.*";
                    watcher.IncludeSubdirectories = true;
                    // The FileSystemWatcher.Path setter throws ArgumentException when the folder
                    // does not exist. The catch below turns that into a false result.
                    watcher.Path = Constants.SyncPaths.OfflineFolderRoot;
                    // Attribute, size, access and time changes all raise Changed. That includes
                    // the creation and write times that OnCreated and OnChanged set themselves,
                    // which is why OnChanged compares those two times before doing anything.
                    watcher.NotifyFilter = NotifyFilters.LastWrite
                                    | NotifyFilters.FileName | NotifyFilters.DirectoryName
                                    | NotifyFilters.Attributes
                                    | NotifyFilters.Size
                                    | NotifyFilters.LastAccess
                                    | NotifyFilters.CreationTime
                                    | NotifyFilters.Security ;

                    watcher.EnableRaisingEvents = true;
                    watcher.Created += OnCreated;
                    watcher.Deleted += OnDeleted;
                    watcher.Changed += OnChanged;
                    watcher.Renamed += OnRenamed;

                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure here is only logged, and the caller learns of it only through the
                // false return.
                WebExceptionHandel.AddToLogFile(ex, "StartWatch() func");
                return false;
            }
        }


        /// <summary>
        /// Returns true only for a file that can be opened for reading with FileShare.None, that
        /// is, when no other handle to it is open. Folders give false. An IOException is logged and
        /// gives false. Other exceptions, such as UnauthorizedAccessException, are not caught here
        /// and reach the calling handler.
        /// </summary>
        public static bool FileIsReady(string path)
        {
            try
            {
                if (ISFolder(path)) { return false; }
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    file.Dispose(); file.Close();
                    return true;
                }
            }
            catch (IOException ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "StartWatch() func");
                return false;
            }
        }
        /// <summary>
        /// StartWatch replaces the running watcher, if any.
        /// </summary>
        public static void RestartWatcher()
        {
            try
            {
                // StartWatch catches its own exceptions, so its boolean result is dropped here and
                // failures show only in the log.
                StartWatch();
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "RestartWatcher() func");
            }
        }


        /// <summary>
        /// Reads the attributes when the path exists. When GetAttributes throws, for example for a
        /// path already deleted or renamed away, it guesses from the name: no extension means
        /// folder.
        /// </summary>
        public static Boolean ISFolder(string Path)
        {
            try
            {
                FileAttributes attr = File.GetAttributes(Path);
                //detect whether its a directory or file
                return (attr.HasFlag(FileAttributes.Directory));
            }
            catch (Exception)
            {

                // Example: a missing "C:\Off\Docs" gives true and a missing "C:\Off\a.txt" gives
                // false. A missing file named "README" with no extension is therefore treated as a
                // folder.
                if (System.IO.Path.GetExtension(Path).Trim() == "")
                {
                    return true;
                }

                return false;
            }

        }


        /// <summary>
        /// Kills every listed operation whose OperationTitle equals the path exactly, without the
        /// Trim used by the commit handlers. The operations stay in SyncOperationList. Any
        /// exception returns false without logging.
        /// </summary>
        public static bool KillCurrentOperation(string FullPath)
        {
            try
            {
                // The matches are copied with ToList before the loop runs over them.
                var allOper = SyncOperations.SyncOperationList.Where(x => x.OperationTitle == FullPath).ToList();
                foreach (DAVISyncOperation operation in allOper)
                {
                    if(operation != null)
                        operation.KillOperation();
                }
                return true;
            }
            catch (Exception ex)
            {

                return false;
            }
            
        }

        // Define the event handlers.
        private static async void OnCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                // A folder goes to OnFolderCreatedCommit only while it still exists. A path that
                // ISFolder guessed to be a folder but that is gone is dropped with no record.
                if (ISFolder(e.FullPath))
                {
                    if ((Directory.Exists(e.FullPath)))
                    {
                        OnFolderCreatedCommit(sender, e);
                        return;
                    }
                }
                else
                {
                    // Both times are stamped to the same instant. OnChanged returns early when
                    // creation and write times are equal, so the Changed events caused by this
                    // stamping are ignored. A later real write moves LastWriteTime and makes the
                    // two times differ again.
                    DateTime CTime = DateTime.Now;
                    System.IO.File.SetCreationTime(e.FullPath, CTime);
                    System.IO.File.SetLastWriteTime(e.FullPath, CTime);

                    // Rejects names equal to or starting with a NameList entry, extensions exactly
                    // in ExtintionList, and hidden files. For example "~$report.docx" is rejected
                    // by its "~$" prefix and "a.tmp" by its extension.
                    if (SystemWatcherBlackList.AcceptedFile(new FileInfo(e.FullPath)))
                    {
                        // The handler returns to the watcher at this await. The readiness and
                        // block checks run on a pool thread.
                        await Task.Factory.StartNew(() =>
                        {
                            // A file still held open elsewhere fails FileIsReady and is not
                            // uploaded from this event.
                            if (FileIsReady(e.FullPath))
                            {
                                // When an upload block is set for the path, this Created event
                                // clears it instead of uploading. The block therefore suppresses
                                // this one event.
                                if (!FileOpearationBlockEngin.ISUploadBlocked(e.FullPath))
                                    OnFileCreatedCommit(sender, e);
                                else
                                {
                                    FileOpearationBlockEngin.ClearUploadBlock(e.FullPath);
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "OnCreated event at SystemWatcher");
            }
        }

        /// <summary>
        /// Builds a CloudCreateFolder history row up front but saves it only on failure: when
        /// CheckNet is false, or when queuing throws. When online, it adds a "localcreate:" marker
        /// and queues a DAVCloudCreateFolderEngin, unless an operation with the same trimmed title
        /// and the CloudCreateFolder type is already listed. No row is written when the folder is
        /// queued.
        /// </summary>
        private static async void OnFolderCreatedCommit(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Each call gets its own context, disposed when the call ends.
                using (SyncDBContext db = new SyncDBContext())
                {
                    SyncHistory sh = new SyncHistory();
                    sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                    sh.ActionDate = DateTime.Now;
                    sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudCreateFolder;
                    sh.FilePathByName = e.FullPath;
                    // GetFileID runs before the inner try. If it throws, no Failed row is saved
                    // and only the outer catch logs the error.
                    sh.FileID = FileIdentifier.GetFileID(e.FullPath);
                    try
                    {
                        if (WebRequestClient.CheckNet())
                        {
                            // The marker is added even when the duplicate check below skips
                            // queuing.
                            BlockedAction.Add("localcreate:" + e.FullPath);
                            if (!(SyncOperations.SyncOperationList.Any(x => x.OperationTitle.Trim() == e.FullPath.Trim() && x.FileSyncType == DAVSyncConstant.FileSyncType.CloudCreateFolder)))
                            {
                                DAVCloudCreateFolderEngin operation = new DAVCloudCreateFolderEngin(e.FullPath);
                                SyncOperations.SyncOperationList.Add(operation);
                                operation.StartOperation();
                            }
                        }
                        else
                        {
                            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                            db.SyncHistory.Add(sh);
                            await db.SaveChangesAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                        db.SyncHistory.Add(sh);
                        await db.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "OnCreatedCommit event at SystemWatcher");
            }
        }

        /// <summary>
        /// Same pattern as the folder commit, but with the Upload type and a DAVCloudUploadEngin
        /// built from a DAVLocalResourceModel of the path. OnRenamed also calls it for a renamed
        /// file whose old path is not in the cloud.
        /// </summary>
        private static async void OnFileCreatedCommit(object sender, FileSystemEventArgs e)
        {
            try
            {
                using (SyncDBContext db = new SyncDBContext())
                {
                    SyncHistory sh = new SyncHistory();
                    sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                    sh.ActionDate = DateTime.Now;
                    sh.FileSyncType = DAVSyncConstant.FileSyncType.Upload;
                    sh.FilePathByName = e.FullPath;
                    sh.FileID = FileIdentifier.GetFileID(e.FullPath);

                    try
                    {
                        // When offline, the path only gets a Failed Upload row, and no operation
                        // or marker is added.
                        if (WebRequestClient.CheckNet())
                        {
                            BlockedAction.Add("localcreate:" + e.FullPath);
                            // An upload already listed for the same path is not started twice.
                            if (!(SyncOperations.SyncOperationList.Any(x => x.OperationTitle.Trim() == e.FullPath.Trim() && x.FileSyncType == DAVSyncConstant.FileSyncType.Upload)))
                            {
                                DAVCloudUploadEngin operation = new DAVCloudUploadEngin(new DAVLocalResourceModel(e.FullPath));
                                SyncOperations.SyncOperationList.Add(operation);
                                operation.StartOperation();
                            }
                        }
                        else
                        {
                            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                            db.SyncHistory.Add(sh);
                            await db.SaveChangesAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                        db.SyncHistory.Add(sh);
                        await db.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "OnCreatedCommit event at SystemWatcher");
            }
        }

        /// <summary>
        /// Uses the timestamp pair as a guard against its own stamping. Example: a file stamped
        /// 10:00:00 for both times and then edited at 10:05 has differing times. Both times are
        /// reset to now, and the file goes on to be uploaded. The Changed events raised by that
        /// reset see equal times and return at once.
        /// </summary>
        private static async void OnChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                DateTime CTime = System.IO.File.GetCreationTime(e.FullPath);
                DateTime WTime = System.IO.File.GetLastWriteTime(e.FullPath);
                if(!(CTime == WTime))
                {
                    DateTime CTime_ = DateTime.Now;
                    System.IO.File.SetCreationTime(e.FullPath, CTime_);
                    System.IO.File.SetLastWriteTime(e.FullPath, CTime_);
                }
                else
                {
                    return;
                }

                // Folders and blacklisted files stop here, after their times have already been
                // restamped.
                if (!(ISFolder(e.FullPath)) && SystemWatcherBlackList.AcceptedFile(new FileInfo(e.FullPath)))
                {
                    await Task.Factory.StartNew(() =>
                    {
                        // Uploads only when the file can be opened exclusively and no upload block
                        // is set. Unlike OnCreated, a block that is set is left in place here.
                        if (FileIsReady(e.FullPath) && !FileOpearationBlockEngin.ISUploadBlocked(e.FullPath))
                        {
                            if (FileIsReady(e.FullPath))
                            {
                                OnChangedCommit(sender, e);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "OnChanged event at SystemWatcher");
            }
        }

        /// <summary>
        /// Replaces a pending upload rather than adding a second one. Any upload for this path
        /// still in the Ready state is killed and removed. Upload operations in other states are
        /// left in the list. On failure it saves a Failed Upload row, as the other commit handlers
        /// do.
        /// </summary>
        private static async void OnChangedCommit(object sender, FileSystemEventArgs e)
        {
            try
            {
                using (SyncDBContext db = new SyncDBContext())
                {
                    SyncHistory sh = new SyncHistory();
                    sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                    sh.ActionDate = DateTime.Now;
                    sh.FileSyncType = DAVSyncConstant.FileSyncType.Upload;
                    sh.FilePathByName = e.FullPath;
                    sh.FileID = FileIdentifier.GetFileID(e.FullPath);
                    try
                    {
                        if (WebRequestClient.CheckNet())
                        {
                            // The Any test repeats the Where filter below.
                            // SyncOperationList.ToList() takes a copy first so that Remove on the
                            // real list inside ForEach does not disturb the enumeration.
                            if ((SyncOperations.SyncOperationList.Any(x => x.OperationTitle.Trim() == e.FullPath.Trim() && x.SyncOperationState == DAVSyncConstant.SyncOperationState.Ready && x.FileSyncType == DAVSyncConstant.FileSyncType.Upload)))
                            {
                                SyncOperations.SyncOperationList.ToList().Where(x => x.OperationTitle.Trim() == e.FullPath.Trim() && x.SyncOperationState == DAVSyncConstant.SyncOperationState.Ready && x.FileSyncType == DAVSyncConstant.FileSyncType.Upload).ToList().ForEach(o =>
                                {
                                    o.KillOperation();
                                    SyncOperations.SyncOperationList.Remove(o);
                                });


                            }
                            {
                                // This block is not tied to the if above. A new upload is queued
                                // whether or not anything was removed.
                                DAVCloudUploadEngin operation = new DAVCloudUploadEngin(new DAVLocalResourceModel(e.FullPath));
                                SyncOperations.SyncOperationList.Add(operation);
                                operation.StartOperation();
                            }
                        }
                        else
                        {
                            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                            db.SyncHistory.Add(sh);
                            await db.SaveChangesAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                        db.SyncHistory.Add(sh);
                        await db.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "OnCreated event at SystemWatcher");
            }
        }

        /// <summary>
        /// Handles folder and file renames on separate paths, and ignores a rename only when the
        /// old and new names are equal. For folders, a "cloudrename:" marker for the new path is
        /// consumed and the event ignored. Otherwise a DAVCloudRenameEngin from old to new path is
        /// queued, unless either name is blacklisted. For files, a rename block on the old path is
        /// consumed. Then the cloud is asked whether the old path exists. If it does, a cloud
        /// rename is queued. If not, the file is uploaded as new, or recorded as a Failed Upload
        /// when it is not ready.
        /// </summary>
        private static async void OnRenamed(object sender, RenamedEventArgs e)
        {
            try
            {
                if (ISFolder(e.FullPath))
                {
                    // String != is ordinal and case-sensitive, so a rename that only changes
                    // letter case still counts as a rename.
                    if (e.OldName != e.Name)
                    {
                        if (BlockedAction.ToList().Any(x => x == "cloudrename:" + e.FullPath))
                        {
                            BlockedAction.Remove("cloudrename:" + e.FullPath);
                            return;
                        }

                        // The folder filter uses Contains on both names, which is looser than
                        // AcceptedFile, and does not check the hidden flag. For example a folder
                        // renamed to "old~copy" contains "~" and is skipped, and "Backup.tmp" is
                        // skipped by its extension.
                        if (!SystemWatcherBlackList.NameList.Any(x => e.OldName.Contains(x) || e.Name.Contains(x)) && !SystemWatcherBlackList.ExtintionList.Any(x => new FileInfo(e.OldName).Extension.Contains(x) || new FileInfo(e.Name).Extension.Contains(x)))
                        {
                            using (SyncDBContext db = new SyncDBContext())
                            {
                                string InsertedItem = e.FullPath;
                                // The old path is the one the watcher reports.
                                string DeletedItem = e.OldFullPath;

                                SyncHistory sh = new SyncHistory();
                                sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                                sh.ActionDate = DateTime.Now;
                                sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudRename;
                                sh.FilePathByName = InsertedItem;
                                sh.OldNameBeforRename = DeletedItem;
                                // The FileID is taken from the new path.
                                sh.FileID = FileIdentifier.GetFileID(e.FullPath);

                                try
                                {
                                    if (WebRequestClient.CheckNet())
                                    {
                                        try
                                        {
                                            // The inner catch covers only building and starting
                                            // the operation. The outer catch records the same
                                            // Failed row for errors thrown by CheckNet.
                                            DAVCloudRenameEngin operation = new DAVCloudRenameEngin(DeletedItem, InsertedItem);
                                            SyncOperations.SyncOperationList.Add(operation);
                                            operation.StartOperation();
                                        }
                                        catch (Exception)
                                        {
                                            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                            db.SyncHistory.Add(sh);
                                            await db.SaveChangesAsync();
                                        }

                                    }
                                    else
                                    {
                                        sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                        db.SyncHistory.Add(sh);
                                        await db.SaveChangesAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                    db.SyncHistory.Add(sh);
                                    await db.SaveChangesAsync();
                                }


                            }
                        }
                    }
                    return;
                }

                else if (SystemWatcherBlackList.AcceptedFile(new FileInfo(e.FullPath)))
                {
                    // Files reach here only when AcceptedFile passes for the new name. Renaming
                    // a.docx to a.tmp, for example, falls through to the final return with nothing
                    // synced.
                    if (e.OldName != e.Name)
                    {
                        // The rename block is keyed on the old path and is cleared by the event
                        // that hits it.
                        if (FileOpearationBlockEngin.ISRenameBlocked(e.OldFullPath))
                        {
                            FileOpearationBlockEngin.ClearRenameBlock(e.OldFullPath);
                            return;
                        }

                        // A file that already exists in the cloud under the old path is sent as a
                        // cloud rename. Otherwise the rename is treated as a new file. Note that
                        // .Result blocks this handler thread until the check completes.
                        if (DAVSyncEngin.DA.Exists(e.OldFullPath.MapToCloud()).Result)
                        {
                            using (SyncDBContext db = new SyncDBContext())
                            {
                                string InsertedItem = e.FullPath;
                                string DeletedItem = e.OldFullPath;

                                SyncHistory sh = new SyncHistory();
                                sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                                sh.ActionDate = DateTime.Now;
                                sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudRename;
                                sh.FilePathByName = InsertedItem;
                                sh.OldNameBeforRename = DeletedItem;
                                sh.FileID = FileIdentifier.GetFileID(e.FullPath);
                                try
                                {
                                    if (WebRequestClient.CheckNet())
                                    {
                                        try
                                        {
                                            DAVCloudRenameEngin operation = new DAVCloudRenameEngin(DeletedItem, InsertedItem);
                                            SyncOperations.SyncOperationList.Add(operation);
                                            operation.StartOperation();
                                        }
                                        catch (Exception)
                                        {
                                            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                            db.SyncHistory.Add(sh);
                                            await db.SaveChangesAsync();
                                        }

                                    }
                                    else
                                    {
                                        sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                        db.SyncHistory.Add(sh);
                                        await db.SaveChangesAsync();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                    db.SyncHistory.Add(sh);
                                    await db.SaveChangesAsync();
                                }

                            }
                            //File Renamed
                            return;

                        }

                        // When the old path is not in the cloud, the renamed file is uploaded as a
                        // new file if it can be opened exclusively. For example, renaming a.tmp to
                        // a.docx with no a.tmp in the cloud uploads a.docx.
                        if (FileIsReady(e.FullPath))
                        {
                            OnFileCreatedCommit(sender, e);
                            return;
                        }

                        // Reached when the file is still locked. Instead of uploading, the path is
                        // recorded as a Failed Upload.
                        using (SyncDBContext db = new SyncDBContext())
                        {
                            // A Failed Upload or CloudUpdate row already pending for the path stops
                            // a duplicate.
                            if (!(db.SyncHistory.Any(
                                x => x.FilePathByName == e.FullPath && x.SyncState == DAVSyncConstant.SyncOperationState.Failed && x.SyncDirection == DAVSyncConstant.SyncDirection.Upload && x.FileSyncType == DAVSyncConstant.FileSyncType.Upload)) && !(db.SyncHistory.Any(
                                x => x.FilePathByName == e.FullPath && x.SyncState == DAVSyncConstant.SyncOperationState.Failed && x.SyncDirection == DAVSyncConstant.SyncDirection.Upload && x.FileSyncType == DAVSyncConstant.FileSyncType.CloudUpdate)))
                            {
                                SyncHistory sh = new SyncHistory();
                                sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                                sh.ActionDate = DateTime.Now;
                                sh.FileSyncType = DAVSyncConstant.FileSyncType.Upload;
                                sh.FilePathByName = e.FullPath;
                                sh.FileID = FileIdentifier.GetFileID(e.FullPath);
                                sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                db.SyncHistory.Add(sh);
                                await db.SaveChangesAsync();
                            }
                        }
                        return;
                    }
                }
                return;


            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "OnRenamed event at SystemWatcher");
            }

        }

        /// <summary>
        /// The path no longer exists, so ISFolder relies on its extension fallback. A path without
        /// an extension takes the folder branch even if it was a file. Deletions are queued as
        /// cloud deletes only when the cloud still has the item. A failed check or start, or being
        /// offline, leaves a Failed CloudDelete row.
        /// </summary>
        private static async void OnDeleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (!ISFolder(e.FullPath))
                {
                    FileInfo FI = new FileInfo(e.FullPath);
                    // A file deletion goes on only when FileInfo reports the Hidden flag.
                    // Otherwise the event is ignored with no record.
                    if((FI.Attributes).HasFlag(FileAttributes.Hidden))
                    {
                        // A "clouddelete:" marker is removed if present, but unlike the folder
                        // rename case, processing continues.
                        if (BlockedAction.ToList().Any(x => x == "clouddelete:" + e.FullPath))
                        {
                            BlockedAction.Remove("clouddelete:" + e.FullPath);
                        }
                        // Operations titled with this exact path are killed before the delete is
                        // queued. Its result is ignored.
                        KillCurrentOperation(e.FullPath);
                        using (SyncDBContext db = new SyncDBContext())
                        {
                            SyncHistory sh = new SyncHistory();
                            sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                            sh.ActionDate = DateTime.Now;
                            sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudDelete;
                            sh.FilePathByName = e.FullPath;
                            sh.FileID = FileIdentifier.GetFileID(e.FullPath);
                            try
                            {
                                if (WebRequestClient.CheckNet())
                                {
                                    // When the cloud no longer has the item, nothing is queued and
                                    // no row is saved.
                                    if (await DAVSyncEngin.DA.Exists(e.FullPath.MapToCloud()))
                                    {
                                        try
                                        {
                                            DAVCloudDeleteEngin operation = new DAVCloudDeleteEngin(e.FullPath);
                                            SyncOperations.SyncOperationList.Add(operation);
                                            operation.StartOperation();
                                            sh = null;
                                        }
                                        catch (Exception)
                                        {
                                            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                            db.SyncHistory.Add(sh);
                                            await db.SaveChangesAsync();
                                        }
                                    }
                                }
                                else
                                {
                                    sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                    db.SyncHistory.Add(sh);
                                    await db.SaveChangesAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                db.SyncHistory.Add(sh);
                                await db.SaveChangesAsync();
                            }

                        }
                    }
                }

                else
                {
                    // The folder branch skips the Hidden test, the marker lookup and
                    // KillCurrentOperation, and otherwise follows the same steps as the file
                    // branch.
                    using (SyncDBContext db = new SyncDBContext())
                    {
                        SyncHistory sh = new SyncHistory();
                        sh.SyncDirection = DAVSyncConstant.SyncDirection.Upload;
                        sh.ActionDate = DateTime.Now;
                        sh.FileSyncType = DAVSyncConstant.FileSyncType.CloudDelete;
                        sh.FilePathByName = e.FullPath;
                        sh.FileID = FileIdentifier.GetFileID(e.FullPath);
                        try
                        {
                            if (WebRequestClient.CheckNet())
                            {
                                if (await DAVSyncEngin.DA.Exists(e.FullPath.MapToCloud()))
                                {
                                    try
                                    {
                                        DAVCloudDeleteEngin operation = new DAVCloudDeleteEngin(e.FullPath);
                                        SyncOperations.SyncOperationList.Add(operation);
                                        operation.StartOperation();
                                        sh = null;
                                    }
                                    catch (Exception)
                                    {
                                        sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                        db.SyncHistory.Add(sh);
                                        await db.SaveChangesAsync();
                                    }

                                }
                            }
                            else
                            {
                                sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                                db.SyncHistory.Add(sh);
                                await db.SaveChangesAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            sh.SyncState = DAVSyncConstant.SyncOperationState.Failed;
                            db.SyncHistory.Add(sh);
                            await db.SaveChangesAsync();
                        }

                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                WebExceptionHandel.AddToLogFile(ex, "OnCreated event at SystemWatcher");
            }
        }
    }



    /// <summary>
    /// The accept filter used for file events. A file passes only when its extension, its name and
    /// its hidden attribute all pass.
    /// </summary>
    class SystemWatcherBlackList
    {
        /// <summary>
        /// AcceptedFileName matches these entries by equality or prefix. The folder rename filter
        /// in OnRenamed matches them with Contains. As a prefix, "~" already covers "~$".
        /// </summary>
        public static List<string> NameList = new List<string> { "desktop.ini", "~$", "~", "_rar" };
        /// <summary>
        /// Compared exactly, dot and case included, with FileInfo.Extension. So "a.tmp" is rejected
        /// but "a.TMP" is accepted.
        /// </summary>
        public static List<string> ExtintionList = new List<string> { ".ini", ".laccdb", ".tmp" };

        public static Boolean AcceptedFile(FileInfo FileINFO_)
        {
            if (AcceptedExtention(FileINFO_) && AcceptedFileName(FileINFO_) && !(FileINFO_.Attributes).HasFlag(FileAttributes.Hidden))
            {
                return true;
            }
            return false;
        }

        public static Boolean AcceptedExtention(FileInfo FileINFO_)
        {
            // A name with no extension gives "" as its extension, which matches no entry and is
            // accepted.
            return !(ExtintionList.Any(x => x == FileINFO_.Extension));
        }

        public static Boolean AcceptedFileName(FileInfo FileINFO_)
        {
            // For example, "desktop.ini" matches exactly and "~lock.txt" starts with "~", so both
            // are rejected. "report_rar.zip" is accepted, because "_rar" is neither equal to the
            // name nor a prefix of it.
            return !(NameList.Any(x => x == FileINFO_.Name || FileINFO_.Name.StartsWith(x)));
        }
    }
}
