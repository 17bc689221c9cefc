using System.ServiceModel;

namespace DSAExternalService
{
    /// <summary>
    /// The external service's one endpoint: all the contracts that External implements.
    /// </summary>
    [ServiceContract]
    public interface IExternal : IDetection, IDownload, IInstall, ISelfUpdate
    {
    }
}
