using System;
using System.Threading;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// How an asynchronous workstation call is watched: how often its result is polled, how long
    /// it may run, and which polling errors are borne (HandleError rethrows those that are not).
    /// </summary>
    public abstract class WatchParameters
    {
        /// <summary>
        /// The time between two polls.
        /// </summary>
        public TimeSpan RefreshPeriod { get; set; }

        /// <summary>
        /// How long after its start the call may still be waited for.
        /// </summary>
        public TimeSpan Expiry { get; set; }

        public int MaxConsecutiveHandledErrors { get; set; }

        /// <summary>
        /// Blocks the polling thread for one refresh period.
        /// </summary>
        public virtual void Wait()
        {
            Thread.Sleep(RefreshPeriod);
        }

        /// <summary>
        /// True once a call started at startTime has run past Expiry.
        /// </summary>
        public virtual bool IsExpired(DateTime startTime)
        {
            return DateTime.Now - startTime > Expiry;
        }

        /// <summary>
        /// Called with each error met while polling; returns to go on polling, throws to stop.
        /// </summary>
        public abstract void HandleError(Exception ex);
    }
}
