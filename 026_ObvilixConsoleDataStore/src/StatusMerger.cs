using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Merges the status read from the persisted store with the status read from the computed
    /// store, workstation by workstation.
    /// </summary>
    public class StatusMerger
    {
        /// <summary>
        /// Every workstation of either input is in the result. Its items are the persisted ones
        /// followed by the computed ones; where both hold the same status item, the computed value
        /// is kept, since it is the most recent.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> Merge(Dictionary<WorkstationId, WorkstationStatus> persisted, Dictionary<WorkstationId, WorkstationStatus> computed)
        {
            if (persisted == null)
                throw new ArgumentNullException("persisted");
            if (computed == null)
                throw new ArgumentNullException("computed");

            var result = new Dictionary<WorkstationId, WorkstationStatus>();
            foreach (WorkstationId workstation in persisted.Keys.Union(computed.Keys))
            {
                var items = new Dictionary<StatusItemId, StatusItem>();
                var order = new List<StatusItemId>();
                WorkstationStatus status;
                foreach (Dictionary<WorkstationId, WorkstationStatus> source in new[] { persisted, computed })
                {
                    if (!source.TryGetValue(workstation, out status) || status == null)
                        continue;
                    foreach (StatusItem item in status.StatusItems)
                    {
                        if (!items.ContainsKey(item.StatusItemId))
                            order.Add(item.StatusItemId);
                        items[item.StatusItemId] = item;
                    }
                }
                result[workstation] = new WorkstationStatus(workstation, order.Select(id => items[id]).ToList());
            }
            return result;
        }
    }
}
