using System;
using System.Runtime.InteropServices;

namespace ComSchWrapper.TaskScheduler
{
    /// <summary>
    /// A task of the Windows Task Scheduler, opened by ScheduledTasks.OpenTask.
    /// </summary>
    public class SchedulerTask : IDisposable
    {
        private object m_Task;

        internal SchedulerTask(string name, object task)
        {
            Name = name;
            m_Task = task;
        }

        public string Name { get; private set; }

        public void Dispose()
        {
            if (m_Task != null)
            {
                Marshal.ReleaseComObject(m_Task);
                m_Task = null;
            }
        }
    }
}
