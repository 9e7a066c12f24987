/*
 * Runs a supplied action either at once or, when a delay is set, through a one-shot timer that
 * merges bursts of Fire calls into a single run. With a zero delay Fire invokes the action on the
 * caller's thread. Otherwise it arms a timer only if none is pending, due at NextFire, which is
 * the time of the last run plus the delay. The timer callback records the new NextFire, drops the
 * timer and then runs the action, so a Fire arriving during that run arms a fresh timer. m_Sync
 * guards the delay, NextFire and the timer reference.
 */
#region Using directives

using System;
using System.Threading;
using System.ServiceModel;


using Obvilix.Console.SDK;
using Obvilix.Console.Common;

#endregion

namespace Obvilix.Console.DataStore
{
	public class DelayedEvent
	{
        private Object m_Sync;

        private Action Action { get; set; }

        private Timer FireTimer { get; set; }

		private DateTime NextFire { get; set; }

		private TimeSpan FireDelay { get; set; }

		public DelayedEvent(Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

            m_Sync = new Object();

			Action = action;
			// Starting at MinValue makes the first delayed Fire compute a negative wait, which is
			// clamped to zero, so it runs almost at once.
			NextFire = DateTime.MinValue;
			FireTimer = null;
			FireDelay = TimeSpan.Zero;
		}

		/// <summary>
		/// A new delay only affects NextFire values computed afterwards; a timer already pending
		/// keeps its due time.
		/// </summary>
		public void SetDelay(TimeSpan delay)
		{
			if (delay < TimeSpan.Zero)
			{
				throw new ArgumentOutOfRangeException("delay");
			}

			lock (m_Sync)
			{
				FireDelay = delay;
			}
		}

		public void Fire()
		{
			DateTime now = DateTime.Now;

            // On this path an exception from the action reaches the caller, unlike the timer path,
            // which logs it.
            if (FireDelay == TimeSpan.Zero)
            {
                Notify(now);
                return;
            }

			DelayNotify(now);
		}

        #region Notification

        private void Notify(DateTime now)
        {
            SetNextFireTime(now);

            Action.Invoke();
        }

        private void DelayNotify(DateTime now)
        {
            lock (m_Sync)
            {
                // A Fire made while a timer is pending is dropped, because the pending run covers
                // it.
                if (FireTimer == null)
                {
                    // Example: delay 5 s and last run at 10:00:00 give NextFire 10:00:05; Fire at
                    // 10:00:02 waits 3000 ms, while Fire at 10:00:09 gives -4000, which is clamped
                    // to 0.
                    TimeSpan TimeToFire = NextFire - now;

                    long Delay = (long)TimeToFire.TotalMilliseconds;
                    Delay = Delay > 0 ? Delay : 0;

                    // A period of -1 is Timeout.Infinite, so the timer fires only once.
                    FireTimer = new Timer(HandleSendTimer, null, Delay, -1);
                }
            }
        }

        private void SetNextFireTime(DateTime now)
        {
            lock (m_Sync)
            {
                NextFire = now + FireDelay;
            }
        }

        #endregion Notification

        #region Timer

        private void HandleSendTimer(Object state)
        {
            try
            {
                // The next delay window is counted from the start of this run.
                SetNextFireTime(DateTime.Now);

                DisposeTimer();

                Action.Invoke();
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, because an exception escaping a
                // System.Threading.Timer callback would end the process.
                Tracing Tracer = new Tracing("Core", "DelayedEvent");
                Tracer.Error("Unhandled exception while doing delayed event notification, data may be out of sync", e);
            }
        }

        private void DisposeTimer()
        {
            lock (m_Sync)
            {
                if (FireTimer != null)
                {
                    FireTimer.Dispose();
                    FireTimer = null;
                }
            }
        }

        #endregion Timer
	}
}
