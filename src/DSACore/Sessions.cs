/*
 * Keeps one process-wide SessionsContainer that hands out sessions under random numeric ids. Each
 * Session carries the user's language and a SessionData holding the scan's DetectionResult, its
 * download folder and the download and install flow controllers. Adding and removing sessions both
 * take the same lock.
 */
using System;
using System.Collections.Generic;
using DSACore.Models;

namespace DSACore
{
    /// <summary>
    /// The sessions of the web page: one per scan, holding its result and its downloads and installs.
    /// </summary>
    public class SessionsContainer
    {
        /// <summary>
        /// Created once when the type loads, and GetInstance always returns this object.
        /// </summary>
        private static readonly SessionsContainer _instance = new SessionsContainer();
        private readonly Random _random = new Random();
        private readonly object _lock = new object();

        public static SessionsContainer GetInstance()
        {
            return _instance;
        }

        public Dictionary<ulong, Session> Sessions { get; } = new Dictionary<ulong, Session>();

        public Session AddNewSession(UserLanguage userLanguage)
        {
            // The lock covers both the id draw and the insert, so two concurrent calls cannot take
            // the same free id, and the shared Random is never used by two threads at once.
            lock (_lock)
            {
                ulong id;
                do
                {
                    // Random.Next(1, int.MaxValue) yields 1 to int.MaxValue − 1, so an id is never
                    // 0. The loop draws again while the id is taken.
                    id = (ulong)_random.Next(1, int.MaxValue);
                }
                while (Sessions.ContainsKey(id));

                var session = new Session(id, userLanguage);
                Sessions.Add(id, session);
                return session;
            }
        }

        public void RemoveSession(ulong sessionId)
        {
            lock (_lock)
            {
                Sessions.Remove(sessionId);
            }
        }
    }

    public class Session
    {
        public Session(ulong id, UserLanguage userLanguage)
        {
            Id = id;
            UserLanguage = userLanguage;
            // The install flow controller is tied to the session id, while the download flow
            // controller is created without one.
            SessionData = new SessionData(id);
        }

        public ulong Id { get; }

        public UserLanguage UserLanguage { get; }

        public SessionData SessionData { get; }

        public override string ToString()
        {
            return $"{Id} ({UserLanguage})";
        }
    }

    public class SessionData
    {
        public SessionData(ulong sessionId)
        {
            InstallFlowController = new InstallFlowController(sessionId);
        }

        public DetectionResult DetectionResult { get; set; }

        public string SessionDownloadDirectory { get; set; }

        public DownloadFlowController DownloadFlowController { get; } = new DownloadFlowController();

        public InstallFlowController InstallFlowController { get; }
    }
}
