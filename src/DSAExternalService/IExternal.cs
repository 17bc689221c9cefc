using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace DSAExternalService
{
    /// <summary>
    /// Each interface is its own WCF contract, and only members marked OperationContract are
    /// exposed to callers.
    /// </summary>
    [ServiceContract]
    public interface IDetection
    {
        /// <summary>
        /// Gets drivers/bios for product
        /// </summary>
        /// <param name="language">ISO 639-2/T language code</param>
        /// <param name="country">ISO 3166-1 alpha-2 country code</param>
        [OperationContract]
        DetectionResult GetProductsAndDownloads(string language, string country);
    }

    /// <summary>
    /// Progress is polled per session and comes back as a list of statuses, while cancellation
    /// targets a single download id within that session.
    /// </summary>
    [ServiceContract]
    public interface IDownload
    {
        /// <summary>
        /// Starts the download process.
        /// </summary>
        [OperationContract]
        void StartDownload(ulong sessionId, List<int> downloadIds);

        /// <summary>
        /// Gets the download progress.
        /// </summary>
        [OperationContract]
        List<DSARestService.ClientModels.DownloadStatus> DownloadProgress(ulong sessionId);

        /// <summary>
        /// Cancels the download.
        /// </summary>
        [OperationContract]
        void CancelDownload(ulong sessionId, int downloadId);
    }

    /// <summary>
    /// Installs use the same sessionId and download ids as IDownload, so each item keeps its
    /// download id across both contracts.
    /// </summary>
    [ServiceContract]
    public interface IInstall
    {
        /// <summary>
        /// Starts the install.
        /// </summary>
        [OperationContract]
        void StartInstall(ulong sessionId, List<int> downloadIds);

        /// <summary>
        /// Gets the install progress.
        /// </summary>
        [OperationContract]
        List<DSARestService.ClientModels.InstallStatus> InstallProgress(ulong sessionId);

        /// <summary>
        /// Cancels the install.
        /// </summary>
        [OperationContract]
        void CancelInstall(ulong sessionId, int downloadId);
    }

    [ServiceContract]
    public interface ISelfUpdate
    {
        /// <summary>
        /// Determines whether this is the latest.
        /// </summary>
        [OperationContract]
        DSARestService.ClientModels.IsLatestResult IsLatest();
    }
}
