using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations.Schema;
using MileNor.SyncEngin;

namespace MileNor.DB
{
   /// <summary>
   /// One row per queued cloud job. Engines insert a row as Failed before the remote call and
   /// remove or update it once the call succeeds.
   /// </summary>
   public class SyncHistory
    {
        public SyncHistory()
        {
        }
        /// <summary>
        /// Key used by Entity Framework. Engines never set it, so the database assigns it on
        /// insert.
        /// </summary>
        [Key]
        public int OperationID { get; set; }
        public DAVSyncConstant.SyncDirection SyncDirection { get; set; }
        public DAVSyncConstant.FileSyncType FileSyncType { get; set; }
        public string FilePathByName { get; set; }
        public DateTime ActionDate { get; set; }
        public DAVSyncConstant.SyncOperationState SyncState { get; set; }
        /// <summary>
        /// Set only for renames. It holds the path before the rename.
        /// </summary>
        public string OldNameBeforRename { get; set; }
        /// <summary>
        /// Value from FileIdentifier.GetFileID. Delete and rename use it to remove every history
        /// row for the same file.
        /// </summary>
        public string FileID { get; set; }

        /// <summary>
        /// The rows of the same file as row: those with its FileID, or, when it has none, those
        /// with no FileID under its path.
        /// </summary>
        public static Expression<Func<SyncHistory, bool>> OfSameFile(SyncHistory row)
        {
            return x => x.FileID == row.FileID && (row.FileID != null || x.FilePathByName == row.FilePathByName);
        }
    }
}
