using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A snapshot of a task as clients see it: what it runs, its tense, schedule, times and
    /// workstations.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TaskStatus
    {
        [DataMember] private TaskId m_id;
        [DataMember] private string m_name;
        [DataMember] private ETaskTense m_tense;
        [DataMember] private TaskActionParams m_taskActionParams;
        [DataMember] private TaskWorkstations m_workstations;
        [DataMember] private TaskSchedule m_schedule;
        [DataMember] private ActionBehaviour m_behaviour;
        [DataMember] private User m_owner;
        [DataMember] private EDisplayOptions m_displayOptions;
        [DataMember] private DateTime m_processStartTime;
        [DataMember] private DateTime m_processFinishTime;
        [DataMember] private ETaskProcessStatus m_processStatus;

        public TaskStatus(Task task)
        {
            m_id = task.Id;
            m_name = task.Name;
            m_tense = task.Tense;
            m_taskActionParams = task.Configuration;
            m_workstations = task.Workstations;
            m_schedule = task.Schedule;
            m_behaviour = task.Behaviour;
            m_owner = task.Owner;
            m_displayOptions = task.DisplayOptions;
            m_processStartTime = task.TaskProcessStartTime;
            m_processFinishTime = task.TaskProcessFinishTime;
            m_processStatus = ETaskProcessStatus.invalid;
        }

        protected TaskStatus(TaskStatus src)
        {
            m_id = src.m_id;
            m_name = src.m_name;
            m_tense = src.m_tense;
            m_taskActionParams = src.m_taskActionParams;
            m_workstations = src.m_workstations;
            m_schedule = src.m_schedule;
            m_behaviour = src.m_behaviour;
            m_owner = src.m_owner;
            m_displayOptions = src.m_displayOptions;
            m_processStartTime = src.m_processStartTime;
            m_processFinishTime = src.m_processFinishTime;
            m_processStatus = src.m_processStatus;
        }

        public TaskId Id
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public ETaskTense Tense
        {
            get { return m_tense; }
        }

        public TaskActionParams TaskActionParams
        {
            get { return m_taskActionParams; }
        }

        public virtual TaskWorkstations Workstations
        {
            get { return m_workstations; }
            set { m_workstations = value; }
        }

        public TaskSchedule Schedule
        {
            get { return m_schedule; }
        }

        public ActionBehaviour Behaviour
        {
            get { return m_behaviour; }
        }

        public User Owner
        {
            get { return m_owner; }
        }

        public EDisplayOptions DisplayOptions
        {
            get { return m_displayOptions; }
        }

        public DateTime ProcessStartTime
        {
            get { return m_processStartTime; }
        }

        public DateTime ProcessFinishTime
        {
            get { return m_processFinishTime; }
        }

        /// <summary>
        /// When the task stops retrying workstations not yet reached: its active time after it
        /// started.
        /// </summary>
        public DateTime ExpiryTime
        {
            get { return m_behaviour == null ? m_processStartTime : m_processStartTime.Add(m_behaviour.ActiveTime); }
        }

        /// <summary>
        /// Counts of the task's workstations by state, taken now.
        /// </summary>
        public Summary WorkstationsSummary
        {
            get
            {
                Summary summary = new Summary();
                TaskWorkstations workstations = Workstations;
                if (workstations != null)
                {
                    int total = 0, pending = 0, active = 0, succeeded = 0, failed = 0, cannotRun = 0;
                    workstations.GetSummary(ref total, ref pending, ref active, ref succeeded, ref failed, ref cannotRun);
                    summary.TotalWorkstations = total;
                    summary.PendingWorkstations = pending;
                }
                return summary;
            }
        }

        public sealed class Summary
        {
            public int TotalWorkstations { get; internal set; }
            public int PendingWorkstations { get; internal set; }
        }

        public ETaskProcessStatus ProcessStatus
        {
            get { return m_processStatus; }
            set { m_processStatus = value; }
        }
    }
}
