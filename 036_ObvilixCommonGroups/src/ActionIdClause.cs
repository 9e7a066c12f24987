/*
 * Matches a workstation when a task for a given action started within a recent time window and
 * includes that workstation. The initial task list comes from the action rather than from the
 * workstation, and the filter then narrows it by start time and workstation.
 */
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class ActionIdClause : TaskProcessorClause
    {
        protected ActionId Action
        {
            get { return (ActionId)this.CompareValue; }
        }
        protected TimeSpan TimeRange { get; set; }
        internal ActionIdClause(ActionId action, TimeSpan timeRange) : base(action)
        {
            // A negative range is flipped, so -2 hours and 2 hours both look back two hours.
            if (timeRange < TimeSpan.Zero)
            {
                this.TimeRange = -timeRange;
            }
            else
            {
                this.TimeRange = timeRange;
            }
            
        }

        public override IEnumerable<TaskStatus> InitialTaskList(WorkstationId workstation)
        {
            return this.TaskProcessor.GetTaskStatus(this.Action);
        }

        public override IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input)
        {
            // The cut-off is taken once per call, and only tasks started strictly after it pass.
            DateTime evaluationTime = DateTime.Now - TimeRange;
            IEnumerable<TaskStatus> filteredTasks =
                from taskStatus in input
                where evaluationTime < taskStatus.ProcessStartTime && taskStatus.Workstations.ContainsWorkstation(workstation)
                select taskStatus;
            return filteredTasks;
        }
    }
}
