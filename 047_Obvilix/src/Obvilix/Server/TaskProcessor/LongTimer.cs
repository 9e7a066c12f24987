using System;
using System.Threading;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Class designed to provide a longer running timer.  Surpasses the 24.8 day limit of the timer.
    /// Whole days are counted down one day at a time before the remaining part of the due time is waited out.
    /// </summary>
    public class LongTimer : IDisposable
    {
        private readonly TimeSpan m_oneDay = new TimeSpan(1, 0, 0, 0);
        
        private TimerCallback m_callback;
        private object m_argument;
        private TimeSpan m_dueTime;
        private TimeSpan m_period;

        private Timer m_timer;
        private int m_daysRemaining;
        
        public LongTimer(TimerCallback callback, object argument, TimeSpan dueTime, TimeSpan period)
        {
            m_callback = callback;
            m_argument = argument;
            // Each Timer gets m_oneDay as its period, and TimerExpired disposes it on the first
            // tick; TimerExpired waits out a positive period in the same way as the due time.
            m_period = period;
            m_daysRemaining = dueTime.Days;
            // Keeps only the part below one day; the whole days go into m_daysRemaining. Example:
            // 2 days 3 hours gives two one-day waits, then 3 hours.
            m_dueTime = new TimeSpan(0, dueTime.Hours, dueTime.Minutes, dueTime.Seconds, dueTime.Milliseconds);

            Start();
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }

        private void Start()
        {
            if (m_daysRemaining == 0)
            {
                m_timer = new Timer(TimerExpired, m_argument, m_dueTime, m_oneDay);
            }
            else
            {
                m_timer = new Timer(TimerExpired, m_argument, m_oneDay, m_oneDay);
            }
        }

        private void TimerExpired(object arg)
        {
            // Busy-waits until the constructor's Start has stored m_timer, since the first tick
            // can fire before the Timer constructor returns and the assignment completes.
            do
            {
            } while (m_timer == null);

            //kill the existing timer
            m_timer.Dispose();
            // Each tick consumes one day until none remain, and only then is the callback run;
            // a positive period (as for Timer, zero or Timeout.Infinite means no repeat) sets up the
            // next wait first, so a callback that disposes this timer stops it.
            if (m_daysRemaining > 0)
            {
                m_daysRemaining--;
                //restart the timer if needed...
                Start();
            }
            else
            {
                if (m_period > TimeSpan.Zero)
                {
                    m_daysRemaining = m_period.Days;
                    m_dueTime = new TimeSpan(0, m_period.Hours, m_period.Minutes, m_period.Seconds, m_period.Milliseconds);
                    Start();
                }
                //otherwise run the real callback for this timer...
                m_callback.Invoke(arg);
            }
        }
    }
}
