/*
 * Fetches XML from the download center web API and turns it into product, download-record and
 * manifest objects. Problems are reported through an out list of message strings rather than
 * exceptions. GetProductFromModel and GetDownloads build a relative API path from resource format
 * strings, resolve it with ConstructDownloadCenterUri and load it with
 * DsaUtility.Web.GetXmlDocument. They then hand the nodes to the matching reader controller.
 * GetAllManifests instead takes a full URL, so it bypasses the URI builder and the user agent.
 * Each method creates its own fresh messages list.
 */
#region using
using System;
using System.Collections.Generic;
using System.Xml;
using DSAUtility;
#endregion

namespace DSADownloadCenter
{
   public class DownloadCenterController : LoggingBaseClass
   {
        /// <summary>
        /// User agent sent by GetProductFromModel and GetDownloads; GetAllManifests calls an
        /// overload that takes none.
        /// </summary>
        private string UserAgent { get; } = "DSA";

        public DownloadCenterProduct GetProductFromModel(string alias, string language, out List<string> messages, DownloadCenterTypes.Environment environment = DownloadCenterTypes.Environment.Production)
        {
            TraceMethodStart($"alias: {alias}, language: {language}, environment: {environment}");

            messages = new List<string>();
            DownloadCenterProduct product = null;

            // Whitespace-only counts as missing, so no request is made and the method returns null
            // with one message.
            if (string.IsNullOrWhiteSpace(alias))
            {
                messages.Add(Resources.Errors.MissingAlias);
            }
            else
            {
                // The alias is substituted into the by-alias path format; language and environment
                // only shape the URI built around it.
                string path = string.Format(Resources.Settings.DownloadCenterGetProductsByAliasV1Api, alias);
                Uri uri = ConstructDownloadCenterUri(environment, language, path);
                string errorMessage;
                var document = DsaUtility.Web.GetXmlDocument(uri, this.UserAgent, out errorMessage);

                if (document != null)
                {
                    var productController = new DownloadCenterProductController();
                    // The root element is read as a single product; the reader returns null, with
                    // messages, if any required field fails.
                    product = productController.ReadDownloadCenterProductFromXml(document.DocumentElement, messages);
                }
                else
                {
                    // A null document means the load failed; the loader's error text follows the
                    // generic API error.
                    messages.Add(Resources.Errors.ApiError + " " + errorMessage);
                }
            }
            
            TraceMethodEnd($"{product}, {messages}");
            return product;
        }

        /// <summary>
        /// Get a list of downloaded from the Download Center when given a language code.
        /// </summary>
        /// <param name="environment">Which environment to use.</param>
        /// <param name="language">Which language to return downloads for.</param>
        /// <param name="osId">Which operating system's downloads to retrieve. Pass null for any operating system.</param>
        /// <param name="productId">Which product's downloads to retrieve. Pass null for any product.</param>
        /// <param name="messages">Any messages to be passed back to any consumer.</param>
        /// <returns>A list of DownloadCenterRecords.</returns>
        public List<DownloadCenterRecord> GetDownloads(int? osId, int? productId, string language, out List<string> messages, DownloadCenterTypes.Environment environment)
        {
            TraceMethodStart($"osId: {osId}, productId: {productId}, language: {language}, environment: {environment}");

            string path;
            // Chooses one of four API paths by which filters are present: neither gives all
            // downloads, only osId filters by OS, only productId by product, and both by OS and
            // product.
            if (!productId.HasValue && !osId.HasValue)
            {
                path = Resources.Settings.DownloadCenterGetDownloadsV1Api;
            }
            else if (!productId.HasValue)
            {
                path = string.Format(Resources.Settings.DownloadCenterGetDownloadsByOsV1Api, osId.Value);
            }
            else if (!osId.HasValue)
            {
                path = string.Format(Resources.Settings.DownloadCenterGetDownloadsByProductV1Api, productId.Value);
            }
            else
            {
                path = string.Format(Resources.Settings.DownloadCenterGetDownloadsByOsAndProductV1Api, osId, productId.Value);
            }

            messages = new List<string>();
            var errorFlag = false;
            var downloadCenterRecords = new List<DownloadCenterRecord>();

            Uri uri = ConstructDownloadCenterUri(environment, language, path);
            string errorMessage;
            var document = DsaUtility.Web.GetXmlDocument(uri, this.UserAgent, out errorMessage);

            // A missing document or root element counts as an API failure; the method then returns
            // an empty list, not null, plus a message.
            if (document?.DocumentElement != null)
            {
                var controller = new DownloadCenterRecordController();
                // Each child of the root is one record; all are read even after a failure, so
                // messages collect for every record.
                foreach (XmlNode recordXmlNode in document.DocumentElement.ChildNodes)
                {
                    var record = controller.ReadDownloadCenterRecordFromXml(recordXmlNode, messages);
                    if (record != null)
                    {
                        // The record reader does not set Language, so it is stamped here with the
                        // requested language.
                        record.Language = language;
                        downloadCenterRecords.Add(record);
                    }
                    else
                    {
                        errorFlag = true;
                    }
                }
            }
            else
            {
                messages.Add(Resources.Errors.ApiError + " " + errorMessage);
            }

            TraceMethodEnd($"Retrieved {downloadCenterRecords.Count} download center records (errorFlag == {errorFlag})");
            // Any unreadable record makes the whole result null and discards the records that did
            // parse; e.g. 10 children with one bad gives null, not 9 records.
            return errorFlag ? null : downloadCenterRecords;
        }

        /// <summary>
        /// Loads a combined manifests file and indexes its manifests by record id. Returns null
        /// with the loader's error message when there is no root or the root has no children.
        /// </summary>
        public Dictionary<int, Manifest> GetAllManifests(string allManifestsUrl, out List<string> messages)
        {
            TraceMethodStart("allManifestsUrl: " + allManifestsUrl);

            messages = new List<string>();
            var manifests = new Dictionary<int, Manifest>();

            string errorMessage;
            var document = DsaUtility.Web.GetXmlDocument(allManifestsUrl, out errorMessage);

            if (document?.DocumentElement?.FirstChild == null)
            {
                messages.Add(errorMessage);
                manifests = null;
            }
            else
            {
                var controller = new ManifestController();
                foreach (XmlNode node in document.DocumentElement?.ChildNodes)
                {
                    var manifest = controller.ReadDSAManifestFromXml(node, messages);
                    // A manifest without a record id cannot be keyed, so it is reported as
                    // unparseable, just like a null one.
                    if (manifest != null && manifest.RecordId.HasValue)
                    {
                        var key = manifest.RecordId.Value;
                        // For duplicate record ids the first manifest is kept; later ones are
                        // skipped with a message.
                        if (manifests.ContainsKey(key))
                        {
                            messages.Add($"Found duplicate manifest for record id {key} in combined manifests file. Skipping.");
                        }
                        else
                        {
                            manifests.Add(key, manifest);
                        }
                    }
                    else
                    {
                        messages.Add("Unable to parse manifest in combined manifests file");
                    }
                }
            }
            TraceMethodEnd($"{manifests}");
            return manifests;
        }

        /// <summary>
        /// Builds the URI as base URL, then an optional language segment, then the environment's
        /// API prefix, then the given path. A null or "en" language adds no segment; any other code
        /// gets a leading slash, e.g. "fr" gives "/fr" + API prefix + path.
        /// </summary>
        public Uri ConstructDownloadCenterUri(DownloadCenterTypes.Environment environment, string language, string path)
        {
            string baseUrl = "";
            switch (environment)
            {
                case DownloadCenterTypes.Environment.Development:
                    baseUrl = Resources.Settings.DownloadCenterDevelopmentBaseUrl;
                    break;
                case DownloadCenterTypes.Environment.Test:
                    baseUrl = Resources.Settings.DownloadCenterTestBaseUrl;
                    break;
                case DownloadCenterTypes.Environment.Production:
                    baseUrl = Resources.Settings.DownloadCenterProductionBaseUrl;
                    break;
            }

            var baseUri = new Uri(baseUrl, UriKind.Absolute);
            string apiPath = "";
            string languagePath = (language == null || language == "en") ? "" : "/" + language;
            switch (environment)
            {
                case DownloadCenterTypes.Environment.Development:
                    apiPath = languagePath + Resources.Settings.DownloadCenterDevelopmentBaseApi;
                    break;
                case DownloadCenterTypes.Environment.Test:
                    apiPath = languagePath + Resources.Settings.DownloadCenterTestBaseApi;
                    break;
                case DownloadCenterTypes.Environment.Production:
                    apiPath = languagePath + Resources.Settings.DownloadCenterProductionBaseApi;
                    break;
            }
            path = apiPath + path;
            // Standard relative URI resolution applies: a path starting with '/' replaces the base
            // URL's own path rather than appending to it.
            return new Uri(baseUri, path);
        }
   }
}
