/*
 * Performs static checks on request and download URLs and computes MD5 file hashes. ValidateUri
 * accepts hosts ending in ".vendor.example", plus one staging host when Common reports a dev or
 * beta build, and requires https only when Common.IsProdBuild is true. VerifyDownloadUrl adds a
 * second filter that allows only the two listed download hosts.
 */
namespace DSAUtility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Text;

    public static class SecurityController
    {
        private static readonly List<string> _downloadDomains = new List<string> { "downloadmirror.vendor.example", "dcmirror-tst.vendor.example" };

        public static bool ValidateUrl(string url)
        {
            // A relative or malformed string makes the Uri constructor throw here; unlike
            // VerifyDownloadUrl, this method does not catch it.
            return ValidateUri(new Uri(url, UriKind.Absolute));
        }

        public static bool ValidateUri(Uri uri)
        {
            // Must be .vendor.example
            if (Common.IsDevBuild() || Common.IsBetaBuild())
            {
                // The leading dot in the suffix rejects the bare host "vendor.example" and hosts
                // like "xvendor.example".
                if (!uri.Host.ToLower().EndsWith(".vendor.example") &&
                    uri.Host.ToLowerInvariant() != "staging.partner.example")
                {
                    return false;
                }
            }
            else
            {
                if (!uri.Host.ToLower().EndsWith(".vendor.example"))
                {
                    return false;
                }
            }

            return !Common.IsProdBuild() || uri.Scheme == Uri.UriSchemeHttps;
        }

        public static bool ValidateHttpWebRequest(HttpWebRequest httpWebRequest)
        {
            return ValidateUri(httpWebRequest.RequestUri);
        }

        public static bool VerifyDownloadUrl(string downloadUrl)
        {
            try
            {
                var uri = new Uri(downloadUrl);
                if (!ValidateUri(uri))
                {
                    return false;
                }

                // A host must pass ValidateUri and also appear exactly in the list. For example,
                // "a.vendor.example" passes the suffix check but fails here.
                return _downloadDomains.Contains(uri.Host.ToLower());
            }
            catch
            {
                // Ignored
            }

            // Reached when the constructor throws on a null or malformed string, because the catch
            // swallows every exception.
            return false;
        }

        public static string CalculateFileHash(string fileToHashFullPath)
        {
            using (var file = File.OpenRead(fileToHashFullPath))
            {
                return ComputeHash(file);
            }
        }

        public static string ComputeHash(Stream inputStream)
        {
            string hash;

            using (MD5 md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(inputStream))
                {
                    // "x2" writes two lowercase hex digits per byte, so the 16-byte MD5 digest
                    // becomes a 32-character string.
                    sb.Append(b.ToString("x2"));
                }

                hash = sb.ToString();
            }

            return hash;
        }
    }
}
