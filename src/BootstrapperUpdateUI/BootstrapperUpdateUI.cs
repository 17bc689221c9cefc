/*
 * Hosts the WiX bootstrapper UI. Run builds a MEF container from this assembly and seeds it with
 * the application, the engine and this object as IUIInteractionService, then takes the exported
 * main window from it. It starts detection, shows the window only for full or passive display, and
 * blocks in the WPF dispatcher loop until something shuts that loop down. The static Result then
 * becomes the engine's exit code. The interaction methods queue their work onto the main window's
 * dispatcher with BeginInvoke, so they return without waiting for it to run.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using BootstrapperUpdateUI.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using BootstrapperUI;

namespace BootstrapperUpdateUI
{
    public class BootstrapperUpdateUI : BootstrapperApplication, IUIInteractionService
    {
        public static Dispatcher BootstrapperDispatcher { get; private set; }
        public static int Result { get; set; }

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Launching custom Bootstrapper Update UI");
            // Stored statically so the window and the view model can end this loop with
            // InvokeShutdown.
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            try
            {
                using (var container = SetupCompositionContainer())
                {
                    _installerMainWindow = container.GetExportedValue<Window>("MainWindow");
                    // EnsureHandle creates the native handle even if the window is never shown, as
                    // in silent runs.
                    _installerMainWindowHandle =
                        new WindowInteropHelper(_installerMainWindow).EnsureHandle();

                    // The view model was built together with the window and has already subscribed
                    // to the engine events, so it receives the detection results.
                    Engine.Detect();

                    if (Command.Display == Display.Full || Command.Display == Display.Passive)
                    {
                        _installerMainWindow.Show();
                    }

                    // Blocks until InvokeShutdown is called, so Result must be set before that
                    // point.
                    Dispatcher.Run();
                    Engine.Quit(Result);
                }
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Error, $"Exception opening first window {e}");
                // A visible window keeps the loop pumping until the user closes it, and only then
                // does the engine quit with the exception's HResult.
                if (_installerMainWindow != null && _installerMainWindow.IsVisible)
                {
                    Dispatcher.Run();
                }
                Engine.Quit(e.HResult);
            }
        }

        private CompositionContainer SetupCompositionContainer()
        {
            var catalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            var container = new CompositionContainer(catalog);
            
            // Each value is registered under its own contract so imports of
            // BootstrapperApplication, Engine and IUIInteractionService resolve to this run's
            // objects.
            AttributedModelServices.ComposeExportedValue(container, (BootstrapperApplication) this);
            AttributedModelServices.ComposeExportedValue(container, Engine);
            AttributedModelServices.ComposeExportedValue(container, (IUIInteractionService)this);
            return container;
        }

        public void ShowMessageBox(string message)
        {
            _installerMainWindow.Dispatcher.BeginInvoke((System.Action) (() =>
            {
                MessageBox.Show(message);
            }), null);
        }

        public void CloseUIAndExit()
        {
            _installerMainWindow.Dispatcher.BeginInvoke((System.Action) (() =>
            {
                _installerMainWindow.Close();
            }));
        }

        public void RunOnUIThread(Action body)
        {
            _installerMainWindow.Dispatcher.BeginInvoke(body, null);
        }

        public IntPtr GetMainWindowHandle()
        {
            return _installerMainWindowHandle;
        }

        // PRIVATE MEMBERS
        private Window _installerMainWindow;
        private IntPtr _installerMainWindowHandle;
    }
}
