/*
 * Builds the installer window's pages as WPF user controls, each a wrapped message above a
 * right-aligned row of buttons. InstallerView lays out the page, and each subclass picks its
 * resource strings and takes RelayCommands from the caller. The pages only display and bind; what
 * a button does lives in those commands. ProgressView and FailureView insert one extra element at
 * index 1 of the panel, which places it between the message and the buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Strings = BootstrapperCommonUI.Resources.Resources;

namespace BootstrapperCommonUI.Views
{
    /// <summary>
    /// A page of the installer's main window: a message and its buttons.
    /// </summary>
    public class InstallerView : UserControl
    {
        /// <summary>
        /// Lays out Panel's children with Message at index 0 and the button row last. Buttons
        /// appear left to right in the order of the buttons array, so UninstallView shows Uninstall
        /// before Close; with no buttons the row is empty.
        /// </summary>
        protected InstallerView(string message, params (string Text, RelayCommand Command)[] buttons)
        {
            Panel = new StackPanel { Margin = new Thickness(24) };
            Message = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) };
            Panel.Children.Add(Message);
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var button in buttons)
            {
                buttonPanel.Children.Add(new Button { Content = button.Text, Command = button.Command, MinWidth = 90, Margin = new Thickness(8, 0, 0, 0) });
            }

            Panel.Children.Add(buttonPanel);
            Content = Panel;
        }

        /// <summary>
        /// Subclasses insert into Panel.Children; index 1 lies between the message and the button
        /// row as long as only one element is inserted there.
        /// </summary>
        protected StackPanel Panel { get; }

        protected TextBlock Message { get; }
    }

    /// <summary>
    /// DSA is not installed: this installer only updates or uninstalls it.
    /// </summary>
    public class NotSupportedView : InstallerView
    {
        public NotSupportedView(RelayCommand closeCommand) : base(Strings.NotSupported, (Strings.Close, closeCommand))
        {
        }
    }

    public class UninstallView : InstallerView
    {
        public UninstallView(RelayCommand closeCommand, RelayCommand uninstallCommand)
            : base(Strings.UninstallQuestion, (Strings.Uninstall, uninstallCommand), (Strings.Close, closeCommand))
        {
        }
    }

    /// <summary>
    /// Shows the engine's progress until the apply completes, with a button to cancel.
    /// </summary>
    public class ProgressView : InstallerView
    {
        private readonly ProgressBar _progressBar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100, Margin = new Thickness(0, 0, 0, 16) };

        public ProgressView(BootstrapperApplication bootstrapper, RelayCommand cancelCommand, bool isInstall)
            : base(isInstall ? Strings.Installing : Strings.Uninstalling, (Strings.Cancel, cancelCommand))
        {
            Panel.Children.Insert(1, _progressBar);
            // Progress may be raised on a thread other than the UI thread, and a WPF control can
            // only be changed on its own thread, so the value is set through the view's
            // Dispatcher; BeginInvoke queues it without blocking the engine's callback.
            bootstrapper.Progress += (sender, e) => Dispatcher.BeginInvoke((Action)(() => _progressBar.Value = e.OverallPercentage));
        }
    }

    /// <summary>
    /// Why the install or uninstall failed, and where its log is.
    /// </summary>
    public class FailureView : InstallerView
    {
        /// <summary>
        /// A null or empty message falls back to FailureTitle; the log file line, when there is
        /// one, goes between the message and Close.
        /// </summary>
        public FailureView(string message, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
            : base(string.IsNullOrEmpty(message) ? Strings.FailureTitle : message, (Strings.Close, closeCommand))
        {
            AddLogFile(bootstrapper);
        }

        /// <summary>
        /// Prefers the engine's own error text; without it the FailureMessage format is filled with
        /// the numeric ErrorCode.
        /// </summary>
        public FailureView(ErrorEventArgs e, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
            : this(string.IsNullOrEmpty(e.ErrorMessage) ? string.Format(Strings.FailureMessage, e.ErrorCode) : e.ErrorMessage, closeCommand, bootstrapper)
        {
        }

        /// <summary>
        /// The message is always FailureMessage formatted with the apply's Status.
        /// </summary>
        public FailureView(ApplyCompleteEventArgs e, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
            : this(string.Format(Strings.FailureMessage, e.Status), closeCommand, bootstrapper)
        {
        }

        private void AddLogFile(BootstrapperApplication bootstrapper)
        {
            // When the engine has no WixBundleLog string variable, no log line is shown.
            if (bootstrapper.Engine.StringVariables.Contains("WixBundleLog"))
            {
                Panel.Children.Insert(1, new TextBlock
                {
                    Text = string.Format(Strings.LogFile, bootstrapper.Engine.StringVariables["WixBundleLog"]),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 16),
                });
            }
        }
    }

    public class RestartView : InstallerView
    {
        public RestartView(RelayCommand restartCommand) : base(Strings.RestartRequired, (Strings.Restart, restartCommand))
        {
        }
    }

    public class UninstallCompleteView : InstallerView
    {
        public UninstallCompleteView(RelayCommand closeCommand) : base(Strings.UninstallComplete, (Strings.Close, closeCommand))
        {
        }
    }
}
