/*
 * Routes the process's diagnostic output through System.Diagnostics.Trace into one log file,
 * managed by a single shared instance. Initialize must run first. It clears every Trace listener,
 * picks a log directory (the requested one, or else a LogDirectoryName folder under the temp
 * path), moves the previous log to a .bak copy, deletes a fixed set of old log files and attaches
 * a DsaTraceListener on the chosen file. Each Trace* call formats one tab-separated line and
 * rotates the file once the listener reports more than MaxLogFileSize. If writing throws, the line
 * goes to a separate randomly named file instead. SaveLogFile writes arbitrary text beside the
 * log, and in Initialize, BackupLog, RemoveLegacyLogs and SaveLogFile a failing FileHelper check
 * skips the step instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using DSAUtility.Interfaces;

namespace DSAUtility
{
    /// <summary>
    /// Process-wide logger. The only constructor is private, and the static constructor creates the
    /// instance that GetInstance returns, so LogDirectory, the flags and the active listener are
    /// shared by every caller.
    /// </summary>
    public class LoggingController : LoggingBaseClass, ILogging
    {
        /// <summary>
        /// Log file name used when Initialize gets no fileName. Its rotated copy gets a .bak
        /// suffix, so Service.log becomes Service.log.bak.
        /// </summary>
        public readonly string DefaultTraceLogFilename = "Service.log";
        /// <summary>
        /// Relative folder that GetDefaultLoggingDirectory combines with the common application
        /// data path.
        /// </summary>
        private readonly string DefaultLogDirectory = @"Intel\DSA";
        /// <summary>
        /// Folder name under the temp path, used when the requested log directory cannot be used
        /// and by the temp branch of LoggingFailedLogging.
        /// </summary>
        public readonly string LogDirectoryName = "IntelDLM";

        /// <summary>
        /// First line of each new trace file and each fallback failure file. FormatMessage supplies
        /// the Class, Method, Data and Message columns.
        /// </summary>
        private const string LOG_HEADER = "Date/Time\tSeverity\tClass\tMethod\tData\tMessage";
        /// <summary>
        /// 20 * 1024 * 1024 = 20,971,520. TruncateLogIfNeeded rotates at a LogSize of 20,971,521
        /// but not at exactly 20,971,520.
        /// </summary>
        public readonly int MaxLogFileSize = 20 * 1024 * 1024;

        private static readonly LoggingController _instance;

        private string TraceLogFilename { get; set; }
        public string LogDirectory { get; private set; }
        public bool MirrorToConsole { get; private set; }
        public bool RecreateLogFile { get; private set; }

        /// <summary>
        /// Null before the first successful InitializeTraceListener and after ClearTraceListeners.
        /// TruncateLogIfNeeded reads its LogSize.
        /// </summary>
        private DsaTraceListener _traceListener;

        private readonly FileHelper _fileHelper;

        static LoggingController()
        {
            _instance = new LoggingController();
        }

        private LoggingController()
        {
            _fileHelper = new FileHelper();
        }

        public static LoggingController GetInstance()
        {
            return _instance;
        }

        #region Initialization

        /// <summary>
        /// Returns the common application data folder combined with DefaultLogDirectory. An
        /// existing folder is returned only if IsDirectorySafe reports SafeDirectory, and a missing
        /// one only if CreateSafeDirectory succeeds. Both failures throw instead of returning null
        /// or a fallback.
        /// </summary>
        public string GetDefaultLoggingDirectory()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var directory = Path.Combine(appDataPath, DefaultLogDirectory);
            if (Directory.Exists(directory))
            {
                if (_fileHelper.IsDirectorySafe(directory) == FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    return directory;
                }

                throw new Exception($"{directory} is not a safe directory");
            }

            if (_fileHelper.CreateSafeDirectory(directory))
            {
                return directory;
            }

            throw new Exception($"{directory} is not a safe directory");
        }

        /// <summary>
        /// Can be called again to switch directories, which ChangeLogDirectory does. It first tears
        /// down the old listener, so the Trace listener collection stays empty until
        /// InitializeTraceListener at the end attaches a new one. Exceptions inside the try are
        /// reported through LoggingFailedLogging and not rethrown.
        /// </summary>
        public void Initialize(string logDirectory, string fileName = null, bool mirrorToConsole = false, bool recreateLogFile = true)
        {
            try
            {
                // Store off the provided parameters
                TraceLogFilename = fileName ?? DefaultTraceLogFilename;
                MirrorToConsole = mirrorToConsole;
                RecreateLogFile = recreateLogFile;

                // Ensure that the log directory exists
                ClearTraceListeners();
                // The requested directory is used only if it already exists and passes
                // IsDirectorySafe. A missing directory is never created here; it leads to the temp
                // fallback instead.
                var useSystemTemp = true;
                if (Directory.Exists(logDirectory) && _fileHelper.IsDirectorySafe(logDirectory) == FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    useSystemTemp = false;
                }

                if (useSystemTemp)
                {
                    // if we cannot use the log directory provided, then we will attempt to find the users directory
                    logDirectory = Path.Combine(Path.GetTempPath(), LogDirectoryName);
                    // An existing temp folder that fails the check, or one that cannot be created,
                    // makes Initialize return early. LogDirectory then keeps its previous value
                    // and no listener is attached.
                    if (Directory.Exists(logDirectory))
                    {
                        if (_fileHelper.IsDirectorySafe(logDirectory) != FileHelper.PathSafetyEnum.SafeDirectory)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Create the directory
                        bool success = _fileHelper.CreateSafeDirectory(logDirectory);
                        if (!success)
                        {
                            return;
                        }
                    }
                }

                // if we passed the tests up to this point then the log directory is safe
                LogDirectory = logDirectory;

                // LogDirectory was assigned just above, so BackupLog and RemoveLegacyLogs act on
                // the chosen directory. With recreateLogFile false, the previous log is not moved
                // aside before the listener opens the same path.
                if (recreateLogFile)
                {
                    // Backup the previous logs
                    BackupLog();
                }

                // Remove the old logs
                RemoveLegacyLogs();

                // Setup trace listener
                InitializeTraceListener(mirrorToConsole);
            }
            catch (Exception ex)
            {
                // Called without logFailureMessage, so the fallback file holds only the header and
                // this one Error line.
                LoggingFailedLogging(FormatMessage($"Initialized failed: {ex}", GetType(), "", ""), "Error");
            }
        }
        #endregion

        #region Tracing

        /// <summary>
        /// All single-message Trace* overloads follow this shape. The line is formatted before the
        /// try so the failure path still has it, and the size check runs before the write so an
        /// oversized file is rotated first. Any exception from rotating or writing sends the line
        /// and the exception text to LoggingFailedLogging. CallerMemberName fills callingMemberName
        /// with the calling member's name.
        /// </summary>
        public void TraceInformation(string message, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage(message, type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();

                Trace.TraceInformation(logMessage);
            }
            catch (Exception ex)
            {
                LoggingFailedLogging(logMessage, "Information", ex.ToString());
            }
        }

        public void TraceWarning(string message, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage(message, type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();

                Trace.TraceWarning(logMessage);
            }
            catch (Exception ex)
            {
                LoggingFailedLogging(logMessage, "Warning", ex.ToString());
            }
        }

        /// <summary>
        /// The message is the exception's full ToString text, which includes type, message and
        /// stack trace.
        /// </summary>
        public void TraceWarning(Exception ex, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage($"{ex}", type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();

                Trace.TraceWarning(logMessage);
            }
            catch (Exception e)
            {
                LoggingFailedLogging(logMessage, "Warning", e.ToString());
            }
        }

        /// <summary>
        /// Message and exception are joined with a colon, for example "Save failed:
        /// System.IO.IOException: ...".
        /// </summary>
        public void TraceWarning(string message, Exception ex, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage($"{message}: {ex}", type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();

                Trace.TraceWarning(logMessage);
            }
            catch (Exception e)
            {
                LoggingFailedLogging(logMessage, "Warning", e.ToString());
            }
        }

        /// <summary>
        /// Each entry is substituted for {0} in format and written as its own warning: format
        /// "Missing {0}" with ["a", "b"] gives "Missing a" and "Missing b". These lines go straight
        /// to Trace, without the size check or the fallback file used by the single-message
        /// overloads.
        /// </summary>
        public void TraceWarnings(string format, List<string> messages, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            messages.ForEach(message =>
            {
                Trace.TraceWarning(FormatMessage(string.Format(format, message), type, data, callingMemberName));
            });
        }

        public void TraceError(string message, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage(message, type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();

                Trace.TraceError(logMessage);
            }
            catch (Exception ex)
            {
                LoggingFailedLogging(logMessage, "Error", ex.ToString());
            }
        }

        public void TraceError(Exception ex, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage($"{ex}", type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();

                Trace.TraceError(logMessage);
            }
            catch (Exception e)
            {
                LoggingFailedLogging(logMessage, "Error", e.ToString());
            }
        }

        public void TraceError(string message, Exception ex, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage($"{message}: {ex}", type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();

                Trace.TraceError(logMessage);
            }
            catch (Exception e)
            {
                LoggingFailedLogging(logMessage, "Error", e.ToString());
            }

        }

        /// <summary>
        /// Error counterpart of TraceWarnings: one error line per entry, written directly to Trace
        /// in the same way.
        /// </summary>
        public void TraceErrors(string format, List<string> messages, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            messages.ForEach(message =>
            {
                Trace.TraceError(FormatMessage(string.Format(format, message), type, data, callingMemberName));
            });
        }

        /// <summary>
        /// Writes contents to fileName inside LogDirectory and keeps at most one previous version
        /// as fileName.bak. It does nothing before a log directory is set. It returns without
        /// writing if the directory or the target path fails its FileHelper check.
        /// </summary>
        public void SaveLogFile(string contents, string fileName)
        {
            // Only the file name is traced; the contents appear as a placeholder.
            TraceMethodStart($"contents: <contents>, fileName: {fileName}");

            if (string.IsNullOrWhiteSpace(LogDirectory))
            {
                TraceMethodEnd("No log directory");
                return;
            }

            if (_fileHelper.IsDirectorySafe(LogDirectory) != FileHelper.PathSafetyEnum.SafeDirectory)
            {
                TraceError($"{LogDirectory} is not a safe directory", GetType());
                return;
            }

            // Check whether the backup file is safe
            var backupLog = $"{fileName}.bak";
            string backupFile = Path.Combine(LogDirectory, backupLog);
            // This one result gates both deleting the old backup and moving the current file onto
            // it. If it is not SafeFile, the current file is simply overwritten by WriteAllText
            // below.
            var doesBackupFileExist = _fileHelper.IsFileSafe(backupFile) == FileHelper.PathSafetyEnum.SafeFile;

            // Make sure the target file is safe
            string filePath = Path.Combine(LogDirectory, fileName);
            if (_fileHelper.IsFileSafe(filePath) != FileHelper.PathSafetyEnum.SafeFile)
            {
                return;
            }

            // Try to delete the backup file
            try
            {
                if (doesBackupFileExist && File.Exists(backupFile))
                {
                    // Delete the backup file if it already exists
                    File.Delete(backupFile);
                    TraceInformation($"Deleted {backupFile}", GetType());
                }
            }
            catch (Exception ex)
            {
                TraceError($"Failed to delete {backupFile}", ex, GetType());
            }

            // Move the current file to a backup location
            try
            {
                // File.Move fails if the destination exists, which is why the old backup is
                // deleted first. A move failure is traced, and the write below still runs and
                // overwrites the current file.
                if (File.Exists(filePath) && doesBackupFileExist)
                {
                    File.Move(filePath, backupFile);
                    TraceInformation($"Moved {filePath} to {backupFile}", GetType());
                }
            }
            catch (Exception ex)
            {
                TraceError($"Failed to backup {filePath}", ex, GetType());
            }

            // Write the new file
            try
            {
                // File.WriteAllText creates or overwrites the file. A failure is traced, not
                // rethrown.
                File.WriteAllText(filePath, contents);
            }
            catch (Exception ex)
            {
                TraceError("Failed to write contents to file", ex, GetType());
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Serializes the document into a StringWriter and passes the text to the string overload.
        /// A serialization error is traced together with the target file name.
        /// </summary>
        public void SaveLogFile(XmlDocument document, string fileName)
        {
            try
            {
                using (var stringWriter = new StringWriter())
                {
                    using (var xmlTextWriter = new XmlTextWriter(stringWriter))
                    {
                        document.WriteTo(xmlTextWriter);

                        SaveLogFile(stringWriter.ToString(), fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceError($"Failed to write xml to {fileName}", ex, GetType());
            }
        }

        /// <summary>
        /// Reinitializes with the stored file name and flags only when the path differs from
        /// LogDirectory. The comparison is ordinal, so a path with different casing or a trailing
        /// slash counts as different. If Initialize fell back to the temp folder, LogDirectory
        /// holds that folder, so asking again for the original path reinitializes again.
        /// </summary>
        public void ChangeLogDirectory(string logDirectory)
        {
            if (logDirectory != LogDirectory)
            {
                Initialize(logDirectory, TraceLogFilename, MirrorToConsole, RecreateLogFile);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Builds the Class, Method, Data and Message columns. For example, type MyApp.Worker,
        /// member Run, data "id=3" and message "done" give
        /// MyApp.Worker&lt;TAB&gt;Run&lt;TAB&gt;(id=3)&lt;TAB&gt;done. A null type leaves the class
        /// column empty, and the data column is always wrapped in parentheses, so empty data shows
        /// as ().
        /// </summary>
        private string FormatMessage(string message, Type type, string data, string callingMemberName)
        {
            return $"{type?.FullName}\t{callingMemberName}\t({SanitizeValue(data)})\t{SanitizeValue(message)}";
        }
        /// <summary>
        /// Replaces tab, line feed and carriage return with '|' so a value cannot add columns or
        /// lines. For example, a&lt;TAB&gt;b&lt;CR&gt;&lt;LF&gt;c becomes a|b||c, and null stays
        /// null.
        /// </summary>
        private string SanitizeValue(string value)
        {
            return value?.Replace('\t', '|').Replace('\n', '|').Replace('\r', '|');
        }

        /// <summary>
        /// Needs LogDirectory and TraceLogFilename to be set; if the combined path fails
        /// IsFileSafe, nothing is attached. Otherwise it replaces every Trace listener with the new
        /// file listener, plus a console listener when mirroring. It sets AutoFlush so each write
        /// is flushed immediately, then writes LOG_HEADER as the first entry.
        /// </summary>
        private void InitializeTraceListener(bool mirrorToConsole)
        {
            // Initialize the new file and trace listener
            string filePath = Path.Combine(LogDirectory, TraceLogFilename);
            if (_fileHelper.IsFileSafe(filePath) != FileHelper.PathSafetyEnum.SafeFile)
            {
                return;
            }

            _traceListener = new DsaTraceListener(filePath);
            Trace.Listeners.Clear();
            Trace.Listeners.Add(_traceListener);

            if (mirrorToConsole)
            {
                Trace.Listeners.Add(new ConsoleTraceListener());
            }
            Trace.AutoFlush = true;

            Trace.WriteLine(LOG_HEADER);
        }
        /// <summary>
        /// Flushes pending output before removing the listeners, then disposes and forgets the file
        /// listener. Initialize calls this before BackupLog moves the log file.
        /// </summary>
        private void ClearTraceListeners()
        {
            // Flush and close all existing file listeners
            Trace.Flush();
            Trace.Listeners.Clear();
            _traceListener?.Dispose();
            _traceListener = null;
        }

        /// <summary>
        /// With no listener, the null-conditional comparison is false and nothing happens.
        /// Otherwise the listener is removed and disposed before BackupLog moves the file, then a
        /// fresh listener with a new header is attached. Only one .bak generation exists, so each
        /// rotation replaces the previous backup.
        /// </summary>
        private void TruncateLogIfNeeded()
        {
            if (_traceListener?.LogSize > MaxLogFileSize)
            {
                // Move the existing log to a backup
                Trace.Listeners.Remove(_traceListener);
                try
                {
                    _traceListener.Dispose();
                }
                catch
                {
                    // ignored
                }

                BackupLog();

                // Reinitialize the file and trace listener
                InitializeTraceListener(MirrorToConsole);
            }
        }

        /// <summary>
        /// Renames the current log to TraceLogFilename plus .bak, replacing an older backup, so
        /// Service.log becomes Service.log.bak. Every failure is swallowed, so a blocked rotation
        /// leaves the current file in place.
        /// </summary>
        private void BackupLog()
        {
            string pathToLog = Path.Combine(LogDirectory, TraceLogFilename);
            string pathToBackup = Path.Combine(LogDirectory, TraceLogFilename + ".bak");

            // Checked before deletion: an existing backup not reported as SafeFile is not deleted.
            var isBackupFileSafe = _fileHelper.IsFileSafe(pathToBackup) == FileHelper.PathSafetyEnum.SafeFile;
            try
            {
                if (isBackupFileSafe && File.Exists(pathToBackup))
                {
                    // Delete the backup file if it already exists
                    File.Delete(pathToBackup);
                }
            }
            catch
            {
                // we tried
            }

            // Move the existing file to a backup file
            try
            {
                // The directory and both file paths are checked again before renaming. Any failing
                // check ends the method without moving anything.
                if (_fileHelper.IsDirectorySafe(LogDirectory) != FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    throw new Exception($"{LogDirectory} is not a safe directory");
                }

                if (File.Exists(pathToLog))
                {
                    if (_fileHelper.IsFileSafe(pathToLog) != FileHelper.PathSafetyEnum.SafeFile)
                    {
                        // if the file is not safe, then skip the backup because we do not want to
                        // delete a potentially dangerous file
                        return;
                    }
                    if (_fileHelper.IsFileSafe(pathToBackup) != FileHelper.PathSafetyEnum.SafeFile)
                    {
                        // if the file is not safe, then skip the backup because we do not want to
                        // delete a potentially dangerous file
                        return;
                    }

                    // File.Move throws if the .bak still exists, for instance when the delete
                    // above failed. That exception is swallowed and the log stays where it is.
                    File.Move(pathToLog, pathToBackup);
                }
            }
            catch
            {
                // we tried
            }
        }

        /// <summary>
        /// Deletes three fixed file names from LogDirectory, skipping each one unless both the
        /// directory check and the file check pass. A deletion failure is traced and the loop
        /// continues. File.Delete does not throw for a missing file. Initialize calls this before
        /// the new listener is attached.
        /// </summary>
        private void RemoveLegacyLogs()
        {
            // Remove the unused logs
            var oldLogs = new List<string>();
            oldLogs.Add("debugFile.log");
            oldLogs.Add("dsaTray.log");
            oldLogs.Add("dsaServiceHelper.log");
            foreach (var oldLog in oldLogs)
            {

                string pathToLog = Path.Combine(LogDirectory, oldLog);
                if (_fileHelper.IsDirectorySafe(LogDirectory) != FileHelper.PathSafetyEnum.SafeDirectory
                    || _fileHelper.IsFileSafe(pathToLog) != FileHelper.PathSafetyEnum.SafeFile)
                {
                    continue;
                }

                try
                {
                    File.Delete(pathToLog);
                }
                catch (Exception ex)
                {
                    TraceError(ex, GetType());
                }
            }
        }

        /// <summary>
        /// Writes the header, optional failure details and the lost line into a new file named by
        /// Path.GetRandomFileName plus .log. If LogDirectory passes IsDirectorySafe and
        /// CreateSafeDirectory succeeds, the file goes to GetDefaultLoggingDirectory(), not to
        /// LogDirectory. Otherwise it goes to the temp fallback folder with a fixed prefix on the
        /// name. Nothing here catches exceptions, so a failure propagates to the caller.
        /// </summary>
        private void LoggingFailedLogging(string message, string severity, string logFailureMessage = null)
        {
            var filenameWithLogExtension = Path.GetRandomFileName() + ".log";
            if (_fileHelper.IsDirectorySafe(LogDirectory) == FileHelper.PathSafetyEnum.SafeDirectory)
            {
                if (_fileHelper.CreateSafeDirectory(LogDirectory))
                {
                    WriteFailedLog(GetDefaultLoggingDirectory(), message, severity, logFailureMessage, filenameWithLogExtension);
                }
            }
            else
            {
                // The temp folder is used only if it already passes IsDirectorySafe and
                // CreateSafeDirectory also returns true.
                var userPath = Path.Combine(Path.GetTempPath(), LogDirectoryName);
                if (_fileHelper.IsDirectorySafe(userPath) == FileHelper.PathSafetyEnum.SafeDirectory && _fileHelper.CreateSafeDirectory(userPath))
                {
                    WriteFailedLog(userPath, message, severity, logFailureMessage, "idsa-" + filenameWithLogExtension);
                }
            }
        }

        /// <summary>
        /// Builds a tab-separated file with LOG_HEADER on top. With a logFailureMessage it adds an
        /// explanation line and the failure text before the lost message, so the file has three or
        /// four lines. The message arrives already formatted, so its line reads timestamp,
        /// severity, then the FormatMessage columns.
        /// </summary>
        private void WriteFailedLog(string loggingDirectory, string message, string severity, string logFailureMessage, string filenameWithLogExtension)
        {
            var logText = new StringBuilder();
            // include the log header which includes details like which method and class generated this
            logText.AppendLine(LOG_HEADER);

            if (logFailureMessage != null)
            {
                logText.AppendLine(
                    $"{DateTime.Now}\tError\t{FormatMessage("Failed logging (next line: log failure reason, 2nd line: message that failed to get written)", GetType(), "", "")}");
                logText.AppendLine($"{DateTime.Now}\tError\t{FormatMessage(logFailureMessage, GetType(), "", "")}");
            }

            logText.AppendLine($"{DateTime.Now}\t{severity}\t{message}");

            var filePath = Path.Combine(loggingDirectory, filenameWithLogExtension);
            // An existing file is never overwritten. Because the name is random, this matters only
            // on a name collision, and then the entry is dropped.
            if (!File.Exists(filePath))
            {
                File.WriteAllText(filePath, logText.ToString());
            }
        }
        #endregion
    }
}
