/*
 * Telemetry recording contract. Initialize takes an id, a folder, an app name and a version, and
 * Flush and Close complete asynchronously. Events are recorded either inside a session, whose uint
 * id comes from BeginSession and is passed to RecordEvent and EndSession, or through
 * RecordSingleEvent, which takes a session name instead of an id. The overloads differ only in an
 * optional start timestamp and in whether details come as one name-value pair or as a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DSASharedCore.Models;

namespace DSASharedCore.Interfaces
{
    public interface ITelemetry
    {
        Task<bool> Initialize(Guid telemetryId, string telemetryFolder, string appName, string appVersion);

        Task<TelemetryFlushResult> Flush();

        Task<bool> Close();

        void LoadCommonEventDetails(
            Dictionary<TelemetryEventDetail, BaseDetailValue> commonEventDetails);

        /// <summary>
        /// Each overload returns the id that identifies the new session in later RecordEvent and
        /// EndSession calls.
        /// </summary>
        uint BeginSession(TelemetrySession sessionName);

        uint BeginSession(DateTime startTimestamp, TelemetrySession sessionName);

        uint BeginSession(TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName,
            BaseDetailValue sessionDetailValue);

        uint BeginSession(
            DateTime startTimestamp,
            TelemetrySession sessionName,
            TelemetrySessionDetail sessionDetailName,
            BaseDetailValue sessionDetailValue);

        uint BeginSession(TelemetrySession sessionName,
            Dictionary<TelemetrySessionDetail, BaseDetailValue> details);

        uint BeginSession(
            DateTime startTimestamp,
            TelemetrySession sessionName,
            Dictionary<TelemetrySessionDetail, BaseDetailValue> details);

        void EndSession(uint sessionId);

        /// <summary>
        /// Returns a success flag; the session id must come from an earlier BeginSession call.
        /// </summary>
        bool RecordEvent(uint sessionId, TelemetryEvent eventName);

        bool RecordEvent(uint sessionId, TelemetryEvent eventName, TelemetryEventDetail eventDetailName,
            BaseDetailValue eventDetailValue);

        bool RecordEvent(uint sessionId, TelemetryEvent eventName,
            Dictionary<TelemetryEventDetail, BaseDetailValue> details);

        /// <summary>
        /// The only overload that carries a raw byte payload beside the details.
        /// </summary>
        bool RecordEvent(uint sessionId, TelemetryEvent eventName, byte[] data,
            Dictionary<TelemetryEventDetail, BaseDetailValue> details);

        /// <summary>
        /// Takes a session name rather than an id, so callers pass no BeginSession result.
        /// </summary>
        bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName);

        bool RecordSingleEvent(
            DateTime startTimestamp,
            TelemetrySession sessionName,
            TelemetryEvent eventName);

        bool RecordSingleEvent(TelemetrySession sessionName,
            Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails, TelemetryEvent eventName);

        bool RecordSingleEvent(TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName,
            BaseDetailValue sessionDetailValue, TelemetryEvent eventName);

        bool RecordSingleEvent(
            DateTime startTimestamp,
            TelemetrySession sessionName,
            TelemetryEvent eventName,
            Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails);

        bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName,
            Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails);

        bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName,
            TelemetryEventDetail eventDetailName, BaseDetailValue eventDetailValue);

        bool RecordSingleEvent(
            TelemetrySession sessionName,
            Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails,
            TelemetryEvent eventName,
            Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails);

        bool RecordSingleEvent(
            DateTime startTimestamp,
            TelemetrySession sessionName,
            Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails,
            TelemetryEvent eventName,
            Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails);

        /// <summary>
        /// Set and get a flag recording whether the initial settings were sent; where it is stored
        /// is left to the implementation.
        /// </summary>
        void SetSentInitialSettings(bool value);

        bool GetSentInitialSettings();
    }
}
