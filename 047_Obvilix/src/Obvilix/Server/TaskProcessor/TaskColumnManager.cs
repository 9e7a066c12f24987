using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Keeps the core's "ActiveTaskStatus" status item: the state of the task a workstation is
    /// running an action for, cleared when the workstation leaves the task.
    /// </summary>
    public class TaskColumnManager
    {
        private static readonly StatusItemId ActiveTaskStatusItem =
            new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ConsoleConstants.coreStatusItemName_ActiveTaskStatus);

        private ICoreServer Core { get; set; }

        internal TaskColumnManager(ICoreServer core)
        {
            Core = core;
        }

        internal void UpdateActiveTaskColumn(IEnumerable<WorkstationId> workstations, TaskId task, EWksState state, DateTime taskStartTime)
        {
            Update(workstations, (int)state);
        }

        internal void ClearActiveTaskColumn(IEnumerable<WorkstationId> workstations)
        {
            Update(workstations, (int)EWksState.invalid);
        }

        private void Update(IEnumerable<WorkstationId> workstations, int value)
        {
            var statuses = new List<WorkstationStatus>();
            foreach (WorkstationId workstation in workstations)
            {
                var item = new StatusItem(ActiveTaskStatusItem, StatusItemType._Int32, value);
                statuses.Add(new WorkstationStatus(workstation, new List<StatusItem> { item }));
            }
            Core.AdvancedWorkstationStatus.Update(statuses);
        }
    }
}
