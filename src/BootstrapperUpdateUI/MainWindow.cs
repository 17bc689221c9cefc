using System;
using System.ComponentModel.Composition;
using BootstrapperUpdateUI.ViewModels;

namespace BootstrapperUpdateUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [Export("MainWindow", typeof(System.Windows.Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    // ReSharper disable once UnusedMember.Global
    public partial class MainWindow
    {
        [ImportingConstructor]

        // ReSharper disable once UnusedMember.Global
        public MainWindow(MainWindowVM viewModel)
        {
            DataContext = viewModel;

            //To cancel Close event we need to hook and override the base implementation
            //The Close + Shutdown logic terminates the WPF Dispatcher
            Closing += delegate (object sender, System.ComponentModel.CancelEventArgs args)
            {
                // The view model may set args.Cancel to keep the window open.
                viewModel.OnClosing(args);
            };
            Closed += delegate (object sender, EventArgs args)
            {
                // Runs only after the close went through; stops the bootstrapper dispatcher so its
                // message loop ends.
                BootstrapperUpdateUI.BootstrapperDispatcher.InvokeShutdown();
            };
            InitializeComponent();
        }
    }
}
