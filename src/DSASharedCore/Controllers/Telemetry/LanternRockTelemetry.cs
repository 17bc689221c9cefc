/*
 * Wraps a session-based telemetry library behind ITelemetry. Initialize creates the library
 * object, and BeginSession opens a library session and hands back a small numeric ID. RecordEvent
 * and the attachment overload look that ID up to log against the session, and EndSession closes
 * the session and forgets the ID. Flush sends stored data only when no session is still open.
 * Library failures are caught and turned into false, NO_SESSION_ID or a flush result rather than
 * exceptions. Detail dictionaries keyed by enums become string maps, with the loaded common
 * details appended to every event's details. Within this class, consent read from the registry
 * only changes what Flush reports.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DSASharedCore.Interfaces;
using DSASharedCore.Models;
using DsaSharedCore;

namespace DSASharedCore.Controllers.Telemetry
{
    public class LanternRockTelemetry : ITelemetry
    {
        /// <summary>
        /// Maps IDs handed out by BeginSession to their open library sessions. An entry lives from
        /// BeginSession until EndSession, and any entry still present makes Flush refuse to flush.
        /// </summary>
        private readonly Dictionary<uint, Intel.TelemetrySession> _sessions = new Dictionary<uint, Intel.TelemetrySession>();
        /// <summary>
        /// Guards both _sessions and _nextSessionId, and every read or write of either happens
        /// under it, while the library calls on sessions run outside it.
        /// </summary>
        private readonly object _sessionIdGenerationLock = new object();
        /// <summary>
        /// Null until Initialize succeeds, and set back to null if initialization throws;
        /// IsInitialized checks it before any use.
        /// </summary>
        private Intel.Telemetry _telemetry;
        #region Event Details
        /// <summary>
        /// Name of the persisted boolean setting shared by SetSentInitialSettings and
        /// GetSentInitialSettings.
        /// </summary>
        private const string SENT_INITIAL_SETTINGS_SETTING_NAME = "SentInitialSettings";
        #endregion
        public const uint NO_SESSION_ID = 0;
        /// <summary>
        /// Pre-incremented in BeginSession, so the first ID issued is 1 and 0 stays free to mean
        /// NO_SESSION_ID.
        /// </summary>
        private uint _nextSessionId = NO_SESSION_ID;

        #region Common Event Details
        /// <summary>
        /// Common details already converted to strings by LoadCommonEventDetails; while this is
        /// null, nothing is appended to events.
        /// </summary>
        private Dictionary<string, string> _commonEventDetails;
        #endregion


        #region ITelemetry

        public async Task<bool> Initialize(Guid telemetryId, string telemetryFolder, string appName, string appVersion)
        {
            // TelemetryId is formatted with "D", the hyphenated 32-digit form; StoreFolder is
            // passed through unchanged.
            var config = new Intel.TelemetryConfig
            {
                AppName = appName,
                AppVersion = appVersion,
                TelemetryId = telemetryId.ToString("D"),
                StoreFolder = telemetryFolder
            };

            try
            {
                // Create and init the telemetry Lib
                _telemetry = await Intel.Telemetry.InitializeAsync(config, null);
            }
            catch
            {
                // Any exception from the library leaves the wrapper uninitialized, so every later
                // call returns its failure value or does nothing.
                _telemetry = null;
            }

            // Reflects the library's own IsInitialized flag, so an object that was created but
            // reports not initialized still yields false.
            return IsInitialized();
        }

        /// <summary>
        /// Opted-out users get NoData from every branch, which hides the flush outcome when consent
        /// is absent; the flush itself still runs once the wrapper is initialized and no session is
        /// open.
        /// </summary>
        public async Task<TelemetryFlushResult> Flush()
        {
            // Check if opted-in
            bool optedIn = GetOptIn();

            // Verify that telemetry object is initialized
            if (!IsInitialized())
            {
                // Return NoData only when user is opted-out
                return optedIn
                    ? TelemetryFlushResult.NotInitialized
                    : TelemetryFlushResult.NoData;
            }

            // Make sure that there are no sessions that have not been ended
            lock (_sessionIdGenerationLock)
            {
                // Any session begun but not yet ended blocks the flush, so every BeginSession must
                // be paired with EndSession before Flush can return Success.
                if (_sessions.Count > 0)
                {
                    return optedIn
                        ? TelemetryFlushResult.EventDataExists
                        : TelemetryFlushResult.NoData;
                }
            }

            try
            {
                // FlushAsync(true) reports success as a bool; false maps to FlushFail, and a
                // thrown exception maps to FlushException.
                if (await _telemetry.FlushAsync(true))
                {
                    return optedIn
                        ? TelemetryFlushResult.Success
                        : TelemetryFlushResult.NoData;
                }
                else
                {
                    return optedIn
                        ? TelemetryFlushResult.FlushFail
                        : TelemetryFlushResult.NoData;
                }
            }
            catch
            {
                return optedIn
                    ? TelemetryFlushResult.FlushException
                    : TelemetryFlushResult.NoData;
            }
        }

        /// <summary>
        /// Returns the result of DeinitializeAsync, or false if the wrapper is uninitialized or the
        /// call throws. Dispose is then attempted in every initialized case, and its own exceptions
        /// are swallowed.
        /// </summary>
        public async Task<bool> Close()
        {
            if (!IsInitialized())
            {
                return false;
            }

            try
            {
                return await _telemetry.DeinitializeAsync();
            }
            catch
            {
                return false;
            }
            finally
            {
                // The C# component doesn't properly implement the
                // close so call Dispose.
                try
                {
                    _telemetry.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Consent counts only when the registry value is exactly 1; no value, any other number, or
        /// a read exception all mean opted out.
        /// </summary>
        public static bool GetOptIn()
        {
            int? optin = null;
            try
            {
                optin = Registry.GetIntValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR\ICIP", "Consent");
            }
            catch
            {
                // If the registry cannot be read, then -
                // assume user is opted-out
            }

            return optin == 1;
        }

        #region telemetry API

        #region LoadCommonEventDetails

        public void LoadCommonEventDetails(Dictionary<TelemetryEventDetail, BaseDetailValue> commonEventDetails)
        {
            // Clearing first matters because ConvertDictionary appends the current
            // _commonEventDetails to any event-detail map. Without this, the old common set would
            // be merged into the new one, and a key present in both would make Add throw. A null
            // argument becomes an empty map rather than null.
            _commonEventDetails = null;
            _commonEventDetails = ConvertDictionary(commonEventDetails);
        }

        #endregion LoadCommonEventDetails

        #region BeginSession

        /// <summary>
        /// Every BeginSession overload funnels into the full one. DateTime.MinValue stands for "no
        /// start timestamp given", and a single detail pair is wrapped into a one-entry dictionary.
        /// </summary>
        public uint BeginSession(TelemetrySession sessionName)
        {
            return BeginSession(DateTime.MinValue, sessionName, null);
        }

        public uint BeginSession(DateTime startTimestamp, TelemetrySession sessionName)
        {
            return BeginSession(startTimestamp, sessionName, null);
        }

        public uint BeginSession(TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName, BaseDetailValue sessionDetailValue)
        {
            return BeginSession(DateTime.MinValue, sessionName, new Dictionary<TelemetrySessionDetail, BaseDetailValue>() { { sessionDetailName, sessionDetailValue } });
        }

        public uint BeginSession(DateTime startTimestamp, TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName, BaseDetailValue sessionDetailValue)
        {
            return BeginSession(startTimestamp, sessionName, new Dictionary<TelemetrySessionDetail, BaseDetailValue>() { { sessionDetailName, sessionDetailValue } });
        }

        public uint BeginSession(TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> details = null)
        {
            return BeginSession(DateTime.MinValue, sessionName, details);
        }

        /// <summary>
        /// Returns NO_SESSION_ID when the wrapper is uninitialized or the library throws while
        /// creating the session; otherwise it stores the session and returns a fresh ID. Session
        /// details are converted without the common event details.
        /// </summary>
        public uint BeginSession(DateTime startTimestamp, TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> details = null)
        {
            // Verify that telemetry object is initialized
            if (!IsInitialized())
            {
                return NO_SESSION_ID;
            }

            Intel.TelemetrySession session;
            try
            {
                // MinValue selects the library overload without a start time, so a caller cannot
                // pass MinValue itself as a real timestamp.
                if (startTimestamp == DateTime.MinValue)
                {
                    session = _telemetry.CreateSession(sessionName.ToString(), ConvertDictionary(details));
                }
                else
                {
                    session = _telemetry.CreateSession(startTimestamp, sessionName.ToString(), ConvertDictionary(details));
                }
            }
            catch
            {
                return NO_SESSION_ID;
            }

            uint sessionId;
            lock (_sessionIdGenerationLock)
            {
                // For example, with _nextSessionId at 4, this stores the session under 5 and
                // returns 5. The increment and the insert share one lock, so two threads cannot
                // get the same ID.
                sessionId = ++_nextSessionId;
                _sessions.Add(sessionId, session);
            }

            return sessionId;
        }

        #endregion BeginSession

        #region EndSession

        /// <summary>
        /// Unknown IDs, including NO_SESSION_ID from a failed BeginSession, are ignored, so
        /// EndSession after a failed begin does nothing.
        /// </summary>
        public void EndSession(uint sessionId)
        {
            // Verify that telemetry object is initialized
            if (!IsInitialized())
            {
                return;
            }

            // If sessionId is not found, then session was not created - 
            // possibly due to opt-in error.
            Intel.TelemetrySession session;
            lock (_sessionIdGenerationLock)
            {
                if (!_sessions.TryGetValue(sessionId, out session))
                {
                    return;
                }
            }

            // If we get here we know we don't have to re-verify 
            // opt-in status because we validated the sessionId.

            try
            {
                // Runs outside the lock, and the entry stays in _sessions until this returns, so a
                // concurrent Flush still sees the session as open while it ends.
                session.EndSession();
            }
            catch
            {
                // Ending sessions should not throw an exception, but just to be safe
            }

            // Remove from _sessions in any case (error or not)
            // since it was not stored in err condition. 
            // We are not going to save it.
            lock (_sessionIdGenerationLock)
            {
                // Removed even when EndSession threw, so a failed end does not leave Flush
                // returning EventDataExists.
                _sessions.Remove(sessionId);
            }
        }

        #endregion

        #region RecordEvent

        /// <summary>
        /// These overloads wrap null or a single detail pair into the dictionary form.
        /// </summary>
        public bool RecordEvent(uint sessionId, TelemetryEvent eventName)
        {
            return RecordEvent(sessionId, eventName, null);
        }

        public bool RecordEvent(uint sessionId, TelemetryEvent eventName, TelemetryEventDetail eventDetailName, BaseDetailValue eventDetailValue)
        {
            return RecordEvent(sessionId, eventName, new Dictionary<TelemetryEventDetail, BaseDetailValue>() { { eventDetailName, eventDetailValue } });
        }

        /// <summary>
        /// Returns false for an uninitialized wrapper, an unknown session ID, or any exception.
        /// That includes an exception from ConvertDictionary when an event detail key collides with
        /// a common detail key. Otherwise it returns the library's result.
        /// </summary>
        public bool RecordEvent(uint sessionId, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> details)
        {
            // Verify that telemetry object is initialized
            if (!IsInitialized())
            {
                return false;
            }

            // If sessionId is not found, then session was not created - 
            // possibly due to opt-in error.
            Intel.TelemetrySession session;
            lock (_sessionIdGenerationLock)
            {
                if (!_sessions.TryGetValue(sessionId, out session))
                {
                    return false;
                }
            }

            try
            {
                // The event name is the enum's ToString text, and details always reach the library
                // as a non-null map that includes the common details.
                return session.RecordEvent(eventName.ToString(), 1, 0, ConvertDictionary(details));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Attaches a byte payload as an event on the session, with the same lookup and failure
        /// rules as RecordEvent; null details still receive the common details.
        /// </summary>
        public bool RecordEvent(uint sessionId, TelemetryEvent eventName, byte[] data, Dictionary<TelemetryEventDetail, BaseDetailValue> details = null)
        {
            // Verify that telemetry object is initialized
            if (!IsInitialized())
            {
                return false;
            }

            // If sessionId is not found, then session was not created - 
            // possibly due to opt-in error.
            Intel.TelemetrySession session;
            lock (_sessionIdGenerationLock)
            {
                if (!_sessions.TryGetValue(sessionId, out session))
                {
                    return false;
                }
            }

            try
            {
                // Passed by ref to Attach, which may write to it; the value is discarded
                // afterwards.
                string protectionDescription = string.Empty;
                return session.Attach(ref protectionDescription, eventName.ToString(), data, ConvertDictionary(details));
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region RecordSingleEvent

        /// <summary>
        /// Each overload fills in DateTime.MinValue and null for the parts it omits and calls the
        /// full form.
        /// </summary>
        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName)
        {
            return RecordSingleEvent(DateTime.MinValue, sessionName, null, eventName, null);
        }

        public bool RecordSingleEvent(DateTime startTimestamp, TelemetrySession sessionName, TelemetryEvent eventName)
        {
            return RecordSingleEvent(startTimestamp, sessionName, null, eventName, null);
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails, TelemetryEvent eventName)
        {
            return RecordSingleEvent(DateTime.MinValue, sessionName, sessionDetails, eventName, null);
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetrySessionDetail sessionDetailName, BaseDetailValue sessionDetailValue, TelemetryEvent eventName)
        {
            return RecordSingleEvent(DateTime.MinValue, sessionName, new Dictionary<TelemetrySessionDetail, BaseDetailValue> { { sessionDetailName, sessionDetailValue } }, eventName, null);
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            return RecordSingleEvent(DateTime.MinValue, sessionName, null, eventName, eventDetails);
        }

        public bool RecordSingleEvent(DateTime startTimestamp, TelemetrySession sessionName, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            return RecordSingleEvent(startTimestamp, sessionName, null, eventName, eventDetails);
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, TelemetryEvent eventName, TelemetryEventDetail eventDetailName, BaseDetailValue eventDetailValue)
        {
            return RecordSingleEvent(DateTime.MinValue, sessionName, null, eventName, new Dictionary<TelemetryEventDetail, BaseDetailValue>() { { eventDetailName, eventDetailValue } });
        }

        public bool RecordSingleEvent(TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            return RecordSingleEvent(DateTime.MinValue, sessionName, sessionDetails, eventName, eventDetails);
        }

        /// <summary>
        /// Opens a throwaway session, records one event, and closes it again. If BeginSession fails
        /// and returns NO_SESSION_ID, RecordEvent finds no entry and returns false, and EndSession
        /// then does nothing, so the result is false without an exception.
        /// </summary>
        public bool RecordSingleEvent(DateTime startTimestamp, TelemetrySession sessionName, Dictionary<TelemetrySessionDetail, BaseDetailValue> sessionDetails, TelemetryEvent eventName, Dictionary<TelemetryEventDetail, BaseDetailValue> eventDetails)
        {
            // Verify that telemetry object is initialized
            if (!IsInitialized())
            {
                return false;
            }

            uint sessionId = BeginSession(startTimestamp, sessionName, sessionDetails);
            bool result = RecordEvent(sessionId, eventName, eventDetails);
            EndSession(sessionId);
            return result;
        }

        #endregion RecordSingleEvent

        #region Sent Initial Settings

        /// <summary>
        /// Persists the flag through SettingsSourceController only while the wrapper is
        /// initialized. Before Initialize succeeds, or when the write throws, the value is silently
        /// not stored.
        /// </summary>
        public void SetSentInitialSettings(bool value)
        {
            if (IsInitialized())
            {
                try
                {
                    var settingsSource = new Controllers.Computer.SettingsSourceController();
                    settingsSource.SaveBoolSetting(SENT_INITIAL_SETTINGS_SETTING_NAME, value);
                }
                catch
                {
                    // Don't let it crash - can't really do anything about it
                }
            }
        }

        /// <summary>
        /// Returns false when the wrapper is uninitialized, when the setting was never stored
        /// (null), or when reading throws.
        /// </summary>
        public bool GetSentInitialSettings()
        {
            if (IsInitialized())
            {
                try
                {
                    var settingsSource = new Controllers.Computer.SettingsSourceController();
                    bool? setting = settingsSource.ReadBoolSetting(SENT_INITIAL_SETTINGS_SETTING_NAME);
                    return setting.GetValueOrDefault();
                }
                catch
                {
                    // Default return value
                }
            }

            return false;
        }

        #endregion

        #endregion

        #endregion

        #region Common Event Details

        /// <summary>
        /// Both checks are needed: the field is null before Initialize or after it fails, and the
        /// library object carries its own initialized flag.
        /// </summary>
        private bool IsInitialized()
        {
            return _telemetry != null && _telemetry.IsInitialized;
        }

        /// <summary>
        /// Turns enum keys into their ToString names and values into GetValue() strings. For
        /// session details, null input yields null; for event details, null becomes an empty map so
        /// common details are still added. For example, event details {A: "x"} with common details
        /// {B: "y"} give {"A": "x", "B": "y"}.
        /// </summary>
        private Dictionary<string, string> ConvertDictionary<T>(Dictionary<T, BaseDetailValue> details)
        {
            if (details == null)
            {
                if (typeof(T) != typeof(TelemetryEventDetail))
                    return null;
                details = new Dictionary<T, BaseDetailValue>();
            }

            var newDictionary = new Dictionary<string, string>(details.Count);
            foreach (var detail in details.Keys)
            {
                newDictionary.Add(detail.ToString(), details[detail].GetValue());
            }

            // Custom code to add "Common" details to Event Details
            if (typeof(T) == typeof(TelemetryEventDetail))
            {
                AddCommonEventDetails(newDictionary);
            }

            return newDictionary;
        }

        private void AddCommonEventDetails(Dictionary<string, string> eventDetails)
        {
            // Exit if no settings
            if (_commonEventDetails == null)
                return;

            // Add the collected settings
            foreach (var detail in _commonEventDetails)
            {
                // Dictionary.Add throws ArgumentException on a key already present, so an event
                // detail sharing a name with a common detail makes the whole conversion fail.
                eventDetails.Add(detail.Key, detail.Value);
            }

        }
        #endregion
    }
}
