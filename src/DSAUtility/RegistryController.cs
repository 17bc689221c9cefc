/*
 * Wraps Windows registry access behind one shared RegistryController instance. It reads string,
 * multi-string and DWORD values, writes and deletes values, checks whether values exist, and
 * parses full path strings into a RegistryQuery. Most methods go through OpenBaseKey, which picks
 * the registry view from the operating system's bitness and caches one open base key per hive in
 * _baseKeys for the instance's lifetime. GetRegistryKey instead searches the 64-bit view and then
 * the 32-bit view. The helpers that write under the HKLM application area call CreateKeyIfNotExist
 * first, because SetStringValue returns silently when the subkey is missing.
 */
namespace DSAUtility
{
    using static DsaUtility;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class RegistryController : LoggingBaseClass
    {
        public const string DotNetFrameworkVersionsSubKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        public const string InternetBrowsersSubKey = @"SOFTWARE\Clients\StartMenuInternet\";
        public const string InternetExplorerSubKeyValue = "Internet Explorer";
        public const string InternetExplorerVersionSubKey = @"SOFTWARE\Microsoft\Internet Explorer";

        /// <summary>
        /// Base keys cached by hive. OpenBaseKey fills this on first use and never disposes the
        /// keys, so callers dispose only the subkeys they open from them.
        /// </summary>
        private readonly Dictionary<RegistryHive, RegistryKey> _baseKeys;

        /// <summary>
        /// Matches the first path segment using the default case-sensitive string comparer, so only
        /// the exact full hive names below are recognised; "HKLM" or "hkey_local_machine" fall
        /// through to the error branch of SplitRegistryPath.
        /// </summary>
        private static readonly Dictionary<string, RegistryHive> _registryHiveDictionary = new Dictionary<string, RegistryHive>{
                                                                                                                           {"HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot},
                                                                                                                           {"HKEY_CURRENT_USER", RegistryHive.CurrentUser},
                                                                                                                           {"HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine},
                                                                                                                           {"HKEY_USERS", RegistryHive.Users},
                                                                                                                           {"HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig}};

        /// <summary>
        /// Created eagerly when the class is first used. The constructor is private, so GetInstance
        /// is the only way to reach it.
        /// </summary>
        private static readonly RegistryController _instance = new RegistryController();

        public static RegistryController GetInstance()
        {
            return _instance;
        }
        
        public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
        {
            // When the subkey does not exist, OpenSubKey returns null and the method returns
            // without writing. Callers that must create the value therefore call
            // CreateKeyIfNotExist first.
            using (RegistryKey registryKey = OpenBaseKey(hive)?.OpenSubKey(subkey, writable: true))
            {
                if (registryKey == null)
                {
                    return;
                }
                registryKey.SetValue(valueName, valueData);
            }
        }

        public string GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            string value;
            using (RegistryKey registryKey = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                // A missing subkey or value yields null. A value of another kind, such as a DWORD,
                // makes the string cast throw InvalidCastException.
                value = registryKey?.GetValue(valueName) != null ? (string)registryKey.GetValue(valueName) : null;
            }
            return value;
        }
        
        public string GetStringValue(RegistryKey key, string valueName)
        {
            // The caller owns and disposes the key. A non-string value throws on the cast, as in
            // the hive overload.
            var val = key.GetValue(valueName);
            return val == null ? null : (string)val;
        }

        public string[] GetMultiStringValue(RegistryKey key, string valueName)
        {
            var val = key.GetValue(valueName);
            // REG_MULTI_SZ data comes back as string[]. Any other kind throws on the cast.
            return val == null ? null : (string[]) key.GetValue(valueName);
        }

        public int? GetIntValue(RegistryKey key, string valueName)
        {
            try
            {
                // GetValueKind throws IOException when the value is absent, so a missing value
                // also ends in the catch below and returns null. A QWORD or string value is logged
                // and returns null instead of being converted.
                var valueKind = key.GetValueKind(valueName);
                if (valueKind != RegistryValueKind.DWord)
                {
                    Logging.TraceWarning($@"{key}\{valueName} is {valueKind}, not DWORD", GetType());
                    return null;
                }
                return (int)key.GetValue(valueName);
            }
            catch (IOException ex)
            {
                Logging.TraceWarning($@"Failed to get value for {key}\{valueName}", ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Opens through the cached base key, so on 64-bit Windows this reads the 64-bit view. It
        /// returns null when the subkey is absent, and the caller must dispose the key it gets
        /// back.
        /// </summary>
        public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
        {
            return OpenBaseKey(hive).OpenSubKey(subkey);
        }

        public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {
            // Holds the 64-bit view first unless force32Bit is set or the OS is 32-bit, then the
            // 32-bit view. The first view that contains the key wins. For example, a key present
            // only in the 32-bit view gets null from the 64-bit attempt and is then found in the
            // second pass. These base keys are neither cached nor disposed.
            var retKey = OpenBaseKeyList(hive, force32Bit);
            foreach(var k in retKey)
            {
                var tempKey = k.OpenSubKey(key, writeAccess);
                if (tempKey != null)
                {
                    return tempKey;
                }
            }
            return null;
        }

        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName)
        {
            TraceMethodStart();
            bool value;
            using (RegistryKey registryKey = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                // A missing subkey or a missing value both make this false. The data is logged
                // either way.
                var dataValue = registryKey?.GetValue(valueName);
                Logging.TraceInformation($@"{hive}\{subkey}\{valueName} = {dataValue}", GetType());
                value = dataValue != null;
            }
            TraceMethodEnd($"{value}");
            return value;
        }

        public void DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey registryKey = OpenBaseKey(hive).OpenSubKey(subkey, writable: true))
            {
                if (registryKey == null)
                {
                    return;
                }
                // RegistryKey.DeleteValue(string) throws ArgumentException when the value does not
                // exist. Only a missing subkey is tolerated here.
                registryKey.DeleteValue(valueName);
            }
        }

        public Models.RegistryQuery SplitRegistryPath(string registryPath)
        {
            TraceMethodStart("query: " + registryPath);
            
            try
            {
                // Example: "HKEY_LOCAL_MACHINE\SOFTWARE\Foo\Bar" splits into four parts, giving
                // hive LocalMachine, key "SOFTWARE\Foo" and value "Bar". A null path throws inside
                // the try, so it is logged and returns null like a malformed one.
                var components = registryPath.Split('\\');
                if (components.Length < 3 || !_registryHiveDictionary.ContainsKey(components[0]))
                {
                    Logging.TraceError($"{registryPath} not well formatted.", GetType());
                }
                else
                {
                    var registryHive = _registryHiveDictionary[components[0]];
                    var value = components.Last();
                    string key = "";
                    for (int i = 1; i < components.Length - 1; i++)
                    {
                        key += components[i] + "\\";
                    }
                    // Drops the trailing backslash added by the loop. With exactly three parts the
                    // key is just the middle segment.
                    key = key.Remove(key.Length - 1);

                    TraceMethodEnd($"{registryHive}, {key}, {value}");
                    return new Models.RegistryQuery(registryHive, key, value);
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to split registry path", ex, GetType());
            }

            TraceMethodEnd("null");
            return null;
        }

        public void SetInstallState(int recordId, string fileHash)
        {
            // Blank hashes leave any existing entry untouched.
            if (string.IsNullOrWhiteSpace(fileHash))
            {
                return;
            }

            // Each entry is named by the record id in decimal and holds the hash as its data.
            CreateKeyIfNotExist(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant\Available Updates");
            SetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant\Available Updates", recordId.ToString(), fileHash);
        }

        public void DeleteInstallStates()
        {
            string[] valueNames;
            // A missing key gives null names and an early return. Each value is then deleted on
            // its own, so one failure is logged and the rest are still attempted.
            using (var key = GetRegistryKey(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant\Available Updates"))
            {
                valueNames = key?.GetValueNames();
            }
            if (valueNames == null)
            {
                return;
            }

            foreach (var valueName in valueNames)
            {
                try
                {
                    DeleteValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant\Available Updates", valueName);
                }
                catch (Exception ex)
                {
                    // Path.Combine here only builds display text for the log, such as
                    // "LocalMachine\...\name".
                    Logging.TraceError("Failed to delete " + Path.Combine(RegistryHive.LocalMachine.ToString(), @"Software\Intel\Driver and Support Assistant\Available Updates", valueName), ex, GetType());
                }
            }
        }

        public void SetStartOnRebootFlag(bool value)
        {
            CreateKeyIfNotExist(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant");
            // Stored as bool.ToString text, "True" or "False", not as a DWORD.
            SetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", "startOnReboot", value.ToString());
        }

        public void SetSettingValue(string key, string value)
        {
            CreateKeyIfNotExist(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant\Settings");
            SetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant\Settings", key, value);
        }

        public string GetSettingValue(string key)
        {
            // Returns null when the settings key or the value is missing.
            return GetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant\Settings", key);
        }

        private RegistryController()
        {
            _baseKeys = new Dictionary<RegistryHive, RegistryKey>();
        }

        private RegistryKey OpenBaseKey(RegistryHive hive)
        {
            // The first call for a hive opens its base key and stores it. Later calls return the
            // same open key.
            if (_baseKeys.ContainsKey(hive))
            {
                return _baseKeys[hive];
            }

            RegistryKey key;
            // Tests the operating system, not the process. A 32-bit process on 64-bit Windows
            // therefore still reads the 64-bit view.
            if (Environment.Is64BitOperatingSystem)
            {
                key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            }
            else
            {
                key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            }


            _baseKeys.Add(hive, key);

            return key;
        }

        private List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
        {
            var retList = new List<RegistryKey>();
            if (Environment.Is64BitOperatingSystem && !force32Bit)
            {
                var key64 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                retList.Add(key64);
            }
            var key32 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            retList.Add(key32);

            return retList;
        }

        private void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
        {
            // Opens and disposes its own base key, using the same view rule as OpenBaseKey.
            // CreateSubKey also creates any missing intermediate keys, and its result is disposed
            // at once.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(registrySubKey))
                {
                    if (subKey == null)
                    {
                        baseKey.CreateSubKey(registrySubKey).Dispose();
                    }
                }
            }
        }
    }
}
