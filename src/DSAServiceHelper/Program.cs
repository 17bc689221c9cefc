/*
 * Entry point of a helper process whose first argument selects a command. The commands resolve a
 * user's download directory for a session, verify and install a downloaded package, start the
 * services and the tray after setup, stop the tray over a named pipe, and open the product web
 * page. Logging is set up from a directory the service reports before any command runs. Each
 * command catches its own exceptions and reports the outcome only through the returned exit code.
 * That code starts at ERROR_EXIT_CODE and becomes 0, an installer's result, or an elevated child's
 * process id.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using DSACommunicationServiceProxy;
using DSATrayCommunicationServiceProxy;
using DSAUtility;

namespace DSAServiceHelper {
    internal class Program {
        /// <summary>
        /// Returned when there are no arguments, parsing fails, a check fails or an exception is
        /// caught; Install.Start uses it too.
        /// </summary>
        internal const int ERROR_EXIT_CODE = -1;
        private const string SERVICE_HELPER_LOG = "ServiceHelper.log";

        [STAThread]
        private static int Main(string[] args) {
            int exitCode = ERROR_EXIT_CODE;
            // Without arguments the process exits before logging is set up.
            if (args.Length == 0) {
                return exitCode;
            }
            // A failure to reach the service or to initialize logging is swallowed, so the
            // commands still run without a configured log.
            try {
                using (DsaClient client = new DsaClient()) {
                    string logDirectory = client.GetLogDirectorySetting();
                    DsaUtility.Logging.Initialize(logDirectory, SERVICE_HELPER_LOG, false, false);
                }
            } catch {
            }
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Joins the arguments, each followed by a space, then drops the final space: install,
            // 5, 7 become "install 5 7". The check above guarantees at least one argument, so the
            // remove never runs on an empty builder.
            DsaUtility.Logging.TraceInformation("Started version " + version + " with arguments: " + args.Aggregate(new StringBuilder(), (sb, arg) => sb.AppendFormat("{0} ", arg), sb => sb.Remove(sb.Length - 1, 1).ToString()), typeof(Program), "", "Main");
            // Without the required .NET version, only installstartup goes on, because it still has
            // to launch the tray.
            if (!Common.IsRequiredDotNetVersionInstalled() && args[0] != "installstartup") {
                return exitCode;
            }
            switch (args[0]) {
                case "resolve":
                    try {
                        ulong sessionId;
                        // args[1] is the session id; a non-numeric value leaves the exit code at
                        // the error value.
                        if (ulong.TryParse(args[1], out sessionId)) {
                            string downloadDirectory = Resolve.GetUsersDownloadDirectory();
                            using (DsaClient client = new DsaClient()) {
                                client.SetSessionDownloadDirectory(sessionId, downloadDirectory);
                            }
                            DsaUtility.Logging.TraceInformation(string.Format("ResolveDownloadDirectory: Set session download directory to {0} for session {1}", downloadDirectory, sessionId), typeof(Program), "", "Main");
                            exitCode = 0;
                        } else {
                            DsaUtility.Logging.TraceError("ResolveDownloadDirectory: Failed to parse " + args[1], typeof(Program), "", "Main");
                        }
                    } catch (Exception ex) {
                        DsaUtility.Logging.TraceError(string.Format("ResolveDownloadDirectory: : Failed for {0}: {1}", args[1], ex), typeof(Program), "", "Main");
                    }
                    break;
                case "install":
                    try {
                        try {
                            DsaUtility.Logging.TraceInformation(string.Format("Install: Process id is {0}", Process.GetCurrentProcess().Id), typeof(Program), "", "Main");
                        } catch {
                        }
                        ulong sessionId;
                        if (ulong.TryParse(args[1], out sessionId)) {
                            int downloadCenterRecordId;
                            if (int.TryParse(args[2], out downloadCenterRecordId)) {
                                // An elevated process installs directly. Otherwise it relaunches
                                // itself with the same three arguments, and the exit code becomes
                                // the new process's id rather than the install result.
                                if (IsProcessRunningAsAdmin()) {
                                    DsaUtility.Logging.TraceInformation("Install: running as admin", typeof(Program), "", "Main");
                                    Install install = new Install();
                                    exitCode = install.Start(sessionId, downloadCenterRecordId);
                                } else {
                                    DsaUtility.Logging.TraceInformation("Install: not running as admin", typeof(Program), "", "Main");
                                    exitCode = RestartAsAdmin(args[0] + " " + args[1] + " " + args[2]);
                                    DsaUtility.Logging.TraceInformation(string.Format("Install: Restarted as administrator. New process id is {0}", exitCode), typeof(Program), "", "Main");
                                }
                            } else {
                                DsaUtility.Logging.TraceError("Install: Failed to parse " + args[2], typeof(Program), "", "Main");
                            }
                        } else {
                            DsaUtility.Logging.TraceError("Install: Failed to parse " + args[1], typeof(Program), "", "Main");
                        }
                    } catch (Exception ex) {
                        DsaUtility.Logging.TraceError(string.Format("Install: Failed for {0}, {1} ({2}): {3}", args[1], args[2], Process.GetCurrentProcess().Id, ex), typeof(Program), "", "Main");
                    }
                    break;
                case "installstartup":
                    try {
                        // Service start failures are only logged, so the tray and the web page are
                        // still opened and the command returns 0.
                        if (Common.IsRequiredDotNetVersionInstalled()) {
                            string errorMessage;
                            if (!Common.StartService("DSAService", out errorMessage)) {
                                DsaUtility.Logging.TraceError(errorMessage, typeof(Program), "", "Main");
                            }
                            if (!Common.StartService("DSAUpdateService", out errorMessage)) {
                                DsaUtility.Logging.TraceError(errorMessage, typeof(Program), "", "Main");
                            }
                            Process.Start(Path.Combine(Common.ProgramFilesDir, "Intel\\Driver and Support Assistant", "DSATray.exe"));
                            Process.Start(GetDsaUrl());
                        } else {
                            // Without the required .NET version, only the tray is launched.
                            Process.Start(Path.Combine(Common.ProgramFilesDir, "Intel\\Driver and Support Assistant", "DSATray.exe"));
                        }
                        exitCode = 0;
                    } catch (Exception ex) {
                        DsaUtility.Logging.TraceError(string.Format("InstallStartup: Failed: {0}", ex), typeof(Program), "", "Main");
                    }
                    break;
                case "stoptray":
                    ChannelFactory<ITray> factory = null;
                    try {
                        // Connects to the tray's named-pipe endpoint with no transport security
                        // and asks the tray to stop; exit code 0 means the call returned.
                        using (factory = new ChannelFactory<ITray>(new ServiceEndpoint(ContractDescription.GetContract(typeof(ITray)), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress("net.pipe://localhost/dsatray/tray")))) {
                            factory.CreateChannel().Stop();
                            exitCode = 0;
                        }
                    } catch (Exception ex) {
                        DsaUtility.Logging.TraceError("Failed to stop tray", ex, typeof(Program), "", "Main");
                    } finally {
                        // Close is tried only on a factory that is not faulted. If the factory is
                        // still not closed afterwards, Abort releases it.
                        if (factory != null) {
                            if (factory.State != CommunicationState.Faulted) {
                                factory.Close();
                            }
                            if (factory.State != CommunicationState.Closed) {
                                factory.Abort();
                            }
                        }
                    }
                    break;
                case "restartflag":
                    try {
                        // Opens the production or beta address from resources depending on the
                        // build, skipping the culture-specific lookup that GetDsaUrl performs.
                        Process.Start(Common.IsProdBuild() ? Resources.Resources.DsaUrl : Resources.Resources.DsaBetaUrl);
                        exitCode = 0;
                    } catch (Exception ex) {
                        DsaUtility.Logging.TraceError(string.Format("Reboot: Failed: {0}", ex), typeof(Program), "", "Main");
                    }
                    break;
                default:
                    DsaUtility.Logging.TraceWarning("Invalid command " + args[0], typeof(Program), "", "Main");
                    break;
            }
            DsaUtility.Logging.TraceInformation(string.Format("Exiting with exit code {0}", exitCode), typeof(Program), "", "Main");
            return exitCode;
        }

        private static bool IsProcessRunningAsAdmin() {
            // True only when the current Windows identity is in the built-in Administrators role.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static int RestartAsAdmin(string cmdLine) {
            // Shell execution with the runas verb relaunches this assembly with the given
            // arguments and asks the user for elevation.
            ProcessStartInfo startInfo = new ProcessStartInfo {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Assembly.GetExecutingAssembly().CodeBase,
                Arguments = cmdLine,
                Verb = "runas"
            };
            Process process;
            try {
                process = Process.Start(startInfo);
            } catch (Win32Exception ex) {
                // Code 1223 is logged as the user declining the prompt. The exception is rethrown
                // in every case, so the install command's catch logs the failure.
                if (ex.NativeErrorCode == 1223) {
                    DsaUtility.Logging.TraceInformation("User refused elevation request.", typeof(Program), "", "RestartAsAdmin");
                }
                throw;
            }
            // With shell execution, Process.Start may return no Process object. In that case
            // running processes whose names start with DSA are logged before the method fails.
            if (process == null) {
                foreach (Process runningProcess in Process.GetProcesses()) {
                    if (runningProcess.ProcessName.ToUpperInvariant().StartsWith("DSA")) {
                        DsaUtility.Logging.TraceInformation(string.Format("{0} {1}", runningProcess.Id, runningProcess.ProcessName), typeof(Program), "", "RestartAsAdmin");
                    }
                }
                throw new Exception("Failed to restart process (" + startInfo.WorkingDirectory + ", " + startInfo.FileName + ", " + startInfo.Arguments + ")");
            }
            // The caller gets the new process id, not its exit code, and this process does not
            // wait for the child to finish.
            return process.Id;
        }

        /// <summary>
        /// Prefers the address the web controller resolves for the current culture and build kind.
        /// If that lookup fails, it falls back to the beta or production resource address.
        /// </summary>
        public static string GetDsaUrl() {
            string url;
            if (WebController.GetInstance().GetDsaUrl(CultureInfo.CurrentCulture, Common.IsProdBuild(), out url)) {
                return url;
            }
            if (!Common.IsProdBuild()) {
                return Resources.Resources.DsaBetaUrl;
            }
            return Resources.Resources.DsaUrl;
        }
    }
}
