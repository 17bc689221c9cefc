/*
 * Runs the tray app. On startup it keeps only one instance running, gets its log directory and
 * language from the local scan service, registers toast handlers, and starts polling that service
 * for the last scan's details. Each poll schedules the next one, rewrites the tray icon tooltip on
 * the UI thread, and shows a toast or balloon when a scan newer than the last notification found
 * updates and the user did not start it. The named-pipe WCF host opens only after logging is set
 * up, and it is closed together with the tray icon on exit.
 */
using DSATray.Notifications;
using DSATray.ViewModels;
using DSAUtility;
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xaml;
using WPFLocalizeExtension.Engine;

namespace DSATray
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Consts
        /// <summary>
        /// Identifier used to register the toast activator; it is only used when Common.IsWin10 is
        /// true.
        /// </summary>
        private const string APP_ID = "Intel.Dsa.Tray";
        /// <summary>
        /// Wait before the first poll, so the scan engine has time to start.
        /// </summary>
        private const int SCAN_CHECK_START_DELAY_MS = 100;
        /// <summary>
        /// Fallback poll period, used when the ScanCheckIntervalMs app setting is missing or is not
        /// an integer.
        /// </summary>
        private const int DEFAULT_SCAN_CHECK_INTERVAL_MS = 1000;
        /// <summary>
        /// App setting that seeds the last-notified time; the in-memory _lastNotifiedTicks
        /// overrides it once a notification has been shown.
        /// </summary>
        private const string LAST_NOTIFIED_TICKS_SETTING = "LastNotifiedTicks";
        private const string SCAN_CHECK_INTERVAL_SETTING = "ScanCheckIntervalMs";
        /// <summary>
        /// Placeholder inside the ToolTipTextLastChecked resource that is replaced by the
        /// last-check time.
        /// </summary>
        private const string TIMESTAMP_REPLACEMENT_VALUE = "{timestamp}";
        #endregion

        /// <summary>
        /// Stores a reference to the taskbar icon after loading from XAML
        /// </summary>
        private TaskbarIcon _tb;

        /// <summary>
        /// How often to poll for new scan results
        /// </summary>
        private int _scanCheckInterval;

        /// <summary>
        /// The user's culture setting
        /// </summary>
        private string _cultureSetting;

        /// <summary>
        /// Flag to indicate we've failed at least once to connect to the local scan service
        /// </summary>
        private bool _pollingFailedEndpointMissing;

        /// <summary>
        /// Flag to indicate whether we've initialized the logging service
        /// </summary>
        private bool _logInitialized;

        /// <summary>
        /// Tray communication WCF host
        /// </summary>
        private ServiceHost _trayCommunicationHost;

        /// <summary>
        /// When the user was last notified, once the tray has notified (the run-time appSettings are read-only)
        /// </summary>
        private long? _lastNotifiedTicks;

        public string CultureSetting { get; set; } = null;
        /// <summary>
        /// Set in SetCulture to the UI culture's name before the service's language setting is
        /// applied.
        /// </summary>
        public string SystemCulture { get; private set; } = null;

        #region Overrides
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Hooked first so that later failures reach the handler, though the handler only logs
            // them after InitLogging has succeeded.
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            // The count includes this process, so a result above one means another copy is already
            // running and this one quits.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                Current.Shutdown();
                return;
            }

            // On an update install that lacks the required .NET, only the reboot balloon is shown;
            // logging, polling and the WCF host are all skipped.
            if (!DSAUtility.Common.IsRequiredDotNetVersionInstalled() && DSAUtility.Common.IsUpdateInstall())
            {
                _tb = (TaskbarIcon)FindResource("MyNotifyIcon");
                NotifyUserRebootWin7();
                return;
            }
            
            InitApplication();
            // Shutdown inside InitLogging does not stop this method, so the flag is what keeps the
            // host from opening after a logging failure.
            if (_logInitialized)
            {
                InitTrayWcfHost();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            //Dispose of WCF resources
            if (_trayCommunicationHost != null)
            {
                // Close shuts the host down gracefully unless it is faulted; the finally block
                // aborts whatever is not Closed, covering both the faulted state and a Close that
                // threw.
                try
                {
                    if (_trayCommunicationHost.State != CommunicationState.Faulted)
                    {
                        _trayCommunicationHost.Close();
                    }
                }
                finally
                {
                    if (_trayCommunicationHost.State != CommunicationState.Closed)
                    {
                        _trayCommunicationHost.Abort();
                    }
                }
            }

            try
            {
                if (_tb != null)
                {
                    _tb.Dispose();
                }
                else
                {
                    // _tb stays null when startup stopped at the single-instance check or when
                    // logging failed.
                    DsaUtility.Logging.TraceWarning("Taskbar icon object not set", GetType());
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to dispose taskbar icon", ex, GetType());
            }

            DsaUtility.Logging.TraceInformation(string.Format("Exiting with exit code {0}", e.ApplicationExitCode), GetType());
            base.OnExit(e);
        }
        #endregion

        private void InitApplication()
        {
            // Logging must come first, because culture, toast and polling setup all log and are
            // skipped if it fails.
            InitLogging();
            if (!_logInitialized)
            {
                return;
            }
            SetCulture();

            // Toast handlers must be registered before NotifyUserWin10 can show toasts.
            if (DSAUtility.Common.IsWin10)
            {
                //Initialize toast handler
                DesktopNotificationManagerCompat.RegisterAumidAndComServer<DsaNotificationActivator>(APP_ID);
                DesktopNotificationManagerCompat.RegisterActivator<DsaNotificationActivator>();
                DsaUtility.Logging.TraceInformation("Registered notification handlers", GetType());
            }

            // The icon must be loaded before polling starts, because every poll writes its
            // ToolTipText.
            _tb = (TaskbarIcon)FindResource("MyNotifyIcon");
            // Example: a value of "abc" or a missing key gives a 1000 ms poll period.
            if (!int.TryParse(ConfigurationManager.AppSettings[SCAN_CHECK_INTERVAL_SETTING], out _scanCheckInterval))
            {
                _scanCheckInterval = DEFAULT_SCAN_CHECK_INTERVAL_MS;
            }

            //Delay on start so that the scan engine has time to start
            Task.Run(async () =>
            {
                // This runs on a thread-pool thread, so CheckForNewScan runs off the UI thread and
                // has to marshal its UI work.
                await Task.Delay(SCAN_CHECK_START_DELAY_MS);
                CheckForNewScan();
            });
        }

        /// <summary>
        /// Tries the service up to five times and sleeps 3 s after each failure, blocking the
        /// calling thread; five failures take about 15 s before shutdown is requested.
        /// </summary>
        private void InitLogging()
        {
            var storageDirectory = string.Empty;
            var successGetStorageDirectory = false;
            for (var i = 0; i < 5; i++ )
            {
                // The success check sits at the top of the loop, so the loop exits on the pass
                // after the first successful call.
                if(successGetStorageDirectory)
                {
                    break;
                }
                try
                {
                    using (var commClient = new DSACommunicationServiceProxy.DsaClient())
                    {
                        storageDirectory = commClient.GetLogDirectorySetting();
                        successGetStorageDirectory = true;
                    }
                }
                catch
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
            if(!successGetStorageDirectory)
            {
                // Shutdown only queues the exit, so return leaves _logInitialized false for the
                // callers to check.
                Application.Current.Shutdown();
                return;
            }
            DsaUtility.Logging.Initialize(storageDirectory, "Tray.log", false, false);
            _logInitialized = true;
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            DsaUtility.Logging.TraceInformation("Started version " + version, GetType());
        }

        /// <summary>
        /// The service maps the stored language setting to a culture name, with the current UI
        /// culture passed in as well; if the service call fails, en-US is used.
        /// </summary>
        private void SetCulture()
        {
            SystemCulture = CultureInfo.CurrentUICulture.Name;
            try
            {
                using (var client = new DSACommunicationServiceProxy.DsaClient())
                {
                    var setting = client.GetLanguageSetting();
                    _cultureSetting = client.GetCultureFromLanguageSetting(setting, CultureInfo.CurrentUICulture.Name);
                }
            }
            catch (Exception ex)
            {
                _cultureSetting = "en-US";
                DsaUtility.Logging.TraceError("Failed to get user's language setting. Falling back to English", ex, GetType());
            }
            try
            {
                // The culture is applied to the localization dictionary, to the default WPF
                // Language, and to this thread's UI culture; an invalid name from the service is
                // only logged.
                LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(_cultureSetting);
                FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(
                        XmlLanguage.GetLanguage(LocalizeDictionary.Instance.Culture.IetfLanguageTag)));
                System.Threading.Thread.CurrentThread.CurrentUICulture = LocalizeDictionary.Instance.Culture;

            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Setting language failed for " + _cultureSetting, ex, GetType());
            }
        }

        /// <summary>
        /// Exposes TrayCommunicationService.Tray over a local named pipe with security mode None
        /// and no base addresses; a failure is logged and the tray keeps running.
        /// </summary>
        private void InitTrayWcfHost()
        {
            try
            {
                Uri[] baseAddresses = { };
                _trayCommunicationHost = new ServiceHost(typeof(TrayCommunicationService.Tray), baseAddresses);
                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                var endpointAddress = "net.pipe://localhost/dsatray/tray";
                _trayCommunicationHost.AddServiceEndpoint(typeof(TrayCommunicationService.ITray), binding, endpointAddress);
                _trayCommunicationHost.Open();
                DsaUtility.Logging.TraceInformation("Tray communication WCF service started", GetType());
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("Failed to start tray communication WCF service", ex, GetType());
            }
        }

        /// <summary>
        /// Builds three lines: a title, an update count phrased for 0, 1 or many (for example, 3
        /// fills ToolTipTextUpdates with 3), and the last-check time, or the "never" text when
        /// lastCheck is DateTime.MinValue.
        /// </summary>
        private string GetToolTipText(int updatesAvailable, DateTime lastCheck)
        {
            var sb = new StringBuilder();
            sb.Append(DSATray.Resources.Resources.ToolTipTextTitle + Environment.NewLine);
            if (updatesAvailable == 0)
            {
                sb.Append(DSATray.Resources.Resources.ToolTipTextNoUpdates);
            }
            else if (updatesAvailable == 1)
            {
                sb.Append(DSATray.Resources.Resources.ToolTipText1Update);
            }
            else
            {
                sb.Append(string.Format(DSATray.Resources.Resources.ToolTipTextUpdates, updatesAvailable));
            }

            var lastCheckUserString = Environment.NewLine + DSATray.Resources.Resources.ToolTipTextLastChecked;
            // When the placeholder is not found, the resource text is appended unchanged and an
            // error is logged.
            if (lastCheckUserString.IndexOf(TIMESTAMP_REPLACEMENT_VALUE, StringComparison.InvariantCulture) > 0)
            { 
                if (lastCheck == DateTime.MinValue)
                {
                    lastCheckUserString = lastCheckUserString.Replace(TIMESTAMP_REPLACEMENT_VALUE, DSATray.Resources.Resources.ToolTipTextNever);
                }
                else
                {
                    // The time is shown in local time and formatted in the culture chosen by
                    // SetCulture.
                    lastCheckUserString = lastCheckUserString.Replace(TIMESTAMP_REPLACEMENT_VALUE, lastCheck.ToLocalTime().ToString(CultureInfo.GetCultureInfo(_cultureSetting)));
                }
            }
            else
            {
                DsaUtility.Logging.TraceError("ToolTipTextLastChecked resouce doesn't contain {timestamp}", GetType());
            }
            sb.Append(lastCheckUserString);
            return sb.ToString();
        }

        /// <summary>
        /// Every call, whether it succeeds or fails, schedules exactly one follow-up call after
        /// _scanCheckInterval, which keeps a single polling chain alive.
        /// </summary>
        private void CheckForNewScan()
        {
            DSACommunicationServiceProxy.AutoDetectDetails lastCheckDetails;
            try
            {
                using (var client = new DSACommunicationServiceProxy.DsaClient())
                {
                    lastCheckDetails = client.GetLastScanDetails();
                }
            }
            catch (Exception ex)
            {
                // An unreachable endpoint is logged only once per run of failures, because the
                // flag is cleared after a successful poll; other errors are logged every time.
                if (!_pollingFailedEndpointMissing && ex is EndpointNotFoundException)
                {
                    _pollingFailedEndpointMissing = true;
                    DsaUtility.Logging.TraceError("Failed to get last scan details", ex, GetType());
                }
                else if (!(ex is EndpointNotFoundException))
                {
                    //Any other error always gets logged
                    DsaUtility.Logging.TraceError("Failed to get last scan details", ex, GetType());
                }

                //If operation failed then just retry the poll
                Task.Run(async () =>
                {
                    await Task.Delay(_scanCheckInterval);
                    CheckForNewScan();
                });
                return;
            }
            _pollingFailedEndpointMissing = false;

            // Ticks of 0 give DateTime.MinValue, which the tooltip shows as "never".
            // Dispatcher.Invoke below blocks this pool thread until the UI thread has updated the
            // tooltip.
            DateTime lastCheck = new DateTime(lastCheckDetails.Ticks);
            //Make sure tooltip text gets updated on the UI thread
            Dispatcher.Invoke(() =>
            {
                _tb.ToolTipText = GetToolTipText(lastCheckDetails.AvailableUpdates, lastCheck);
            });
            
            // The stored setting is read on every poll but never written back; once the in-memory
            // value is set, it takes precedence.
            if (!long.TryParse(ConfigurationManager.AppSettings[LAST_NOTIFIED_TICKS_SETTING], out long lastNotifiedTicks))
            {
                lastNotifiedTicks = DateTime.MinValue.Ticks;
            }
            lastNotifiedTicks = _lastNotifiedTicks ?? lastNotifiedTicks;

            // Example: a scheduled scan at ticks T found 2 updates, and T is greater than the last
            // notified ticks, so the user is notified; a user-initiated scan or a result of 0
            // updates never notifies.
            if (!lastCheckDetails.UserInitiatedScan &&
                lastCheckDetails.Ticks > lastNotifiedTicks &&
                lastCheckDetails.AvailableUpdates > 0)
            {
                DsaUtility.Logging.TraceInformation($"_scanCheckInterval: {_scanCheckInterval}", GetType());
                DsaUtility.Logging.TraceInformation($"lastCheckDetails.Ticks: {lastCheckDetails.Ticks}", GetType());
                DsaUtility.Logging.TraceInformation($"lastNotifiedTicks: {lastNotifiedTicks}", GetType());
                //If new scan results are avaialable and there are updates available
                //but we haven't notified the user then notify
                NotifyUser(lastCheckDetails.AvailableUpdates);
                // The notification time, not the scan's ticks, is stored, so only a scan that
                // finished after this moment can notify again.
                _lastNotifiedTicks = DateTime.UtcNow.Ticks;
            }

            //Re-check after delay
            Task.Run(async () =>
            {
                await Task.Delay(_scanCheckInterval);
                CheckForNewScan();
            });
        }

        /// <summary>
        /// Shows a toast when Common.IsWin10 is true and a balloon on the tray icon otherwise.
        /// </summary>
        private void NotifyUser(int updatesAvailable)
        {
            if (DSAUtility.Common.IsWin10)
            {
                NotifyUserWin10(updatesAvailable);
            }
            else
            {
                NotifyUserWin7(updatesAvailable);
            }
            DsaUtility.Logging.TraceInformation($"Notified user: {updatesAvailable} updates", GetType());
        }

        /// <summary>
        /// Builds a toast with the title, the body and one button whose argument is "scan", then
        /// shows it through the notifier of the registered activator.
        /// </summary>
        private void NotifyUserWin10(int updatesAvailable)
        {
            var title = DSATray.Resources.Resources.NotificationTitle;
            var body = GetNotificationContent(updatesAvailable);

            var toastContent = new Microsoft.Toolkit.Uwp.Notifications.ToastContent()
            {
                Visual = new Microsoft.Toolkit.Uwp.Notifications.ToastVisual()
                {
                    BindingGeneric = new Microsoft.Toolkit.Uwp.Notifications.ToastBindingGeneric()
                    {
                        Children =
                        {
                            new Microsoft.Toolkit.Uwp.Notifications.AdaptiveText()
                            {
                                Text = title
                            },
                            new Microsoft.Toolkit.Uwp.Notifications.AdaptiveText()
                            {
                                Text = body
                            }
                        }
                    }
                },

                Actions = new Microsoft.Toolkit.Uwp.Notifications.ToastActionsCustom()
                {
                    Buttons =
                    {
                        new Microsoft.Toolkit.Uwp.Notifications.ToastButton(DSATray.Resources.Resources.NotificationButtonText, "scan")
                    }
                }
            };

            // The toolkit content is converted to XML, because ToastNotification takes an
            // XmlDocument.
            var doc = new Windows.Data.Xml.Dom.XmlDocument();
            doc.LoadXml(toastContent.GetContent());

            var toast = new Windows.UI.Notifications.ToastNotification(doc);
            DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
        }

        private void NotifyUserWin7(int updatesAvailable)
        {
            // No balloon is shown if the icon has not been loaded.
            _tb?.ShowBalloonTip(
                    DSATray.Resources.Resources.NotificationTitle,
                    GetNotificationContent(updatesAvailable),
                    BalloonIcon.Info);
        }

        /// <summary>
        /// Used only from OnStartup when a reboot is needed before the tray can run normally.
        /// </summary>
        private void NotifyUserRebootWin7()
        {
            _tb?.ShowBalloonTip(
                    DSATray.Resources.Resources.NotificationRebootTitle,
                    DSATray.Resources.Resources.NotificationRebootBody,
                    BalloonIcon.Info);
        }

        /// <summary>
        /// A count of 1 uses the singular resource; any other count fills the plural format string.
        /// </summary>
        private string GetNotificationContent(int updatesAvailable)
        {
            var content = updatesAvailable == 1 ? DSATray.Resources.Resources.NotificationBodyUpdate : string.Format(DSATray.Resources.Resources.NotificationBodyUpdates, updatesAvailable);
            return content;
        }

        #region Events
        /// <summary>
        /// Logs only after logging is set up; the catch keeps a logging failure from being raised
        /// inside this handler.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                if (_logInitialized)
                {
                    DsaUtility.Logging.TraceError("Unhandled exception", e.Exception, GetType());
                }
            }
            catch
            {
                //Shouldn't ever happen
            }
        }
        #endregion

        /// <summary>
        /// A new view model makes the context menu getter run again, which re-reads the item
        /// headers from the resources in the current culture.
        /// </summary>
        public void UpdateContextMenu()
        {
            _tb.DataContext = new NotifyIconViewModel();
        }
    }
}
