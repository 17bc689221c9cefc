using Microsoft.Win32;
using System;
using System.IO;

namespace DSATray
{
    public class DcaHelper : DSAUtility.LoggingBaseClass
    {
        /// <summary>
        /// Checks if the Data Collection Agent is available on a user's system.
        /// </summary>
        /// <returns>True if the Data Collection Agent is available</returns>
        public static bool IsDcaAvailable()
        {
            var dcaExePath = DcaExecutablePath();
            // A missing key or an empty default value means the agent is treated as not installed.
            if (string.IsNullOrWhiteSpace(dcaExePath))
            {
                return false;
            }
            return File.Exists(dcaExePath);
        }

        /// <summary>
        /// Returns the path to the Data Collection Agent executable
        /// </summary>
        /// <returns>The full path to the Data Collection Agent executable</returns>
        public static string DcaExecutablePath()
        {
            string dcaExePath = null;
            try
            {
                // Opens the hive in the OS's native view, so a 32-bit process on 64-bit Windows
                // reads the 64-bit registration, not the redirected 32-bit one.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    using (RegistryKey key = baseKey.OpenSubKey(@"CLSID\{FF0BBA15-4D9C-4C29-BBD9-1B8F3C65B85E}\Shell\Open\Command", false))
                    {
                        if (key != null)
                        {
                            dcaExePath = key.GetValue(null)?.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any registry failure is logged and yields a null path, so IsDcaAvailable returns
                // false instead of throwing.
                DSAUtility.DsaUtility.Logging.TraceError(e, typeof(DcaHelper));
            }
            return dcaExePath;
        }
    }
}
