/*
 * Appends trace entries to one log file that other processes may share. Every write, size read and
 * dispose goes through one lock, so concurrent trace calls never interleave within a line. Each
 * TraceEvent becomes a single tab-separated line holding the local time, the event type and the
 * message.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DSAUtility
{
    /// <summary>
    /// Trace listener that writes one line per entry to a log file:
    /// date/time, severity, then the message's own tab-separated fields.
    /// </summary>
    public class DsaTraceListener : TraceListener
    {
        private readonly StreamWriter _writer;
        private readonly object _lock = new object();

        public DsaTraceListener(string path)
        {
            // Append creates the file if it is missing and writes at its end. The sharing flags
            // let others read, write or delete the log while it is open.
            var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            // AutoFlush makes each write reach the file at once, so LogSize includes it.
            _writer = new StreamWriter(stream) { AutoFlush = true };
        }

        /// <summary>
        /// Size of the log file in bytes.
        /// </summary>
        public long LogSize
        {
            get
            {
                lock (_lock)
                {
                    return _writer.BaseStream.Length;
                }
            }
        }

        /// <summary>
        /// Returning true tells the Trace infrastructure it need not take its global lock around
        /// this listener.
        /// </summary>
        public override bool IsThreadSafe => true;

        public override void Write(string message)
        {
            lock (_lock)
            {
                _writer.Write(message);
            }
        }

        public override void WriteLine(string message)
        {
            lock (_lock)
            {
                _writer.WriteLine(message);
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            WriteLine($"{DateTime.Now}\t{eventType}\t{message}");
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // With no args the format string is used verbatim, so braces in plain text do not
            // throw FormatException.
            TraceEvent(eventCache, source, eventType, id, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_lock)
                {
                    _writer.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
