using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A task: an action (Configuration) run on workstations, now or on a schedule, with the
    /// behaviour that governs the run, and the times of its life.
    /// </summary>
    [Serializable]
    public class Task
    {
        private TaskId m_id;
        private TaskActionParams m_configuration;
        private TaskWorkstations m_workstations;
        private ETaskTense m_tense;
        private ActionBehaviour m_behaviour;
        private TaskSchedule m_schedule;
        private User m_owner;
        private EDisplayOptions m_displayOptions;
        private bool m_taskCancelled;
        private DateTime m_taskProcessStartTime;
        private DateTime m_taskProcessFinishTime;
        private DateTime m_taskActivationTime;
        private DateTime m_taskTriggerTime;
        private DateTime m_taskCreationTime;

        public Task(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense)
        {
            m_id = new TaskId();
            m_configuration = configuration;
            m_workstations = workstations;
            m_tense = tense;
            m_behaviour = new ActionBehaviour();
            m_schedule = null;
            m_owner = null;
            m_displayOptions = EDisplayOptions.none;
            m_taskCancelled = false;
            m_taskCreationTime = DateTime.Now;
        }

        /// <summary>
        /// A copy of src under a new id, to run apart from src (as a recurrent task's firing
        /// does); its configuration, workstations, behaviour and schedule are copies too.
        /// </summary>
        protected Task(Task src)
        {
            m_id = new TaskId();
            m_configuration = src.m_configuration == null ? null : src.m_configuration.Clone();
            m_workstations = src.m_workstations == null ? null : new TaskWorkstations(src.m_workstations);
            m_tense = src.m_tense;
            m_behaviour = src.m_behaviour == null ? null : new ActionBehaviour(src.m_behaviour);
            if (src.m_schedule != null)
            {
                m_schedule = new TaskSchedule();
                m_schedule.AddRange(src.m_schedule);
            }
            m_owner = src.m_owner == null ? null : src.m_owner.Clone();
            m_displayOptions = src.m_displayOptions;
            m_taskCancelled = src.m_taskCancelled;
            m_taskProcessStartTime = src.m_taskProcessStartTime;
            m_taskProcessFinishTime = src.m_taskProcessFinishTime;
            m_taskActivationTime = src.m_taskActivationTime;
            m_taskTriggerTime = src.m_taskTriggerTime;
            m_taskCreationTime = src.m_taskCreationTime;
        }

        public virtual Task Clone()
        {
            return new Task(this);
        }

        public TaskId Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public TaskActionParams Configuration
        {
            get { return m_configuration; }
            set { m_configuration = value; }
        }

        public DateTime TaskCreationTime
        {
            get { return m_taskCreationTime; }
            set { m_taskCreationTime = value; }
        }

        public void addWorkstations(List<WorkstationInfo> workstations)
        {
            m_workstations.addWorkstations(workstations);
        }

        public void RemoveWorkstation(List<WorkstationInfo> workstations)
        {
            m_workstations.removeWorkstations(workstations.Select(w => w.Id).ToList());
        }

        public TaskWorkstations Workstations
        {
            get { return m_workstations; }
            set { m_workstations = value; }
        }

        /// <summary>
        /// The task's name is its configuration's task name.
        /// </summary>
        public string Name
        {
            get { return m_configuration == null ? null : m_configuration.TaskName; }
        }

        public ETaskTense Tense
        {
            get { return m_tense; }
            set { m_tense = value; }
        }

        public ActionBehaviour Behaviour
        {
            get { return m_behaviour; }
            set { m_behaviour = value; }
        }

        public TaskSchedule Schedule
        {
            get { return m_schedule; }
            set { m_schedule = value; }
        }

        /// <summary>
        /// A task is scheduled when its schedule holds at least one trigger.
        /// </summary>
        public bool IsScheduled
        {
            get { return m_schedule != null && m_schedule.Count > 0; }
        }

        public User Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        public EDisplayOptions DisplayOptions
        {
            get { return m_displayOptions; }
            set { m_displayOptions = value; }
        }

        public bool TaskCancelled
        {
            get { return m_taskCancelled; }
        }

        public void CancelTask()
        {
            m_taskCancelled = true;
        }

        public DateTime TaskProcessStartTime
        {
            get { return m_taskProcessStartTime; }
            set { m_taskProcessStartTime = value; }
        }

        public DateTime TaskProcessFinishTime
        {
            get { return m_taskProcessFinishTime; }
            set { m_taskProcessFinishTime = value; }
        }

        public DateTime TaskActivationTime
        {
            get { return m_taskActivationTime; }
            set { m_taskActivationTime = value; }
        }

        public DateTime TaskTriggerTime
        {
            get { return m_taskTriggerTime; }
            set { m_taskTriggerTime = value; }
        }

        /// <summary>
        /// A snapshot of the task as clients see it.
        /// </summary>
        public TaskStatus Status
        {
            get { return new TaskStatus(this); }
        }
    }
}
