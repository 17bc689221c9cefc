/*
 * Opens the DSA web page when the user clicks a DSA toast notification, using the production or
 * beta address depending on the build. The COM attributes expose the class so the notification
 * system can call OnActivated. That call runs the page launch synchronously on the WPF
 * application's dispatcher thread.
 */
using DSAUtility;
using System.Runtime.InteropServices;

namespace DSATray.Notifications
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(NotificationActivator.INotificationActivationCallback))]
    [Guid("233525E0-5434-46EF-B464-FD7E45E2E145")]
    [ComVisible(true)]
    public class DsaNotificationActivator : NotificationActivator
    {
        public override void OnActivated(string arguments, NotificationUserInput userInput, string appUserModelId)
        {
            DsaUtility.Logging.TraceInformation("Notification handler triggered", GetType(), "", "OnActivated");
            // When the DSA toast notification is activated, open the DSA web page.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The arguments and user input passed to OnActivated are ignored, so every
                // activation opens the same page.
                System.Diagnostics.Process.Start(Common.IsProdBuild() ? Resources.Resources.DsaUrl : Resources.Resources.DsaBetaUrl);
                DsaUtility.Logging.TraceInformation("Started scan from notification", GetType(), "", "OnActivated");
            });
        }
    }
}
