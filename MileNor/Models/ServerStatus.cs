/*
 * Holds server flags and version text: installed, maintenance mode, version, version string and
 * edition.
 */
namespace MileNor.Models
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
