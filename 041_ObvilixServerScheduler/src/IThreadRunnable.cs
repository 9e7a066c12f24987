namespace Obvilix.Server.Scheduler
{
    // interface to wrap the Run method
    internal interface IThreadRunnable
    {
        /// <summary>
        /// The unit of work that is handed to the thread pool.
        /// </summary>
        void Run();
    }
}
