/*
 * Declares the EventSubscriber contract whose one-way HandleEvent receives a ServiceEvent and its
 * OperationData without replying.
 */
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name="EventSubscriber", Namespace="http://www.vendor.example")]
    public interface IEventSubscriber : IObvilixWorkstationService
    {
        [OperationContract(IsOneWay=true)]
        void HandleEvent(ServiceEvent id, OperationData eventData);
    }
}
