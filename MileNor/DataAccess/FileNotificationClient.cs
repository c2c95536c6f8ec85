/*
 * Keeps a live SignalR connection to the notification server and applies the file changes it
 * pushes to the local sync folder. StartConnection first signs in by posting the session's name
 * and password as a form and keeping the identity cookie from the reply. It retries until a cookie
 * arrives and then opens the hub with that cookie. Each "SendClientFileNoti" message carries a
 * JSON list of changes. When the sync direction setting allows downloads, each entry is mapped to
 * a local path, checked against the sync root, and then deleted, renamed, moved, copied or queued
 * for download. Marks are written to SystemWatcher.BlockedAction and FileOpearationBlockEngin,
 * which are shared with code outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.SignalR.Client;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http;
using MileNor.Models;
using MileNor.SyncEngin;
using System.IO;
using MileNor.Constants;

namespace MileNor.DataAccess
{
    class FileNotificationClient
    {
        public class LoginViewModel
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public bool RememberMe { get; set; }
        }

        /// <summary>
        /// This is the single hub connection that StartConnection and its Closed handler share. It
        /// is null until the first build and is replaced each time StartConnection reaches the
        /// builder.
        /// </summary>
        private static HubConnection connection;






        /// <summary>
        /// Signs in to the notification server and returns its identity cookie, or null. The cookie
        /// container on the handler collects whatever cookies the login reply sets. The reply's
        /// status code is not read, so a refused login shows up only as a missing cookie. Any
        /// exception, such as no network or a bad URL, is logged and also gives null, which
        /// StartConnection treats as a reason to wait and retry.
        /// </summary>
        static async System.Threading.Tasks.Task<Cookie> AuthenticateUserGetCookie()
        {
            try
            {
                // Sends the same three fields as a browser login form, with RememberMe always set
                // to "true".
                var formContent = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("Email", UserSessionINFO.UserName),
                    new KeyValuePair<string, string>("Password", UserSessionINFO.UserPassWord),
                    new KeyValuePair<string, string>("RememberMe", "true")
                });

                var handler = new HttpClientHandler();
                var cookies = new CookieContainer();
                handler.CookieContainer = cookies;
                using var client = new HttpClient(handler);
                var uri = new Uri(Properties.Settings.Default.NotificationUrl + "/Account/Login");
                await client.PostAsync(uri, formContent);
                // GetCookies returns only the cookies that apply to the login URI. The name
                // indexer gives null when the identity cookie is absent.
                var responseCookies = cookies.GetCookies(uri);
                return responseCookies[".AspNetCore.Identity.Application"];

            }
            catch (Exception ex)
            {

                DataAccess.WebExceptionHandel.AddToLogFile(ex, "AuthenticateUserGetCookie() func");
                return null;
            }

        }


        /// <summary>
        /// Signs in, builds the hub connection, registers its handlers and starts it. The handlers
        /// are attached before StartAsync so they are in place for the first message or close. If
        /// anything in here throws, including the second start attempt, the outer catch disposes
        /// the connection, waits five seconds and calls this method again. The method therefore
        /// returns only after some StartAsync has succeeded.
        /// </summary>
        public static async System.Threading.Tasks.Task StartConnection()
        {

            Cookie authenticationCookie;
            try
            {
                authenticationCookie = await AuthenticateUserGetCookie();
                while (authenticationCookie == null)
                {
                    // A refused or unreachable sign-in is tried again after a pause.
                    await System.Threading.Tasks.Task.Delay(5000);
                    authenticationCookie = await AuthenticateUserGetCookie();
                }


                // The sign-in cookie rides along on the hub request. Both the hub URL and the
                // login URL are built from the NotificationUrl setting.
                connection = new HubConnectionBuilder()
                .WithUrl(Properties.Settings.Default.NotificationUrl + "/FileNotificationHub", options => { options.Cookies.Add(authenticationCookie); })
                .Build();

                // A closed connection is started again, after a pause each time, until it runs.
                connection.Closed += async (error) =>
                {
                    while (connection.State == HubConnectionState.Disconnected)
                    {
                        // Waits 0 to 4 whole seconds, because Next(0, 5) never returns 5. For
                        // example, a draw of 3 gives a 3000 ms pause.
                        await System.Threading.Tasks.Task.Delay(new Random().Next(0, 5) * 1000);
                        // A failed restart is logged and the loop tries again, since the state is
                        // still Disconnected.
                        try
                        {
                            await connection.StartAsync();
                        }
                        catch (Exception EX)
                        {
                            DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub / Closed");
                        }
                    }
                };

                // Runs for every "SendClientFileNoti" message. The string argument is the JSON
                // list of file notifications.
                connection.On<string>("SendClientFileNoti", async (NotiJson) =>
                {

                    string SyncDirection = UserSettings.GetSetting("SyncDirection").Trim();
                    // An empty setting counts as 1. A value that is not a number makes int.Parse
                    // throw out of this handler before any entry is handled.
                    SyncEngin.DAVSyncConstant.SyncDirection syncDirection = (SyncEngin.DAVSyncConstant.SyncDirection)int.Parse(SyncDirection == "" ? "1" : SyncDirection);
                    // Only the Download and Merge directions apply server changes locally. Under
                    // any other direction the whole message is ignored.
                    if (syncDirection == SyncEngin.DAVSyncConstant.SyncDirection.Download || syncDirection == SyncEngin.DAVSyncConstant.SyncDirection.Merge)
                    {


                        List<NotiSyncHistory> NotiList = JsonConvert.DeserializeObject<List<NotiSyncHistory>>(NotiJson);

                        // Entries are handled in list order, and each one is awaited before the
                        // next starts. A later entry therefore sees the disk as the earlier ones
                        // left it.
                        foreach (NotiSyncHistory notification in NotiList)
                        {
                            try
                            {



                                // The file work runs on a thread-pool thread. An exception thrown
                                // inside it comes back through this await and is logged by the
                                // catch below, so one bad entry does not stop the rest.
                                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {


                                    // Collapses doubled backslashes in the mapped path. For
                                    // example, "C:\Sync\\docs\a.txt" becomes "C:\Sync\docs\a.txt".
                                    string LocalPath = MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FilePathByName).Replace(@"\\", @"\");

                                    // An entry whose path falls outside the sync root is dropped
                                    // before any file is touched. This return ends only the
                                    // current entry.
                                    if (!IsInsideSyncFolder(LocalPath))
                                    {
                                        return;
                                    }

                                    if (notification.FileSyncType == NotiFileSyncType.Deleted)
                                    {
                                        try
                                        {

                                            // The mark carries a "clouddelete:" prefix and is
                                            // added before anything is deleted, even when the path
                                            // no longer exists.
                                            SystemWatcher.BlockedAction.Add("clouddelete:" + LocalPath);
                                            // For a folder, every file below it is deleted first
                                            // and then the whole tree. A folder that is already
                                            // gone is skipped.
                                            if (SystemWatcher.ISFolder(LocalPath))
                                            {
                                                if (System.IO.Directory.Exists(LocalPath))
                                                {
                                                    System.IO.Directory.GetFiles(LocalPath, "*", System.IO.SearchOption.AllDirectories).ToList().ForEach(System.IO.File.Delete);
                                                    System.IO.Directory.Delete(LocalPath, true);
                                                }
                                            }
                                            else
                                            {
                                                // A failed file delete is logged here, so the outer
                                                // catch sees only errors from the mark or from the
                                                // folder branch.
                                                try
                                                {


                                                    if (File.Exists(LocalPath))
                                                    {
                                                        File.Delete(LocalPath);
                                                    }

                                                }
                                                catch (Exception EX)
                                                {
                                                    DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub / File.Delete");
                                                }
                                            }
                                        }
                                        catch (Exception EX)
                                        {

                                            DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub / notification.FileSyncType == NotiFileSyncType.Deleted");
                                        }
                                    }
                                    else if (notification.FileSyncType == NotiFileSyncType.Renamed)
                                    {
                                        try
                                        {

                                            string OldPath = MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName).Replace(@"\\", @"\");
                                            // Both the cleaned and the raw mapped forms of the old
                                            // path must lie inside the sync root, or the rename is
                                            // dropped.
                                            if (!IsInsideSyncFolder(OldPath) || !IsInsideSyncFolder(MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName)))
                                            {
                                                return;
                                            }
                                            // Marks written in this class carry a prefix, so an
                                            // exact match here can only come from an unprefixed
                                            // mark added elsewhere. A match is removed and nothing
                                            // is moved. ToList works on a snapshot of the shared
                                            // list.
                                            if (SystemWatcher.BlockedAction.ToList().Any(x => x == LocalPath))
                                            {
                                                SystemWatcher.BlockedAction.Remove(LocalPath);
                                            }
                                            else if (!SystemWatcher.ISFolder(LocalPath))
                                            {
                                                if (System.IO.File.Exists(OldPath))
                                                {
                                                    // The raw old path is registered with BlockRename
                                                    // before the move. File.Move throws if the new path
                                                    // already exists; the catch below logs that.
                                                    FileOpearationBlockEngin.BlockRename(MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName));
                                                    System.IO.File.Move(MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName), LocalPath);
                                                }
                                            }
                                        }
                                        catch (Exception EX)
                                        {

                                            DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub / notification.FileSyncType == NotiFileSyncType.Renamed");
                                        }


                                    }

                                    else if (notification.FileSyncType == NotiFileSyncType.Created)
                                    {
                                        try
                                        {

                                            // A blocked path is not downloaded, and the else
                                            // branch clears its block instead. Otherwise a
                                            // download is queued only when all of these hold: the
                                            // path is not a folder, no waiting download has the
                                            // same title, the file is not already local, and the
                                            // server reports that it exists.
                                            if (!FileOpearationBlockEngin.ISDownloadBlocked(LocalPath))
                                            {


                                                if (!SystemWatcher.ISFolder(LocalPath))
                                                {

                                                    if (!SyncOperations.SyncOperationList.Any(l => l.FileSyncType == MileNor.SyncEngin.DAVSyncConstant.FileSyncType.Download && l.SyncOperationState == MileNor.SyncEngin.DAVSyncConstant.SyncOperationState.Waitting && l.OperationTitle == LocalPath))
                                                    {

                                                        if (!System.IO.File.Exists(LocalPath))
                                                        {
                                                            // Result blocks this pool thread until the server
                                                            // answers. A failed check surfaces as an
                                                            // AggregateException and is logged below.
                                                            if (SyncEngin.DAVSyncEngin.DA.Exists(DAVMappingExtensions.MapToCloud(LocalPath)).Result)
                                                            {
                                                                DAVCloudDownloadEngin Op = new DAVCloudDownloadEngin(DAVMappingExtensions.MapToCloud(LocalPath));
                                                                MileNor.SyncEngin.SyncOperations.AddOperation(Op);
                                                                Op.StartOperation();
                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                            else
                                            {
                                                SyncEngin.FileOpearationBlockEngin.ClearDownloadBlock(LocalPath);

                                            }
                                        }
                                        catch (Exception EX)
                                        {

                                            DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub / notification.FileSyncType == NotiFileSyncType.Created");
                                        }
                                    }

                                    else if (notification.FileSyncType == NotiFileSyncType.Changed)
                                    {
                                        try
                                        {
                                            // Unlike Created, a change downloads again whenever
                                            // the path is not blocked and is not a folder. It does
                                            // not check for a waiting operation or for a local
                                            // copy, and it adds a "cloudchange:" mark first.
                                            if (!FileOpearationBlockEngin.ISDownloadBlocked(LocalPath))
                                            {

                                                if (!SystemWatcher.ISFolder(LocalPath))
                                                {
                                                    SystemWatcher.BlockedAction.Add("cloudchange:" + LocalPath);
                                                    DAVCloudDownloadEngin Op = new DAVCloudDownloadEngin(DAVMappingExtensions.MapToCloud(LocalPath));
                                                    MileNor.SyncEngin.SyncOperations.AddOperation(Op);
                                                    Op.StartOperation();
                                                }

                                            }
                                        }
                                        catch (Exception EX)
                                        {

                                            DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub / notification.FileSyncType == NotiFileSyncType.Changed");
                                        }

                                    }


                                    else if (notification.FileSyncType == NotiFileSyncType.Moved)
                                    {


                                        // Moved and Copied have no try of their own. A failure,
                                        // such as a target that already exists, reaches the catch
                                        // around the whole entry.
                                        if (!SystemWatcher.ISFolder(LocalPath))
                                        {

                                            // The old path is used as mapped, without the
                                            // backslash clean-up applied to the new path.
                                            string OldFile = MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName);

                                            if (IsInsideSyncFolder(OldFile) && System.IO.File.Exists(OldFile))
                                            {
                                                System.IO.File.Move(MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName), LocalPath);
                                            }
                                        }


                                    }

                                    else if (notification.FileSyncType == NotiFileSyncType.Copied)
                                    {


                                        if (!SystemWatcher.ISFolder(LocalPath))
                                        {

                                            string OldFile = MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName);

                                            if (IsInsideSyncFolder(OldFile) && System.IO.File.Exists(OldFile))
                                            {
                                                // Copies instead of moving, so the old file stays
                                                // where it is.
                                                System.IO.File.Copy(MileNor.SyncEngin.DAVMappingExtensions.MapToLocal(notification.FileOldPathByName), LocalPath);
                                            }
                                        }
                                    }

                                });
                            }
                            catch (Exception EX)
                            {

                                DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub / foreach (NotiSyncHistory notification in NotiList)");
                            }


                        }

                    }


                });


                // If the first start fails, it is tried once more straight away. The log line runs
                // only when that second try succeeds, because a throw from it goes directly to the
                // outer catch.
                try
                {
                    await connection.StartAsync();
                }
                catch (Exception EX)
                {
                    await connection.StartAsync();
                    DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub");

                }
            }
            catch (Exception EX)
            {
                DataAccess.WebExceptionHandel.AddToLogFile(EX, "StartConnection() func at FileNotificationHub");
                // The connection that did not start is let go, and a new one is tried after a pause.
                if (connection != null) await connection.DisposeAsync();
                await System.Threading.Tasks.Task.Delay(5000);
                // The retry is an awaited call of this same method. The first caller's task
                // therefore completes only when a later attempt starts the connection.
                await StartConnection();


            }
        }



        /// <summary>
        /// Decides by comparing text whether a path lies under the OfflineFolderRoot setting, and
        /// an empty setting lets every path through. Both paths are made absolute and end with
        /// exactly one separator. So "C:\Sync" matches "C:\Sync\a.txt" and "C:\Sync" itself, but
        /// not "C:\Sync2\a.txt", and case is ignored. A null or invalid path makes GetFullPath
        /// throw, which gives false.
        /// </summary>
        private static bool IsInsideSyncFolder(string path)
        {
            try
            {
                string root = UserSettings.GetSetting("OfflineFolderRoot").Trim();
                if (root == "")
                {
                    return true;
                }
                char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                string fullRoot = Path.GetFullPath(root).TrimEnd(separators) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
                return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks a folder tree depth first, clearing attributes such as read-only on each file and
        /// then deleting it, while leaving the folders in place. Each level has its own try, so an
        /// error is logged and stops only the level where it happened.
        /// </summary>
        static void setAttributesNormal(DirectoryInfo dir)
        {
            try
            {
                foreach (var subDir in dir.GetDirectories())
                {
                    setAttributesNormal(subDir);
                }

                foreach (var file in dir.GetFiles())
                {
                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                    File.Delete(file.FullName);
                }
            }
            catch (Exception EX)
            {

                DataAccess.WebExceptionHandel.AddToLogFile(EX, "setAttributesNormal() func at FileNotificationHub");
            }

        }
    }
}
