/*
 * Holds the restart limit and the enums shared by the sync jobs, their history rows and the
 * operation list.
 */
using System;

namespace MileNor.SyncEngin
{
    public class DAVSyncConstant
    {
        /// <summary>
        /// How often a failed job starts itself again, a pause apart, before it ends and leaves its
        /// Failed history row to the offline commit.
        /// </summary>
        public const int RestartLimit = 3;
        /// <summary>
        /// Description gives each state its display text. Failed is -1, so UnderProgress is the
        /// zero value a new field starts with.
        /// </summary>
        public enum SyncOperationState
        {
            [System.ComponentModel.Description("Failed")]
            Failed = -1,
            [System.ComponentModel.Description("Under Progress")]
            UnderProgress = 0,
            [System.ComponentModel.Description("Pause")]
            Pause = 1,
            [System.ComponentModel.Description("Done")]
            Done = 2,
            [System.ComponentModel.Description("Waitting")]
            Waitting = 3,
            [System.ComponentModel.Description("Ready")]
            Ready = 4
        }
        public enum SyncOnCompleteEvent
        {
            Nothing = 0,
            Clear = 1,
            Notify = 2
        }
        /// <summary>
        /// SyncOperations counts Upload and Download separately and every other type, such as
        /// CloudUpdate, as an action.
        /// </summary>
        public enum FileSyncType
        {
            Upload = 1,
            Download = 2,
            CloudDelete = 3,
            LocalDelete = 4,
            CloudRename = 5,
            LocalRename = 6,
            CloudCreateFolder = 7,
            LocalCreateFolder = 8,
            CloudUpdate = 9,
            LocalUpdate = 10
        }
        public enum SyncDirection
        {
            Upload = 1,
            Download = 2,
            Merge = 3
        }
    }
}
