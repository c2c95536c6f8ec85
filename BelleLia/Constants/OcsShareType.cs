using System.ComponentModel;

namespace BelleLia.Constants
{
    /// <summary>
    /// Share types of the OCS share API.
    /// </summary>
    public enum OcsShareType
    {
        [Description("User")]
        User = 0,
        [Description("Group")]
        Group = 1,
        [Description("Public link")]
        Link = 3,
        [Description("E-mail")]
        Email = 4,
        [Description("Federated cloud")]
        Federated = 6,
    }
}
