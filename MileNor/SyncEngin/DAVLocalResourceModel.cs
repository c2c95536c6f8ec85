/*
 * Describes one local path as a file or a folder, and maps local and cloud paths to each other.
 * The mapping swaps the offline-folder root for the cloud WebDAV address and flips the separators.
 * Whether a path is a folder depends only on whether its name has an extension.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MileNor.Constants;

namespace MileNor.SyncEngin
{
    class DAVLocalResourceModel
    {
        public DAVLocalResourceModel(string LocalPath)
        {
            this.LocalPath = LocalPath;
            // Any exception from these checks is swallowed, which leaves the info field unset.
            try
            {
                // ISFolder returns true when the path has no extension, so "a.txt" counts as a
                // file here.
                IsFolder = LocalPath.ISFolder();
                if (IsFolder)
                {
                    LocalFolderINFO = new DirectoryInfo(LocalPath);
                }
                else
                {
                    LocalFileINFO = new FileInfo(LocalPath);
                }
            }
            catch (Exception)
            {
            }
        }
        public string LocalPath { get; set; }
        public string VirtualCloudPath
        {
            get
            {
                // Computed on every read, so it follows later changes to LocalPath.
                return LocalPath.MapToCloud();
            }
        }
        public bool IsFolder { get; set; }
        public DirectoryInfo LocalFolderINFO;
        public FileInfo LocalFileINFO;
    }
    public static class DAVMappingExtensions
    {
        public static bool ISFolder(this String LocalPath)
        {
            // Decided by name alone: a folder named "backup.old" counts as a file, and a file
            // named "README" counts as a folder.
            return (!Path.HasExtension(LocalPath));
        }
        public static String MapToLocal(this String CloudPath)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SyncPaths.OfflineFolderRoot);
            // Replace strips the cloud address wherever it occurs and turns every "/" into "\". So
            // the address plus "/docs/a.txt" becomes the offline root plus "\docs\a.txt".
            sb.Append(CloudPath.Replace(Properties.Settings.Default.CloudUrl + "/remote.php/webdav", "").Replace(@"/", @"\"));
            return sb.ToString();
        }
        public static String MapToCloud(this String LocalPath)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Properties.Settings.Default.CloudUrl + "/remote.php/webdav");
            // The reverse mapping: the offline root plus "\docs\a.txt" becomes the cloud address
            // plus "/docs/a.txt". A path outside the root keeps its whole text after the address.
            sb.Append(LocalPath.Replace(SyncPaths.OfflineFolderRoot, "").Replace(@"\", @"/"));
            return sb.ToString();
        }
    }
}
