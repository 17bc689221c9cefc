/*
 * Answers the two self-update requests. IsLatest compares this assembly's version with the latest
 * one reported by DsaApp.DsaVersion. Update forwards the request over WCF and returns its result.
 */
using System;
using System.ServiceModel;
using DSACore;
using DSARestService.ClientModels;
using DSAUpdateCommunicationServiceProxy;
using SelfUpdateResult = DSACore.SelfUpdateResult;

namespace DSARestService
{
    /// <summary>
    /// Checks for and starts updates of DSA itself; the update runs in DSAUpdateService.
    /// </summary>
    public class SelfUpdate : DSAUtility.LoggingBaseClass
    {
        public IsLatestResult IsLatest()
        {
            TraceMethodStart();
            var latest = DsaApp.DsaVersion.GetLatestDsaDetails();
            if (latest == null)
            {
                // Without a latest version no comparison can be made, so the caller gets an
                // exception instead of an answer.
                throw new Exception("Failed to get the latest DSA version");
            }

            // The running version is taken from the assembly that contains SelfUpdate.
            var current = GetType().Assembly.GetName().Version;
            var result = new IsLatestResult
            {
                IsLatest = DsaApp.DsaVersion.IsUpToDate(latest.VersionNumber, current),
                CurrentVersion = current.ToString(),
                LatestVersion = latest.VersionNumber.ToString(),
            };

            TraceMethodEnd($"{result.IsLatest}");
            return result;
        }

        /// <summary>
        /// Asks DSAUpdateService (its client endpoint in the configuration) to update DSA.
        /// </summary>
        public SelfUpdateResult Update()
        {
            TraceMethodStart();
            // "*" picks the single client endpoint configured for IUpdate. The factory is closed
            // after a successful call and aborted on any failure, because closing a faulted
            // factory would throw again.
            var factory = new ChannelFactory<IUpdate>("*");
            try
            {
                var result = (SelfUpdateResult)factory.CreateChannel().SelfUpdate();
                factory.Close();
                TraceMethodEnd($"{result}");
                return result;
            }
            catch
            {
                factory.Abort();
                throw;
            }
        }
    }
}
