namespace DSACommunicationServiceProxy
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSACommunicationServiceProxy.IDsa")]
    public interface IDsa
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetLogDirectorySettingResponse")]
        string GetLogDirectorySetting();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetLogDirectorySettingResponse")]
        System.Threading.Tasks.Task<string> GetLogDirectorySettingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetLogDirectorySettingResponse")]
        void SetLogDirectorySetting(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLogDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetLogDirectorySettingResponse")]
        System.Threading.Tasks.Task SetLogDirectorySettingAsync(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetDownloadDirectorySettingResponse")]
        string GetDownloadDirectorySetting();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/GetDownloadDirectorySettingResponse")]
        System.Threading.Tasks.Task<string> GetDownloadDirectorySettingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetDownloadDirectorySettingResponse")]
        void SetDownloadDirectorySetting(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetDownloadDirectorySetting", ReplyAction="http://tempuri.org/ISettings/SetDownloadDirectorySettingResponse")]
        System.Threading.Tasks.Task SetDownloadDirectorySettingAsync(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/GetConcurrentDownloadsSettingResponse")]
        System.Nullable<int> GetConcurrentDownloadsSetting();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/GetConcurrentDownloadsSettingResponse")]
        System.Threading.Tasks.Task<System.Nullable<int>> GetConcurrentDownloadsSettingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/SetConcurrentDownloadsSettingResponse")]
        void SetConcurrentDownloadsSetting(int value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetConcurrentDownloadsSetting", ReplyAction="http://tempuri.org/ISettings/SetConcurrentDownloadsSettingResponse")]
        System.Threading.Tasks.Task SetConcurrentDownloadsSettingAsync(int value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
        AutoCheckScanFrequency GetAutoCheckScanFrequencySetting();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/GetAutoCheckScanFrequencySettingResponse")]
        System.Threading.Tasks.Task<AutoCheckScanFrequency> GetAutoCheckScanFrequencySettingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
        void SetAutoCheckScanFrequencySetting(AutoCheckScanFrequency value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySetting", ReplyAction="http://tempuri.org/ISettings/SetAutoCheckScanFrequencySettingResponse")]
        System.Threading.Tasks.Task SetAutoCheckScanFrequencySettingAsync(AutoCheckScanFrequency value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetLanguageSettingResponse")]
        LanguageSetting GetLanguageSetting();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/GetLanguageSettingResponse")]
        System.Threading.Tasks.Task<LanguageSetting> GetLanguageSettingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
        void SetLanguageSetting(LanguageSetting value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetLanguageSetting", ReplyAction="http://tempuri.org/ISettings/SetLanguageSettingResponse")]
        System.Threading.Tasks.Task SetLanguageSettingAsync(LanguageSetting value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/GetSourceEnvironmentSettingResponse")]
        SourceEnvironment GetSourceEnvironmentSetting();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/GetSourceEnvironmentSettingResponse")]
        System.Threading.Tasks.Task<SourceEnvironment> GetSourceEnvironmentSettingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/SetSourceEnvironmentSettingResponse")]
        void SetSourceEnvironmentSetting(SourceEnvironment value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSourceEnvironmentSetting", ReplyAction="http://tempuri.org/ISettings/SetSourceEnvironmentSettingResponse")]
        System.Threading.Tasks.Task SetSourceEnvironmentSettingAsync(SourceEnvironment value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/GetOverrideIntelDetectionSettingResponse")]
        bool GetOverrideIntelDetectionSetting();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/GetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/GetOverrideIntelDetectionSettingResponse")]
        System.Threading.Tasks.Task<bool> GetOverrideIntelDetectionSettingAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/SetOverrideIntelDetectionSettingResponse")]
        void SetOverrideIntelDetectionSetting(bool value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetOverrideIntelDetectionSetting", ReplyAction="http://tempuri.org/ISettings/SetOverrideIntelDetectionSettingResponse")]
        System.Threading.Tasks.Task SetOverrideIntelDetectionSettingAsync(bool value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownload/SetSessionDownloadDirectoryResponse")]
        void SetSessionDownloadDirectory(ulong sessionId, string downloadDirectory);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDownload/SetSessionDownloadDirectory", ReplyAction="http://tempuri.org/IDownload/SetSessionDownloadDirectoryResponse")]
        System.Threading.Tasks.Task SetSessionDownloadDirectoryAsync(ulong sessionId, string downloadDirectory);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        InstallDetail GetInstallDetail(ulong sessionId, int recordId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        System.Threading.Tasks.Task<InstallDetail> GetInstallDetailAsync(ulong sessionId, int recordId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/SetArchiveExtractPath", ReplyAction="http://tempuri.org/IInstall/SetArchiveExtractPathResponse")]
        void SetArchiveExtractPath(ulong sessionId, int recordId, string extractPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/SetArchiveExtractPath", ReplyAction="http://tempuri.org/IInstall/SetArchiveExtractPathResponse")]
        System.Threading.Tasks.Task SetArchiveExtractPathAsync(ulong sessionId, int recordId, string extractPath);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        AutoDetectDetails GetLastScanDetails();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        System.Threading.Tasks.Task<AutoDetectDetails> GetLastScanDetailsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocalization/GetCultureFromLanguageSetting", ReplyAction="http://tempuri.org/ILocalization/GetCultureFromLanguageSettingResponse")]
        string GetCultureFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILocalization/GetCultureFromLanguageSetting", ReplyAction="http://tempuri.org/ILocalization/GetCultureFromLanguageSettingResponse")]
        System.Threading.Tasks.Task<string> GetCultureFromLanguageSettingAsync(LanguageSetting languageSetting, string currentCultureName);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LanguageSetting", Namespace="http://schemas.datacontract.org/2004/07/DSACore")]
    public enum LanguageSetting : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemDefault = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        En = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fr = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        De = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Es = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        It = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PtBr = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ja = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ru = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ko = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZhCn = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ZhTw = 10,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SourceEnvironment", Namespace="http://schemas.datacontract.org/2004/07/DSACore")]
    public enum SourceEnvironment : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Production = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Test = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Dev = 2,
    }
}
