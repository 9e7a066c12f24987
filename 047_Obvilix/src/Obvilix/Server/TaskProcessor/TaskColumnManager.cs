using System;
using System.Collections.Generic;
using System.Globalization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Keeps the core's "ActiveTaskStatus" status item, a string as the core loadin declares it:
    /// the task a workstation is running an action for, the workstation's state in it and the
    /// task's start, cleared when the workstation leaves the task.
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
            Update(workstations, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:o}", task, state, taskStartTime));
        }

        internal void ClearActiveTaskColumn(IEnumerable<WorkstationId> workstations)
        {
            Update(workstations, null);
        }

        private void Update(IEnumerable<WorkstationId> workstations, string value)
        {
            var statuses = new List<WorkstationStatus>();
            foreach (WorkstationId workstation in workstations)
            {
                var item = new StatusItem(ActiveTaskStatusItem, StatusItemType._String, value);
                statuses.Add(new WorkstationStatus(workstation, new List<StatusItem> { item }));
            }
            Core.AdvancedWorkstationStatus.Update(statuses);
        }
    }
}
