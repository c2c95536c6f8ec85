/*
 * A data model that pairs a display name with a full path.
 */
namespace BelleLia.Models
{
    class NavigationPath
    {
        public string PathDisplayName { get; set; }
        public string FullPath { get; set; }
        
      
    }
}
