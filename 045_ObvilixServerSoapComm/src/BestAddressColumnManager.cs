using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Keeps the address each workstation last answered on in the core "BestAddress" status item,
    /// so that the next connection tries that address first.
    /// </summary>
    public class BestAddressColumnManager
    {
        private static readonly StatusItemId BestAddressStatusItem =
            new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ConsoleConstants.coreStatusItemName_BestAddress);

        private ICoreBase Core { get; set; }

        public BestAddressColumnManager(ICoreBase core)
        {
            Core = core;
        }

        /// <summary>
        /// One entry per workstation, in the order given; null where no address is stored.
        /// </summary>
        public IEnumerable<string> Get(IEnumerable<WorkstationId> workstations)
        {
            var statuses = Core.AdvancedWorkstationStatus.GetStatus(workstations, new List<StatusItemId> { BestAddressStatusItem });

            var addresses = new List<string>();
            foreach (WorkstationId workstation in workstations)
            {
                WorkstationStatus status;
                string address = null;
                if (statuses != null && statuses.TryGetValue(workstation, out status) && status != null)
                {
                    address = status.GetStatusItemValue(BestAddressStatusItem) as string;
                }
                addresses.Add(address);
            }
            return addresses;
        }

        public void Update(WorkstationId workstation, string address)
        {
            var item = new StatusItem(BestAddressStatusItem, StatusItemType._String, address);
            var status = new WorkstationStatus(workstation, new List<StatusItem> { item });
            Core.AdvancedWorkstationStatus.Update(new List<WorkstationStatus> { status });
        }
    }
}
