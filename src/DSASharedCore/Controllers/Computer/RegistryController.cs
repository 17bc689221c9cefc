using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DsaSharedCore;
using DSASharedCore.Models;
using Microsoft.Win32;

namespace DSASharedCore.Controllers.Computer
{
  /// <summary>
  /// Singleton wrapper over the registry. It caches opened hive roots and reads and writes this
  /// application's values under HKLM.
  /// </summary>
  public class RegistryController : LoggingBaseClass
  {
    // Registry Bases
    private static readonly Dictionary<string, RegistryHive> _registryHiveDictionary =
      new Dictionary<string, RegistryHive>()
      {
        {"HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot},
        {"HKEY_CURRENT_USER", RegistryHive.CurrentUser},
        {"HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine},
        {"HKEY_USERS", RegistryHive.Users},
        {"HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig}
      };

    // Some other useful keys
    public const string DOT_NET_FRAMEWORK_VERSIONS_SUBKEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
    public const string INTERNET_BROWSERS_SUBKEY = @"SOFTWARE\Clients\StartMenuInternet\";
    public const string INTERNET_EXPLORE_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Internet Explorer";

    #region Constructors/Initialization

    /// <summary>
    /// One shared instance, created eagerly. The constructor is private.
    /// </summary>
    private static readonly RegistryController _instance = new RegistryController();

    public static RegistryController GetInstance()
    {
      return _instance;
    }

    private RegistryController()
    {
      _baseKeys = new Dictionary<RegistryHive, RegistryKey>();
    }

    #endregion

    #region Private Properties

    /// <summary>
    /// One opened root per hive, kept for the life of the process. Callers dispose only the subkeys
    /// they open from these roots.
    /// </summary>
    private readonly Dictionary<RegistryHive, RegistryKey> _baseKeys;

    #endregion Private Properties

    #region Private Methods

    /// <summary>
    /// Opens the specified system base key for the current OS bit-ness. This is done to avoid issues with separate
    /// hives on 32bit vs 64bit OSs.
    /// </summary>
    /// <param name="hive"></param>
    /// <returns></returns>
    private RegistryKey OpenBaseKey(RegistryHive hive)
    {
      // Return the existing open hive if we already opened it.
      if (_baseKeys.ContainsKey(hive))
        return _baseKeys[hive];

      // Picks the view that matches the OS, so a 32-bit process on 64-bit Windows still reads the
      // 64-bit registry instead of the redirected one.
      RegistryKey registryKey;
      if (Environment.Is64BitOperatingSystem)
        registryKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
      else
        registryKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
      _baseKeys.Add(hive, registryKey);

      return registryKey;
    }

    /// <summary>
    /// Opens the specified system base key for the current OS bit-ness. This is done to avoid issues with separate
    /// hives on 32bit vs 64bit OSs.
    /// </summary>
    /// <param name="hive"></param>
    /// <param name="force32Bit"></param>
    /// <returns></returns>
    private List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
    {
      // Opens fresh keys on every call, with the 64-bit view first so that it wins in
      // GetRegistryKey.
      var registryKeyList = new List<RegistryKey>();

      // Need to check both 64-bit and 32-bit on 64-bit machines
      if (Environment.Is64BitOperatingSystem && !force32Bit)
      {
        var registryKey64 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        registryKeyList.Add(registryKey64);
      }

      // The 32-bit view is always included, even when force32Bit is false.
      var registryKey32 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
      registryKeyList.Add(registryKey32);

      return registryKeyList;
    }

    /// <summary>
    /// Opens its own base key instead of the cached one, so it can dispose it afterwards.
    /// </summary>
    private void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
    {
      using (var registryView =
        RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64
          : RegistryView.Registry32))
      {
        using (var subKey = registryView.OpenSubKey(registrySubKey))
        {
          if (subKey == null)
          {
            // Only the key's existence matters here, so the handle CreateSubKey returns is
            // disposed at once.
            registryView.CreateSubKey(registrySubKey).Dispose();
          }
        }
      }
    }

    #endregion Private Methods

    #region Public Methods
    public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
    {
      // Does nothing when the subkey is missing. The key is opened for writing.
      using (var key = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
        key?.SetValue(valueName, valueData);
    }

    public string GetStringValue(RegistryHive hive, string subkey, string valueName)
    {
      using (var key = OpenBaseKey(hive).OpenSubKey(subkey))
        return (string)key?.GetValue(valueName);
    }

    public string GetStringValue(RegistryKey key, string valueName)
    {
      return (string)key.GetValue(valueName);
    }

    public string[] GetMultiStringValue(RegistryKey key, string valueName)
    {
      return (string[])key.GetValue(valueName);
    }

    public int? GetIntValue(RegistryHive hive, string subkey, string valueName)
    {
      using (var key = OpenBaseKey(hive).OpenSubKey(subkey))
        return key == null ? null : GetIntValue(key, valueName);
    }

    /// <summary>
    /// Gets the specified value from the specified key
    /// </summary>
    /// <param name="key"></param>
    /// <param name="valueName"></param>
    /// <returns></returns>
    public int? GetIntValue(RegistryKey key, string valueName)
    {
      try
      {
        // A missing value makes GetValueKind throw IOException, which returns null. A value of any
        // kind other than DWORD also returns null, with a warning.
        var valueKind = key.GetValueKind(valueName);
        if (valueKind != RegistryValueKind.DWord)
        {
          Logging.TraceWarning($"{key}\\{valueName} is {valueKind}, not DWORD",
            GetType());
          return null;
        }

        return (int)key.GetValue(valueName);
      }
      catch (IOException ie)
      {
        Logging.TraceWarning($"Failed to get value for {key}\\{valueName}", ie, GetType());
        return null;
      }
    }

    /// <summary>
    /// Returns the subkey for the given key for the registry hive
    /// </summary>
    /// <param name="hive"></param>
    /// <param name="subkey"></param>
    /// <returns></returns>
    public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
    {
      // Uses the single view that matches the OS: the 64-bit one on a 64-bit OS, never the 32-bit
      // one there.
      return OpenBaseKey(hive).OpenSubKey(subkey);
    }

    /// <summary>
    /// Get RegistryKey for the given key and specific hive 
    /// </summary>
    /// <param name="hive">RegistryHive to search</param>
    /// <param name="key">key to find</param>
    /// <param name="force32Bit">search only 32-bit branch on 64-bit machines</param>
    /// <param name="writeAccess">whether to open the key with write access</param>
    /// <returns>RegistryKey if found, otherwise, null</returns>
    public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
    {
      // Returns the key from the first view in which it exists. The caller owns the returned key.
      foreach (var registryKey in OpenBaseKeyList(hive, force32Bit))
      {
        var foundKey = registryKey.OpenSubKey(key, writeAccess);
        if (foundKey != null)
        {
          return foundKey;
        }
      }
      return null;
    }

    /// <summary>
    /// Determines if a value exists in the supplied hive and subkey
    /// </summary>
    /// <param name="hive"></param>
    /// <param name="subkey"></param>
    /// <param name="valueName"></param>
    /// <returns></returns>
    public bool DoesValueExist(RegistryHive hive, string subkey, string valueName)
    {
      TraceMethodStart();

      using (var key = OpenBaseKey(hive).OpenSubKey(subkey))
      {
        var value = key?.GetValue(valueName);
        Logging.TraceInformation($"{hive}\\{subkey}\\{valueName} = {value}",
          GetType());
        // A value that exists with empty data still counts as existing.
        var valueExists = value != null;

        TraceMethodEnd($"{valueExists}");
        return valueExists;
      }
    }

    public void DeleteValue(RegistryHive hive, string subkey, string valueName)
    {
      using (var key = OpenBaseKey(hive).OpenSubKey(subkey, true))
        key?.DeleteValue(valueName);
    }

    public RegistryQuery SplitRegistryPath(string registryPath)
    {
      TraceMethodStart("query: " + registryPath);

      try
      {
        // "HKEY_LOCAL_MACHINE\Software\Foo\Bar" gives hive LocalMachine, subkey "Software\Foo" and
        // value name "Bar". Fewer than three parts, or a hive name not in the table
        // (case-sensitive), gives null.
        var split = registryPath.Split('\\');

        if (split.Length < 3 || !_registryHiveDictionary.ContainsKey(split[0]))
        {
          Logging.TraceError(registryPath + " not well formatted.", GetType());
          TraceMethodEnd("null");
          return null;
        }

        var hive = _registryHiveDictionary[split[0]];
        var valueName = split.Last();
        var subkey = "";
        for (var i = 1; i < split.Length - 1; i++)
          subkey += split[i] + "\\";
        // Removes the backslash the loop leaves at the end. There are at least three parts, so at
        // least one segment was added.
        subkey = subkey.Remove(subkey.Length - 1);

        TraceMethodEnd($"{hive}, {subkey}, {valueName}");
        return new RegistryQuery(hive, subkey, valueName);
      }
      catch (Exception ex)
      {

        Logging.TraceError("Failed to split registry path", ex, GetType());
      }

      TraceMethodEnd("null");
      return null;
    }

    public void SetInstallState(int recordId, string fileHash)
    {
      // Stores one value per record. The name is the record id and the data is the file hash.
      if (String.IsNullOrWhiteSpace(fileHash)) return; // We don't have a hash, we don't have anything to track.
      CreateKeyIfNotExist(RegistryHive.LocalMachine,
        @"Software\Intel\Driver and Support Assistant\Available Updates");
      SetStringValue(RegistryHive.LocalMachine,
        @"Software\Intel\Driver and Support Assistant\Available Updates", recordId.ToString(),
        fileHash);
    }

    //When service starts first time, we don't want to leave our driver events incomplete.
    public void DeleteInstallStates(uint telemetrySessionId, TelemetryHandledExceptionKindEnum exceptionKind)
    {
      string[] collectionKeyValues;
      using (var collectionKey =
        GetRegistryKey(RegistryHive.LocalMachine,
          @"Software\Intel\Driver and Support Assistant\Available Updates"))
        collectionKeyValues = collectionKey?.GetValueNames();
      // A missing key, or one that cannot be opened, means there is nothing to delete.
      if (collectionKeyValues == null) return;

      foreach (var valueName in collectionKeyValues)
      {
        // Each value is deleted on its own, so a failure is logged and sent to telemetry while the
        // remaining values are still deleted.
        try
        {
          DeleteValue(RegistryHive.LocalMachine,
            @"Software\Intel\Driver and Support Assistant\Available Updates", valueName);
        }
        catch (Exception e)
        {
          Logging.TraceError(
            "Failed to delete " + Path.Combine(RegistryHive.LocalMachine.ToString(), @"Software\Intel\Driver and Support Assistant\Available Updates", valueName
            ),
            e, GetType());
          var telemetryDetails = new Dictionary<TelemetryEventDetail, BaseDetailValue>()
          {
            {TelemetryEventDetail.ExceptionType, new TelemetryStringValue(e.GetType().ToString())},
            {TelemetryEventDetail.HandledExceptionKind, new TelemetryHandledExceptionKind(exceptionKind)},
            {TelemetryEventDetail.RegistryKeyName, new TelemetryStringValue(valueName)}
          };
          Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.HandledException, telemetryDetails);
        }
      }
    }

    public void SetStartOnRebootFlag(bool value)
    {
      CreateKeyIfNotExist(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant");
      // Stored as the string "True" or "False", not as a DWORD.
      SetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant",
        "startOnReboot", value.ToString());
    }

    public void SetSettingValue(string key, string value)
    {
      CreateKeyIfNotExist(RegistryHive.LocalMachine,
        @"Software\Intel\Driver and Support Assistant\Settings");
      SetStringValue(RegistryHive.LocalMachine,
        @"Software\Intel\Driver and Support Assistant\Settings", key,
        value);
    }

    /// <summary>
    /// Returns null when the setting or the Settings key does not exist.
    /// </summary>
    public string GetSettingValue(string key)
    {
      return GetStringValue(RegistryHive.LocalMachine,
        @"Software\Intel\Driver and Support Assistant\Settings", key);
    }

    #endregion Public Methods
  }
}
