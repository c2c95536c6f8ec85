namespace MileNor.Constants
{
    /// <summary>
    /// What happened to a cloud file, as the notification server reports it.
    /// </summary>
    public enum NotiFileSyncType
    {
        Created = 1,
        Changed = 2,
        Deleted = 3,
        Renamed = 4,
        Moved = 5,
        Copied = 6
    }

    /// <summary>
    /// The state of the reported action on the notification server.
    /// </summary>
    public enum NotiFileSyncState
    {
        Failed = -1,
        UnderProgress = 0,
        Done = 2
    }
}
