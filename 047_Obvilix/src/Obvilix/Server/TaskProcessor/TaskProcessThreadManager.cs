using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Counts the action threads of all tasks and grants new ones within the configured limits:
    /// MaxThreads in all and the task's own MaxThreads (MaxThreadsPerTask unless its behaviour
    /// recommends another number, as the wake-up's does) for one task. Shutdown stops the threads still
    /// registered.
    /// </summary>
    internal class TaskProcessThreadManager
    {
        private readonly object m_SyncLock = new object();
        private readonly List<WorkstationTaskThread> m_Threads = new List<WorkstationTaskThread>();
        private readonly HashSet<TaskProcess> m_RunningTasks = new HashSet<TaskProcess>();

        private bool ShuttingDown { get; set; }

        /// <summary>
        /// Whether the task may start an action thread for the workstation now.
        /// </summary>
        public bool CanCreateThread(TaskProcess task, WorkstationId workstation)
        {
            lock (m_SyncLock)
            {
                if (ShuttingDown)
                {
                    return false;
                }
                int running = m_Threads.Count(t => !t.Finished);
                int runningForTask = m_Threads.Count(t => !t.Finished && t.TaskId.Equals(task.Task.Id));
                return running < ServerConfig.Instance.TaskProcessor.MaxThreads
                    && runningForTask < task.MaxThreads;
            }
        }

        public void TaskStarted(TaskProcess task)
        {
            lock (m_SyncLock)
            {
                m_RunningTasks.Add(task);
            }
        }

        public void TaskFinished(TaskProcess task)
        {
            lock (m_SyncLock)
            {
                m_RunningTasks.Remove(task);
            }
        }

        public void RegisterThread(WorkstationTaskThread thread)
        {
            lock (m_SyncLock)
            {
                m_Threads.Add(thread);
            }
        }

        public void UnregisterThread(WorkstationTaskThread thread)
        {
            lock (m_SyncLock)
            {
                m_Threads.Remove(thread);
            }
        }

        /// <summary>
        /// Refuses new threads and disposes the registered ones, which aborts those still running.
        /// </summary>
        public void Shutdown()
        {
            List<WorkstationTaskThread> threads;
            lock (m_SyncLock)
            {
                ShuttingDown = true;
                threads = new List<WorkstationTaskThread>(m_Threads);
            }
            foreach (WorkstationTaskThread thread in threads)
            {
                thread.Dispose();
            }
        }
    }
}
