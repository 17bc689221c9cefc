/*
 * Holds one registry location as hive, subkey path and value name.
 * RegistryController.SplitRegistryPath builds it from a full path string.
 */
namespace DSAUtility.Models
{
    using Microsoft.Win32;

    public class RegistryQuery
    {
        public RegistryHive Hive { get; set; }
        public string Key { get; set; }
        public string ValueName { get; set; }

        public RegistryQuery(RegistryHive hive, string key, string valueName)
        {
            Hive = hive;
            Key = key;
            ValueName = valueName;
        }
    }
}
