/*
 * Writes Start and End information traces through the shared logging controller, tagged with a
 * type and the calling member's name.
 */
using System;
using System.Runtime.CompilerServices;

namespace DSAUtility
{
    /// <summary>
    /// Base class for classes that trace the start and end of their methods.
    /// </summary>
    public class LoggingBaseClass
    {
        /// <summary>
        /// GetType() gives the runtime type, so a derived class is named in the trace.
        /// callingMemberName is passed on explicitly because otherwise the static overload would
        /// fill in this method's own name.
        /// </summary>
        public void TraceMethodStart(string data = "", [CallerMemberName] string callingMemberName = "")
        {
            TraceMethodStart(GetType(), data, callingMemberName);
        }

        public void TraceMethodEnd(string data = "", [CallerMemberName] string callingMemberName = "")
        {
            TraceMethodEnd(GetType(), data, callingMemberName);
        }

        public static void TraceMethodStart(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            DsaUtility.Logging.TraceInformation("Start", type, data, callingMemberName);
        }

        public static void TraceMethodEnd(Type type, string data = "", [CallerMemberName] string callingMemberName = "")
        {
            DsaUtility.Logging.TraceInformation("End", type, data, callingMemberName);
        }
    }
}
