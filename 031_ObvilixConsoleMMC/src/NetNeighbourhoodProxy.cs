namespace Obvilix.Console.MMC
{
    using System;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK.Groups;

    /// <summary>
    /// Owns a WCF async client for NetNeighbourhoodManager.svc, which is released only through
    /// Dispose().
    /// </summary>
    public class NetNeighbourhoodProxy : IDisposable
    {
        private Tracing Tracer { get; set; }

        private WcfClientAsync<INetNeighbourhoodManager> Client { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetNeighbourhoodProxy"/> class.
        /// </summary>
        /// <param name="serviceFactory">The service factory.</param>
        internal NetNeighbourhoodProxy(WcfObjectFactory serviceFactory)
        {
            Tracer = new Tracing("CoreConsole", "NetNeighbourhood");
            Client = new WcfClientAsync<INetNeighbourhoodManager>(serviceFactory, "NetNeighbourhoodManager.svc");
        }

        /// <summary>
        /// Destructor for the object
        /// </summary>
        ~NetNeighbourhoodProxy()
        {
            // Passing false keeps the finalizer from touching Client, which may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Method to clean up this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose, the finalizer has nothing left to do, so it is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Method to clean up this object
        /// </summary>
        /// <param name="isDisposing">Whether or not we are disposing</param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Client.Dispose();
            }
        }

        /// <summary>
        /// Discover the network neighbourhood
        /// </summary>
        /// <returns>An instance of NetResource that represents the root of the neighbourhood</returns>
        public NetResource GetRootNetResource()
        {
            // Any failure is traced and returned as an empty NetResource. Callers cannot tell an
            // error from an empty neighbourhood.
            return Client.RemoteCall(service => service.GetRootNetResource())
                .Catch<Exception>(ex => Tracer.Trace("Caught and handled exception while discovering resources", ex))
                .OnError(() => new NetResource())
                .Execute();
        }

        /// <summary>
        /// Discover the contents of a workgroup. This is an async method.
        /// </summary>
        /// <param name="group">The group to discover</param>
        /// <param name="parentContainer">A known good parent container (in order to cut down on processing)</param>
        /// <param name="callback">An AsyncCallback for when the async operation completes</param>
        /// <param name="state">The state that will be returned with the callback</param>
        /// <returns>An IAsyncResult that can be used to track the request and/or get the result later</returns>
        public IAsyncResult BeginGroupRefresh(GroupId group, NetResource parentContainer, AsyncCallback callback, Object state)
        {
            // reqData travels as the async state of the service call, and HandleAsyncComplete
            // reads it back to find the caller's callback and state.
            AsyncRequestData<NetworkGroupRefreshResult> reqData = new AsyncRequestData<NetworkGroupRefreshResult>(callback, state);

            // A synchronous completion is handled only after the Begin result is stored, and
            // asynchronous completions wait on the lock until then.
            IAsyncResult syncCompletion = null;
            lock (reqData)
            {
                reqData.AsyncResult = Client.RemoteBegin(service => service.BeginGroupRefresh(group, parentContainer, ar =>
                {
                    if (ar.CompletedSynchronously)
                    {
                        syncCompletion = ar;
                    }
                    else
                    {
                        HandleAsyncComplete(ar);
                    }
                }, reqData)).Execute();
            }

            if (syncCompletion != null)
            {
                HandleAsyncComplete(syncCompletion);
            }

            return reqData.AsyncResult;
        }

        /// <summary>
        /// Get the result of a GroupRefresh request (usually called in the callback function provided to BeginGroupRefresh).  This is a blocking method.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult that was provided to the callback function</param>
        /// <returns>The results of the GroupRefresh request</returns>
        public NetworkGroupRefreshResult EndGroupRefresh(IAsyncResult asyncResult)
        {
            // The argument must be the AsyncRequestResult handed to the callback. Any other
            // IAsyncResult type throws InvalidCastException here.
            AsyncRequestResult<NetworkGroupRefreshResult> result = (AsyncRequestResult<NetworkGroupRefreshResult>)asyncResult;

            // The stored Begin result is used for the client call, and the completion result is
            // passed to the service's End method.
            return Client.RemoteEnd(result.Data.AsyncResult, service => service.EndGroupRefresh(result.AsyncResult))
                                    .Catch<Exception>(ex => Tracer.Trace("Caught and handled exception while refreshing a workgroup", ex))
                                    .Execute();
        }

        /// <summary>
        /// Handle an async call complete
        /// </summary>
        private void HandleAsyncComplete(IAsyncResult asyncResult)
        {
            // Get the request data
            AsyncRequestData<NetworkGroupRefreshResult> localData = (AsyncRequestData<NetworkGroupRefreshResult>)asyncResult.AsyncState;

            lock (localData)
            {
                // BeginGroupRefresh holds this lock until the Begin result is stored.
            }

            // Check and set up the callback
            if (localData.Callback != null)
            {
                // The wrapper pairs the service's completion result with the request data so
                // EndGroupRefresh can reach both. Without a callback, completion is not signalled
                // from here.
                AsyncRequestResult<NetworkGroupRefreshResult> completeResult = new AsyncRequestResult<NetworkGroupRefreshResult>(asyncResult, localData);
                localData.Callback(completeResult);
            }
        }

    }
}
