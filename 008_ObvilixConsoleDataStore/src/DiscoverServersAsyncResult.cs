/*
 * Discovers installed SQL Server instance names for the Begin/End discovery pair, using a
 * thread-pool work item that starts as soon as the object is constructed. When the work finishes,
 * Complete stores the names in Results, signals the wait handle if one exists and invokes the
 * callback. The wait handle is created lazily under m_sync and shares that lock with Complete. A
 * failed discovery is logged and completes with an empty list, so waiters are still released.
 */
namespace Obvilix.Console.DataStore
{
    using Obvilix.Console.Common;
    using Obvilix.Server.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class DiscoverServersAsyncResult : IAsyncResult
    {
        private AsyncCallback Callback { get; set; }

        private ManualResetEvent m_Handle;
        private object m_sync;
        public List<string> Results { get; private set; }

        public DiscoverServersAsyncResult(AsyncCallback callback, object state)
        {
            AsyncState = state;
            Callback = callback;
            m_sync = new object();
            Execute();
        }

        #region IAsyncResult Members

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (m_sync)
                {
                    if (m_Handle == null)
                    {
                        // The handle starts in the IsCompleted state, so a handle requested after
                        // completion is already signaled.
                        m_Handle = new ManualResetEvent(IsCompleted);
                    }
                }
                return m_Handle;
            }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted { get; private set; }

        #endregion

        private void Complete(IEnumerable<string> results)
        {
            Results = results.ToList();
            IsCompleted = true;
            // IsCompleted is set before this lock is taken, so either the getter sees true and
            // creates a signaled handle, or Complete finds the handle and sets it; a waiter cannot
            // miss the completion.
            lock (m_sync)
            {
                if (m_Handle != null)
                {
                    m_Handle.Set();
                }
            }
            if (Callback != null)
            {
                Callback(this);
            }
        }

        private void Execute()
        {
            ThreadPool.QueueUserWorkItem(ignored =>
            {
                try
                {
                    var serverNames = DatabaseManager.GetInstalledServerNames();
                    Complete(serverNames);
                }
                catch (Exception ex)
                {
                    var tracer = new Tracing("CoreServer", "DatabaseManager");
                    tracer.Error("Unhandled exception while discovering database instances", ex);
                    // The empty list still completes the operation, so EndDiscoverServerNames
                    // returns no names instead of null.
                    Complete(new List<string>());
                }
            });
        }
    }
}
