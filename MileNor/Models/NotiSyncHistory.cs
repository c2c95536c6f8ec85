/*
 * An entity row keyed by OperationID that records one file sync event for a user (email and id):
 * its sync type, current and old path, date and state.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MileNor.Constants;

namespace MileNor.Models
{
    class NotiSyncHistory
    {
        [Key]
        public int OperationID { get; set; }

        public string Email { get; set; }

        public Nullable<NotiFileSyncType> FileSyncType { get; set; }

        public string FilePathByName { get; set; }

        public Nullable<DateTime> ActionDate { get; set; }

        public Nullable<NotiFileSyncState> SyncState { get; set; }

        public string FileOldPathByName { get; set; }

        public string ApplicationUserId { get; set; }
    }
}
