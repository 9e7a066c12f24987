using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Events
{
    /// <summary>
    /// Workstation status limited to a set of status items: the status items a group's filter
    /// reads. Status changes of the underlying provider are passed on with this provider as sender.
    /// </summary>
    public class StatusSubsetProvider : IWorkstationStatusProvider
    {
        private readonly object m_SyncLock = new object();
        private List<StatusItemId> m_Items;

        public StatusSubsetProvider(IWorkstationStatusProvider provider, List<StatusItemId> items)
        {
            Provider = provider;
            m_Items = new List<StatusItemId>(items);
            Provider.StatusChanged += HandleStatusChanged;
        }

        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;

        private IWorkstationStatusProvider Provider { get; set; }

        private List<StatusItemId> Items
        {
            get
            {
                lock (m_SyncLock)
                {
                    return new List<StatusItemId>(m_Items);
                }
            }
        }

        /// <summary>
        /// Replaces the set of status items served.
        /// </summary>
        public void ReplaceItemSet(IEnumerable<StatusItemId> items)
        {
            lock (m_SyncLock)
            {
                m_Items = items.Distinct().ToList();
            }
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            return Provider.GetStatus(workstations, Items);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            return Provider.GetStatus(items);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            return Provider.GetStatus(workstations, items);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return Provider.GetStatus(workstations, Items.Where(item => item.ProductId.Equals(productId)));
        }

        private void HandleStatusChanged(IWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            Action<IWorkstationStatusProvider, StatusChangedArgs> handler = StatusChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
