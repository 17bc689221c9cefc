/*
 * Fetches XML or JSON content over HTTP through one shared instance and builds localized support
 * page addresses from a culture table. A public Get* method validates or receives a Uri. The
 * matching *FromUri method then tries the request with the supplied or default network credentials
 * and, if that throws, once more without credentials, turning exceptions into a logged error
 * string and a null result. On non-production builds each request first looks for a substitute
 * file in the log directory's Test Data folder, and each downloaded response is saved into the log
 * directory through the logging controller's SaveLogFile. The static constructor installs a
 * process-wide ServicePointManager callback that accepts a server certificate only when no SSL
 * policy error was reported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace DSAUtility
{
    /// <summary>
    /// GetInstance returns the object created in the static constructor.
    /// </summary>
    public class WebController : LoggingBaseClass
    {
        /// <summary>
        /// Page templates. {cultureRegion} is replaced by a value from the culture table; for
        /// example, culture de-AT puts de/de in that slot.
        /// </summary>
        private const string DsaUrl = "https://www.vendor-support.example/content/www/{cultureRegion}/support/driver-support-assistant.html";
        private const string DsaUrlBeta = "https://www.vendor-support.example/content/www/{cultureRegion}/support/driver-support-assistant-beta.html";
        private const string FaqUrl = "https://www.vendor-support.example/content/www/{cultureRegion}/support/topics/idsa-faq.html";
        private const string SupportUrl = "https://www.vendor-support.example/content/www/{cultureRegion}/support.html";
        private const string IcipUrl = "https://www.vendor-support.example/content/www/{cultureRegion}/support/topics/idsa-cip.html";

        /// <summary>
        /// Path.Combine(TestDataFolderName, name) gives Test Data\name, which is then combined with
        /// the log directory.
        /// </summary>
        private const string TestDataFolderName = @"Test Data\";

        /// <summary>
        /// Maps CultureInfo.Name exactly to the path segment used in the page templates. Keys match
        /// with the default case-sensitive comparison and there is no fallback to a parent culture.
        /// A name that is not listed, such as en-US or the invariant culture's empty name, makes
        /// every Get*Url method return false.
        /// </summary>
        private readonly Dictionary<string, string> _cultureToAemDictionary = new Dictionary<string, string>
        {
            { "de", "de/de" },
            { "de-AT", "de/de" },
            { "de-DE", "de/de" },
            { "de-LI", "de/de" },
            { "de-LU", "de/de" },
            { "de-CH", "de/de" },
            { "en-FM", "xa/en" },
            { "en-GU", "xa/en" },
            { "en-HK", "xa/en" },
            { "en-ID", "xa/en" },
            { "en-MP", "xa/en" },
            { "en-MY", "xa/en" },
            { "en-NR", "xa/en" },
            { "en-NU", "xa/en" },
            { "en-PG", "xa/en" },
            { "en-PH", "xa/en" },
            { "en-PN", "xa/en" },
            { "en-SB", "xa/en" },
            { "en-SG", "xa/en" },
            { "en-TO", "xa/en" },
            { "en-TV", "xa/en" },
            { "en-VU", "xa/en" },
            { "en-WS", "xa/en" },
            { "en-CA", "ca/en" },
            { "en-GB", "uk/en" },
            { "en-IN", "in/en" },
            { "en-PK", "in/en" },
            { "en-AU", "au/en" },
            { "en-NZ", "au/en" },
            { "es", "es/es" },
            { "es-AR", "xl/es" },
            { "es-BO", "xl/es" },
            { "es-CL", "xl/es" },
            { "es-CO", "xl/es" },
            { "es-CR", "xl/es" },
            { "es-DO", "xl/es" },
            { "es-EC", "xl/es" },
            { "es-SV", "xl/es" },
            { "es-GT", "xl/es" },
            { "es-HN", "xl/es" },
            { "es-MX", "xl/es" },
            { "es-NI", "xl/es" },
            { "es-PA", "xl/es" },
            { "es-PY", "xl/es" },
            { "es-PE", "xl/es" },
            { "es-PR", "xl/es" },
            { "es-ES", "es/es" },
            { "es-UY", "xl/es" },
            { "es-VE", "xl/es" },
            { "fr", "fr/fr" },
            { "fr-BE", "fr/fr" },
            { "fr-CA", "ca/fr" },
            { "fr-FR", "fr/fr" },
            { "fr-LU", "fr/fr" },
            { "fr-MC", "fr/fr" },
            { "fr-CH", "fr/fr" },
            { "id", "id/id" },
            { "id-ID", "id/id" },
            { "it", "it/it" },
            { "it-IT", "it/it" },
            { "it-CH", "it/it" },
            { "ja", "jp/ja" },
            { "ja-JP", "jp/ja" },
            { "ko-KP", "kr/ko" },
            { "ko-KR", "kr/ko" },
            { "pl", "pl/pl" },
            { "pl-PL", "pl/pl" },
            { "pt", "br/pt" },
            { "pt-BR", "br/pt" },
            { "pt-PT", "br/pt" },
            { "ru", "ru/ru" },
            { "ru-RU", "ru/ru" },
            { "ru-BY", "ru/ru" },
            { "ru-KG", "ru/ru" },
            { "ru-KZ", "ru/ru" },
            { "ru-MD", "ru/ru" },
            { "ru-UA", "ru/ru" },
            { "th", "th/th" },
            { "th-TH", "th/th" },
            { "tr", "tr/tr" },
            { "tr-CY", "tr/tr" },
            { "tr-TR", "tr/tr" },
            { "vi", "vn/vi" },
            { "vi-VN", "vn/vi" },
            { "zh-CHS", "cn/zh" },
            { "zh-CHT", "cn/zh" },
            { "zh-CN", "cn/zh" },
            { "zh-Hans", "cn/zh" },
            { "zh-Hans-HK", "cn/zh" },
            { "zh-Hans-MO", "cn/zh" },
            { "zh-Hant", "cn/zh" },
            { "zh-HK", "cn/zh" },
            { "zh-MO", "cn/zh" },
            { "zh-SG", "cn/zh" },
            { "zh-TW", "tw/zh" }
        };
        /// <summary>
        /// Sent as the User-Agent header by GetXmlDocument(string) and GetJson. The Uri overload of
        /// GetXmlDocument takes its own value.
        /// </summary>
        private string UserAgent { get; } = "DSA";

        private static readonly WebController _instance;

        /// <summary>
        /// Assigning ServicePointManager.ServerCertificateValidationCallback replaces any earlier
        /// callback. It applies to every HTTPS request made through ServicePointManager in the
        /// process, not just this class's requests, and it runs once when the class is first used.
        /// </summary>
        static WebController()
        {
            _instance = new WebController();

            // Setup the certificate call back
            ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;
        }

        public static WebController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Paths that fail SecurityController.ValidateUrl are logged and get an error string and a
        /// null result. Otherwise the path is parsed as an absolute Uri and passed to
        /// GetXmlDocumentFromUri with the default user agent. On success, error is null.
        /// </summary>
        public XmlDocument GetXmlDocument(string path, out string error, NetworkCredential credentials = null)
        {
            TraceMethodStart($"path: {path}");

            if (!SecurityController.ValidateUrl(path))
            {
                error = $"{path} is not a valid url.";
                DsaUtility.Logging.TraceError(error, GetType());
                TraceMethodEnd();
                return null;
            }

            var uri = new Uri(path, UriKind.Absolute);
            var result = GetXmlDocumentFromUri(uri, UserAgent, credentials, out error);

            TraceMethodEnd();
            return result;
        }

        /// <summary>
        /// Skips the URL validation of the string overload and lets the caller choose the
        /// User-Agent.
        /// </summary>
        public XmlDocument GetXmlDocument(Uri contentUri, string userAgent, out string error, NetworkCredential credentials = null)
        {
            TraceMethodStart($"contentUri: {contentUri}");

            var result = GetXmlDocumentFromUri(contentUri, userAgent, credentials, out error);

            TraceMethodEnd();
            return result;
        }

        /// <summary>
        /// Same validation as GetXmlDocument(string), but a rejection is only returned in error,
        /// not logged. The result is the raw response text.
        /// </summary>
        public string GetJson(string path, out string error, NetworkCredential credentials = null)
        {
            TraceMethodStart($"path: {path}");

            if (!SecurityController.ValidateUrl(path))
            {
                error = $"{path} is not a valid url.";
                TraceMethodEnd();
                return null;
            }

            var uri = new Uri(path, UriKind.Absolute);
            var result = GetJsonFromUri(uri, UserAgent, credentials, out error);

            TraceMethodEnd();
            return result;
        }

        /// <summary>
        /// isProdBuild picks between the two download page templates. For a null or unmapped
        /// culture, url is empty and false is returned. For example, fr-CA with isProdBuild true
        /// gives the release template with ca/fr substituted.
        /// </summary>
        public bool GetDsaUrl(CultureInfo culture, bool isProdBuild, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                var dsaUrl = isProdBuild ? DsaUrl : DsaUrlBeta;
                url = dsaUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }

            url = "";
            return false;
        }

        /// <summary>
        /// Same lookup as GetDsaUrl against the FAQ template. GetSupportUrl and GetIcipUrl below
        /// differ only in the template they use.
        /// </summary>
        public bool GetFaqUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                var faqUrl = FaqUrl;
                url = faqUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }

            url = "";
            return false;
        }

        public bool GetSupportUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                var supportUrl = SupportUrl;
                url = supportUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }

            url = "";
            return false;
        }

        public bool GetIcipUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                var icipUrl = IcipUrl;
                url = icipUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }

            url = "";
            return false;
        }

        /// <summary>
        /// Makes up to two attempts. The first uses the given credentials, or the default network
        /// credentials when none are given, and the second, made only if the first throws, uses no
        /// credentials. ExecuteGetXmlDocument either returns a document or throws, so malformed XML
        /// also triggers the retry. The second attempt clears error on success, so error is
        /// non-null only when both attempts failed, and then it holds the second failure's text.
        /// </summary>
        private XmlDocument GetXmlDocumentFromUri(Uri uri, string userAgent, NetworkCredential credentials, out string error)
        {
            error = null;
            XmlDocument result = null;

            try
            {
                result = ExecuteGetXmlDocument(uri, userAgent, credentials ?? CredentialCache.DefaultNetworkCredentials);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType());
                error = $"Failed to load {uri} with {credentials}";
            }

            if (result == null)
            {
                try
                {
                    result = ExecuteGetXmlDocument(uri, userAgent, null);
                    error = null;
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceError(ex, GetType());
                    error = $"Failed to load {uri}";
                }
            }

            return result;
        }

        /// <summary>
        /// Same two-attempt scheme as GetXmlDocumentFromUri, but a WebException is logged with its
        /// Status, such as Timeout or ProtocolError. An empty response body is not null, so it is
        /// returned without a retry.
        /// </summary>
        private string GetJsonFromUri(Uri uri, string userAgent, NetworkCredential credentials, out string error)
        {
            error = null;
            string result = null;

            try
            {
                result = ExecuteGetJson(uri, userAgent, credentials ?? CredentialCache.DefaultNetworkCredentials);
            }
            catch (WebException ex)
            {
                DsaUtility.Logging.TraceError($"Request failed with status {ex.Status}", ex, GetType());
                error = $"Failed to load {uri} with {credentials}";
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType());
                error = $"Failed to load {uri} with {credentials}";
            }

            if (result == null)
            {
                try
                {
                    result = ExecuteGetJson(uri, userAgent, null);
                    error = null;
                }
                catch (WebException ex)
                {
                    DsaUtility.Logging.TraceError($"Request failed with status {ex.Status}", ex, GetType());
                    error = $"Failed to load {uri}";
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceError(ex, GetType());
                    error = $"Failed to load {uri}";
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the response text from a test substitute file or from the network, then parses it;
        /// malformed XML makes LoadXml throw, which the caller treats as a failed attempt. The
        /// downloaded text is saved under the same local file name that the test lookup uses.
        /// </summary>
        private XmlDocument ExecuteGetXmlDocument(Uri uri, string userAgent, NetworkCredential credentials)
        {
            string localFileName = LocalXmlFilenameFromUri(uri);

            // This allows us to send a replacement that the customer provided before release or run a test. 
            // In this particular instance, we do a case-insensitive check
            string response = string.Empty;
            // The substitute check comes before any network access, so a matching file means no
            // request is sent and nothing is saved.
            if (!TryGetDataFromTestCache(localFileName, ref response))
            {
                using (var web = new WebClient())
                {
                    web.Headers.Add("User-Agent", userAgent);
                    if (credentials != null)
                    {
                        web.Credentials = credentials;
                    }

                    // The object returned by WebRequest.DefaultWebProxy is given the same
                    // credentials as the request, which is null on the retry, and is then used for
                    // this client.
                    var proxy = WebRequest.DefaultWebProxy;
                    if (proxy != null)
                    {
                        proxy.Credentials = credentials;
                        web.Proxy = proxy;
                    }

                    // OpenRead sends the GET, and HTTP error statuses surface as WebException.
                    // Disposing the StreamReader also closes the response stream.
                    var stream = web.OpenRead(uri);
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            // SaveLogFile replaces the previous copy under this file name and
                            // keeps one .bak. It writes nothing while the logger has no log
                            // directory.
                            response = reader.ReadToEnd();

                            // Backup the file response. We will use this when we cannot connect to the server.
                            DsaUtility.Logging.SaveLogFile(response, localFileName);
                        }
                    }
                    else
                    {
                        throw new Exception($"Unable to open {uri}");
                    }
                }
            }

            var document = new XmlDocument();
            document.LoadXml(response);
            return document;
        }

        /// <summary>
        /// Same flow as ExecuteGetXmlDocument, but the text is returned unparsed, so any body
        /// counts as success whether or not it is valid JSON.
        /// </summary>
        private string ExecuteGetJson(Uri uri, string userAgent, NetworkCredential credentials)
        {
            string localFileName = LocalJsonFilenameFromUri(uri);

            // This allows us to send a replacement that the customer provided before release or run a test. 
            // In this particular instance, we do a case-insensitive check
            string response = string.Empty;
            if (!TryGetDataFromTestCache(localFileName, ref response))
            {
                using (var web = new WebClient())
                {
                    web.Headers.Add("User-Agent", userAgent);
                    if (credentials != null)
                    {
                        web.Credentials = credentials;
                    }

                    var proxy = WebRequest.DefaultWebProxy;

                    if (proxy != null)
                    {
                        proxy.Credentials = credentials;
                        web.Proxy = proxy;
                    }

                    var stream = web.OpenRead(uri);
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            response = reader.ReadToEnd();

                            // Backup the file response. We will use this when we cannot connect to the server.
                            DsaUtility.Logging.SaveLogFile(response, localFileName);
                        }
                    }
                    else
                    {
                        throw new Exception($"Unable to open {uri}");
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Derives the file name from the URL path: /a/data.xml?x=1 gives data.xml, and /a/feed
        /// gives feed.xml. For /a/ the path has no file name, so the last segment a/ becomes a.xml.
        /// For a bare host the segment / strips to empty, so a random name is used, and since
        /// Path.GetRandomFileName already includes an extension, .xml is not added.
        /// </summary>
        private string LocalXmlFilenameFromUri(Uri uri)
        {
            var localFileName = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(localFileName))
            {
                localFileName = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace(@"\","");
            }
            if (string.IsNullOrWhiteSpace(localFileName))
            {
                localFileName = Path.GetRandomFileName();
            }
            if (!Path.HasExtension(localFileName))
            {
                localFileName += ".xml";
            }

            return localFileName;
        }

        /// <summary>
        /// Same derivation as LocalXmlFilenameFromUri with .json as the added extension; for
        /// example, path /api/items gives items.json.
        /// </summary>
        private string LocalJsonFilenameFromUri(Uri uri)
        {
            var localFileName = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(localFileName))
            {
                localFileName = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace(@"\", "");
            }

            if (string.IsNullOrWhiteSpace(localFileName))
            {
                localFileName = Path.GetRandomFileName();
            }

            if (!Path.HasExtension(localFileName))
            {
                localFileName += ".json";
            }

            return localFileName;
        }

        /// <summary>
        /// This allows us to send a replacement that the customer provided before release or run a test. 
        /// In this particular instance, we do a case-insensitive check
        /// </summary>
        /// <param name="localFileName"></param>
        /// <param name="response"></param>
        /// <returns>True if the file existed and the data was loaded from that file</returns>
        private bool TryGetDataFromTestCache(string localFileName, ref string response)
        {
            TraceMethodStart($"localFileName: {localFileName}");
            var success = false;
            try
            {
                // On production builds the method always returns false and the caller downloads.
                // Otherwise the whole content of LogDirectory\Test Data\localFileName replaces the
                // response and true is returned. Any exception, such as Path.Combine rejecting a
                // null LogDirectory before logging was initialized, is logged and yields false.
                var isProdBuild = Common.IsProdBuild();
                if (isProdBuild)
                {
                    // we are saying that the test data directory is not prod data so DO NOT
                    // ship it. Instead, we fail the test here which drops us to the real data 
                    // on the live site.
                    success = false;
                }
                else
                {
                    string pathToTestDataFile = Path.Combine(DsaUtility.Logging.LogDirectory, Path.Combine(TestDataFolderName, localFileName));
                    if (File.Exists(pathToTestDataFile))
                    {
                        response = File.ReadAllText(pathToTestDataFile);
                        DsaUtility.Logging.TraceInformation($"Test data file {pathToTestDataFile} replaces {localFileName}.", GetType());
                        success = true;
                    }
                    else
                    {
                        DsaUtility.Logging.TraceInformation($"Test data file {pathToTestDataFile} not found.", GetType());
                    }
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{success}");
            return success;
        }

        /// <summary>
        /// Remote Certificate Validation Call back, will determine whether the remote certificate passed validation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns>True means the host has been verified. False means something failed.</returns>
        public static bool RemoteServerCertificateValidationCallback(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only sslPolicyErrors is consulted. Any name mismatch, chain error or unavailable
            // certificate makes the result false and the request fails, and sender, certificate
            // and chain are not inspected.
            TraceMethodStart(typeof(WebController));

            // No errors, certificate validated
            var validated = sslPolicyErrors == SslPolicyErrors.None;

            TraceMethodEnd(typeof(WebController), $"{validated}");
            return validated;
        }
    }
}
