/*
 * Defines shared enumerations and no logic: a language choice with and without a system-default
 * entry, a source environment, a match mode for node filters, WMI driver property keys, and a
 * telemetry vocabulary of events, sessions, detail keys and the value kinds reported under them.
 * Every member carries an explicit integer, so adding or reordering members leaves existing
 * numbers unchanged, and any stored or transmitted integer keeps its meaning only while these
 * values stay as written. Several lists share member names but not always numbers, so converting
 * between them by integer needs care.
 */
namespace DSASharedCore.Models
{
    /// <summary>
    /// Mirrors UserLanguage member for member at 0 through 10 and adds SystemDefault at -1, so a
    /// plain integer cast carries each named language across, for example Ja is 6 in both, while
    /// casting SystemDefault yields a UserLanguage value with no named member.
    /// default(LanguageSetting) is En, not SystemDefault.
    /// </summary>
    public enum LanguageSetting
    {
        SystemDefault = -1,
        En = 0,
        Fr = 1,
        De = 2,
        Es = 3,
        It = 4,
        PtBr = 5,
        Ja = 6,
        Ru = 7,
        Ko = 8,
        ZhCn = 9,
        ZhTw = 10
    }

    /// <summary>
    /// Production holds 0, so default(SourceEnvironment) and any unset field of this type read as
    /// Production.
    /// </summary>
    public enum SourceEnvironment
    {
        Production = 0,
        Test = 1,
        Dev = 2
    }

    /// <summary>
    /// Exact holds 0, so an unset value of this type means Exact.
    /// </summary>
    public enum SystemGatherNodeFilterMatch
    {
        Exact = 0,
        Contains = 1
    }

    public enum TelemetryAppNameValueEnum
    {
        Service = 0,
        Tray = 1,
        Update = 2
    }

    /// <summary>
    /// Matches TelemetryInstallKindEnum in both names and values, with All at 0 and Individual at
    /// 1.
    /// </summary>
    public enum TelemetryDownloadKindEnum
    {
        All = 0,
        Individual = 1
    }

    /// <summary>
    /// Numbers run from 0 to 34 with no gaps or repeats, so 34 is the highest event value.
    /// </summary>
    public enum TelemetryEvent
    {
        Download = 0,
        ExternalApiSuccess = 1,
        ExternalApiFailedRequest = 2,
        ExternalApiMalformedRequest = 3,
        HandledException = 4,
        Install = 5,
        InstallerExitCode = 6,
        InvalidCertificate = 7,
        SetSetting = 8,
        RestApiBadReferrer = 9,
        RestApiBadVersion = 10,
        RestApiFailedRequest = 11,
        RestApiInvalidOrigin = 12,
        RestApiMalformedRequest = 13,
        RestApiNoOrigin = 14,
        RestApiNoReferrer = 15,
        RestApiSuccess = 16,
        RestApiTestImage = 17,
        RestApiUnknownMethod = 18,
        ScanDevicesDriversXml = 19,
        ScanDevice = 20,
        ScanDriver = 21,
        TrayCheckForDrivers = 22,
        TrayIcip = 23,
        TrayError = 24,
        TrayExit = 25,
        TrayFrequentlyAskedQuestions = 26,
        TrayGetSupport = 27,
        TrayPollError = 28,
        TraySettings = 29,
        UnexpectedData = 30,
        UnhandledException = 31,
        UpdateError = 32,
        UpdatePoll = 33,
        UpdateSuccess = 34
    }

    /// <summary>
    /// Detail keys are numbered 0 to 59 independently of TelemetrySessionDetail. Both lists start
    /// with AppName at 0, but ExternalApiName is 41 here and 1 there, so the two lists cannot be
    /// exchanged by integer.
    /// </summary>
    public enum TelemetryEventDetail
    {
        AppName = 0,
        BiosVersionFull = 1,
        BiosVersionComparison = 2,
        BiosVersionCount = 3,
        Count = 4,
        CommonComputerManufacturer = 5,
        CommonComputerModel = 6,
        CommonOsBuild = 7,
        CommonOsLanguage = 8,
        CommonOsName = 9,
        CommonOsVersion = 10,
        CommonIcipGuid = 11,
        ComputerManufacturer = 12,
        ComputerModel = 13,
        Culture = 14,
        DeviceClassGuid = 15,
        DeviceId = 16,
        DeviceIdDev = 17,
        DeviceIdVid = 18,
        DeviceIdPid = 19,
        DeviceIdRev = 20,
        DeviceIdSubsys = 21,
        DeviceIdVen = 22,
        DeviceName = 23,
        DCRecordId = 24,
        DownloadType = 25,
        DriverDeviceId = 26,
        DriverDeviceIdDev = 27,
        DriverDeviceIdVid = 28,
        DriverDeviceIdPid = 29,
        DriverDeviceIdRev = 30,
        DriverDeviceIdSubsys = 31,
        DriverDeviceIdVen = 32,
        DriverInfFile = 33,
        DriverIsOemCustomized = 34,
        DriverManufacturer = 35,
        DriverReleaseDate = 36,
        DriverVersion = 37,
        EpmId = 38,
        ExceptionType = 39,
        ExternalApiFailureKind = 40,
        ExternalApiName = 41,
        HandledExceptionKind = 42,
        Hostname = 43,
        IcipInstalled = 44,
        InstallType = 45,
        IsLatest = 46,
        ProcessExitCode = 47,
        RegistryKeyName = 48,
        RestApiFailureKind = 49,
        RestApiName = 50,
        SelfUpdateResult = 51,
        SettingAutoCheckScanFrequency = 52,
        SettingDownloadDirectory = 53,
        SettingLanguage = 54,
        SettingLogDirectory = 55,
        TrayFailureKind = 56,
        UnexpectedDataKind = 57,
        UpdateCurrentVersion = 58,
        UpdateLatestVersion = 59
    }

    /// <summary>
    /// Members 0 to 3 match TelemetryRestApiFailureKindEnum in name and value. Members 4 to 6 exist
    /// only here, so casting one of them to the REST list yields a value with no named member.
    /// </summary>
    public enum TelemetryExternalApiFailureKindEnum
    {
        HttpRequestFailure = 0,
        NoInternet = 1,
        Unclassified = 2,
        NoSessionDownloadDirectory = 3,
        UnknownSession = 4,
        UnknownDownloadCenterRecord = 5,
        UnknownSessionDownloadDirectory = 6
    }

    /// <summary>
    /// Shares most names with TelemetryRestApiNameValueEnum but not the numbers. Install is 5 here
    /// and 6 there, so an integer cast of Install into the REST list lands on Image.
    /// </summary>
    public enum TelemetryExternalApiNameValueEnum
    {
        Download = 0,
        DownloadCancel = 1,
        DownloadProgress = 2,
        GetDownloads = 3,
        GetProductsAndDownloads = 4,
        Install = 5,
        InstallCancel = 6,
        InstallProgress = 7,
        IsLatest = 8,
        Update = 9
    }

    /// <summary>
    /// Success holds 0, so a zero-initialized or default result reads as success. OptedOut at 5 is
    /// separate from the failure members numbered 1 to 4.
    /// </summary>
    public enum TelemetryFlushResult
    {
        Success = 0,
        FailureFlush = 1,
        FailureNotInitialized = 2,
        FailureOpenSessions = 3,
        FailureException = 4,
        OptedOut = 5
    }

    public enum TelemetryHandledExceptionKindEnum
    {
        DefaultNetworkCredentialFailed = 0,
        FailedIcipCommand = 1,
        FailedToClearScanAfterRebootFlag = 2,
        FailedToDeleteInstallStates = 3,
        FailedToDeleteInstallStatesNotNeeded = 4,
        FailedToGetPreviousScanData = 5,
        FailedSettingsDialog = 6,
        TrayGetCultureSettingError = 7,
        TraySetCultureError = 8
    }

    public enum TelemetryInstallKindEnum
    {
        All = 0,
        Individual = 1
    }

    public enum TelemetryOemCustomizedValueEnum
    {
        Yes = 0,
        No = 1,
        NotDetermined = 2
    }

    public enum TelemetryRestApiFailureKindEnum
    {
        HttpRequestFailure = 0,
        NoInternet = 1,
        Unclassified = 2,
        NoSessionDownloadDirectory = 3
    }

    public enum TelemetryRestApiNameValueEnum
    {
        Download = 0,
        DownloadCancel = 1,
        DownloadProgress = 2,
        Error = 3,
        GetProductsAndDownloads = 4,
        Image = 5,
        Install = 6,
        InstallCancel = 7,
        InstallProgress = 8,
        IsLatest = 9,
        Ping = 10,
        ReportSave = 11,
        Update = 12
    }

    /// <summary>
    /// Success holds 0, so a default value of this type reads as Success, not Failure.
    /// </summary>
    public enum TelemetryResultValueEnum
    {
        Success = 0,
        Failure = 1
    }

    public enum TelemetrySession
    {
        AppStart = 0,
        ExternalApiCall = 1,
        HandledException = 2,
        InvalidCertificate = 3,
        RestApiCall = 4,
        Scan = 5,
        TrayPoll = 6,
        UnexpectedData = 7,
        UnhandledException = 8,
        Update = 9,
        UpdatePoll = 10,
        UserAction = 11
    }

    public enum TelemetrySessionDetail
    {
        AppName = 0,
        ExternalApiName = 1,
        RestApiName = 2,
        ScanInitiatedBy = 3,
        ScanType = 4,
        UpdateType = 5,
        UserActionName = 6
    }

    /// <summary>
    /// Custom is the only member and also the default value.
    /// </summary>
    public enum TelemetrySettingKindEnum
    {
        Custom = 0
    }

    public enum TelemetryTrayPollErrorKindEnum
    {
        Unclassified = 0,
        NoEndPoint = 1
    }

    public enum TelemetryUnexpectedDataKindEnum
    {
        DriverDateComparisonScan = 0,
        DriverDateComparisonInstall = 1,
        DriverNotFoundAfterInstallWmi = 2,
        DriverNotFoundAfterInstallWmiOld = 3,
        ExistingSystemInventoryNode = 4,
        IntelSystemBiosBadRegistry = 5,
        IntelSystemBiosBadWmi = 6,
        IntelSystemBiosException = 7,
        IntelSystemBiosNotEnoughParts = 8,
        IntelSystemBiosRegistry = 9,
        IntelSystemBiosUsedBadWmi = 10,
        IntelSystemNotFound = 11
    }

    public enum TelemetryUpdateKindEnum
    {
        Poll = 0,
        RestApi = 1
    }

    /// <summary>
    /// Numbers here are independent of TelemetryEvent: Exit is 1 here while TrayExit is 25 there.
    /// </summary>
    public enum TelemetryUserActionValueEnum
    {
        CheckForNewDrivers = 0,
        Exit = 1,
        FrequentlyAskedQuestions = 2,
        GetSupport = 3,
        Icip = 4,
        Settings = 5
    }

    /// <summary>
    /// Holds the same eleven languages at the same values as LanguageSetting, without
    /// SystemDefault, so every value here casts to a named LanguageSetting member.
    /// </summary>
    public enum UserLanguage
    {
        En = 0,
        Fr = 1,
        De = 2,
        Es = 3,
        It = 4,
        PtBr = 5,
        Ja = 6,
        Ru = 7,
        Ko = 8,
        ZhCn = 9,
        ZhTw = 10
    }

    /// <summary>
    /// Unknown holds 0, so an unset property key defaults to Unknown rather than to a real
    /// property.
    /// </summary>
    public enum WmiDriverProperty
    {
        Unknown = 0,
        DriverProviderName = 1,
        DriverName = 2,
        DriverVersion = 3,
        DriverDate = 4,
        DeviceLocation = 5
    }
}
