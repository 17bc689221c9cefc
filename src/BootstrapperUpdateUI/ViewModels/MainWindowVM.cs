/*
 * Drives the update UI as a state machine over InstallState in response to engine events. Package
 * detection sets the starting state. Detection completion then picks a view or, in silent mode,
 * plans an install or uninstall; a successful plan triggers Apply, and apply completion shows a
 * result view or shuts down the dispatcher. Every view swap goes through InstallationUserControl
 * on the UI thread via the interaction service. Cancelling takes two steps: the Cancel command
 * only marks CancellationPending, and the next progress callback asks the user to confirm and
 * answers the engine with Cancel or Ok. The static BootstrapperUpdateUI.Result collects the exit
 * code that Run passes to Engine.Quit.
 */
using System;
using BootstrapperCommonUI.Resources;
using BootstrapperCommonUI.Views;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using BootstrapperUI;

namespace BootstrapperUpdateUI.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainWindowVM : ViewModelBase
    {
        #region NonPublic Members

        /// <summary>
        /// MEF fills this after construction, so it is still null inside the constructor and can
        /// only be used from later handlers and commands.
        /// </summary>
        [Import]
        private IUIInteractionService _interactionService;
        private readonly BootstrapperApplication _bootstrapper;
        /// <summary>
        /// Stays EverythingElse (0) until detection reports the tracked package.
        /// </summary>
        private InstallState _installState;
        private readonly RelayCommand _closeCommand;
        private readonly RelayCommand _cancelCommand;
        private readonly RelayCommand _uninstallCommand;
        private readonly RelayCommand _restartCommand;
        /// <summary>
        /// Only detection results for this package id change the state; other packages are ignored.
        /// </summary>
        private const string DSA_INSTALLER_ID = "DriverSupportAssistantInstaller";
        
        #endregion

        private FrameworkElement _installationUserControl;
        public FrameworkElement InstallationUserControl
        {
            get { return _installationUserControl; }
            // Raising PropertyChanged lets the bound window replace the displayed view.
            set
            {
                _installationUserControl = value;
                RaisePropertyChanged();
            }
        }
        public string Title { get; }
        public string ProgramName { get; }
        public int TitleFontSize { get; }
        /// <summary>
        /// Saved by Cancel and restored if the user declines the cancellation; it stays Unknown
        /// until the first Cancel.
        /// </summary>
        private InstallState _preCancelInstallState = InstallState.Unknown;

        [ImportingConstructor]
        public MainWindowVM(BootstrapperApplication bootstrapper)
        {
            _bootstrapper = bootstrapper;

            _uninstallCommand = new RelayCommand(Uninstall, () => true, false);
            _closeCommand = new RelayCommand(Close, () => true, false);
            _cancelCommand = new RelayCommand(Cancel, () => true, false);
            _restartCommand = new RelayCommand(Restart, () => true, false);

            // These subscriptions exist before Run calls Engine.Detect, because the window and
            // this view model are composed first.
            _bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
            _bootstrapper.DetectComplete += OnDetectComplete;
            _bootstrapper.PlanComplete += OnPlanComplete;
            _bootstrapper.ApplyComplete += OnApplyComplete;
            _bootstrapper.ResolveSource += OnResolveSource;
            _bootstrapper.ExecuteProgress += OnExecuteProgress;
            _bootstrapper.Progress += OnProgress;
            _bootstrapper.Error += OnError;

            Title = Resources.TitleBar;
            ProgramName = Resources.ProgramName;
            // Spanish UI cultures get a 22-point title and every other culture gets 24.
            TitleFontSize = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
                .Equals("es", StringComparison.InvariantCultureIgnoreCase) ? 22 : 24;
        }

        /// <summary>
        /// Called from the window's Closing event. Cancelled, Finished and Error close without
        /// asking. In every other state the user must confirm, and answering No sets e.Cancel so
        /// the window stays open.
        /// </summary>
        public void OnClosing(CancelEventArgs e)
        {
            if (_installState == InstallState.Cancelled ||
                _installState == InstallState.Finished ||
                _installState == InstallState.Error)
            {
                _interactionService.CloseUIAndExit();
                return;
            }
            if (MessageBox.Show(Resources.CancelQuestion, Resources.TitleBar,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                _interactionService.CloseUIAndExit();
            } 
            else
            {
                e.Cancel = true;
            }
        }

        #region EventHandlers

        /// <summary>
        /// Absent and any unlisted state map to Installing, Present maps to Uninstalling, and
        /// Obsolete maps to OlderVersion.
        /// </summary>
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.PackageId == DSA_INSTALLER_ID)
            {
                switch (e.State)
                {
                    case PackageState.Absent:
                        _installState = InstallState.Installing;
                        break;
                    case PackageState.Present:
                        _installState = InstallState.Uninstalling;
                        break;
                    case PackageState.Obsolete:
                        _installState = InstallState.OlderVersion;
                        break;
                    default:
                        _installState = InstallState.Installing;
                        break;
                }
            }
        }

        /// <summary>
        /// With UI, this picks the first view from the detected state. Without UI, it plans the
        /// requested action or ends the run with the detection status as the exit code.
        /// </summary>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (ShowingUi())
            {
                if (e.Status >= 0)
                {
                    switch (_installState)
                    {
                        case InstallState.Installing:
                            // An absent package is not offered for install: the not-supported view
                            // is shown and the state becomes Error, so closing needs no
                            // confirmation.
                            _installState = InstallState.Error;
                            _interactionService.RunOnUIThread(() =>
                            {
                                InstallationUserControl = new NotSupportedView(_closeCommand);
                            });
                            break;
                        case InstallState.Uninstalling:
                            _interactionService.RunOnUIThread(() =>
                            {
                                InstallationUserControl = new UninstallView(_closeCommand, _uninstallCommand);
                            });
                            break;
                        case InstallState.OlderVersion:
                            // An obsolete package can still be removed when uninstall was
                            // requested, but any other action is refused.
                            if (_bootstrapper.Command.Action == LaunchAction.Uninstall)
                            {
                                _interactionService.RunOnUIThread(() =>
                                {
                                    InstallationUserControl = new UninstallView(_closeCommand, _uninstallCommand);
                                });
                            }
                            else
                            {
                                _installState = InstallState.Error;
                                _interactionService.RunOnUIThread(() =>
                                {
                                    InstallationUserControl = new NotSupportedView(_closeCommand);
                                });
                            }
                            break;
                        default:
                            // Other states, such as EverythingElse when the package was never
                            // reported, leave no view set.
                            return;
                    }
                }
                else
                {
                    // A negative status means detection failed, and that status becomes the exit
                    // code.
                    _installState = InstallState.Error;
                    BootstrapperUpdateUI.Result = e.Status;

                    _interactionService.RunOnUIThread(() =>
                    {
                        InstallationUserControl = new FailureView("", _closeCommand, _bootstrapper);
                    });
                }
            }
            else
            {
                _bootstrapper.Engine.Log(LogLevel.Standard, "Running in silent mode");

                // Silent uninstallation
                if (LaunchAction.Uninstall == _bootstrapper.Command.Action && e.Status >= 0)
                {
                    // A silent uninstall accepts both Present and Obsolete packages and sets the
                    // state to Uninstalling for the rest of the run.
                    if (_installState == InstallState.Uninstalling || _installState == InstallState.OlderVersion)
                    {
                        _installState = InstallState.Uninstalling;
                        _bootstrapper.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for silent uninstall");
                        // Planning finishes in OnPlanComplete, which continues with Apply.
                        _bootstrapper.Engine.Plan(LaunchAction.Uninstall);
                        return;
                    }
                }

                if (e.Status >= 0)
                {
                    // Silent Installation
                    if (LaunchAction.Install == _bootstrapper.Command.Action &&
                        _installState == InstallState.Installing)
                    {
                        _bootstrapper.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for silent install");
                        _bootstrapper.Engine.Plan(LaunchAction.Install);
                        return;
                    }
                }

                // If something went wrong, finish
                _installState = InstallState.Error;
                // Reached on failed detection or on an action and state mismatch. For example, an
                // Install request with the package Present gives state Uninstalling and status 0,
                // so the run ends with exit code 0 and nothing applied.
                BootstrapperUpdateUI.Result = e.Status;
                // Ending the dispatcher loop lets Run call Engine.Quit with Result.
                BootstrapperUpdateUI.BootstrapperDispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// A successful plan is applied with a zero window handle; a failed plan shows the failure
        /// view or ends a silent run.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                _bootstrapper.Engine.Apply(IntPtr.Zero);
            }
            else
            {
                _installState = InstallState.Error;
                BootstrapperUpdateUI.Result = e.Status;
                if (ShowingUi())
                {
                    _interactionService.RunOnUIThread(() =>
                    {
                        InstallationUserControl = new FailureView("", _closeCommand, _bootstrapper);
                    });
                }
                else
                {
                    BootstrapperUpdateUI.BootstrapperDispatcher.InvokeShutdown();
                }
            }
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Captured before the state is overwritten with Finished, so an earlier cancel or
            // error is still known below.
            bool error = (_installState == InstallState.Cancelled) || (_installState == InstallState.Error);
            _installState = InstallState.Finished;

            if (ShowingUi())
            {
                // On success the status becomes the exit code, and the restart flag chooses
                // between the restart prompt and the completion view.
                if (e.Status >= 0)
                {
                    BootstrapperUpdateUI.Result = e.Status;
                    if (e.Restart == ApplyRestart.RestartRequired)
                    {
                        _interactionService.RunOnUIThread(() =>
                        {
                            InstallationUserControl = new RestartView(_restartCommand);
                        });
                    }
                    else
                    {
                        _interactionService.RunOnUIThread(() =>
                        {
                            InstallationUserControl = new UninstallCompleteView(_closeCommand);
                        });
                    }

                }
                else if (!error)
                {
                    // A failure that follows an earlier cancel or error keeps the exit code and
                    // view that path already set.
                    BootstrapperUpdateUI.Result = e.Status;
                    _interactionService.RunOnUIThread(() =>
                    {
                        InstallationUserControl = new FailureView(e, _closeCommand, _bootstrapper);
                    });
                }
            }
            else
            {
                // Silent runs likewise keep an earlier cancel or error code unless apply
                // succeeded.
                if (e.Status >= 0 || !error)
                {
                    BootstrapperUpdateUI.Result = e.Status;
                }
                BootstrapperUpdateUI.BootstrapperDispatcher.InvokeShutdown();
            }
        }

        private void OnResolveSource(object sender, ResolveSourceEventArgs e)
        {
            // When the local payload file is missing and a download source exists, the engine is
            // told to download it; otherwise its default result stands.
            if (!File.Exists(e.LocalSource) && !string.IsNullOrEmpty(e.DownloadSource))
            {
                e.Result = Result.Download;
            }
        }

        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            // Progress callbacks are where a pending cancel is answered, under the same lock that
            // Cancel takes.
            lock (this)
            {
                e.Result = HandleCancelRequest();
            }
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                e.Result = HandleCancelRequest();
            }
        }

        /// <summary>
        /// Checks run in order: an already cancelled run answers Cancel; the user-cancelled code
        /// records the cancellation; HTTP server and proxy authentication errors are retried;
        /// anything else becomes Error, with the error code as the exit code.
        /// </summary>
        private void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            lock (this)
            {
                if (_installState == InstallState.Cancelled)
                {
                    e.Result = Result.Cancel;
                    return;
                }
                
                if (e.ErrorCode == USER_CANCELLED)
                {
                    e.Result = Result.Cancel;
                    _installState = InstallState.Cancelled;
                    BootstrapperUpdateUI.Result = USER_CANCELLED;
                    _interactionService.RunOnUIThread(() =>
                    {
                        InstallationUserControl = new FailureView(Resources.CancelledUninstallation, _closeCommand, _bootstrapper);
                    });

                    return;
                }

                if (e.ErrorType == ErrorType.HttpServerAuthentication ||
                    e.ErrorType == ErrorType.HttpProxyAuthentication)
                {
                    // TryAgain asks the engine to retry, and the state is left unchanged.
                    e.Result = Result.TryAgain;
                    return;
                }

                _installState = InstallState.Error;
                BootstrapperUpdateUI.Result = e.ErrorCode;
                // In silent mode the error is only recorded in the state and the exit code.
                if (ShowingUi())
                {
                    _interactionService.RunOnUIThread(() =>
                    {
                        InstallationUserControl = new FailureView(e, _closeCommand, _bootstrapper);
                    });
                }

            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Starts planning the uninstall and shows progress right away, while Apply follows from
        /// OnPlanComplete.
        /// </summary>
        private void Uninstall()
        {
            _installState = InstallState.Uninstalling;
            _bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            _interactionService.RunOnUIThread(() =>
            {
                InstallationUserControl = new ProgressView(_bootstrapper, _cancelCommand, false);
            });
        }

        private void Close()
        {
            _interactionService.CloseUIAndExit();
        }

        /// <summary>
        /// Only marks the request, and a progress callback asks for confirmation later. Repeated
        /// clicks keep the first saved state, so declining restores the real earlier state rather
        /// than CancellationPending.
        /// </summary>
        private void Cancel()
        {
            lock (this)
            {
                if (_installState != InstallState.CancellationPending)
                {
                    _preCancelInstallState = _installState;
                }
                _installState = InstallState.CancellationPending;
            }
        }

        private void Restart()
        {
            // Runs shutdown through a hidden cmd window to force a restart after a 5-second delay.
            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd",
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = "/C shutdown -f -r -t 5"
            });
        }

        #endregion

        #region NonPublicMethods

        /// <summary>
        /// Supplies the answer to a progress callback: Cancel once cancelled, Ok when no cancel is
        /// pending, and otherwise it asks the user. Yes records the cancel exit code, shows the
        /// cancelled view and returns Cancel; No restores the saved state and returns Ok.
        /// </summary>
        private Result HandleCancelRequest()
        {
            if (_installState == InstallState.Cancelled)
            {
                return Result.Cancel;
            }

            if (_installState != InstallState.CancellationPending)
            {
                return Result.Ok;
            }

            if (MessageBox.Show(Resources.CancelQuestion, Resources.TitleBar,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                _installState = InstallState.Cancelled;
                BootstrapperUpdateUI.Result = USER_CANCELLED;
                _interactionService.RunOnUIThread(() =>
                {
                    InstallationUserControl = new FailureView(Resources.CancelledUninstallation, _closeCommand, _bootstrapper);
                });
                return Result.Cancel;
            }

            _installState = _preCancelInstallState;
            return Result.Ok;
        }

        private bool ShowingUi()
        {
            // Full and Passive count as showing UI, and every other display mode runs silently.
            return _bootstrapper.Command.Display == Display.Full || _bootstrapper.Command.Display == Display.Passive;
        }

        /// <summary>
        /// The value is the Win32 ERROR_CANCELLED code; it is matched against engine error codes
        /// and also used as the exit code of a cancelled run.
        /// </summary>
        private const int USER_CANCELLED = 1223;

        #endregion
    }
}
