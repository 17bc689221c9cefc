using System.ServiceModel;

namespace DSATray.TrayCommunicationService
{
    /// <summary>
    /// Interface for tray callback operations.
    /// </summary>
    [ServiceContract]
    public interface ITrayControl
    {
        /// <summary>
        /// Stops the tray.
        /// </summary>
        [OperationContract]
        void Stop();
    }
}
