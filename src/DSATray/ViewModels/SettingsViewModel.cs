/*
 * Backs the settings window. The constructor reads every setting from DSAService through one
 * short-lived DsaClient into properties the window binds to, and SaveCommand writes them all back
 * through a second client. The browse commands let a DirectorySelector replace the two directory
 * paths; only these two properties raise PropertyChanged, so their bound text refreshes. Saving a
 * different language also switches the running app's culture and then updates its context menu.
 * The window closes only when every call succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using DSACommunicationServiceProxy;
using DSAUtility;
using WPFLocalizeExtension.Engine;

namespace DSATray.ViewModels
{
    /// <summary>
    /// The settings window's values, read from and saved to DSAService through DsaClient.
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        private readonly DirectorySelector _directorySelector = new DirectorySelector();
        private string _logDirectory;
        private string _downloadDirectory;

        public SettingsViewModel()
        {
            // The SystemDefault entry shows the native name of the UI culture that is current when
            // the view model is built, not a fixed label.
            Languages = new List<Language>
            {
                new Language { LanguageEnum = LanguageSetting.SystemDefault, Name = "System default", NativeName = CultureInfo.CurrentUICulture.NativeName },
                new Language { LanguageEnum = LanguageSetting.En, Name = "English", NativeName = "English" },
                new Language { LanguageEnum = LanguageSetting.Fr, Name = "French", NativeName = "Français" },
                new Language { LanguageEnum = LanguageSetting.De, Name = "German", NativeName = "Deutsch" },
                new Language { LanguageEnum = LanguageSetting.Es, Name = "Spanish", NativeName = "Español" },
                new Language { LanguageEnum = LanguageSetting.It, Name = "Italian", NativeName = "Italiano" },
                new Language { LanguageEnum = LanguageSetting.PtBr, Name = "Portuguese (Brazil)", NativeName = "Português (Brasil)" },
                new Language { LanguageEnum = LanguageSetting.Ja, Name = "Japanese", NativeName = "日本語" },
                new Language { LanguageEnum = LanguageSetting.Ru, Name = "Russian", NativeName = "Русский" },
                new Language { LanguageEnum = LanguageSetting.Ko, Name = "Korean", NativeName = "한국어" },
                new Language { LanguageEnum = LanguageSetting.ZhCn, Name = "Chinese (Simplified)", NativeName = "简体中文" },
                new Language { LanguageEnum = LanguageSetting.ZhTw, Name = "Chinese (Traditional)", NativeName = "繁體中文" },
            };
            // There is one entry for each value of the proxy's SourceEnvironment enum, in
            // declaration order, so a new enum value appears here without any change. The selected
            // SourceEnvironment below is always one of these objects.
            SourceEnvironments = Enum.GetValues(typeof(DSACommunicationServiceProxy.SourceEnvironment)).Cast<DSACommunicationServiceProxy.SourceEnvironment>()
                .Select(environment => new SourceEnvironment { EnvironmentEnum = environment }).ToList();

            // The reads run outside any try, so a failure to reach the service propagates to
            // whoever creates the view model. Save, by contrast, catches it and shows a message.
            using (var client = new DsaClient())
            {
                // The directories go straight to the backing fields. Nothing can have subscribed
                // to PropertyChanged yet, so skipping OnPropertyChanged loses nothing.
                _logDirectory = client.GetLogDirectorySetting();
                _downloadDirectory = client.GetDownloadDirectorySetting();
                // A null from the service falls back to 3, which lies inside
                // ConcurrentDownloadsChoices (1 to 5).
                ConcurrentDownloads = client.GetConcurrentDownloadsSetting() ?? 3;
                AutoCheckScanFrequency = (int)client.GetAutoCheckScanFrequencySetting();
                var languageSetting = client.GetLanguageSetting();
                // First throws InvalidOperationException if the stored language has no entry in
                // Languages. The same holds for the source environment below.
                Language = Languages.First(language => language.LanguageEnum == languageSetting);
                var sourceEnvironment = client.GetSourceEnvironmentSetting();
                SourceEnvironment = SourceEnvironments.First(environment => environment.EnvironmentEnum == sourceEnvironment);
                OverrideIntelDetection = client.GetOverrideIntelDetectionSetting();
            }

            // When GetDirectory returns null, the current path is assigned back unchanged.
            // Assigning through the property raises PropertyChanged, so the text box shows the
            // chosen path.
            BrowseLogDirectoryCommand = new RelayCommand(_ => LogDirectory = _directorySelector.GetDirectory(LogDirectory) ?? LogDirectory);
            BrowseDownloadDirectoryCommand = new RelayCommand(_ => DownloadDirectory = _directorySelector.GetDirectory(DownloadDirectory) ?? DownloadDirectory);
            // The command parameter must be the window or null; any other object makes the cast
            // throw InvalidCastException. Cancel with null does nothing.
            SaveCommand = new RelayCommand(window => Save((Window)window));
            CancelCommand = new RelayCommand(window => ((Window)window)?.Close());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string LogDirectory
        {
            get => _logDirectory;
            set
            {
                _logDirectory = value;
                OnPropertyChanged();
            }
        }

        public string DownloadDirectory
        {
            get => _downloadDirectory;
            set
            {
                _downloadDirectory = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enumerable.Range(1, 5) yields 1, 2, 3, 4, 5.
        /// </summary>
        public IEnumerable<int> ConcurrentDownloadsChoices { get; } = Enumerable.Range(1, 5);

        /// <summary>
        /// From here on the properties are plain auto-properties that raise no PropertyChanged, so
        /// a value changed from code after binding does not show in the window.
        /// </summary>
        public int ConcurrentDownloads { get; set; }

        /// <summary>
        /// The automatic check frequency as a number, for the radio buttons.
        /// </summary>
        public int AutoCheckScanFrequency { get; set; }

        public List<Language> Languages { get; }

        public Language Language { get; set; }

        public List<SourceEnvironment> SourceEnvironments { get; }

        public SourceEnvironment SourceEnvironment { get; set; }

        public bool OverrideIntelDetection { get; set; }

        public ICommand BrowseLogDirectoryCommand { get; }

        public ICommand BrowseDownloadDirectoryCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Each setting is sent in a separate call on one client. If a call throws, the settings
        /// sent before it stay saved, the error is logged and shown under the localized Settings
        /// title, and the window stays open.
        /// </summary>
        private void Save(Window window)
        {
            try
            {
                using (var client = new DsaClient())
                {
                    client.SetLogDirectorySetting(LogDirectory);
                    client.SetDownloadDirectorySetting(DownloadDirectory);
                    client.SetConcurrentDownloadsSetting(ConcurrentDownloads);
                    client.SetAutoCheckScanFrequencySetting((AutoCheckScanFrequency)AutoCheckScanFrequency);
                    client.SetSourceEnvironmentSetting(SourceEnvironment.EnvironmentEnum);
                    client.SetOverrideIntelDetectionSetting(OverrideIntelDetection);
                    // This compares with the language the service holds now, so the culture switch
                    // runs only when the language actually changes.
                    if (client.GetLanguageSetting() != Language.LanguageEnum)
                    {
                        client.SetLanguageSetting(Language.LanguageEnum);
                        var app = (App)Application.Current;
                        // The service turns the chosen language and the app's system culture into
                        // a culture name. That name must be stored before GetCultureInfo reads it
                        // on the next line.
                        app.CultureSetting = client.GetCultureFromLanguageSetting(Language.LanguageEnum, app.SystemCulture);
                        LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(app.CultureSetting);
                        // Both the localization dictionary and this thread's UI culture are
                        // switched, and only then is app.UpdateContextMenu called, so it runs
                        // under the new culture.
                        Thread.CurrentThread.CurrentUICulture = LocalizeDictionary.Instance.Culture;
                        app.UpdateContextMenu();
                    }
                }

                // This is reached only after every service call has succeeded.
                window?.Close();
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to save the settings", ex, GetType());
                MessageBox.Show(ex.Message, Resources.Resources.Settings, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name; for example, the LogDirectory
        /// setter passes "LogDirectory".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
