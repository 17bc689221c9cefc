using System;
using System.Reflection;
using System.ServiceProcess;
using DSAUtility.Interfaces;
using Microsoft.Win32;

namespace DSAUtility
{
    /// <summary>
    /// Facts about this build and this computer.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// .NET Framework 4.8, the Release value of its registry key.
        /// </summary>
        private const int RequiredDotNetRelease = 528040;

        /// <summary>
        /// Used with WaitForStatus, so a service that takes longer than this to reach Running
        /// counts as a failure.
        /// </summary>
        private const int ServiceStartTimeoutSeconds = 30;

        private const string DsaSubKey = @"Software\Intel\Driver and Support Assistant";

        private const string WindowsVersionSubKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// The build kind, decided by the entry assembly's version.
        /// </summary>
        public static IBuildKind BuildKind { get; } = new BuildKind();

        public static string ProgramFilesDir => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// True on Windows 10 (the registry's CurrentMajorVersionNumber), where toast notifications are shown.
        /// </summary>
        public static bool IsWin10
        {
            get
            {
                try
                {
                    // A missing key counts as not Windows 10, and so does any failure while
                    // reading it.
                    using (var key = RegistryController.GetInstance().GetRegistryKey(RegistryHive.LocalMachine, WindowsVersionSubKey))
                    {
                        return key != null && RegistryController.GetInstance().GetIntValue(key, "CurrentMajorVersionNumber") == 10;
                    }
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceError("Failed to read the Windows version", ex, typeof(Common));
                    return false;
                }
            }
        }

        /// <summary>
        /// True when an update of DSA has been installed over the running one: the installer registered
        /// another version than this program's, whose files are replaced when the system restarts.
        /// </summary>
        public static bool IsUpdateInstall()
        {
            // A read failure gives null, which counts as no update.
            var installedVersion = GetInstalledDsaVersion(out _);
            // Falls back to this assembly when there is no entry assembly. The string is compared
            // exactly with the registry value, so both must use the same format.
            var runningVersion = (Assembly.GetEntryAssembly() ?? typeof(Common).Assembly).GetName().Version.ToString();
            return installedVersion != null && installedVersion != runningVersion;
        }

        public static bool IsDevBuild()
        {
            return BuildKind.IsDevBuild();
        }

        public static bool IsBetaBuild()
        {
            return BuildKind.IsBetaBuild();
        }

        public static bool IsProdBuild()
        {
            return BuildKind.IsProdBuild();
        }

        public static bool IsRequiredDotNetVersionInstalled()
        {
            try
            {
                using (var key = RegistryController.GetInstance().GetRegistryKey(RegistryHive.LocalMachine, RegistryController.DotNetFrameworkVersionsSubKey + @"v4\Full"))
                {
                    // A missing key or value leaves release null, and a null int? compares false,
                    // so the result is then false.
                    var release = key == null ? null : RegistryController.GetInstance().GetIntValue(key, "Release");
                    return release >= RequiredDotNetRelease;
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to read the .NET Framework release", ex, typeof(Common));
                return false;
            }
        }

        /// <summary>
        /// The version of DSA that the installer registered, or null when DSA is not installed.
        /// </summary>
        public static string GetInstalledDsaVersion(out Exception exception)
        {
            exception = null;
            try
            {
                // Null when the value is absent; a failure is handed back through exception
                // instead of being thrown.
                return RegistryController.GetInstance().GetStringValue(RegistryHive.LocalMachine, DsaSubKey, "Version");
            }
            catch (Exception ex)
            {
                exception = ex;
                return null;
            }
        }

        /// <summary>
        /// Starts a Windows service and waits until it runs.
        /// </summary>
        public static bool StartService(string serviceName, out string errorMessage)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    // A service that is already running is left alone and counts as success.
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        // Throws when the service has not reached Running within the timeout; the
                        // catch below turns that into false.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(ServiceStartTimeoutSeconds));
                    }
                }

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                // Carries the whole exception text, stack trace included, not only its message.
                errorMessage = $"Failed to start {serviceName}: {ex}";
                return false;
            }
        }
    }
}
