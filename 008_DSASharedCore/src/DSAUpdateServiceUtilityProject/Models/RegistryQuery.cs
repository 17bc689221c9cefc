using Microsoft.Win32;

namespace DSAUtility.Models
{
    /// <summary>
    ///     Storage class for querying a named value in the registry.
    /// </summary>
    public class RegistryQuery
    {
        /// <summary>
        ///     Root key in the registry.
        /// </summary>
        public RegistryHive Hive { get; set; }

        /// <summary>
        ///     Guid registry key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        ///     The name of the value to query in the registry.
        /// </summary>
        public string ValueName { get; set; }

        /// <summary>
        ///     Create a registry query.
        /// </summary>
        /// <param name="hive"> Root key in the registry. </param>
        /// <param name="key"> Guid registry key. </param>
        /// <param name="valueName"> Name of the value to query in the registry. </param>
        public RegistryQuery(RegistryHive hive, string key, string valueName)
        {
            Hive = hive;
            Key = key;
            ValueName = valueName;
        }
    }
}
