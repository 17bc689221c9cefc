using System;
using DSACore.WcfModels;
using DSAUtility;
using Newtonsoft.Json.Linq;

namespace DSACore
{
    /// <summary>
    /// Handles finding DSA version information.
    /// </summary>
    public class DsaVersionController : LoggingBaseClass
    {
        /// <summary>
        /// Name of JSON element of latest version.
        /// </summary>
        private const string JsonLatestVersion = "LatestVersion";

        /// <summary>
        /// Name of JSON element of release date.
        /// </summary>
        private const string JsonReleaseDate = "ReleaseDate";

        /// <summary>
        /// Name of JSON element of download url.
        /// </summary>
        private const string JsonDownloadUrl = "DownloadUrl";

        /// <summary>
        /// Name of JSON element of download size.
        /// </summary>
        private const string JsonDownloadSize = "DownloadSize";

        /// <summary>
        /// Name of JSON element of download hash code.
        /// </summary>
        private const string JsonDownloadHash = "DownloadHash";

        /// <summary>
        /// Holds instance of this class.
        /// </summary>
        private static readonly DsaVersionController _instance;

        /// <summary>
        /// The runtime runs this once, before first use, so every caller gets the same instance.
        /// </summary>
        static DsaVersionController()
        {
            _instance = new DsaVersionController();
        }

        /// <summary>
        /// Gets instance of this object. Use this to access instance methods and properties of this class.
        /// </summary>
        /// <returns></returns>
        public static DsaVersionController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Get the version details for the most up-to-date DSA available.
        /// </summary>
        /// <returns>The DSA version information.</returns>
        public DsaVersionDetails GetLatestDsaDetails()
        {
            var versionUrl = CreateVersionUrl();
            string jsonString;

            try
            {
                // A null result is turned into an exception carrying the error text, so it is
                // logged like any thrown failure.
                jsonString = DsaUtility.Web.GetJson(versionUrl, out var error);
                if (jsonString == null)
                {
                    throw new Exception(error);
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to download " + versionUrl, ex, GetType());
                // A failed download and a failed parse both give callers null.
                return null;
            }

            try
            {
                return ParseVersionDetails(jsonString);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to parse version JSON", ex, GetType());
                return null;
            }
        }

        /// <summary>
        /// Parse version JSON into DsaVersionDetails object.
        /// </summary>
        /// <param name="json">The JSON to parse.</param>
        /// <returns>A DsaVersionDetails object initialized with the parsed fields.</returns>
        public DsaVersionDetails ParseVersionDetails(string json)
        {
            var jsonController = new JsonController();

            // Every field below is required. A missing or unreadable one throws, and
            // GetLatestDsaDetails turns that into null.
            if (jsonController.GetObject(json, out JObject jObject) == false)
            {
                throw new Exception("Error getting jObject from json " + json);
            }

            var versionDetails = new DsaVersionDetails();

            if (jsonController.ReadStringValueByKey(jObject, JsonLatestVersion, out string versionStr))
            {
                // Version needs at least major.minor. For example, "22.4" parses, but "22" throws.
                versionDetails.VersionNumber = new Version(versionStr);
            }
            else
            {
                throw new Exception("Error reading LatestVersion");
            }

            if (jsonController.ReadStringValueByKey(jObject, JsonDownloadUrl, out string downloadUrl))
            {
                versionDetails.DownloadUrl = downloadUrl;
            }
            else
            {
                throw new Exception("Error reading DownloadUrl");
            }

            // The size is read as an int.
            if (jsonController.ReadIntValueByKey(jObject, JsonDownloadSize, out int downloadSize))
            {
                versionDetails.DownloadSize = downloadSize;
            }
            else
            {
                throw new Exception("Error reading DownloadSize");
            }

            if (jsonController.ReadStringValueByKey(jObject, JsonDownloadHash, out string downloadHash))
            {
                versionDetails.DownloadHash = downloadHash;
            }
            else
            {
                throw new Exception("Error reading DownloadHash");
            }

            // DateTime.TryParse uses the current culture here. For example, "03/04/2022" reads as
            // March 4 under en-US and as April 3 under en-GB.
            if (jsonController.ReadStringValueByKey(jObject, JsonReleaseDate, out string releaseDateStr) && DateTime.TryParse(releaseDateStr, out var releaseDate))
            {
                versionDetails.ReleaseDate = releaseDate;
            }
            else
            {
                throw new Exception("Error reading ReleaseDate");
            }

            return versionDetails;
        }

        /// <summary>
        /// Determines whether a version is up-to-date.
        /// </summary>
        /// <param name="latestVersion">The latest available version.</param>
        /// <param name="currentVersion">The version to test.</param>
        /// <returns>False if latestVersion is newer, True if equal, True if currentVersion is newer.</returns>
        public bool IsUpToDate(Version latestVersion, Version currentVersion)
        {
            TraceMethodStart();

            // The method starts from true, so a newer local version or an error also reports up to
            // date.
            var isCurrent = true;

            try
            {
                // A null latestVersion throws and lands in the catch. A null currentVersion
                // compares as older, giving false.
                var compareResult = latestVersion.CompareTo(currentVersion);

                if (compareResult < 0)
                {
                    DsaUtility.Logging.TraceWarning("This version is newer then the latest released version.", GetType());
                }
                else if (compareResult == 0)
                {
                    // The current version is the latest version
                    isCurrent = true;
                }
                else
                {
                    // The current version is older then the latest version
                    isCurrent = false;
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceWarning("Error determining if IDSA is up-to-date. Defaulting to yes.", ex, GetType());
                isCurrent = true;
            }

            TraceMethodEnd($"{isCurrent}");

            return isCurrent;
        }
        
        private static string CreateVersionUrl()
        {
            Uri versionUri;

            // Dev and beta URLs get the current ticks as a query, so each request has a different
            // URL. The release URL is fixed.
            if (Common.IsDevBuild())
            {
                versionUri = new Uri($"https://staging.vendor-web.example/content/dam/support/us/en/include/dsa/config/version-dev.json?{DateTime.UtcNow.Ticks}");
            }
            else if (Common.IsBetaBuild())
            {
                versionUri = new Uri($"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version-beta.json?{DateTime.UtcNow.Ticks}");
            }
            else
            {
                versionUri = new Uri("https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version.json");
            }

            return versionUri.ToString();
        }
    }
}
