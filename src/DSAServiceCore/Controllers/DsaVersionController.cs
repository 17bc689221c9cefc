/*
 * Turns version JSON into a validated DsaVersionDetails and decides whether an installed version
 * is current. Parsing rejects any required field that still holds its default value, and the
 * comparison logs failures and returns true instead of throwing.
 */
using System;
using DSASharedCore;
using DSASharedCore.Controllers;
using DSASharedCore.Helpers;
using Newtonsoft.Json;

namespace DSAServiceCore.Controllers
{
	public class DsaVersionController : LoggingBaseClass
    {
        public static WcfModels.DsaVersionDetails ParseVersionDetails(string json)
        {
            // Each check below looks for the value a property keeps when the JSON omits it: null
            // for references, 0 for the size and DateTime.MinValue for the date.
            var dsaVersion = JsonConvert.DeserializeObject<DsaVersion>(json);
            if (dsaVersion.LatestVersion == null)
            {
                throw new ArgumentNullException();
            }

            if (dsaVersion.DownloadUrl == null)
            {
                throw new ArgumentNullException();
            }

            if (dsaVersion.DownloadSize == 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (dsaVersion.DownloadHash == null)
            {
                throw new ArgumentNullException();
            }

            if (dsaVersion.ReleaseDate == DateTime.MinValue)
            {
                throw new ArgumentNullException();
            }

            return dsaVersion.ToDsaVersionDetails();
        }

        /// <summary>
        /// Returns true when current equals or exceeds latest. Example: latest 2.1 and current 2.0
        /// give CompareTo 1, so false; latest 2.0 and current 2.1 give -1, which is logged and
        /// gives true. A null current compares as smaller, so the result is false.
        /// </summary>
        public static bool IsUpToDate(Version latestVersion, Version currentVersion)
        {
            TraceMethodStart(typeof(DsaVersionController));
            bool result;
            try
            {
                var versionComparison = latestVersion.CompareTo(currentVersion);
                if (versionComparison < 0)
                {
                    DsaSharedCore.Logging.TraceWarning("This version is newer then the latest released version.", typeof(DsaVersionController));
                    result = true;
                }
                else
                {
                    result = versionComparison == 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null latestVersion, returns true instead of an exception.
                DsaSharedCore.Logging.TraceWarning("Error determining if IDSA is up-to-date. Defaulting to yes.", ex, typeof(DsaVersionController));
                result = true;
            }

            TraceMethodEnd(typeof(DsaVersionController), result);
            return result;
        }
    }
}
