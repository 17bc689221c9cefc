namespace DSATrayCommunicationServiceProxy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSATrayCommunicationServiceProxy.ITray")]
    public interface ITray
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrayControl/Stop", ReplyAction="http://tempuri.org/ITrayControl/StopResponse")]
        void Stop();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITrayControl/Stop", ReplyAction="http://tempuri.org/ITrayControl/StopResponse")]
        System.Threading.Tasks.Task StopAsync();
    }
}
