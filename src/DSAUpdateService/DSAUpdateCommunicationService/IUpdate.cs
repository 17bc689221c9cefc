using System.ServiceModel;

namespace DSAUpdateCommunicationService
{
    /// <summary>
    /// The update service's one endpoint: all the contracts that Update implements.
    /// </summary>
    [ServiceContract]
    public interface IUpdate : ISelfUpdate
    {
    }
}
