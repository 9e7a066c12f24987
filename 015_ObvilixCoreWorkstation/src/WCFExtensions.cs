/*
 * Helpers for WCF code: resolving the current IPCServiceContext, sending a context-required fault,
 * and closing communication objects without letting close errors escape.
 */
namespace Obvilix.CoreWorkstation
{
    using System;
    using System.ServiceModel;

    using Obvilix.CoreWorkstation.Hosting;

    public static class WCFExtensions
    {
        /// <summary>
        /// Picks the context in priority order: the callee of an in-process call, then the caller
        /// of an outgoing proxy call, then the context of the hosting IPCServiceHost. Outside all
        /// three it throws.
        /// </summary>
        public static IPCServiceContext GetServiceContext()
        {
            if (LocalServiceScope.Current != null)
            {
                return LocalServiceScope.Current.Callee;
            }

            if (LocalUsingScope.Current != null)
            {
                return LocalUsingScope.Current.Service;
            }

            if (OperationContext.Current != null)
            {
                var host = OperationContext.Current.Host as IPCServiceHost;

                if (host == null)
                {
                    throw new InvalidOperationException("OperationContext.Current.Host is wrong type");
                }

                return host.Context;
            }

            throw new InvalidOperationException("Cannot get IPCServiceContext when there is no operation context");
        }

        public static void ThrowContextRequiredException(string message)
        {
            var detail = new IPCServiceContextRequiredException(message);
            // Wrapped in a FaultException so it travels to a WCF client, where
            // WcfProvider.SafeUseService turns it back into an IPCServiceContextRequiredException.
            throw new FaultException<IPCServiceContextRequiredException>(detail, message);
        }

        public static void SafeClose(this ICommunicationObject communicationObject)
        {
            // A new tracer is created on every call.
            var tracer = CorePlatform.Factory.CreateTracer("SafeClose");
            communicationObject.SafeClose(tracer);
        }

        public static void SafeClose(this ICommunicationObject communicationObject, CoreTracer tracer)
        {
            if (communicationObject != null)
            {
                try
                {
                    // A faulted object cannot be closed cleanly, so it is aborted instead.
                    if (communicationObject.State != CommunicationState.Faulted)
                    {
                        tracer.Trace("Closing communication channel");
                        communicationObject.Close();
                    }
                    else
                    {
                        tracer.Trace("Aborting faulted communication channel");
                        communicationObject.Abort();
                    }
                }
                catch (Exception e)
                {
                    // Close can throw, for example on a timeout; the error is traced and
                    // swallowed, and the object is aborted.
                    tracer.Trace(e, "Ignoring exception while closing communication object");
                    communicationObject.Abort();
                }
            }
        }         
    }
}
