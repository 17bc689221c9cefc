/*
 * Passes the download controller's per-user download directory lookup through to Program.
 */
using DSAUtility;

namespace DSAServiceHelper {
    internal class Resolve {
        internal static string GetUsersDownloadDirectory() {
            return DownloadController.GetUsersDownloadDirectory();
        }
    }
}
