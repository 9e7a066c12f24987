using System;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// Base of the security services: turns an exception caught in a service method into the fault
    /// the client receives, carrying the exception's type, message, stack and inner exceptions
    /// (read back by WcfClient when it traces a server error).
    /// </summary>
    public class CoreErrorWrapper : ICoreErrorWrapper {
        public FaultException<ExceptionDetail> GetFaultException<T>(T ex, string methodName) where T : Exception {
            return new FaultException<ExceptionDetail>(new ExceptionDetail(ex), new FaultReason(methodName + ": " + ex.Message));
        }
    }
}
