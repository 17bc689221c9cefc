/*
 * Keeps one shared logger that writes tab-separated lines through System.Diagnostics.Trace into a
 * log file in a directory that has passed a FileHelper safety check. Initialize picks the
 * directory: the requested one if it exists and passes the check, otherwise a subdirectory of the
 * temp path. It then moves the previous log to a single ".bak" copy, deletes legacy log files and
 * installs the file listener. Each single-message Trace* method formats its text, rotates the file
 * once it passes the size limit, and writes through Trace; if the write throws, the message goes
 * to a randomly named fallback file instead. SaveLogFile keeps standalone snapshot files with the
 * same one-backup rotation. Initialize must run first, because LogDirectory and TraceLogFilename
 * are only set there.
 */
using DSASharedCore.Helpers;
using DSASharedCore.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace DSASharedCore.Controllers
{
    /// <summary>
    /// Handles logging for DSA components (DSATray and DSAService).  Writes the logs to a known location as Service.log,
    /// keeping the previous log as Service.log.bak.
    /// It also saves certain files themselves (such as SUMData.txt) as the most recent instance (old copy followed by .bak
    /// as with the log files)
    /// </summary>
    public class LoggingController : LoggingBaseClass, ILogging
    {
        /// <summary>
        /// Subdirectory under the machine-wide application data folder, used only by
        /// GetDefaultLoggingDirectory.
        /// </summary>
        private const string DEFAULT_LOG_SUBDIRECTORY = @"Contoso\DSA";
        /// <summary>
        /// FormatMessage produces the Class, Method, Data and Message columns; WriteFailedLog adds
        /// the Date/Time and Severity columns itself.
        /// </summary>
        private const string LOG_HEADER = "Date/Time\tSeverity\tClass\tMethod\tData\tMessage";
        private const string DEFAULT_TRACE_LOG_FILENAME = "Service.log";
        /// <summary>
        /// Subdirectory of the temp path, used when the requested directory is missing or fails the
        /// safety check.
        /// </summary>
        private const string TEMP_LOG_SUBDIRECTORY = "DSA";
        /// <summary>
        /// Set only in Initialize; BackupLog and InitializeTraceListener both combine it with
        /// LogDirectory, so the ".bak" name follows it.
        /// </summary>
        private string TraceLogFilename { get; set; }
        /// <summary>
        /// Compared against the listener's LogSize before each guarded write; 1024 * 1024 * 20 =
        /// 20,971,520 bytes.
        /// </summary>
        private const int MAX_LOG_FILESIZE = 1024 * 1024 * 20; // 20 MB
        private readonly FileHelper _fileHelper;

        /// <summary>
        /// Gets the log directory
        /// </summary>
        public string LogDirectory { get; private set; }

        /// <summary>
        /// True if writing to the console as well as the log file
        /// </summary>
        public bool MirrorToConsole { get; private set; }
        /// <summary>
        /// True if backing up the existing log file at startup instead of appending
        /// </summary>
        public bool RecreateLogFile { get; private set; }

        /// <summary>
        /// Built once by the static constructor; with a private constructor, GetInstance is the
        /// only way in, so all callers share one directory, listener and set of settings.
        /// </summary>
        private static readonly LoggingController _instance;

        static LoggingController()
        {
            _instance = new LoggingController();
        }

        public static LoggingController GetInstance()
        {
            return _instance;
        }

        private LoggingController()
        {
            _fileHelper = new FileHelper();
        }

        /// <summary>
        /// Returns the common application data folder plus the subdirectory, creating it if absent;
        /// it throws rather than falling back when an existing folder fails the check or creation
        /// fails.
        /// </summary>
        public string GetDefaultLoggingDirectory()
        {
            var localLogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DEFAULT_LOG_SUBDIRECTORY);

            if (Directory.Exists(localLogDirectory))
            {
                if (_fileHelper.IsDirectorySafe(localLogDirectory) == FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    return localLogDirectory;
                }
                else
                {
                    throw new Exception($"{localLogDirectory} is not a safe directory");
                }
            }

            if (_fileHelper.CreateSafeDirectory(localLogDirectory))
            {
                return localLogDirectory;
            }
            else
            {
                throw new Exception($"{localLogDirectory} is not a safe directory");
            }
        }

        /// <summary>
        /// The settings are stored first, so ChangeLogDirectory can reuse them even when a later
        /// step returns early. For example, Initialize(@"D:\Logs") with no such folder makes the
        /// code log under the "DSA" subdirectory of the temp path.
        /// </summary>
        public void Initialize(string logDirectory, string fileName = null, bool mirrorToConsole = false, bool recreateLogFile = true)
        {
            // wrap inside a try banner just in case any of the Log functions get called (since those 
            // could in theory, get called from within here).
            try
            {
                TraceLogFilename = fileName ?? DEFAULT_TRACE_LOG_FILENAME;
                MirrorToConsole = mirrorToConsole;
                RecreateLogFile = recreateLogFile;

                // Flushes and disposes the old listener before the directory changes, so its file
                // is released before BackupLog tries to move it; if a later step returns, Trace is
                // left with no listeners.
                ClearTraceListeners();

                bool useTempDirectory = true;

                // Because of short-circuiting, the safety check runs only on a path that exists; a
                // null or missing path selects the temp directory.
                if (Directory.Exists(logDirectory) && _fileHelper.IsDirectorySafe(logDirectory) == FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    useTempDirectory = false;
                }

                // The TEMP_LOG_SUBDIRECTORY inside the TEMP directory is used when we can't trust the save directory we're given (path has a reparse point or other unsafe attribute)
                if (useTempDirectory)
                {
                    logDirectory = Path.Combine(Path.GetTempPath(), TEMP_LOG_SUBDIRECTORY);

                    if (Directory.Exists(logDirectory))
                    {
                        // Returning here leaves LogDirectory at its previous value and attaches no
                        // listener.
                        if (_fileHelper.IsDirectorySafe(logDirectory) != FileHelper.PathSafetyEnum.SafeDirectory)
                        {
                            // If all else fails, just don't open a save directory.
                            // This shouldn't happen because the LOCALAPPDATA temp directory exists already, is a known location, and we're not supposed to run as administrator
                            return;
                        }
                    }
                    else if (!_fileHelper.CreateSafeDirectory(logDirectory))
                    {
                        // If all else fails, just don't open a save directory.
                        return;
                    }
                }

                // Assigned only once a usable directory is found; BackupLog, RemoveLegacyLogs and
                // InitializeTraceListener all read it.
                LogDirectory = logDirectory;

                // When recreateLogFile is false, the existing log file is not moved aside before
                // the listener opens it.
                if (recreateLogFile)
                {
                    BackupLog();
                }
                RemoveLegacyLogs();

                InitializeTraceListener(mirrorToConsole);
            }
            catch (Exception ex)
            {
                // Initialization failures go straight to a fallback file, with empty Method and
                // Data columns.
                LoggingFailedLogging(FormatMessage($"Initialized failed: {ex}", GetType(), "", ""), "Error");
            }
        }

        /// <summary>
        /// This pattern is shared by the single-message Trace* methods. The message is formatted
        /// outside the try, so the fallback still has the text; CallerMemberName fills the Method
        /// column.
        /// </summary>
        public void TraceInformation(string message, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage(message, type, data, callingMemberName);

            try
            {
                // Rotation runs before the write, so a line that triggers it lands in the fresh
                // file.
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
        /// The exception's ToString includes its stack trace; SanitizeValue turns its line breaks
        /// into '|' so the entry stays on one line.
        /// </summary>
        public void TraceWarning(Exception ex, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage($"{ex}", type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();
                Trace.TraceWarning(logMessage);
            }
            catch (Exception err)
            {
                LoggingFailedLogging(logMessage, "Warning", err.ToString());
            }
        }
        /// <summary>
        /// For example, "Read failed" with an IOException gives "Read failed:
        /// System.IO.IOException: ..." as the Message column.
        /// </summary>
        public void TraceWarning(string message, Exception ex, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            string logMessage = FormatMessage($"{message}: {ex}", type, data, callingMemberName);

            try
            {
                TruncateLogIfNeeded();
                Trace.TraceWarning(logMessage);
            }
            catch (Exception err)
            {
                LoggingFailedLogging(logMessage, "Warning", err.ToString());
            }
        }

        /// <summary>
        /// Each item is substituted into {0} of the format; "Missing {0}" with ["a","b"] writes two
        /// warnings, "Missing a" and "Missing b". This loop writes directly through Trace, without
        /// the rotation check or the fallback.
        /// </summary>
        public void TraceWarnings(string format, List<string> messages, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            foreach (var message in messages)
            {
                Trace.TraceWarning(FormatMessage(string.Format(format, message), type, data, callingMemberName));
            }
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
            catch (Exception err)
            {
                LoggingFailedLogging(logMessage, "Error", err.ToString());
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
            catch (Exception err)
            {
                LoggingFailedLogging(logMessage, "Error", err.ToString());
            }
        }

        /// <summary>
        /// Same per-item expansion as TraceWarnings, written at error level.
        /// </summary>
        public void TraceErrors(string format, List<string> messages, Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            foreach (var message in messages)
            {
                Trace.TraceError(FormatMessage(string.Format(format, message), type, data, callingMemberName));
            }
        }

        /// <summary>
        /// Silently backs up the given file to FILENAME.bak and saves contents as the main file
        /// </summary>
        public void SaveLogFile(string contents, string fileName)
        {
            // The contents are replaced by a placeholder, so the saved payload does not enter the
            // trace log.
            this.TraceMethodStart($"contents: <contents>, fileName: {fileName}");

            // An empty LogDirectory means Initialize never settled on a directory.
            if (string.IsNullOrWhiteSpace(LogDirectory))
            {
                this.TraceMethodEnd("No log directory");
                return;
            }

            if (_fileHelper.IsDirectorySafe(LogDirectory) != FileHelper.PathSafetyEnum.SafeDirectory)
            {
                TraceError($"{LogDirectory} is not a safe directory", GetType());
                return;
            }

            var backupFile = Path.Combine(LogDirectory, $"{fileName}.bak");
            var logFile = Path.Combine(LogDirectory, fileName);

            // The backup is attempted only when the ".bak" path passes the check; otherwise the
            // main file is overwritten in place.
            var canBackup = _fileHelper.IsFileSafe(backupFile) == FileHelper.PathSafetyEnum.SafeFile;

            // An unsafe target path abandons the save without writing anything.
            if (_fileHelper.IsFileSafe(logFile) != FileHelper.PathSafetyEnum.SafeFile)
            {
                return;
            }

            // Delete old backup if it exists
            try
            {
                // The old backup is deleted first, because File.Move throws when the destination
                // already exists.
                if (canBackup && File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                    TraceInformation($"Deleted {backupFile}", GetType());
                }
            }
            catch (Exception ex)
            {
                TraceError($"Failed to delete {backupFile}", ex, GetType());
            }

            // Move existing file to backup
            try
            {
                // A failed move is logged, and the write below is still attempted.
                if (File.Exists(logFile) & canBackup)
                {
                    File.Move(logFile, backupFile);
                    TraceInformation($"Moved {logFile} to {backupFile}", GetType());
                }
            }
            catch (Exception ex)
            {
                TraceError($"Failed to backup {logFile}", ex, GetType());
            }

            // Save data to file
            try
            {
                // WriteAllText creates the file or overwrites it.
                File.WriteAllText(logFile, contents);
            }
            catch (Exception ex)
            {
                TraceError($"Failed to write contents to file", ex, GetType());
            }

            this.TraceMethodEnd();
        }

        /// <summary>
        /// Serializes the whole document to a string and reuses the string overload; any exception
        /// from serializing or saving becomes one error entry.
        /// </summary>
        public void SaveLogFile(XmlDocument document, string fileName)
        {
            try
            {
                using (StringWriter sw = new StringWriter())
                using (XmlTextWriter tx = new XmlTextWriter(sw))
                {
                    document.WriteTo(tx);
                    SaveLogFile(sw.ToString(), fileName);
                }
            }
            catch (Exception ex)
            {
                TraceError($"Failed to write xml to {fileName}", ex, GetType());
            }
        }

        /// <summary>
        /// Calls Initialize, which will move the current logfile to the old logfile and write a new logfile to the chosen directory.
        /// </summary>
        /// <param name="logDirectory">New log directory</param>
        public void ChangeLogDirectory(string logDirectory)
        {
            // The comparison is an ordinal string comparison, so "C:\Logs" and "c:\logs" count as
            // different and reinitialize. BackupLog then runs in the new directory; the log left
            // in the old directory is not touched.
            if (logDirectory != LogDirectory)
            {
                Initialize(logDirectory, TraceLogFilename, MirrorToConsole, RecreateLogFile);
            }
        }

        /// <summary>
        /// Formats log messages
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="type">The type of the class that logs the message</param>
        /// <param name="data">Additional data for the message</param>
        /// <param name="callingMemberName"> The method where the log call was made</param>
        private string FormatMessage(string message, Type type, string data, string callingMemberName)
        {
            // Example: message "Open\tfile", data "x", member "Initialize", type LoggingController
            // gives "DSASharedCore.Controllers.LoggingController\tInitialize\t(x)\tOpen|file". A
            // null type leaves the Class column empty, and null data gives "()".
            return $"{type?.FullName}\t{callingMemberName}\t({SanitizeValue(data)})\t{SanitizeValue(message)}";
        }

        /// <summary>
        /// Removes bad tab and newline characters from the value
        /// </summary>
        private string SanitizeValue(string value)
        {
            // Each character is replaced separately, so a CRLF becomes "||"; a null value stays
            // null.
            return value?.Replace("\t", "|").Replace("\n", "|").Replace("\r", "|");
        }

        /// <summary>
        /// Called by Initialize and after rotation. All Trace listeners are cleared, so the file
        /// listener, plus an optional console listener, receive everything. AutoFlush pushes each
        /// write out at once, and every new file starts with the header.
        /// </summary>
        private void InitializeTraceListener(bool mirrorToConsole)
        {
            var logFile = Path.Combine(LogDirectory, TraceLogFilename);

            // With an unsafe log path, no file listener is installed.
            if (_fileHelper.IsFileSafe(logFile) != FileHelper.PathSafetyEnum.SafeFile)
            {
                return;
            }

            _traceListener = new DsaTraceListener(logFile);

            Trace.Listeners.Clear();
            Trace.Listeners.Add(_traceListener);
            if (mirrorToConsole)
            {
                Trace.Listeners.Add(new ConsoleTraceListener());
            }
            Trace.AutoFlush = true;

            Trace.WriteLine(LOG_HEADER);
        }

        private void ClearTraceListeners()
        {
            Trace.Flush();
            Trace.Listeners.Clear();
            _traceListener?.Dispose();
            _traceListener = null;
        }

        /// <summary>
        /// The single file listener this class owns; it is null before initialization or when the
        /// path is unsafe, and it is disposed on reinitialization or rotation.
        /// </summary>
        private DsaTraceListener _traceListener;

        /// <summary>
        /// Checks the length of the current logfile.  If it's over the max, backs up the current file to the old logfile and starts a new current logfile.
        /// </summary>
        private void TruncateLogIfNeeded()
        {
            // With no listener, the lifted comparison of null against the limit is false, so
            // nothing rotates.
            if (_traceListener?.LogSize > MAX_LOG_FILESIZE)
            {
                // The listener is removed and disposed before BackupLog so the file is released
                // before it is moved; dispose errors are ignored so rotation still proceeds.
                Trace.Listeners.Remove(_traceListener);
                try
                {
                    _traceListener.Dispose();
                }
                catch { }
                BackupLog();

                // InitializeTraceListener clears every listener first, so the console listener is
                // added back once rather than duplicated.
                InitializeTraceListener(MirrorToConsole);
            }
        }

        /// <summary>
        /// Keeps one previous generation: it deletes the ".bak" file, then moves the current log
        /// there. Every failure is swallowed, so a failed backup never stops initialization or a
        /// write.
        /// </summary>
        private void BackupLog()
        {
            var logFile = Path.Combine(LogDirectory, TraceLogFilename);
            var oldLogFile = Path.Combine(LogDirectory, TraceLogFilename + ".bak");

            var canBackup = _fileHelper.IsFileSafe(oldLogFile) == FileHelper.PathSafetyEnum.SafeFile;
            try
            {
                // Needed because File.Move throws when the target exists.
                if (canBackup && File.Exists(oldLogFile))
                {
                    File.Delete(oldLogFile);
                }
            }
            catch { }
            try
            {
                if (_fileHelper.IsDirectorySafe(LogDirectory) != FileHelper.PathSafetyEnum.SafeDirectory)
                {
                    throw new Exception($"{LogDirectory} is not a safe directory");
                }

                if (File.Exists(logFile))
                {
                    // Both paths are checked again just before the move; if either fails, the
                    // current file stays in place.
                    if (_fileHelper.IsFileSafe(logFile) != FileHelper.PathSafetyEnum.SafeFile ||
                        _fileHelper.IsFileSafe(oldLogFile) != FileHelper.PathSafetyEnum.SafeFile)
                    {
                        return;
                    }

                    File.Move(logFile, oldLogFile);
                }
            }
            catch { }
        }

        /// <summary>
        /// Deletes DSATray.log, debugFile.log, and dsaServiceHelper.log in the logging location, if they exist
        /// </summary>
        private void RemoveLegacyLogs()
        {
            // Names relative to LogDirectory, each checked and deleted on its own.
            List<string> legacyFiles = new List<string>();

            legacyFiles.Add(@"debugFile.log");
            legacyFiles.Add(@"dsaTray.log");
            legacyFiles.Add(@"dsaServiceHelper.log");

            foreach (var legacyFile in legacyFiles)
            {
                string oldLogName = Path.Combine(LogDirectory, legacyFile);

                if (_fileHelper.IsDirectorySafe(LogDirectory) == FileHelper.PathSafetyEnum.SafeDirectory &&
                    _fileHelper.IsFileSafe(oldLogName) == FileHelper.PathSafetyEnum.SafeFile)
                {
                    try
                    {
                        File.Delete(oldLogName);
                    }
                    catch (Exception ex)
                    {
                        // A failed deletion is logged, and the loop goes on with the next file.
                        TraceError(ex, GetType());
                    }
                }
            }
        }

        /// <summary>
        /// Fallback for when a normal write throws. GetRandomFileName gives a short random name,
        /// and ".log" is appended, so each failure gets its own file. When LogDirectory passes the
        /// check, the file goes to the default directory; otherwise it goes to the temp
        /// subdirectory with an "idsa-" prefix.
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
                var tempDir = Path.Combine(Path.GetTempPath(), TEMP_LOG_SUBDIRECTORY);

                if (_fileHelper.IsDirectorySafe(tempDir) == FileHelper.PathSafetyEnum.SafeDirectory && _fileHelper.CreateSafeDirectory(tempDir))
                {
                    WriteFailedLog(tempDir, message, severity, logFailureMessage, $"idsa-{filenameWithLogExtension}");
                }
            }
        }

        /// <summary>
        /// Builds the header, an optional pair of explanatory lines, then the failed message with a
        /// local timestamp and its severity. The file is written only if the path does not exist
        /// yet.
        /// </summary>
        private void WriteFailedLog(string loggingDirectory, string message, string severity, string logFailureMessage, string filenameWithLogExtension)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(LOG_HEADER);
            if (logFailureMessage != null)
            {
                // This line and the next tell a reader that the following two entries are the
                // failure reason and then the message that could not be written.
                sb.AppendLine($"{DateTime.Now}\tError\t{FormatMessage("Failed logging (next line: log failure reason, 2nd line: message that failed to get written)", GetType(), "", "")}");
                sb.AppendLine($"{DateTime.Now}\tError\t{FormatMessage(logFailureMessage, GetType(), "", "")}");
            }

            sb.AppendLine($"{DateTime.Now}\t{severity}\t{message}");

            var path = Path.Combine(loggingDirectory, filenameWithLogExtension);

            if (!File.Exists(path))
            {
                File.WriteAllText(path, sb.ToString());
            }
        }
    }
}
