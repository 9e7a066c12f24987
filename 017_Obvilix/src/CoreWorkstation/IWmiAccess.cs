/*
 * WMI contract in the obvilix namespace: a synchronous static-method call returning an int plus
 * string outputs, a fire-and-forget variant keyed by AsyncToken, and time-limited admin mode.
 */
using System;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "WMI")]
    public interface IWmiAccess : IObvilixWorkstationService
    {
        [OperationContract]
        int InvokeStaticMethod(string className, string methodName, string[] input, out string[] output);

        [OperationContract]
        void AsyncInvokeStaticMethod(AsyncToken token, string className, string methodName, string[] input);

        [OperationContract]
        bool EnableAdminMode(TimeSpan duration);
    }
}
