/*
 * Keeps the discovered-workstation list of the data-store workstation manager up to date by
 * listening for data-store change notifications. The constructor opens a separate subscriber
 * store, makes one status query, and then subscribes to status, deletion and id-switch changes.
 * Each handler moves its work onto the thread pool, where it re-reads the recent data and updates
 * or removes discovered ids.
 */
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    public class WorkstationManager : Obvilix.Console.DataStore.WksManagement
    {
        private DataStoreAccessHelper SubscriberStore { get; set; }

        internal WorkstationManager (CoreServiceClient coreClient)
            : base (coreClient.ServerId, coreClient.CreateDataStore())
        {
            // Get a store that the DB Manager can call into.
            SubscriberStore = coreClient.CreateDataStoreAccessHelper (true);
            // A query for a single default WorkstationId is made before any subscription, and its
            // result is discarded.
            SubscriberStore.GetStatusData (new List <WorkstationId> { new WorkstationId() });
            // No we should immediatly be registered for notifications.
            // So any DB change in workstations info will be pushed to us.

            SubscriberStore.SubscribeToLksNotifications (OnStatusChange, EnterpiseNotification.StatusDataTableChange);
            SubscriberStore.SubscribeToLksNotifications (OnWorkstationDelete, EnterpiseNotification.DeleteWkTableChange);
            SubscriberStore.SubscribeToLksNotifications (OnWorkstationIdChange, EnterpiseNotification.WkSwitchIdChangedTableChange);
        }

        private void OnStatusChange (object sender, ChangeEventArgs arg)
        {
            RunBackground(delegate
            {
                // The notification's arguments are ignored. The recent status data is read again,
                // and only its workstation ids are passed on.
                StatusDataResult result = SubscriberStore.GetStatusDataRecent();
                IEnumerable<WorkstationId> enumerable = result.Data.Keys;
                UpdateDiscoveredIds(enumerable);
            });
        }
        
        private void OnWorkstationDelete (object sender, ChangeEventArgs arg)
        {
            // The deleted ids are read from the arguments on the notifying thread, before the work
            // is queued.
            List<WorkstationId> workstations = arg.DeletedWks;
            RunBackground(
                delegate
                {
                    RemoveDiscoveredIds(workstations);
                });
        }

        private void OnWorkstationIdChange (object sender, ChangeEventArgs arg)
        {
            RunBackground(
                delegate
                {
                    RecentSwitchesIdResult recentSwitchesId = SubscriberStore.GetRecentSwitchesId();
                    // Each key maps to a list of ids, and the whole mapping goes to the
                    // UpdateDiscoveredIds overload that takes it.
                    Dictionary<WorkstationId, List<WorkstationId>> mapping = recentSwitchesId.Data;
                    UpdateDiscoveredIds(mapping);
                });
        }

        private void RunBackground(System.Action action)
        {
            // Every exception from the action is caught and logged through a newly created Tracing
            // instance, so a failed update is traced instead of ending the process. The discovered
            // list may then stay out of date until the next notification.
            ThreadPool.QueueUserWorkItem(delegate(object state)
                                             {
                                                 try
                                                 {
                                                     action();
                                                 }
                                                 catch (System.Exception e)
                                                 {
                                                     Tracing tracer = new Tracing("CoreConsole", "WorkstationManager");
                                                     tracer.Error("Unhandled exception while updating discovered worsktations list", e);
                                                 }});
        }
    }
}
