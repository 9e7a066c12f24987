/*
 * Declares the WCF contract for operations tracked by an AsyncToken. A caller starts an operation
 * with its OperationData, and progress and completion are reported against the same token. The
 * token is then used to query, cancel or fetch the result.
 */
using System.ServiceModel;
using System.Collections.Generic;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// The three ObvilixEvent names here are the ones ServiceEvent.Create&lt;IAsyncService&gt; can
    /// build.
    /// </summary>
    [ServiceContract(Name="AsyncService", Namespace="http://www.vendor.example")]
    [ObvilixEvent("OperationCompleted")]
    [ObvilixEvent("OperationCancelled")]
    [ObvilixEvent("OperationProgress")]
    public interface IAsyncService : IObvilixWorkstationService
    {
        /// <summary>
        /// IsOneWay = false keeps this request/reply, so the caller waits for the service's reply
        /// and a declared fault can come back.
        /// </summary>
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract(IsOneWay = false)]
        void StartOperation(AsyncToken token, OperationData parameters);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract]
        Dictionary<AsyncToken, OperationData> GetActiveOperations();

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract]
        void NotifyProgress(AsyncToken token, string message, double complete);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract]
        void Complete(AsyncToken token, OperationData result);

        /// <summary>
        /// CancelOperation, IsCompleted and GetOperationResult declare no fault contract, unlike
        /// the four operations above.
        /// </summary>
        [OperationContract]
        void CancelOperation(AsyncToken token);

        [OperationContract]
        bool IsCompleted(AsyncToken token);

        [OperationContract]
        OperationData GetOperationResult(AsyncToken token);
    }
}
