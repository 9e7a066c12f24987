/*
 * Runs a network-neighbourhood discovery for one resource on a thread-pool thread and exposes the
 * outcome through IAsyncResult. The constructor stores the result holder, callback and state, then
 * queues the work right away. The worker discovers the resource's children, registers each
 * discovered workstation in the server data store, waits a configured delay, and then Complete
 * fills Result, sets IsCompleted and invokes the callback. If the work throws, it still completes,
 * with empty discovery data built from the original resource. AsyncWaitHandle throws, so callers
 * must rely on the callback or IsCompleted.
 */
using System;
using System.Threading;

using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Common.Services;
using Obvilix.Server.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class NetworkDiscoveryAsyncResult : IAsyncResult
    {
        private AsyncCallback Callback { get; set; }

        public NetworkGroupRefreshResult Result { get; private set; }


        public NetworkDiscoveryAsyncResult(NetworkGroupRefreshResult result, AsyncCallback callback, object state)
        {
            Result = result;
            AsyncState = state;
            Callback = callback;

            // Work starts inside the constructor, after all properties are assigned, so the
            // callback may run on a pool thread before the constructor's caller holds the
            // reference.
            Execute();
        }

        #region IAsyncResult Implementations

        public Object AsyncState { get; private set; }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            // No wait handle is provided; waiting on it throws NotSupportedException.
            get { throw new System.NotSupportedException(); }
        }

        public Boolean CompletedSynchronously
        {
            get { return false; }
        }

        public Boolean IsCompleted { get; private set; }

        #endregion IAsyncResult Implementations


        private void Complete(NetResource resource, Obvilix.Console.Common.NetNeighbourhoodGroupData discoveryData)
        {
            Result.Resource = resource;
            Result.Data = discoveryData;
            // IsCompleted is set before the callback runs, so a callback that reads it sees true.
            IsCompleted = true;

            if (Callback != null)
            {
                Callback.Invoke(this);
            }
        }

        private void Execute()
        {
            ThreadPool.QueueUserWorkItem((ignored) =>
            {
                try
                {
                    ThreadCallback();
                }
                catch (Exception ex)
                {
                    Tracing tracer = new Tracing("CoreServer", "DiscoveredWorkstations");
                    // Any exception from the discovery or data-store work is logged here rather
                    // than escaping the pool thread.
                    tracer.Error(string.Format("Unhandled exception while discovering workstations for group {0}", Result.Group), ex);

                    // make sure the sequence number updates
                    Complete(Result.Resource, new NetNeighbourhoodGroupData(Result.Resource));
                }
            });
        }

        private void ThreadCallback()
        {
            NetResource resource = Result.Resource;
            NetNeighbourhoodManager manager = new NetNeighbourhoodManager();
            // DiscoverChildren receives resource by reference, and the possibly updated value is
            // what Complete stores.
            NetNeighbourhoodGroupData discoveryData = manager.DiscoverChildren(ref resource);

            using (DataStoreAccessBase dsal = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
            {
                // The discovery data only containis names, so the workstations
                // added here should not be considered new, because there is
                // no other info to add. The console will have to actually
                // get and analyze the workstation to update additional fields
                WksManagement wksManagement = new WksManagement(ServerConfig.Instance.ServerId, (DataStoreAccessHelper)dsal);

                foreach (var discoveredWorkstation in discoveryData.GetDiscoveredWorkstations())
                {
                    wksManagement.GetOrCreateWorkstationId(discoveredWorkstation);
                }
            }

            // Completion, and therefore the callback, is delayed by
            // ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS after the data-store writes
            // finish.
            Thread.Sleep(ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS);
            Complete(resource, discoveryData);
        }
    }
}
