/*
 * Base for clauses decided by task status. Evaluate gets an initial task list, lets the subclass
 * filter it, and matches when any task remains. The task processor is not serialized and must be
 * set before Evaluate runs.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public abstract class TaskProcessorClause : Clause
    {
        internal ITaskProcessor TaskProcessor
        {
            get { return m_taskProcessor; } 
            set { m_taskProcessor = value; }
        }

        [NonSerialized]
        private ITaskProcessor m_taskProcessor;

        internal TaskProcessorClause(object compareValue)
            : base(Clause.NullStatusItem, EClauseOperations.None, compareValue)
        {
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            IEnumerable<TaskStatus> initialTaskList = this.InitialTaskList(status.WorkstationId);
            IEnumerable<TaskStatus> filteredTaskList = this.FilterTasks(status.WorkstationId, initialTaskList);
            // Stops at the first surviving task, so a lazy filter need not run over the whole
            // list.
            return filteredTaskList.FirstOrDefault() != null;
        }

        public abstract IEnumerable<TaskStatus> FilterTasks(WorkstationId workstation, IEnumerable<TaskStatus> input);

        /// <summary>
        /// By default, the initial list is every task the processor reports for this workstation;
        /// subclasses may start from another source.
        /// </summary>
        public virtual IEnumerable<TaskStatus> InitialTaskList(WorkstationId workstation)
        {
            return this.TaskProcessor.GetTaskStatus(workstation);
        }
    }
}
