using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace DSAUtility
{
    /// <summary>
    /// Downloads files from the vendor's servers.
    /// </summary>
    public class DownloadController : LoggingBaseClass
    {
        /// <summary>
        /// In milliseconds, so 100 s; it limits both the wait for a response and each read.
        /// </summary>
        public const int RESPONSE_TIMEOUT = 100 * 1000;

        private static readonly DownloadController _instance = new DownloadController();
        private static string _dsaUserAgent = "DSA";

        // Windows GUID for the Downloads folder
        private static Guid _folderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        private readonly FileHelper _fileHelper = new FileHelper();

        private DownloadController()
        {
        }

        public static DownloadController GetInstance()
        {
            return _instance;
        }

        public static string DsaUserAgent
        {
            get => _dsaUserAgent;
            // The prefix is added to the given value, not to the current one, so setting "x" twice
            // still gives "DSA x". Before any set the agent is "DSA".
            set => _dsaUserAgent = "DSA " + value;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath(ref Guid id, uint flags, IntPtr token, out IntPtr path);

        /// <summary>
        /// The user's Downloads folder (the Windows known folder; the profile's Downloads folder where there is none).
        /// </summary>
        public static string GetUsersDownloadDirectory()
        {
            try
            {
                // 0 is S_OK; any other result falls through to the profile folder below.
                if (SHGetKnownFolderPath(ref _folderDownloads, 0, IntPtr.Zero, out var path) == 0)
                {
                    var downloadDirectory = Marshal.PtrToStringUni(path);
                    // The shell allocates the string with the COM task allocator, so it is freed
                    // that way once copied.
                    Marshal.FreeCoTaskMem(path);
                    return downloadDirectory;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No Windows shell: fall back to the profile's Downloads folder
            }

            var profileDownloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(profileDownloads);
            return profileDownloads;
        }

        /// <summary>
        /// Downloads a file, overwriting it if it exists.
        /// </summary>
        /// <param name="uri">The file's URL; it must be one of the vendor's.</param>
        /// <param name="filename">Where to write the file.</param>
        /// <param name="onProgress">Called with the bytes downloaded and the size after each block; false stops the download.</param>
        /// <exception cref="OperationCanceledException">onProgress stopped the download; the partial file is deleted.</exception>
        public void DownloadFileToFilename(Uri uri, string filename, Func<long, long, bool> onProgress = null)
        {
            TraceMethodStart($"uri: {uri}, filename: {filename}");
            // Both checks run before the request, so a rejected URL or path never reaches the
            // network or the disk.
            if (!SecurityController.ValidateUri(uri))
            {
                throw new Exception($"Invalid URL: {uri}");
            }

            if (_fileHelper.IsFileSafe(filename) != FileHelper.PathSafetyEnum.SafeFile)
            {
                throw new Exception($"{filename} is not safe");
            }

            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.UserAgent = DsaUserAgent;
            request.Timeout = RESPONSE_TIMEOUT;
            request.ReadWriteTimeout = RESPONSE_TIMEOUT;
            request.Proxy = WebRequest.DefaultWebProxy;

            long size, downloaded = 0;
            var stopped = false;
            // FileMode.Create truncates an existing file, and FileShare.None keeps others out
            // while it is written.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var content = response.GetResponseStream())
            using (var file = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // -1 when the server sends no Content-Length; the callback then sees -1 and the
                // length check below is skipped.
                size = response.ContentLength;
                var buffer = new byte[64 * 1024];
                int read;
                while ((read = content.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                    downloaded += read;
                    // Called after the block is written, so downloaded already includes it.
                    if (onProgress != null && !onProgress(downloaded, size))
                    {
                        stopped = true;
                        break;
                    }
                }
            }

            // Runs after the using blocks have closed the file, which File.Delete needs because it
            // was opened with FileShare.None.
            if (stopped || (size >= 0 && downloaded != size))
            {
                File.Delete(filename);
                if (stopped)
                {
                    throw new OperationCanceledException($"Download of {uri} stopped");
                }

                throw new WebException($"Sizes don't match: Content-Length {size} != bytes downloaded {downloaded}");
            }

            TraceMethodEnd($"{downloaded} bytes");
        }
    }
}
