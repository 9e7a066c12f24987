/*
 * Declares the Dispatch WCF contract: a read-only LastConnected timestamp and two operations that
 * take a method name to enable or disable.
 */
using System;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name = "Dispatch", Namespace = "http://www.vendor.example")]
    public interface IDispatchService : IObvilixWorkstationService
    {
        [ObvilixProperty]
        DateTime LastConnected
        {
            // WCF exposes operations, not properties, so the contract attribute goes on the get
            // accessor.
            [OperationContract]
            get;
        }

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract]
        void EnableUnsecureMethod(string methodName);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract]
        void DisableUnsecureMethod(string methodName);
    }
}
