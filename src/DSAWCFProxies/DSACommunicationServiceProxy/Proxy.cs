#pragma warning disable 1591

namespace DSACommunicationServiceProxy {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InstallDetail", Namespace="http://schemas.datacontract.org/2004/07/DSACore.WcfModels")]
    public class InstallDetail : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string CommandParametersField;
        
        private string DownloadDirectoryField;
        
        private string FileHashField;
        
        private string FileNameField;
        
        private long FileSizeField;
        
        private string HardwareSignatureField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CommandParameters {
            get {
                return this.CommandParametersField;
            }
            set {
                this.CommandParametersField = value;
            }
        }

        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DownloadDirectory {
            get {
                return this.DownloadDirectoryField;
            }
            set {
                this.DownloadDirectoryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileHash {
            get {
                return this.FileHashField;
            }
            set {
                this.FileHashField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName {
            get {
                return this.FileNameField;
            }
            set {
                this.FileNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FileSize {
            get {
                return this.FileSizeField;
            }
            set {
                this.FileSizeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HardwareSignature {
            get {
                return this.HardwareSignatureField;
            }
            set {
                this.HardwareSignatureField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AutoDetectDetails", Namespace="http://schemas.datacontract.org/2004/07/DSACore.WcfModels")]
    public class AutoDetectDetails : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private int AvailableUpdatesField;

        private long TicksField;
        
        private bool UserInitiatedScanField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AvailableUpdates {
            get {
                return this.AvailableUpdatesField;
            }
            set {
                this.AvailableUpdatesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Ticks {
            get {
                return this.TicksField;
            }
            set {
                this.TicksField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UserInitiatedScan {
            get {
                return this.UserInitiatedScanField;
            }
            set {
                this.UserInitiatedScanField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DsaClient : System.ServiceModel.ClientBase<DSACommunicationServiceProxy.IDsa>, DSACommunicationServiceProxy.IDsa, System.IDisposable {
        
        public DsaClient() {
        }
        
        public DsaClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DsaClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DsaClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DsaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public string GetLogDirectorySetting() {
            return base.Channel.GetLogDirectorySetting();
        }
        
        public System.Threading.Tasks.Task<string> GetLogDirectorySettingAsync() {
            return base.Channel.GetLogDirectorySettingAsync();
        }
        
        public void SetLogDirectorySetting(string value) {
            base.Channel.SetLogDirectorySetting(value);
        }
        
        public System.Threading.Tasks.Task SetLogDirectorySettingAsync(string value) {
            return base.Channel.SetLogDirectorySettingAsync(value);
        }
        
        public string GetDownloadDirectorySetting() {
            return base.Channel.GetDownloadDirectorySetting();
        }
        
        public System.Threading.Tasks.Task<string> GetDownloadDirectorySettingAsync() {
            return base.Channel.GetDownloadDirectorySettingAsync();
        }
        
        public void SetDownloadDirectorySetting(string value) {
            base.Channel.SetDownloadDirectorySetting(value);
        }
        
        public System.Threading.Tasks.Task SetDownloadDirectorySettingAsync(string value) {
            return base.Channel.SetDownloadDirectorySettingAsync(value);
        }
        
        public System.Nullable<int> GetConcurrentDownloadsSetting() {
            return base.Channel.GetConcurrentDownloadsSetting();
        }
        
        public System.Threading.Tasks.Task<System.Nullable<int>> GetConcurrentDownloadsSettingAsync() {
            return base.Channel.GetConcurrentDownloadsSettingAsync();
        }
        
        public void SetConcurrentDownloadsSetting(int value) {
            base.Channel.SetConcurrentDownloadsSetting(value);
        }
        
        public System.Threading.Tasks.Task SetConcurrentDownloadsSettingAsync(int value) {
            return base.Channel.SetConcurrentDownloadsSettingAsync(value);
        }
        
        public DSACommunicationServiceProxy.AutoCheckScanFrequency GetAutoCheckScanFrequencySetting() {
            return base.Channel.GetAutoCheckScanFrequencySetting();
        }
        
        public System.Threading.Tasks.Task<DSACommunicationServiceProxy.AutoCheckScanFrequency> GetAutoCheckScanFrequencySettingAsync() {
            return base.Channel.GetAutoCheckScanFrequencySettingAsync();
        }
        
        public void SetAutoCheckScanFrequencySetting(DSACommunicationServiceProxy.AutoCheckScanFrequency value) {
            base.Channel.SetAutoCheckScanFrequencySetting(value);
        }
        
        public System.Threading.Tasks.Task SetAutoCheckScanFrequencySettingAsync(DSACommunicationServiceProxy.AutoCheckScanFrequency value) {
            return base.Channel.SetAutoCheckScanFrequencySettingAsync(value);
        }
        
        public DSACommunicationServiceProxy.LanguageSetting GetLanguageSetting() {
            return base.Channel.GetLanguageSetting();
        }
        
        public System.Threading.Tasks.Task<DSACommunicationServiceProxy.LanguageSetting> GetLanguageSettingAsync() {
            return base.Channel.GetLanguageSettingAsync();
        }
        
        public void SetLanguageSetting(DSACommunicationServiceProxy.LanguageSetting value) {
            base.Channel.SetLanguageSetting(value);
        }
        
        public System.Threading.Tasks.Task SetLanguageSettingAsync(DSACommunicationServiceProxy.LanguageSetting value) {
            return base.Channel.SetLanguageSettingAsync(value);
        }
        
        public DSACommunicationServiceProxy.SourceEnvironment GetSourceEnvironmentSetting() {
            return base.Channel.GetSourceEnvironmentSetting();
        }
        
        public System.Threading.Tasks.Task<DSACommunicationServiceProxy.SourceEnvironment> GetSourceEnvironmentSettingAsync() {
            return base.Channel.GetSourceEnvironmentSettingAsync();
        }
        
        public void SetSourceEnvironmentSetting(DSACommunicationServiceProxy.SourceEnvironment value) {
            base.Channel.SetSourceEnvironmentSetting(value);
        }
        
        public System.Threading.Tasks.Task SetSourceEnvironmentSettingAsync(DSACommunicationServiceProxy.SourceEnvironment value) {
            return base.Channel.SetSourceEnvironmentSettingAsync(value);
        }
        
        public bool GetOverrideIntelDetectionSetting() {
            return base.Channel.GetOverrideIntelDetectionSetting();
        }
        
        public System.Threading.Tasks.Task<bool> GetOverrideIntelDetectionSettingAsync() {
            return base.Channel.GetOverrideIntelDetectionSettingAsync();
        }
        
        public void SetOverrideIntelDetectionSetting(bool value) {
            base.Channel.SetOverrideIntelDetectionSetting(value);
        }
        
        public System.Threading.Tasks.Task SetOverrideIntelDetectionSettingAsync(bool value) {
            return base.Channel.SetOverrideIntelDetectionSettingAsync(value);
        }

        public void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory) {
            base.Channel.SetSessionDownloadDirectory(sessionId, downloadDirectory);
        }
        
        public System.Threading.Tasks.Task SetSessionDownloadDirectoryAsync(ulong sessionId, string downloadDirectory) {
            return base.Channel.SetSessionDownloadDirectoryAsync(sessionId, downloadDirectory);
        }
        
        public DSACommunicationServiceProxy.InstallDetail GetInstallDetail(ulong sessionId, int recordId) {
            return base.Channel.GetInstallDetail(sessionId, recordId);
        }
        
        public System.Threading.Tasks.Task<DSACommunicationServiceProxy.InstallDetail> GetInstallDetailAsync(ulong sessionId, int recordId) {
            return base.Channel.GetInstallDetailAsync(sessionId, recordId);
        }
        
        public void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath) {
            base.Channel.SetArchiveExtractPath(sessionId, recordId, extractPath);
        }
        
        public System.Threading.Tasks.Task SetArchiveExtractPathAsync(ulong sessionId, int recordId, string extractPath) {
            return base.Channel.SetArchiveExtractPathAsync(sessionId, recordId, extractPath);
        }

        public AutoDetectDetails GetLastScanDetails() {
            return base.Channel.GetLastScanDetails();
        }
        
        public System.Threading.Tasks.Task<AutoDetectDetails> GetLastScanDetailsAsync() {
            return base.Channel.GetLastScanDetailsAsync();
        }

        public string GetCultureFromLanguageSetting(DSACommunicationServiceProxy.LanguageSetting languageSetting, string currentCultureName) {
            return base.Channel.GetCultureFromLanguageSetting(languageSetting, currentCultureName);
        }
        
        public System.Threading.Tasks.Task<string> GetCultureFromLanguageSettingAsync(DSACommunicationServiceProxy.LanguageSetting languageSetting, string currentCultureName) {
            return base.Channel.GetCultureFromLanguageSettingAsync(languageSetting, currentCultureName);
        }

#region IDisposable Support
        void System.IDisposable.Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            try
            {
                if (this.State != System.ServiceModel.CommunicationState.Faulted)
                {
                    this.Close();
                }
            }
            finally
            {
                if (this.State != System.ServiceModel.CommunicationState.Closed)
                {
                    this.Abort();
                }
            }
        }

        ~DsaClient()
        {
            Dispose(false);
        }
#endregion IDisposable Support
    }
}

#pragma warning restore 1591
