/*
 * Throttles an action so it runs at most once per Delay, with bursts of Run requests collapsed
 * into a single call. Run starts a one-shot timer for the rest of the delay since the last run.
 * The callback records the run time, drops the timer and then invokes the action.
 */
using System;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class DelayedAction : IDisposable
    {
        object Sync
        {
            get;
            set;
        }
        Timer Timer
        {
            get;
            set;
        }
        Tracing Tracer
        {
            get;
            set;
        }
        TimeSpan Delay
        {
            get;
            set;
        }
        DateTime LastRun
        {
            get;
            set;
        }
        Action Action
        {
            get;
            set;
        }

        public DelayedAction(TimeSpan delay, Action action)
        {
            Delay = delay;
            Action = action;
            // LastRun starts at DateTime.MinValue, so the first Run fires immediately.
            Sync = new object();
            Tracer = new Tracing("CoreServer", "LdapDelay");
        }
        ~DelayedAction()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Disposing invokes the action once synchronously, even with no timer pending; the
                // finalizer path skips this.
                TimerCallback(null);
            }
        }

        public void Run()
        {
            // With Delay 5s and LastRun 2s ago, nextFire is 3s; if the delay has already passed,
            // it is negative and the timer fires at once.
            var nextFire = LastRun + Delay - DateTime.Now;
            if (nextFire < TimeSpan.Zero)
            {
                SetTimer(TimeSpan.Zero);
            }
            else
            {
                SetTimer(nextFire);
            }
        }

        void TimerCallback(object state)
        {
            try
            {
                LastRun = DateTime.Now;
                // The timer is dropped before the action runs, so a Run call made during the
                // action schedules a fresh timer one Delay after this run.
                ClearTimer();
                Action();
            }
            catch (Exception exception)
            {
                Tracer.Error("Unhandled exception during delayed timer notification", exception);
            }
        }

        void SetTimer(TimeSpan nextFire)
        {
            lock (Sync)
            {
                // While a timer is pending, further Run calls are ignored, so a burst of requests
                // yields one execution.
                if (Timer == null)
                {
                    // A period of -1 ms disables repetition, so the timer fires only once.
                    Timer = new Timer(TimerCallback, null, nextFire, TimeSpan.FromMilliseconds(-1));
                }
            }
        }

        void ClearTimer()
        {
            lock (Sync)
            {
                if (Timer != null)
                {
                    Timer.Dispose();
                    Timer = null;
                }
            }
        }
    }
}
