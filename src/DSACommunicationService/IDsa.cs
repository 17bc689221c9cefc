using System.ServiceModel;

namespace DSACommunicationService
{
    /// <summary>
    /// The DSA communication service's one endpoint: all the contracts that Dsa implements.
    /// </summary>
    [ServiceContract]
    public interface IDsa : ISettings, IDownload, IInstall, INotification, ILocalization
    {
    }
}
