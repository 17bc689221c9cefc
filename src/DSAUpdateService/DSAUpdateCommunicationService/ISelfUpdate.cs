/*
 * Declares a WCF service contract whose single operation returns a SelfUpdateResult.
 */
using System.ServiceModel;
using DSACore;

namespace DSAUpdateCommunicationService
{
    [ServiceContract]
    public interface ISelfUpdate
    {
        [OperationContract]
        SelfUpdateResult SelfUpdate();
    }
}
