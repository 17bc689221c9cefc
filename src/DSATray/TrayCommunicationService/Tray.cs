using System.ServiceModel;
using System.Windows;

namespace DSATray.TrayCommunicationService
{
    /// <summary>
    /// The tray's WCF endpoint: all the contracts that Tray implements.
    /// </summary>
    [ServiceContract]
    public interface ITray : ITrayControl
    {
    }

    /// <summary>
    /// Lets DSAServiceHelper (stoptray) stop the tray.
    /// </summary>
    public class Tray : ITray
    {
        public void Stop()
        {
            DSAUtility.DsaUtility.Logging.TraceInformation("Stop requested", GetType());
            // Shutdown must run on the UI thread; Invoke marshals it there from the WCF call and
            // waits until it has run.
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }
    }
}
