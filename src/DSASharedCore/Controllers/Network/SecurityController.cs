/*
 * Holds the checks applied before outgoing requests plus a hashing helper. ValidateUri decides
 * whether a host and scheme may be contacted, allowing one extra host in dev and beta builds and
 * requiring HTTPS in production; VerifyDownloadUrl narrows that to a fixed host list.
 * CalculateFileHash and ComputeHash produce the lowercase hex MD5 strings that DownloadController
 * compares against expected hashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DSASharedCore.Controllers.Network
{
    public static class SecurityController
    {
        /// <summary>
        /// Relative or malformed strings make the Uri constructor throw rather than returning
        /// false.
        /// </summary>
        public static bool ValidateUrl(string url)
        {
            return ValidateUri(new Uri(url, UriKind.Absolute));
        }

        /// <summary>
        /// Host rules come first and depend on build type; the HTTPS rule applies only to
        /// production builds, so other builds may use plain HTTP.
        /// </summary>
        public static bool ValidateUri(Uri uri)
        {
            // Dev and beta builds accept the domain suffix plus one extra exact host; other builds
            // accept only the suffix. The suffix test is on the lowercased host, so subdomains at
            // any depth pass.
            if (Helpers.Common.IsDevBuild() || Helpers.Common.IsBetaBuild())
            {
                if (!uri.Host.ToLower().EndsWith(".intel.com") && 
                    uri.Host.ToLowerInvariant() != "intel.rentanor.com")
                {
                    return false;
                }
            }
            else if (!uri.Host.ToLower().EndsWith(".intel.com"))
            {
                return false;
            }
            if (Helpers.Common.IsProdBuild() && uri.Scheme != "https")
            {
                return false;
            }
            return true;
        }

        public static bool ValidateHttpWebRequest(HttpWebRequest httpWebRequest)
        {
            return ValidateUri(httpWebRequest.RequestUri);
        }

        /// <summary>
        /// Exact lowercase host names; VerifyDownloadUrl compares against them after ValidateUri
        /// has passed.
        /// </summary>
        private static readonly List<string> _downloadDomains = new List<string> {"downloadmirror.intel.com", "dcmirror-tst.intel.com"};

        /// <summary>
        /// Passes only URLs that clear ValidateUri and whose host exactly matches a listed host;
        /// parse failures and null input return false through the catch.
        /// </summary>
        public static bool VerifyDownloadUrl(string downloadUrl)
        {
            try
            {
                Uri uri = new Uri(downloadUrl);
                if (!ValidateUri(uri)) return false;
                return _downloadDomains.Contains(uri.Host.ToLower());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the file read-only and hashes all of it; a missing or locked file makes the open
        /// throw.
        /// </summary>
        public static string CalculateFileHash(string fileToHashFullPath)
        {
            using (FileStream stream = File.OpenRead(fileToHashFullPath))
            {
                return ComputeHash(stream);
            }
        }

        /// <summary>
        /// Hashes from the stream's current position to its end, so callers must rewind first; the
        /// 16-byte digest becomes 32 lowercase hex characters, two per byte.
        /// </summary>
        public static string ComputeHash(Stream inputStream)
        {
            string hashResult;
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(inputStream))
                {
                    sb.Append(b.ToString("x2"));
                }
                hashResult = sb.ToString();
            }
            return hashResult;
        }
    }
}
