using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using DSASharedCore.Interfaces;
using DSASharedCore.Models;

namespace DSASharedCore.Controllers.Telemetry
{
    public class NoTelemetry : ITelemetry
    {
        #region ITelemetry
        /// <summary>
        /// Task.Delay(0) returns an already completed task, so the await does not yield and the
        /// method finishes synchronously.
        /// </summary>
        public async Task<bool> Initialize(Guid telemetryId, string telemetryFolder, string appName, string appVersion)
        {
            await Task.Delay(0);
            return true;
        }

        /// <summary>
        /// Always returns Success, with no opt-in check and no check for open sessions.
        /// </summary>
        public async Task<TelemetryFlushResult> Flush()
        {
            await Task.Delay(0);
            return TelemetryFlushResult.Success;
        }

        public async Task<bool> Close()
        {
            await Task.Delay(0);
            return true;
        }
        #endregion

        #region telemetry API

        #region LoadCommonEventDetails

        public void LoadCommonEventDetails(Dictionary<TelemetryEventDetail, BaseDetailValue> commonEventDetails)
        {
        }

        #endregion LoadCommonEventDetails

        #region BeginSession

        /// <summary>
        /// 0 equals LanternRockTelemetry.NO_SESSION_ID, so callers that test for that value see
        /// every session as not started, even though the record methods still return true.
        /// </summary>
        public uint BeginSession(TelemetrySession sessionName)
        {
            return 0;
        }

        public uint BeginSession(DateTime startTimestamp, TelemetrySession sessionName)
        {
            return 0;
        }

        public uint BeginSession(TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName, BaseDetailValue sessionDetailValue)
        {
            return 0;
        }

        public uint BeginSession(DateTime startTimestamp, TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName, BaseDetailValue sessionDetailValue)
        {
            return 0;
        }

        public uint BeginSession(TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> details)
        {
            return 0;
        }

        public uint BeginSession(DateTime startTimestamp, TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> details)
        {
            return 0;
        }

        #endregion BeginSession

        #region EndSession

        /// <summary>
        /// No sessions are tracked, so any ID, including 0, is accepted and ignored.
        /// </summary>
        public void EndSession(uint sessionId)
        {
        }

        #endregion

        #region RecordEvent

        /// <summary>
        /// Returns true for any session ID, even 0, because nothing is looked up.
        /// </summary>
        public bool RecordEvent(uint sessionId, TelemetryEvent eventName)
        {
            return true;
        }

        public bool RecordEvent(uint sessionId, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> details)
        {
            return true;
        }

        public bool RecordEvent(uint sessionId, TelemetryEvent eventName, TelemetryEventDetail eventDetailName, BaseDetailValue eventDetailValue)
        {
            return true;
        }

        /// <summary>
        /// The byte payload and the details are neither read nor kept.
        /// </summary>
        public bool RecordEvent(uint sessionId, TelemetryEvent eventName, byte[] data, Dictionary<TelemetryEventDetail, BaseDetailValue> details = null)
        {
            return true;
        }

        #endregion

        #region RecordSingleEvent

        /// <summary>
        /// Each overload returns true directly, and none of them calls BeginSession, RecordEvent or
        /// EndSession.
        /// </summary>
        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName)
        {
            return true;
        }

        public bool RecordSingleEvent(DateTime startTimestamp, TelemetrySession sessionName, TelemetryEvent eventName)
        {
            return true;
        }
        
        public bool RecordSingleEvent(TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails, TelemetryEvent eventName)
        {
            return true;
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName, BaseDetailValue sessionDetailValue, TelemetryEvent eventName)
        {
            return true;
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            return true;
        }

        public bool RecordSingleEvent(DateTime startTimestamp, TelemetrySession sessionName, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            return true;
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName, TelemetryEventDetail eventDetailName, BaseDetailValue eventDetailValue)
        {
            return true;
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            return true;
        }

        public bool RecordSingleEvent(DateTime startTimestamp, TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            return true;
        }
        #endregion RecordSingleEvent

        #region Sent Initial Settings

        /// <summary>
        /// Nothing is stored, so the value passed has no effect on GetSentInitialSettings.
        /// </summary>
        public void SetSentInitialSettings(bool value)
        {
        }

        /// <summary>
        /// Always returns true, reporting the initial settings as already sent, whereas
        /// LanternRockTelemetry returns false until the flag has been stored.
        /// </summary>
        public bool GetSentInitialSettings()
        {
            return true;
        }

        #endregion

        #endregion

    }
}
