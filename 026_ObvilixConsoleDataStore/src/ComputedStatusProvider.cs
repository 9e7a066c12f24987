/*
 * Adapts a ComputedStatusStorage to the partial workstation status provider interface. Updates,
 * queries and removals are passed straight to the storage, and each query returns only the Data
 * dictionary of the storage's result. Change notices arrive through the storage's OnStatusChanged
 * event and are raised again as StatusChanged. Removals are announced through StatusRemoved as
 * soon as the storage returns the removed ids. Neither event is raised for an empty set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    public class ComputedStatusProvider : IPartialWorkstationStatusProvider
    {
        private ComputedStatusStorage ComputedStore { get; set; }

        public ComputedStatusProvider() : this( new ComputedStatusStorage() )
        {
        }

        public ComputedStatusProvider(ComputedStatusStorage storage)
        {
            ComputedStore = storage;
            // Update raises no event itself, so this subscription is what turns storage changes
            // into StatusChanged for listeners.
            ComputedStore.OnStatusChanged += NotifyUpdate;
        }

        #region IWorkstationStatusProvider
        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;
        public event Action<IEnumerable<WorkstationId>> StatusRemoved;

        #endregion

        #region IWorkstationStatusUpdater
        public void Update(IEnumerable<WorkstationStatus> workstationStatus)
        {
            ComputedStore.UpdateStatus(workstationStatus);
        }
        #endregion

        #region IWorkstationStatusRetriever
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            var result = ComputedStore.GetStatus(workstations);
            // Any other content of the storage result is dropped here.
            return result.Data;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            var result = ComputedStore.GetStatus(items);
            return result.Data;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            var result = ComputedStore.GetStatus(workstations, items);
            return result.Data;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            var result = ComputedStore.GetStatus( productId, workstations );
            return result.Data;
        }

        public IEnumerable<WorkstationId> Remove(IEnumerable<WorkstationId> workstations)
        {
            var result = ComputedStore.RemoveWorkstation(workstations);
            // Listeners receive the ids the storage returned, not the requested list, and the
            // caller gets that same sequence.
            NotifyRemove(result);
            return result;
        }

        #endregion

        private void NotifyUpdate( IEnumerable<WorkstationStatus> workstationStatus )
        {
            // An empty update raises no event, so StatusChanged listeners never receive empty
            // args.
            if( workstationStatus.Any() )
            {
                // Copying the delegate first keeps a subscriber that leaves between the check and
                // the call from causing a null invocation.
                var handler = StatusChanged;
                if( handler != null )
                {
                    handler( this, new StatusChangedArgs( workstationStatus ) );
                }
            }
        }

        private void NotifyRemove( IEnumerable<WorkstationId> workstations )
        {
            if( workstations.Any() )
            {
                var handler = StatusRemoved;
                if( handler != null )
                {
                    handler( workstations );
                }
            }
        }
    }
}
