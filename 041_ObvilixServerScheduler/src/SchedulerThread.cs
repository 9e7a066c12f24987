namespace Obvilix.Server.Scheduler
{
    using System.Threading;

    /// <summary>
    /// Runs Run() on a background thread of its own once Start() is called.
    /// </summary>
    internal abstract class SchedulerThread : IThreadRunnable
    {
        private Thread m_Thread;

        public abstract void Run();

        protected void Start()
        {
            m_Thread = new Thread(Run);
            m_Thread.Name = GetType().Name;
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }
    }
}
