/*
 * Parses a request path and an HttpListenerRequest into an API call. The version comes from the
 * first path segment and the lowercased method name from the rest. Query parameters are stored
 * with lowercased keys, and for PATCH, POST and PUT the raw body text is stored under
 * RequestBodyKey. Any failure leaves the constructor as a single Exception that names the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace DSARestService
{
    public class ApiMethod
    {
        public string HttpMethod { get; }
        public Version Version { get; }
        public string Method { get; }
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
        public const string HTTP_METHOD_PATCH = "PATCH";
        public const string HTTP_METHOD_POST = "POST";
        public const string HTTP_METHOD_PUT = "PUT";
        public const string HTTP_METHOD_GET = "GET";
        private readonly string[] _bodyVerbs = new [] { HTTP_METHOD_PATCH, HTTP_METHOD_POST, HTTP_METHOD_PUT };
        /// <summary>
        /// Parameter key for the body text; it shares the dictionary with query keys, so a query
        /// key of this same name makes the body Add throw.
        /// </summary>
        public static string RequestBodyKey = "__requestbody";

        public ApiMethod(string apiPath, HttpListenerRequest request)
        {
            HttpMethod = request.HttpMethod;
            try
            {
                // The first character is skipped and the version runs up to the first slash:
                // "v1/GetStatus" gives firstSlash 2, version "1" (padded to "1.0") and method
                // "getstatus". A path with no slash, or one starting with a slash, gives a
                // negative length and throws.
                var firstSlash = apiPath.IndexOf("/", StringComparison.Ordinal);
                var version = apiPath.Substring(1, firstSlash - 1);
                // Version parsing needs at least a major and a minor part.
                if (!version.Contains("."))
                {
                    version += ".0";
                }
                this.Version = new Version(version);
                this.Method = apiPath.Remove(0, firstSlash + 1).ToLowerInvariant();
                if (this.Method == "")
                {
                    throw new Exception("No method found");
                }
                if (request.QueryString.HasKeys())
                {
                    foreach (var key in request.QueryString.AllKeys)
                    {
                        Parameters.Add(key.ToLowerInvariant(), request.QueryString[key]);
                    }
                }

                if(_bodyVerbs.All(v => v != HttpMethod)) return;
                if (!request.HasEntityBody) return;

                string jsonBody;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    jsonBody = reader.ReadToEnd();
                }
                request.InputStream.Close();
                Parameters.Add(ApiMethod.RequestBodyKey, jsonBody);
            }
            catch (Exception exception)
            {
                // The inner exception's details are folded into the message text rather than kept
                // as InnerException.
                throw new Exception(string.Format("{0} is not a valid API call: {1}", apiPath, exception));
            }
        }
    }
}
