/*
 * Narrows another task clause to tasks whose state on the given workstation equals a chosen state.
 * The initial list and the first filter come from the wrapped clause, so its task processor
 * supplies the tasks.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Groups.Comparisons;
using Obvilix.Console.SDK.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class WorkstationTaskStateClause : TaskProcessorClause
    {
        private TaskProcessorClause TaskClause
        {
            get { return (TaskProcessorClause)this.CompareValue; }
        }
        private EWksState WorkstationState { get; set; }

        internal WorkstationTaskStateClause(TaskProcessorClause clause, EWksState state)
            : base(clause)
        {
            WorkstationState = state;
        }

        public override IEnumerable<TaskStatus> InitialTaskList(WorkstationId workstation)
        {
            return TaskClause.InitialTaskList(workstation);
        }

        public override IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input)
        {
            // For a wrapped TaskIdClause, this keeps the workstation's tasks with that id, then
            // keeps those whose entry for this workstation has the stored state.
            IEnumerable<TaskStatus> filteredTasks = TaskClause.FilterTasks(workstation, input);

            IEnumerable<TaskStatus> filteredByState = 
                from taskStatus in filteredTasks
                where taskStatus.Workstations[workstation].WksState == WorkstationState
                select taskStatus;
            return filteredByState;
        }
    }
}
