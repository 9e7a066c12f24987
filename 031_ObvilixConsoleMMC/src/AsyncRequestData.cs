/*
 * Holds the state of an asynchronous request: a generic data object keeps the caller's callback
 * and state beside the typed result, and a wrapper presents all of it as one IAsyncResult.
 */
using System;

namespace Obvilix.Console.MMC
{
	public abstract class AsyncRequestData
	{
		public abstract IAsyncResult AsyncResult
		{
			get;
			set;
		}

		protected AsyncRequestData()
		{
		}
	}

	public class AsyncRequestData<T> : AsyncRequestData
	{
		public override IAsyncResult AsyncResult { get; set; }
		public T Result { get; set; }
		public object AsyncState { get; private set; }
		public AsyncCallback Callback { get; private set; }

		public AsyncRequestData(AsyncCallback callback, object state)
		{
			Callback = callback;
			AsyncState = state;
		}
	}

	public class AsyncRequestResult<T> : IAsyncResult
	{
		public AsyncRequestData<T> Data { get; private set; }
		public IAsyncResult AsyncResult { get; private set; }

		public AsyncRequestResult(IAsyncResult result, AsyncRequestData<T> data)
		{
			AsyncResult = result;
			Data = data;
		}

		#region IAsyncResult Members

		public object AsyncState
		{
			// Reports the caller's state from Data rather than from the inner result, so Data must
			// be non-null.
			get { return Data.AsyncState; }
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			// The wait handle and completion flags are forwarded to the inner result, which must
			// be non-null.
			get { return AsyncResult.AsyncWaitHandle; }
		}

		public bool CompletedSynchronously
		{
			get { return AsyncResult.CompletedSynchronously; }
		}

		public bool IsCompleted
		{
			get { return AsyncResult.IsCompleted; }
		}

		#endregion
	}
}
