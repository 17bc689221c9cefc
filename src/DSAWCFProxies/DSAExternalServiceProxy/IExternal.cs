namespace DSAExternalServiceProxy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSAExternalServiceProxy.IExternal")]
    public interface IExternal
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetection/GetProductsAndDownloads", ReplyAction="http://tempuri.org/IDetection/GetProductsAndDownloadsResponse")]
        DetectionResult GetProductsAndDownloads(string language, string country);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDetection/GetProductsAndDownloads", ReplyAction="http://tempuri.org/IDetection/GetProductsAndDownloadsResponse")]
        System.Threading.Tasks.Task<DetectionResult> GetProductsAndDownloadsAsync(string language, string country);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/StartDownload", ReplyAction="http://tempuri.org/IDownload/StartDownloadResponse")]
        void StartDownload(ulong sessionId, int[] downloadIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/StartDownload", ReplyAction="http://tempuri.org/IDownload/StartDownloadResponse")]
        System.Threading.Tasks.Task StartDownloadAsync(ulong sessionId, int[] downloadIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/DownloadProgress", ReplyAction="http://tempuri.org/IDownload/DownloadProgressResponse")]
        DownloadStatus[] DownloadProgress(ulong sessionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/DownloadProgress", ReplyAction="http://tempuri.org/IDownload/DownloadProgressResponse")]
        System.Threading.Tasks.Task<DownloadStatus[]> DownloadProgressAsync(ulong sessionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/CancelDownload", ReplyAction="http://tempuri.org/IDownload/CancelDownloadResponse")]
        void CancelDownload(ulong sessionId, int downloadId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/CancelDownload", ReplyAction="http://tempuri.org/IDownload/CancelDownloadResponse")]
        System.Threading.Tasks.Task CancelDownloadAsync(ulong sessionId, int downloadId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/StartInstall", ReplyAction="http://tempuri.org/IInstall/StartInstallResponse")]
        void StartInstall(ulong sessionId, int[] downloadIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/StartInstall", ReplyAction="http://tempuri.org/IInstall/StartInstallResponse")]
        System.Threading.Tasks.Task StartInstallAsync(ulong sessionId, int[] downloadIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/InstallProgress", ReplyAction="http://tempuri.org/IInstall/InstallProgressResponse")]
        InstallStatus[] InstallProgress(ulong sessionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/InstallProgress", ReplyAction="http://tempuri.org/IInstall/InstallProgressResponse")]
        System.Threading.Tasks.Task<InstallStatus[]> InstallProgressAsync(ulong sessionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/CancelInstall", ReplyAction="http://tempuri.org/IInstall/CancelInstallResponse")]
        void CancelInstall(ulong sessionId, int downloadId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/CancelInstall", ReplyAction="http://tempuri.org/IInstall/CancelInstallResponse")]
        System.Threading.Tasks.Task CancelInstallAsync(ulong sessionId, int downloadId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatest", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestResponse")]
        IsLatestResult IsLatest();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISelfUpdate/IsLatest", ReplyAction="http://tempuri.org/ISelfUpdate/IsLatestResponse")]
        System.Threading.Tasks.Task<IsLatestResult> IsLatestAsync();
    }
}
