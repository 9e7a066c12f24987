/*
 * Declares the EventService WCF contract for subscribing to, unsubscribing from and publishing
 * ServiceEvent values with an OperationData payload.
 */
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name="EventService", Namespace="http://www.vendor.example")]
    public interface IEventService : IObvilixWorkstationService
    {
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract]
        void Subscribe(ServiceEvent id);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract]
        void Unsubscribe(ServiceEvent id);

        /// <summary>
        /// Publish is one-way, so the caller gets no reply and no fault back.
        /// </summary>
        [OperationContract(IsOneWay=true)]
        void Publish(ServiceEvent id, OperationData eventData);
    }
}
