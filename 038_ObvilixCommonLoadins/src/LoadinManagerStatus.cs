/*
 * Tracks download progress as abstract work units. Callers add to TotalWork as work is discovered
 * and report completed units, and the class derives the remaining amount and a time estimate from
 * the average rate since construction. Cancel only sets a flag that the download loops poll.
 */
using System;

namespace Obvilix.Common.Loadins
{
    public class LoadinManagerStatus
    {
        protected double CompletionRate {
            get;
            set;
        }

        protected DateTime Start {
            get;
            set;
        }

        public virtual long TotalWork {
            get;
            protected set;
        }

        public virtual long WorkCompleted {
            get;
            protected set;
        }

        public virtual long WorkRemaining {
            get {
                return TotalWork - WorkCompleted;
            }
        }

        public virtual bool Complete {
            get {
                // Also true before any work is added, because both values start at zero.
                return TotalWork == WorkCompleted;
            }
        }

        public virtual bool Cancelled {
            get;
            protected set;
        }

        public virtual string Message {
            get;
            set;
        }

        public virtual TimeSpan EstimatedTimeLeft {
            get;
            protected set;
        }

        public LoadinManagerStatus ()
        {
            Cancelled = false;
            Message = "";
            CompletionRate = 0;
            TotalWork = 0;
            WorkCompleted = 0;
            Start = System.DateTime.Now;
        }

        public virtual void Cancel ()
        {
            Cancelled = true;
        }

        public virtual void AddWork (long amount)
        {
            TotalWork += amount;
        }

        public virtual void CompleteWork (long amount)
        {
            WorkCompleted += amount;

            TimeSpan elapsed = System.DateTime.Now - Start;
            if (elapsed.TotalSeconds > 0) {
                // Average rate since construction. For example, 500 units done after 10 s gives 50
                // per second, and with 1000 units remaining the estimate is 20 s, with whole
                // seconds kept.
                CompletionRate = WorkCompleted / elapsed.TotalSeconds;

                EstimatedTimeLeft = new TimeSpan (0, 0, (int)(WorkRemaining / CompletionRate));
            }
        }
    }
}
