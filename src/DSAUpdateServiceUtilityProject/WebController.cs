using DSAUtility.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace DSAUtility
{
    /// <summary>
    /// Handle getting and parsing remote json files.
    /// </summary>
    public class WebController : LoggingBaseClass
    {
        #region Constants
        /// <summary>
        /// "{cultureRegion}" is replaced with a value from _cultureToAemDictionary; for example,
        /// culture "de-AT" gives "de/de".
        /// </summary>
        private const string DsaUrl = "https://www.vendor.example/content/www/{cultureRegion}/support/driver-support-assistant.html";
        private const string DsaUrlBeta = "https://www.vendor.example/content/www/{cultureRegion}/support/driver-support-assistant-beta.html";
        private const string FaqUrl = "https://www.vendor.example/content/www/{cultureRegion}/support/topics/dsa-faq.html";
        private const string SupportUrl = "https://www.vendor.example/content/www/{cultureRegion}/support.html";
        private const string IcipUrl = "https://www.vendor.example/content/www/{cultureRegion}/support/topics/dsa-cip.html";
        #endregion
        /// <summary>
        /// Holds instance of this class.
        /// </summary>
        private static readonly WebController _instance;

        /// <summary>
        /// Runs once, on first use of WebController. The callback is assigned to
        /// ServicePointManager, which is static, so it applies to every HTTPS request made through
        /// it in the AppDomain, not just requests made by this class.
        /// </summary>
        static WebController()
        {
            _instance = new WebController();
            ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;
        }

        #region public functions

        /// <summary>
        /// Gets instance of this object. Use this to access instance methods and properties of this class.
        /// </summary>
        /// <returns> Instance of this class. </returns>
        public static WebController GetInstance()
        {
            // Always the single instance created by the static constructor.
            return _instance;
        }

        /// <summary>
        ///     Get an XML document from an URL.
        /// </summary>
        /// <param name="path"> Url to get Xml document from. </param>
        /// <param name="error"> Error status. </param>
        /// <param name="credentials"> Credentials to use. </param>
        /// <returns> Xml document from path. </returns>
        public XmlDocument GetXmlDocument(string path, out string error, NetworkCredential credentials = null)
        {
            // An invalid URL returns null with error set, and no request is made.
            TraceMethodStart("path: " + path);

            // Check url.
            if (!(SecurityController.ValidateUrl(path)))
            {
                error = path + " is not a valid url.";

                DsaUtility.Logging.TraceError(error, GetType());

                TraceMethodEnd();

                return null;
            }

            // UriKind.Absolute throws UriFormatException for a relative path that ValidateUrl did
            // not reject.
            var contentUri = new Uri(path, UriKind.Absolute);

            // Uses the fixed UserAgent "DSA". The Uri overload lets the caller supply its own.
            var xmlDoc = GetXmlDocumentFromUri(contentUri, UserAgent, credentials, out error);

            TraceMethodEnd();

            return xmlDoc;
        }

        /// <summary>
        /// Get Xml document from a Uri.
        /// </summary>
        /// <param name="contentUri"> Uri to get document from. </param>
        /// <param name="userAgent"> User agent for header. </param>
        /// <param name="error"> Error doing get. </param>
        /// <param name="credentials"> Network credentials. </param>
        /// <returns> Xml document or null. </returns>
        public XmlDocument GetXmlDocument(Uri contentUri, string userAgent, out string error, NetworkCredential credentials = null)
        {
            // This overload skips ValidateUrl and trusts the caller's Uri as given.
            TraceMethodStart($"contentUri: {contentUri}");

            var xmlDoc = GetXmlDocumentFromUri(contentUri, userAgent, credentials, out error);

            TraceMethodEnd();

            return xmlDoc;
        }

        /// <summary>
        /// Get JSON as a string from an URL.
        /// </summary>
        /// <param name="path"> URL to get json from. </param>
        /// <param name="error"> Error status. </param>
        /// <param name="credentials"> Credentials to use. </param>
        /// <returns> Json. </returns>
        public string GetJson(string path, out string error, NetworkCredential credentials = null)
        {
            TraceMethodStart("path: " + path);

            // Check url.
            if (!SecurityController.ValidateUrl(path))
            {
                // Unlike GetXmlDocument, the rejection is returned in error without being traced.
                error = path + " is not a valid url.";

                TraceMethodEnd();

                return null;
            }

            var contentUri = new Uri(path, UriKind.Absolute);

            var json = GetJsonFromUri(contentUri, UserAgent, credentials, out error);

            TraceMethodEnd();

            return json;
        }
    
        /// <summary>
        /// Get URL to DSA page.
        /// </summary>
        /// <param name="culture">local. Cannot be null</param>
        /// <param name="isProdBuild">Pass in true for production builds.</param>
        /// <param name="url">URL to DSA page with locale.</param>
        /// <returns>True if url found in dictionary. False otherwise.</returns>
        public bool GetDsaUrl(CultureInfo culture, bool isProdBuild, out string url)
        {
            // Keys are matched exactly and case-sensitively by the default dictionary comparer.
            // Names with no entry, such as "en-US" or "en", return false with url set to "".
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                // Passing false selects the beta page.
                var urls = isProdBuild ? DsaUrl : DsaUrlBeta;
                // For example, culture "fr-CA" maps to "ca/fr", which is placed in the
                // {cultureRegion} slot.
                url = urls.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }
            url = "";
            return false;
        }

        /// <summary>
        /// Get URL to Faq page.
        /// </summary>
        /// <param name="culture">local. Cannot be null</param>
        /// <param name="url">URL to DSA Faq page with locale.</param>
        /// <returns>True if url found in dictionary. False otherwise.</returns>
        public bool GetFaqUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                url = FaqUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }
            url = "";
            return false;
        }

        /// <summary>
        /// Get URL to Support page.
        /// </summary>
        /// <param name="culture">local. Cannot be null</param>
        /// <param name="url">URL to DSA Support page with locale.</param>
        /// <returns>True if url found in dictionary. False otherwise.</returns>
        public bool GetSupportUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                url = SupportUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }
            url = "";
            return false;
        }

        /// <summary>
        /// Get URL to IcipUrl page.
        /// </summary>
        /// <param name="culture">local. Cannot be null</param>
        /// <param name="url">URL to DSA IcipUrl page with locale.</param>
        /// <returns>True if url found in dictionary. False otherwise.</returns>
        public bool GetIcipUrl(CultureInfo culture, out string url)
        {
            if (culture != null && culture.Name != null && _cultureToAemDictionary.ContainsKey(culture.Name))
            {
                url = IcipUrl.Replace("{cultureRegion}", _cultureToAemDictionary[culture.Name]);
                return true;
            }
            url = "";
            return false;
        }

        #endregion

        #region private functions

        /// <summary>
        /// Get Xml document from a Uri.
        /// </summary>
        /// <param name="uri"> Uri of Xml document. </param>
        /// <param name="userAgent"> Content of user agent. </param>
        /// <param name="credentials"> Credentials to use. </param>
        /// <param name="error"> Error status. </param>
        /// <returns> Xml document or null. </returns>
        private XmlDocument GetXmlDocumentFromUri(Uri uri, string userAgent, NetworkCredential credentials, out string error)
        {
            // Makes up to two attempts: first with the caller's credentials or the default network
            // credentials, then with none. Success on the second attempt clears the first
            // attempt's error.
            error = null;
            XmlDocument xmlDoc = null;

            try
            {
                xmlDoc = ExecuteGetXmlDocument(uri, userAgent, credentials ?? CredentialCache.DefaultNetworkCredentials);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType());
                error = string.Format("Failed to load {0} with {1}", uri, credentials);
            }

            // Try without credentials.
            if (xmlDoc == null) // we failed once...Let's try it without credentials
            {
                try
                {
                    xmlDoc = ExecuteGetXmlDocument(uri, userAgent, null);
                    error = null;
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceError(ex, GetType());
                    error = string.Format("Failed to load {0}", uri);
                }
            }

            return xmlDoc;
        }

        /// <summary>
        /// Get json from Uri.
        /// </summary>
        /// <param name="uri"> Uri to get json from. </param>
        /// <param name="userAgent"> Content of user agent header. </param>
        /// <param name="credentials"> Credentials to use. </param>
        /// <param name="error"> Error status. </param>
        /// <returns> Json. </returns>
        private string GetJsonFromUri(Uri uri, string userAgent, NetworkCredential credentials, out string error)
        {
            // Same two-attempt scheme as the XML path. ExecuteGetJson returns "" for an empty
            // body, and "" is not null, so an empty response counts as success and is not retried.
            error = null;
            string json = null;

            try
            {
                json = ExecuteGetJson(uri, userAgent, credentials ?? CredentialCache.DefaultNetworkCredentials);
            }
            catch (WebException webEx)
            {
                // The WebException status (for example, timeout or protocol error) is logged
                // separately from other failures.
                DsaUtility.Logging.TraceError("Request failed with status " + webEx.Status, webEx, GetType());
                error = string.Format("Failed to load {0} with {1}", uri, credentials);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType());
                error = string.Format("Failed to load {0} with {1}", uri, credentials);
            }

            // Try without credentials.
            if (json == null) // we failed once...Let's try it without credentials
            {
                try
                {
                    json = ExecuteGetJson(uri, userAgent, null);
                    error = null;
                }
                catch (WebException webEx)
                {
                    DsaUtility.Logging.TraceError("Request failed with status " + webEx.Status, webEx, GetType());
                    error = string.Format("Failed to load {0}", uri);
                }
                catch (Exception ex)
                {
                    DsaUtility.Logging.TraceError(ex, GetType());
                    error = string.Format("Failed to load {0}", uri);
                }
            }
            return json;
        }

        /// <summary>
        /// Execute get of Xml document.
        /// </summary>
        /// <param name="uri"> Uri to use. </param>
        /// <param name="userAgent"> User agent. </param>
        /// <param name="credentials"> Credentials. </param>
        /// <returns> Xml document. </returns>
        private XmlDocument ExecuteGetXmlDocument(Uri uri, string userAgent, NetworkCredential credentials)
        {
            // In non-production builds, a matching file in the Test Data folder replaces the
            // network response entirely.
            var xmlName = LocalXmlFilenameFromUri(uri);
            var xmlContent = string.Empty;

            if (!TryGetDataFromTestCache(xmlName, ref xmlContent))
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers.Add("User-Agent", userAgent);

                    if (credentials != null)
                    {
                        webClient.Credentials = credentials;
                    }

                    // The proxy comes from a static property. Its credentials are reassigned on
                    // every call to this call's credentials, which means null on the retry.
                    var proxy = WebRequest.DefaultWebProxy;
                    if (proxy != null)
                    {
                        proxy.Credentials = credentials;
                        webClient.Proxy = proxy;
                    }

                    // A null stream is turned into an exception so that the caller's retry logic
                    // applies.
                    var stream = webClient.OpenRead(uri);
                    if (stream != null)
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            xmlContent = sr.ReadToEnd();
                            // A copy of every fetched body is written through SaveLogFile under
                            // the name derived from the Uri.
                            DsaUtility.Logging.SaveLogFile(xmlContent, xmlName);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("Unable to open {0}", uri));
                    }
                }
            }

            var doc = new XmlDocument();
            // LoadXml throws on malformed or empty content, including an empty test data file. The
            // caller treats that as a failure and retries.
            doc.LoadXml(xmlContent);

            return doc;
        }

        /// <summary>
        /// Execute get of json.
        /// </summary>
        /// <param name="uri"> Uri usde. </param>
        /// <param name="userAgent"> Content used for user agent header. </param>
        /// <param name="credentials"> Credentials to use. </param>
        /// <returns> Json. </returns>
        private string ExecuteGetJson(Uri uri, string userAgent, NetworkCredential credentials)
        {
            var jsonName = LocalJsonFilenameFromUri(uri);
            var jsonContent = string.Empty;

            if (!TryGetDataFromTestCache(jsonName, ref jsonContent))
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers.Add("User-Agent", userAgent);

                    if (credentials != null)
                    {
                        webClient.Credentials = credentials;
                    }

                    var proxy = WebRequest.DefaultWebProxy;
                    if (proxy != null)
                    {
                        proxy.Credentials = credentials;
                        webClient.Proxy = proxy;
                    }

                    var stream = webClient.OpenRead(uri);
                    if (stream != null)
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            jsonContent = sr.ReadToEnd();
                            DsaUtility.Logging.SaveLogFile(jsonContent, jsonName);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("Unable to open {0}", uri));
                    }
                }
            }

            return jsonContent;
        }

        /// <summary>
        /// Get local Xml file name from Uri.
        /// </summary>
        /// <param name="uri"> Uri to use. </param>
        /// <returns> Local Xml file name. </returns>
        private string LocalXmlFilenameFromUri(Uri uri)
        {
            // Examples: ".../feed/latest.xml" gives "latest.xml". ".../feed/" gives "" from
            // GetFileName, then the last segment "feed/" becomes "feed", and the result is
            // "feed.xml".
            var xmlName = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(xmlName))
            {
                xmlName = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace("\\", "");
            }

            if (string.IsNullOrWhiteSpace(xmlName))
            {
                xmlName = Path.GetRandomFileName();
            }

            // Any existing extension is kept as is, so "data.php" stays "data.php".
            if (!Path.HasExtension(xmlName))
            {
                xmlName += ".xml";
            }

            return xmlName;
        }

        /// <summary>
        /// Get local json file name from Uri.
        /// </summary>
        /// <param name="uri"> Uri to use. </param>
        /// <returns> Json file name. </returns>
        private string LocalJsonFilenameFromUri(Uri uri)
        {
            // Same rules as LocalXmlFilenameFromUri, except that ".json" is appended to names
            // without an extension.
            var jsonName = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(jsonName))
            {
                jsonName = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace("\\", "");
            }

            if (string.IsNullOrWhiteSpace(jsonName))
            {
                jsonName = Path.GetRandomFileName();
            }

            if (!Path.HasExtension(jsonName))
            {
                jsonName += ".json";
            }

            return jsonName;
        }
        
        /// <summary>
        /// Local data cache folder
        /// </summary>
        private const string TestDataFolderName = @"Test Data\";

        /// <summary>
        /// Tries to find the requested data file in the local test data cache.
        /// </summary>
        /// <param name="localFileName">Name of the requested local cache file</param>
        /// <param name="response">Out Contents of the local cache file</param>
        /// <returns>Returns True if a local copy of a request data file is found, otherwise False.</returns>
        private bool TryGetDataFromTestCache(string localFileName, ref string response)
        {
            TraceMethodStart("localFileName: " + localFileName);

            var usedLocalCache = false;

            try
            {
                // Production builds never read local test data.
                if (!Common.IsProdBuild())
                {
                    // For example: <LogDirectory>\Test Data\latest.xml.
                    var testFile = Path.Combine(DsaUtility.Logging.LogDirectory, Path.Combine(TestDataFolderName, localFileName));

                    if (File.Exists(testFile))
                    {
                        response = File.ReadAllText(testFile);
                        DsaUtility.Logging.TraceInformation("Test data file " + testFile + " replaces " + localFileName + ".", GetType());
                        usedLocalCache = true;
                    }
                    else
                    {
                        DsaUtility.Logging.TraceInformation("Test data file " + testFile + " not found.", GetType());
                    }
                }
            }
            catch (Exception ex)
            {
                // A read error is logged, and the method returns false, so the request falls
                // through to the network.
                DsaUtility.Logging.TraceError(ex, GetType());
            }

            TraceMethodEnd($"{usedLocalCache}");

            return usedLocalCache;
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Accepts only certificates with no SSL policy errors, and traces every decision.
        /// </summary>
        public static bool RemoteServerCertificateValidationCallback(
            Object sender,
            X509Certificate certificate,
            X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            TraceMethodStart(typeof(WebController));

            var validCert = sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

            TraceMethodEnd(typeof(WebController), $"{validCert}");

            return validCert;
        }

        #endregion

        #region Maps

        /// <summary>
        ///     Dictionary of site region path by culture name.
        /// </summary>
        private readonly Dictionary<string, string> _cultureToAemDictionary = new Dictionary<string, string>
        {
            {"de", "de/de"},
            {"de-AT", "de/de"},
            {"de-DE", "de/de"},
            {"de-LI", "de/de"},
            {"de-LU", "de/de"},
            {"de-CH", "de/de"},

            {"en-FM", "xa/en"},
            {"en-GU", "xa/en"},
            {"en-HK", "xa/en"},
            {"en-ID", "xa/en"},
            {"en-MP", "xa/en"},
            {"en-MY", "xa/en"},
            {"en-NR", "xa/en"},
            {"en-NU", "xa/en"},
            {"en-PG", "xa/en"},
            {"en-PH", "xa/en"},
            {"en-PN", "xa/en"},
            {"en-SB", "xa/en"},
            {"en-SG", "xa/en"},
            {"en-TO", "xa/en"},
            {"en-TV", "xa/en"},
            {"en-VU", "xa/en"},
            {"en-WS", "xa/en"},
            {"en-CA", "ca/en"},
            {"en-GB", "uk/en"},
            {"en-IN", "in/en"},
            {"en-PK", "in/en"},
            {"en-AU", "au/en"},
            {"en-NZ", "au/en"},

            {"es", "es/es"},
            {"es-AR", "xl/es"},
            {"es-BO", "xl/es"},
            {"es-CL", "xl/es"},
            {"es-CO", "xl/es"},
            {"es-CR", "xl/es"},
            {"es-DO", "xl/es"},
            {"es-EC", "xl/es"},
            {"es-SV", "xl/es"},
            {"es-GT", "xl/es"},
            {"es-HN", "xl/es"},
            {"es-MX", "xl/es"},
            {"es-NI", "xl/es"},
            {"es-PA", "xl/es"},
            {"es-PY", "xl/es"},
            {"es-PE", "xl/es"},
            {"es-PR", "xl/es"},
            {"es-ES", "es/es"},
            {"es-UY", "xl/es"},
            {"es-VE", "xl/es"},

            {"fr", "fr/fr"},
            {"fr-BE", "fr/fr"},
            {"fr-CA", "ca/fr"},
            {"fr-FR", "fr/fr"},
            {"fr-LU", "fr/fr"},
            {"fr-MC", "fr/fr"},
            {"fr-CH", "fr/fr"},

            {"id", "id/id"},
            {"id-ID", "id/id"},

            {"it", "it/it"},
            {"it-IT", "it/it"},
            {"it-CH", "it/it"},

            {"ja", "jp/ja"},
            {"ja-JP", "jp/ja"},

            {"ko-KP", "kr/ko"},
            {"ko-KR", "kr/ko"},

            {"pl", "pl/pl"},
            {"pl-PL", "pl/pl"},

            {"pt", "br/pt"},
            {"pt-BR", "br/pt"},
            {"pt-PT", "br/pt"},
            
            {"ru", "ru/ru"},
            {"ru-RU", "ru/ru"},
            {"ru-BY", "ru/ru"},
            {"ru-KG", "ru/ru"},
            {"ru-KZ", "ru/ru"},
            {"ru-MD", "ru/ru"},
            {"ru-UA", "ru/ru"},

            {"th", "th/th"},
            {"th-TH", "th/th"},

            {"tr", "tr/tr"},
            {"tr-CY", "tr/tr"},
            {"tr-TR", "tr/tr"},

            {"vi", "vn/vi"},
            {"vi-VN", "vn/vi"},

            {"zh-CHS", "cn/zh"},
            {"zh-CHT", "cn/zh"},
            {"zh-CN", "cn/zh"},
            {"zh-Hans", "cn/zh"},
            {"zh-Hans-HK", "cn/zh"},
            {"zh-Hans-MO", "cn/zh"},
            {"zh-Hant", "cn/zh"},
            {"zh-HK", "cn/zh"},
            {"zh-MO", "cn/zh"},
            {"zh-SG", "cn/zh"},
            {"zh-TW", "tw/zh"},
        };

        #endregion
        #region Getters/Setters

        /// <summary>
        /// Get the user agent content type for web requests.
        /// </summary>
        private string UserAgent { get; } = "DSA";

        #endregion
    }
}
