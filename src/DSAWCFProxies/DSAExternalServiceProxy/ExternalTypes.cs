namespace DSAExternalServiceProxy
{
    using System.Runtime.Serialization;

    // The data contracts of the external service (DSAExternalService), as a proxy generator writes them.

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "DetectionResult", Namespace = "http://schemas.datacontract.org/2004/07/DSAExternalService")]
    public class DetectionResult
    {
        [DataMember]
        public Device[] Devices { get; set; }

        [DataMember]
        public SystemInventoryNode Inventory { get; set; }

        [DataMember]
        public ulong SessionId { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "SystemInventoryNode", Namespace = "http://schemas.datacontract.org/2004/07/DSACore")]
    public class SystemInventoryNode
    {
        [DataMember]
        public SystemReportCategory Category { get; set; }

        [DataMember]
        public SystemInventoryNode[] Children { get; set; }

        [DataMember]
        public bool IsValueVariable { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool NameOnly { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "SystemReportCategory", Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public enum SystemReportCategory : int
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Computer = 1,
        [EnumMember] OperatingSystem = 2,
        [EnumMember] Processor = 3,
        [EnumMember] Chipset = 4,
        [EnumMember] Graphics = 5,
        [EnumMember] Audio = 6,
        [EnumMember] NetworkingAndIo = 7,
        [EnumMember] Memory = 8,
        [EnumMember] Storage = 9,
        [EnumMember] Other = 10,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "Device", Namespace = "http://schemas.datacontract.org/2004/07/DSARestService.ClientModels")]
    public class Device
    {
        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string CurrentDriverVersion { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string UnmodifiedCurrentDriverVersion { get; set; }

        [DataMember]
        public AvailableUpdate UpdatedDriver { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "AvailableUpdate", Namespace = "http://schemas.datacontract.org/2004/07/DSARestService.ClientModels")]
    public class AvailableUpdate
    {
        [DataMember]
        public string DcRecordUrl { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DownloadUrl { get; set; }

        [DataMember]
        public string ExtendedDescription { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool Is4Id { get; set; }

        [DataMember]
        public bool IsBlockedByDependency { get; set; }

        [DataMember]
        public bool IsUpdate { get; set; }

        [DataMember]
        public int LearnMoreRecordId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PreInstallMessage { get; set; }

        [DataMember]
        public bool PreviouslyDownloaded { get; set; }

        [DataMember]
        public string ReleaseDate { get; set; }

        [DataMember]
        public bool RequirePreInstallOptIn { get; set; }

        [DataMember]
        public bool ShowMessagePreInstall { get; set; }

        [DataMember]
        public string UnmodifiedVersion { get; set; }

        [DataMember]
        public bool UpdateAllowed { get; set; }

        [DataMember]
        public string Version { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "DownloadStatus", Namespace = "http://schemas.datacontract.org/2004/07/DSARestService.ClientModels")]
    public class DownloadStatus
    {
        [DataMember]
        public long BytesDownloaded { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public long Size { get; set; }

        [DataMember]
        public int Status { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "InstallStatus", Namespace = "http://schemas.datacontract.org/2004/07/DSARestService.ClientModels")]
    public class InstallStatus
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int Status { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "IsLatestResult", Namespace = "http://schemas.datacontract.org/2004/07/DSARestService.ClientModels")]
    public class IsLatestResult
    {
        [DataMember]
        public string CurrentVersion { get; set; }

        [DataMember]
        public bool IsLatest { get; set; }

        [DataMember]
        public string LatestVersion { get; set; }
    }
}
