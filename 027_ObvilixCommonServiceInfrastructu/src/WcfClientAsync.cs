/*
 * Adds Begin/End style calls on top of WcfClient. RemoteBegin runs the begin delegate under its
 * own LongLastingState built from the shared state. It wraps the returned IAsyncResult in a
 * ClientAsyncResult that carries that state and records it as pending under Sync. RemoteEnd drops
 * the result from the pending list, runs the end delegate on the same state and closes that
 * state's channel even if the end throws. Disposing force-closes the state of every pending call
 * before disposing the base state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Common.ServiceInfrastructure
{
	public class WcfClientAsync<I> : WcfClient<I>
	{
		private object Sync { get; set; }
		private List<ClientAsyncResult<I>> PendingAsyncResults { get; set; }

		public WcfClientAsync(WcfObjectFactory wcfServiceFactory, string serviceName)
			: base(wcfServiceFactory, serviceName)
		{
			Sync = new object();
			PendingAsyncResults = new List<ClientAsyncResult<I>>();
		}

		protected override void Disposing()
		{
			lock (Sync)
			{
				// Iterates a snapshot, so any change to the list during ForceCancel does not break
				// the loop.
				foreach (var ar in PendingAsyncResults.ToList())
					ForceCancel(ar);
			}

			base.Disposing();
		}

		public IRemoteCall<IAsyncResult> RemoteBegin(Func<I, IAsyncResult> func)
		{
			var asyncState = new LongLastingState<I>(RCState);
			var rc = new RemoteCall<I, IAsyncResult>(asyncState, (i) =>
			{
				var result = func(i);
				var ar = new ClientAsyncResult<I>(result, asyncState);
				lock (Sync)
				{
					PendingAsyncResults.Add(ar);
				}
				return ar;
			});
			AddDefaultErrorHandling(rc);
			return rc;
		}

		public IRemoteCall<T> RemoteEnd<T>(IAsyncResult asyncResult, Func<I, T> func)
		{
			Validate(asyncResult);
			var ar = asyncResult as ClientAsyncResult<I>;
			var asyncState = ar.State;
			var rc = new RemoteCall<I, T>(asyncState, (i) =>
			{
				lock (Sync)
				{
					// Removal happens when the end delegate runs, not when RemoteEnd is called.
					PendingAsyncResults.Remove(ar);
				}
				try
				{
					return func(i);
				}
				finally
				{
					asyncState.CloseChannel();
				}
			});
			AddDefaultErrorHandling(rc);
			return rc;
		}

		public void ForceCancel(IAsyncResult asyncResult)
		{
			Validate(asyncResult);
			var ar = asyncResult as ClientAsyncResult<I>;
			var asyncState = ar.State;
			asyncState.ForceClose();
		}

		/// <summary>
		/// A null argument throws ArgumentNullException; any IAsyncResult that is not a
		/// ClientAsyncResult&lt;I&gt; throws ArgumentException.
		/// </summary>
		private void Validate(IAsyncResult asyncResult)
		{
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");
			if (!(asyncResult is ClientAsyncResult<I>))
				throw new ArgumentException("IAsyncResult was not created by RemoteBegin");
		}
	}
}
