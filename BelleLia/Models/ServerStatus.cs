/*
 * Carries flags for installation and maintenance state together with version and edition strings.
 */
using System;

namespace BelleLia.Models
{
    public class ServerStatus
    {
        public bool Installed { get; set; }
        public bool Maintenance { get; set; }
        public string Version { get; set; }
        public string VersionString { get; set; }
        public string Edition { get; set; }

    }
}
