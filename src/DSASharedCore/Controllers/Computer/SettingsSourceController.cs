/*
 * Stores every setting as a string through DsaSharedCore.Registry and converts values on the way
 * in and out. A null string from GetSettingValue means the key is absent, so the read returns
 * null. A string that cannot be parsed throws a plain Exception naming the value, and callers such
 * as SettingsReadController catch it to fall back to defaults.
 */
using System;
using DSASharedCore.Interfaces;

namespace DSASharedCore.Controllers.Computer
{
	public class SettingsSourceController : ISettingsSource
    {
        public int? ReadIntSetting(string key)
        {
            var response = DsaSharedCore.Registry.GetSettingValue(key);
            if (response == null)
            {
                return null;
            }

            // int.TryParse uses the current culture and SaveIntSetting writes with ToString, so
            // stored integers round-trip.
            if (int.TryParse(response, out int output))
            {
                return output;
            }

            throw new Exception("Failed to parse an int from " + response);
        }

        public string ReadStringSetting(string key)
        {
            var response = DsaSharedCore.Registry.GetSettingValue(key);
            return response;
        }

        public bool? ReadBoolSetting(string key)
        {
            var response = DsaSharedCore.Registry.GetSettingValue(key);
            if (response == null)
            {
                return null;
            }

            // bool.TryParse accepts True or False in any letter case, which matches the strings
            // SaveBoolSetting writes.
            if (bool.TryParse(response, out bool output))
            {
                return output;
            }

            throw new Exception("Failed to parse a bool from " + response);
        }

        public DateTime? ReadDateTimeSetting(string key)
        {
            var response = DsaSharedCore.Registry.GetSettingValue(key);
            if (response == null)
            {
                return null;
            }

            // Dates are stored as their Ticks count. The result has Unspecified kind, and a count
            // outside DateTime's range makes the constructor throw ArgumentOutOfRangeException.
            if (long.TryParse(response, out long temp))
            {
                var output = new DateTime(temp);
                return output;
            }

            throw new Exception("Failed to parse a DateTime from " + response);
        }

        public void SaveIntSetting(string key, int value)
        {
            DsaSharedCore.Registry.SetSettingValue(key, value.ToString());
        }

        public void SaveStringSetting(string key, string value)
        {
            DsaSharedCore.Registry.SetSettingValue(key, value);
        }

        public void SaveBoolSetting(string key, bool value)
        {
            DsaSharedCore.Registry.SetSettingValue(key, value.ToString());
        }

        public void SaveDateTimeSetting(string key, DateTime value)
        {
            DsaSharedCore.Registry.SetSettingValue(key, value.Ticks.ToString());
        }
    }
}
