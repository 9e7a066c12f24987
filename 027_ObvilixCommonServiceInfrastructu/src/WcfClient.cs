/*
 * A base class for calling a WCF service of contract I. The constructor builds a RemoteCallState
 * from the factory and the service name, and each RemoteCall overload wraps a delegate against the
 * service in a call object that shares that state. Every call object gets the same chain of error
 * handlers: OnServerError traces the exception and raises the factory's faulted event. Dispose
 * releases the shared state, and subclasses extend cleanup through Disposing and GCDisposing.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure
{
	public class WcfClient<I> : IDisposable
	{
		protected RemoteCallState<I> RCState { get; set; }
		protected Tracing Tracer { get { return RCState.Tracer; } }

		public WcfClient(WcfObjectFactory wcfServiceFactory, string serviceName)
		{
			RCState = new RemoteCallState<I>(wcfServiceFactory, serviceName);
		}

		/// <summary>
		/// Runs only when Dispose was not called; it goes to GCDisposing, so RCState, a managed
		/// object, is not touched during finalization.
		/// </summary>
		~WcfClient()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				Disposing();
			}
			else
			{
				GCDisposing();
			}
		}

		/// <summary>
		/// Overrides should call this base method so RCState is disposed; WcfClientAsync does so
		/// after cancelling its pending calls.
		/// </summary>
		protected virtual void Disposing()
		{
			if (RCState != null)
				RCState.Dispose();
		}

		protected virtual void GCDisposing()
		{
		}

		public IRemoteCall<object> RemoteCall(Action<I> action)
		{
			// Adapts a void action to the generic overload by returning null, so the caller gets
			// an IRemoteCall<object> whose result is null.
			return RemoteCall<object>((I service) =>
				{
					action(service);
					return null;
				});
		}

		public IRemoteCall<T> RemoteCall<T>(Func<I, T> func)
		{
			var remoteCall = new RemoteCall<I, T>(RCState, func);
			AddDefaultErrorHandling(remoteCall);
			return remoteCall;
		}

		/// <summary>
		/// A lambda that returns Stream binds here rather than to the generic overload, because the
		/// non-generic method wins the tie, so stream results get a RemoteCallStream.
		/// </summary>
		public IRemoteCall<Stream> RemoteCall(Func<I, Stream> func)
		{
			var remoteCall = new RemoteCallStream<I>(RCState, func);
			AddDefaultErrorHandling(remoteCall);
			return remoteCall;
		}

        protected virtual void AddDefaultErrorHandling<T>(IRemoteCall<T> remoteCall)
		{
			// Registers OnServerError for endpoint, communication, timeout, console communication
			// and disposed-object errors; ThreadAbortException gets an empty handler, so it is
			// neither traced nor reported to the factory.
			remoteCall.TraceException(TraceException)
							.Catch<EndpointNotFoundException>(OnServerError)
							.Catch<CommunicationException>(OnServerError)
							.Catch<TimeoutException>(OnServerError)
							.Catch<ConsoleCommunicationException>(OnServerError)
                            .Catch<ObjectDisposedException>(OnServerError)
                            .Catch<ThreadAbortException>(_ => { });
        }

        protected virtual void OnServerError (Exception exception)
        {
            TraceException(exception);
            // Every error routed here is reported with the ContractFault code, whatever its actual
            // type.
            RCState.ServiceFactory.GenerateFaultedEvent(EConnectionError.ContractFault, exception);
        }

        /// <summary>
        /// For a FaultException&lt;ExceptionDetail&gt;, the server-side detail chain is walked;
        /// otherwise the local InnerException chain is walked. Example: a CommunicationException
        /// that wraps a SocketException gives an "Error (...)" line with its stack, then an "Inner
        /// exception (...)" line with the inner stack.
        /// </summary>
        private string GenerateTraceMessage(Exception ex)
        {
            var sb = new System.Text.StringBuilder();
            if (ex is FaultException<ExceptionDetail>)
            {
                var exp = (FaultException<ExceptionDetail>)ex;
                ExceptionDetail detail = exp.Detail;
                sb.AppendLine(string.Format("Server error ({0}): {1}", detail.Type, detail.Message));
                sb.AppendLine(detail.StackTrace);

                while (detail.InnerException != null)
                {
                    detail = detail.InnerException;
                    sb.AppendLine(string.Format("Inner exception ({0}): {1}", detail.Type, detail.Message));
                    sb.AppendLine(detail.StackTrace);
                }
            }
            else
            {
                sb.AppendLine(string.Format("Error ({0}): {1}", ex.GetType().ToString(), ex.Message));
                sb.AppendLine(ex.StackTrace);

                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    sb.AppendLine(string.Format("Inner exception ({0}): {1}", ex.GetType().ToString(), ex.Message));
                    sb.AppendLine(ex.StackTrace);
                }
            }
            return sb.ToString();
        }

        private void TraceException(Exception ex)
        {
            // The Connected state of the factory chooses between the two tracing calls; the
            // message text is the same in both cases.
            if (RCState.ServiceFactory.Connected)
                Tracer.TraceLogInfo(GenerateTraceMessage(ex), true);
            else
                Tracer.Trace(GenerateTraceMessage(ex));
        }
	}
}
