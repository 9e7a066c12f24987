using System;
using System.Runtime.InteropServices;
using TaskSchedulerInterop;

namespace ComSchWrapper.TaskScheduler
{
    /// <summary>
    /// The Scheduled Tasks folder of this computer's Windows Task Scheduler. Where there is no
    /// Task Scheduler (no COM, as under Mono off Windows) the folder holds no task.
    /// </summary>
    public class ScheduledTasks : IDisposable
    {
        /// <summary>
        /// SchedulerGUID.ITask: the interface a task is activated as.
        /// </summary>
        private static Guid ITaskGuid = new Guid("148BD524-A2AB-11CE-B11F-00AA00530503");

        private ITaskScheduler m_TaskScheduler;

        public ScheduledTasks()
        {
            try
            {
                m_TaskScheduler = (ITaskScheduler)new CTaskScheduler();
            }
            catch (DllNotFoundException)
            {
                m_TaskScheduler = null;
            }
        }

        /// <summary>
        /// The task of that name, or null when the folder holds none.
        /// </summary>
        public SchedulerTask OpenTask(string name)
        {
            object task;
            if (m_TaskScheduler == null)
            {
                return null;
            }
            int result = m_TaskScheduler.Activate(name, ref ITaskGuid, out task);
            return result == 0 && task != null ? new SchedulerTask(name, task) : null;
        }

        /// <summary>
        /// Removes the task of that name; false when it could not be removed (or did not exist).
        /// </summary>
        public bool DeleteTask(string name)
        {
            return m_TaskScheduler != null && m_TaskScheduler.Delete(name) == 0;
        }

        public void Dispose()
        {
            if (m_TaskScheduler != null)
            {
                Marshal.ReleaseComObject(m_TaskScheduler);
                m_TaskScheduler = null;
            }
        }
    }
}
