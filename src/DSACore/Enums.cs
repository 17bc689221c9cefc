/*
 * Shared enumerations for update-check frequency, download and installation progress, language
 * choice, self-update outcome and source environment, each member given an explicit integer value.
 */
namespace DSACore
{
    public enum AutoCheckScanFrequency
    {
        Never = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3,
    }

    public enum DownloadState
    {
        Unstarted = 0,
        Failed = 1,
        Queued = 2,
        Downloading = 3,
        Paused = 4,
        Downloaded = 5,
        /// <summary>
        /// Values jump from 5 to 9; each member's integer comes from its explicit number, not its
        /// position, so 6 to 8 name no member.
        /// </summary>
        Cancelled = 9,
        Unavailable = 10,
        Timeout = 11,
        WriteError = 12,
    }

    public enum InstallationStatus
    {
        Success = 0,
        Failed = 1,
        AwaitingReboot = 2,
        Canceled = 3,
        Unstarted = 4,
        Installing = 5,
        ImmediateReboot = 6,
        CheckingYourSystem = 7,
    }

    public enum LanguageSetting
    {
        /// <summary>
        /// Only SystemDefault (-1) lacks a UserLanguage counterpart; the rest match UserLanguage by
        /// name and value, so integer casts map like to like.
        /// </summary>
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
        ZhTw = 10,
    }

    public enum SelfUpdateResult
    {
        Success = 0,
        NoUpdateNeeded = 1,
        FailedToGetServerVersion = 2,
        FailedToDownloadFile = 3,
        FailedToStartInstaller = 4,
        FailedToGetLocalVersion = 5,
    }

    public enum SourceEnvironment
    {
        Production = 0,
        Test = 1,
        Dev = 2,
    }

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
        ZhTw = 10,
    }
}
