/*
 * Raw typed access to stored settings by name; reads return null when a setting is absent, and
 * each save writes one value.
 */
using System;

namespace DSASharedCore.Interfaces
{
    public interface ISettingsSource
    {
        int? ReadIntSetting(string settingName);
        string ReadStringSetting(string settingName);
        bool? ReadBoolSetting(string settingName);
        DateTime? ReadDateTimeSetting(string settingName);

        void SaveIntSetting(string settingName, int value);
        void SaveStringSetting(string settingName, string value);
        void SaveBoolSetting(string settingName, bool value);
        void SaveDateTimeSetting(string settingName, DateTime value);
    }
}
