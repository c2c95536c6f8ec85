using System.ComponentModel;

namespace BelleLia.Constants
{
    /// <summary>
    /// Permission bits of the OCS share API.
    /// </summary>
    public enum OcsPermission
    {
        [Description("Read")]
        Read = 1,
        [Description("Update")]
        Update = 2,
        [Description("Create")]
        Create = 4,
        [Description("Delete")]
        Delete = 8,
        [Description("Share")]
        Share = 16,
        [Description("All")]
        All = 31,
    }
}
