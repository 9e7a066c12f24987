/*
 * Wraps a copy of a task status so that the workstation list is fetched from the task processor
 * only when it is first read.
 */
using Obvilix.Console.SDK;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    [DataContract]
    public sealed class ConsoleTaskStatus : TaskStatus
    {
        ITaskProcessor m_taskProcessor;

        public override TaskWorkstations Workstations
        {
            get
            {
                // A null list causes one lookup by task id; if the processor returns null, the
                // next read asks again.
                if (null == base.Workstations)
                {
                    this.Workstations = m_taskProcessor.GetTaskWorkstationsStatus(this.Id);
                }
                return base.Workstations;
            }

            set
            {
                base.Workstations = value;
            }
        }

        internal ConsoleTaskStatus(TaskStatus taskStatus, ITaskProcessor taskProcessor) :
            base(taskStatus)
        {
            m_taskProcessor = taskProcessor;
        }
    }
}
