/*
 * Declares a WCF contract with parameterless OnStart and OnStop operations, not extending
 * IObvilixWorkstationService.
 */
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Namespace="http://www.vendor.example")]
    public interface IServiceControl
    {
        [OperationContract]
        void OnStart();

        [OperationContract]
        void OnStop();
    }
}
