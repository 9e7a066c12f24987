/*
 * The Status contract returns CommunicationFactorySettings, the type the communication factory
 * constructors take, for the secure and unsecure bindings.
 */
using System.ServiceModel;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
    [ServiceContract(Namespace="http://www.obvilix.com", Name="Status")]
    public interface IWorkstationStatus
    {
        [OperationContract]
        CommunicationFactorySettings GetSecureBindingParameters();

        [OperationContract]
        CommunicationFactorySettings GetUnsecureBindingParameters();
    }
}
