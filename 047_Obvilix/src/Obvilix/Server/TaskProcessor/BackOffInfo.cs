using System;
using System.Threading;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Helper class to maintain the states for backing off.
    /// </summary>
    class BackoffInfo
    {
        // Computes the TimeSpan to backoff
        public delegate TimeSpan ComputeBackoff(int failCount);
        
        /// <summary>
        /// Maps the running fail count to a delay, e.g. a doubling delegate would give 1s, 2s, 4s
        /// for counts 1, 2, 3.
        /// </summary>
        private ComputeBackoff m_backOffDelegate;

        // The backoff timespan for the next retry
        private TimeSpan m_retryDelay;

        // The number of failed retries
        private int m_failCount;

        private Timer m_signalTimer;

        /// <summary>
        /// Consecutive "agent not started" failures for the same error code; zeroed when the code
        /// changes or the workstation goes offline.
        /// </summary>
        private int m_coreAgentFails;

        /// <summary>
        /// Indicates whether the backoff period is over
        /// </summary>
        private bool m_ready = false;
        public bool Ready
        {
            get { return m_ready; }
            private set { m_ready = value; }
        }

        private AutoResetEvent m_handle;

        /// <summary>
        /// The next retry delay
        /// </summary>
        public TimeSpan RetryDelay
        {
            get { return m_retryDelay; }
        }

        /// <summary>
        /// Indicates there has been a few failed attempts, and CM may not be running yet
        /// </summary>
        public bool IsComingOnline
        {
            get
            {
                return m_coreAgentFails > 0;
            }
        }

        /// <summary>
        /// Creates a new BackoffInfo class
        /// </summary>
        /// <param name="handle">event objects to signal for new retry</param>
        /// <param name="backoffDelegate">delegate to determine the delay</param>
        public BackoffInfo(AutoResetEvent handle, ComputeBackoff backoffDelegate)
        {
            m_backOffDelegate = backoffDelegate;
            m_failCount = 0;
            m_coreAgentFails = 0;
            m_handle = handle;
        }

        /// <summary>
        /// Puts a loop on on the retry condition until a new backoff itme is ready.
        /// </summary>
        private void Fail()
        {
            Ready = false;
            m_failCount++;

            m_retryDelay = m_backOffDelegate(m_failCount);
            // Period equals due time, but the callback disposes the timer on its first tick, so
            // the event is signalled once per Fail.
            m_signalTimer = new Timer(new TimerCallback(TimerCallback), m_handle, m_retryDelay, m_retryDelay);
        }

        /// <summary>
        /// Int32.MinValue makes the first real error code count as a change and reset the counter.
        /// </summary>
        int m_lastAgentNotStartedError = Int32.MinValue;

        /// <summary>
        /// Used to determine whether the backoff algorith should be called
        /// </summary>
        /// <param name="errorCode">error code reported for the agent not being started</param>
        /// <returns>true if the thread should nuke the backoff and retry (m_retryDelay should be reset)</returns>
        public bool ServiceNotStarted(int errorCode)
        {
			if (errorCode != m_lastAgentNotStartedError)
            {
				m_lastAgentNotStartedError = errorCode;
                m_coreAgentFails = 0; // Reset all the critical parms            
            }

            // Increment the consecutive fail count as the user may have cancelled
            m_coreAgentFails++;
            // The timer from any earlier Fail is replaced without being disposed here.
            Fail();

            // Returns false once the consecutive count reaches the configured maximum, e.g. a
            // maximum of 3 returns true, true, then false.
            return (m_coreAgentFails < ServerConfig.Instance.TaskProcessor.MaxRetriesForAgentNotFoundError);
        }

        /// <summary>
        /// Indicates when the workstation is not available via PING
        /// </summary>
        public void WorkstationOffline()
        {
			// Reset all the critical parms since it is different scenario if the firewall is on
			m_coreAgentFails = 0;

            // Do regular backoff otherwise
            Fail();
        }

        public void Cancel()
        {
            // Throws NullReferenceException if Fail has never run, since the timer is only created
            // there.
            m_signalTimer.Dispose();
        }

        /// <summary>
        /// This function runs on a separate thread
        /// </summary>
        /// <param name="obj">event to signal for the retry</param>
        private void TimerCallback(object obj) 
        {
            m_signalTimer.Dispose();

            AutoResetEvent are = (AutoResetEvent)obj;
            // Ready is set before the event so a woken thread always reads true.
            Ready = true;
            are.Set();
        }
    }
}
