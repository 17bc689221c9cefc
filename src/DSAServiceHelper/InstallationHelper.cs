/*
 * Helpers for installing a downloaded package: unpack a zip, pick the executable, Windows
 * Installer package or INF files inside it, and run the matching installer. Every Run call starts
 * a process without a window, blocks until that process exits, and returns its exit code together
 * with the finished Process object.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DSAUtility;

namespace DSAServiceHelper {
    /// <summary>
    /// Finds and runs what installs a downloaded file: an executable, a Windows Installer package or a driver INF.
    /// </summary>
    internal class InstallationHelper : LoggingBaseClass {
        /// <summary>
        /// Extracts a .zip into a new folder of its own beside it; returns the folder.
        /// </summary>
        internal string ExtractArchive(string filePath) {
            TraceMethodStart("filePath: " + filePath, "ExtractArchive");
            // For example, pkg.zip extracts to a folder named pkg beside it. An existing folder
            // with that name is deleted first, because ExtractToDirectory fails when a file
            // already exists.
            string extractPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
            if (Directory.Exists(extractPath)) {
                Directory.Delete(extractPath, true);
            }
            ZipFile.ExtractToDirectory(filePath, extractPath);
            TraceMethodEnd(extractPath, "ExtractArchive");
            return extractPath;
        }

        internal string FindExesInDirectory(string directory) {
            return FindInstaller(directory, "*.exe");
        }

        internal string FindMsisInDirectory(string directory) {
            return FindInstaller(directory, "*.msi");
        }

        /// <summary>
        /// The .inf files that name the device's hardware id, or a less specific form of it (down to vendor and device).
        /// </summary>
        internal string[] FindInfsInDirectory(string directory, string hardwareSignature) {
            if (string.IsNullOrWhiteSpace(hardwareSignature)) {
                return new string[0];
            }
            string[] parts = hardwareSignature.Split('&');
            // Builds every prefix of two or more parts. For example, "A\B&C&D&E" gives "A\B&C",
            // "A\B&C&D" and the full id, and a signature without '&' gives only itself.
            string[] ids = Enumerable.Range(2, Math.Max(parts.Length - 1, 1)).Select(count => string.Join("&", parts.Take(count))).ToArray();
            return Directory.GetFiles(directory, "*.inf", SearchOption.AllDirectories)
                .Where(inf => {
                    // Each INF is read whole and searched as plain text, ignoring case, so an id
                    // also matches inside a longer id or inside a comment.
                    string content = File.ReadAllText(inf);
                    return ids.Any(id => content.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0);
                })
                .ToArray();
        }

        internal int StartExecutable(string exePath, string workingDirectory, string commandParameters, out Process process) {
            return Run(exePath, commandParameters ?? "", workingDirectory, out process);
        }

        internal int StartMsi(string msiPath, string workingDirectory, out Process process) {
            // /qn installs with no user interface, and /norestart keeps Windows Installer from
            // restarting the machine.
            return Run("msiexec.exe", string.Format("/i \"{0}\" /qn /norestart", msiPath), workingDirectory, out process);
        }

        internal int InstallInf(string infPath, out Process process) {
            // pnputil adds the INF to the driver store and installs it on matching devices; it
            // runs in the INF's own folder.
            return Run("pnputil.exe", string.Format("/add-driver \"{0}\" /install", infPath), Path.GetDirectoryName(infPath), out process);
        }

        private static string FindInstaller(string directory, string pattern) {
            string[] files = Directory.GetFiles(directory, pattern, SearchOption.AllDirectories);
            // Prefers a file whose name starts with "setup", then the shallowest path, counted by
            // separators; returns null when nothing matches.
            return files.OrderBy(file => Path.GetFileName(file).StartsWith("setup", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(file => file.Count(c => c == Path.DirectorySeparatorChar))
                .FirstOrDefault();
        }

        private int Run(string fileName, string arguments, string workingDirectory, out Process process) {
            TraceMethodStart(string.Format("{0} {1} in {2}", fileName, arguments, workingDirectory), "Run");
            // The Process goes back to the caller through the out parameter and is not disposed
            // here.
            process = Process.Start(new ProcessStartInfo(fileName, arguments) {
                UseShellExecute = false,
                WorkingDirectory = workingDirectory,
                CreateNoWindow = true
            });
            // There is no timeout, so the call blocks for as long as the installer runs.
            process.WaitForExit();
            int exitCode = process.ExitCode;
            TraceMethodEnd(exitCode.ToString(), "Run");
            return exitCode;
        }
    }
}
