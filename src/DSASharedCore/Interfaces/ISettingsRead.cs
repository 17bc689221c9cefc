/*
 * Typed, read-only view of application settings. SettingsReadController implements it with
 * validation and defaults, and ConfigurationController depends only on this interface and uses
 * just the data source directory from it.
 */
using System;
using DSASharedCore.Models;

namespace DSASharedCore.Interfaces
{
    public interface ISettingsRead
    {
        string GetLogDirectory();
        LanguageSetting GetLanguageSetting();
        SourceEnvironment GetSourceEnvironment();
        bool GetOverrideIntelDetection();
        int GetConcurrentDownloads();
        string GetDownloadDirectory();
        AutoCheckScanFrequency GetAutoCheckScanFrequency();
        DateTime GetAutoCheckScanLastScan();
        DateTime GetAutoCheckScanNextScan();
        int GetNumberUpdatesAvailable();
        bool GetUserInitiatedScan();
        string GetDataSourceDirectory();
        bool GetTelemetryOptIn();
        string GetTelemetryDirectory();
        int GetTelemetryUploadFrequency();
    }
}
