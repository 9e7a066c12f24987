/*
 * Matches a workstation that has a task with one specific id, filtering the base class's list of
 * that workstation's tasks.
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
    public class TaskIdClause : TaskProcessorClause
    {
        protected TaskId Task
        {
            get { return (TaskId)this.CompareValue; }
        }
        
        internal TaskIdClause(TaskId task)
            : base(task)
        {
        }

        public override IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input)
        {
            // The query is deferred: each task's Id is compared by Equals against the stored id
            // only when the result is enumerated.
            IEnumerable<TaskStatus> filteredTasks =
                    from taskStatus in input
                    where Task.Equals(taskStatus.Id)
                    select taskStatus;
            return filteredTasks;
        }
    }
}
