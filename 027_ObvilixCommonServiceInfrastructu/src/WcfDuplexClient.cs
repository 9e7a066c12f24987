/*
 * A client for duplex services that captures the SynchronizationContext current at construction.
 * SynchronizedInvoke runs a callback at once when no context was captured, or otherwise posts it
 * to that context. A posted callback runs only while the factory is connected, and any exception
 * it throws is logged instead of propagated.
 */
using System;
using System.Threading;

namespace Obvilix.Common.ServiceInfrastructure
{
	public class WcfDuplexClient<I> : WcfClient<I>
	{
		private SynchronizationContext CallbackContext { get; set; }

		public WcfDuplexClient(WcfObjectFactory wcfServiceFactory, string serviceName)
			: base(wcfServiceFactory, serviceName)
		{
			CallbackContext = SynchronizationContext.Current;
		}

        protected void SynchronizedInvoke(Action action)
        {
            if (CallbackContext == null)
                action();
            else
                CallbackContext.Post((state) => LoggedCallback(action), null);
        }

        private void LoggedCallback(Action action)
        {
            try
            {
                if (RCState.ServiceFactory.Connected)
                    action();
            }
            catch (Exception e)
            {
                RCState.Tracer.Error("Unhandled exception while performing callback", e);
            }
        }
	}
}
