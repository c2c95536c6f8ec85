/*
 * Holds a single string key paired with its string value.
 */
namespace BelleLia.Models
{
    class UserSetting
    {
        public string Key { get; set; }
        public string Val { get; set; }
    }
}
