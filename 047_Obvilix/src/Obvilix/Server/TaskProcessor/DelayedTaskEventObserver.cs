/*
 * Batches task event notifications by task so that subscribers are called in bursts spaced by the
 * configured delay, while event types in the skip mask are delivered at once. Incoming events are
 * merged by task id into a pending map under the sync lock. If the last flush was longer ago than
 * the delay, the map is flushed immediately; otherwise a one-shot timer flushes it later. Flushed
 * events go to the base class's subscriber dispatch outside the lock. The timer callback arms a
 * new timer whenever events are still pending.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Server.Common;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Linq;

namespace Obvilix.Server.TaskProcessor
{
    class DelayedTaskEventObserver : TaskEventObserver
    {
        /// <summary>
        /// A period of -1 ms turns off periodic signalling, so each timer fires once and must be
        /// re-armed by hand.
        /// </summary>
        private static readonly TimeSpan noRepeat = new TimeSpan(0, 0, 0, 0, -1);
        private object sync;
        private TimeSpan timeout;
        private DateTime lastNotifyTime;
        private Timer timer;
        /// <summary>
        /// Holds pending events keyed by task id; a second event for the same task merges into the
        /// existing entry instead of adding another.
        /// </summary>
        private Dictionary<TaskId, NotifyObject> _notifications;

        private ETaskEventType SkipDelayEventMask { get; set; }

        private class NotifyObject
        {
            public TaskId TaskId { get; set; }
            public TaskStatus Status { get; set; }
            public ETaskEventType EventType { get; set; }
            public Task Task { get; set; }

            public NotifyObject()
            {
                EventType = 0;
                Status = null;
                Task = null;
            }
        }
        public DelayedTaskEventObserver(TimeSpan delay, Tracing tracer, ETaskEventType skipMask) : base(tracer)
        {
            this.sync = new object();
            this.lastNotifyTime = DateTime.MinValue;
            this.timeout = delay;
            this._notifications = new Dictionary<TaskId, NotifyObject>();
            this.SkipDelayEventMask = skipMask;
        }

        public override void NotifySubscribers(TaskId tid, ETaskEventType eventFlags)
        {
            Notify(tid, eventFlags, null, null);
        }

        public override void NotifySubscribers(TaskId tid, ETaskEventType eventFlags, TaskStatus includedTaskStatus, Task task)
        {
            Notify(tid, eventFlags, includedTaskStatus, task);
        }

        private void Notify(TaskId taskId, ETaskEventType type, TaskStatus lastStatus, Task task)
        {
            // Any overlap with the skip mask bypasses batching and delivers every bit of this call
            // right away; e.g. with skip mask 0b0100 and type 0b0110, 0b0110 is sent now.
            if ((type & SkipDelayEventMask) != 0)
            {
                ProcessEventsForTask(taskId, type, lastStatus, task);
                return;
            }

            IEnumerable<NotifyObject> notifyList = null;
            
            lock(sync)
            {
                AddNotification(taskId, type, lastStatus, task);

                // While a timer is pending, new events only join the map and wait for that timer.
                if(timer==null)
                {
                    // Because lastNotifyTime starts at DateTime.MinValue, the first event is
                    // flushed at once for any ordinary delay.
                    if (DateTime.Now.Subtract(lastNotifyTime) > timeout)
                    {
                        // last notify was over the timeout ago, so notify immediately
                        notifyList = GetPendingNotifications();
                    }
                    else
                    {
                        // last notify was recent, so setup a timer to do the process delayed
                        // notifications after the timeout value
                        timer = new Timer(OnTimer, null, timeout, noRepeat);
                    }
                }
            }

            // Delivery happens after the lock is released, so subscriber callbacks run without
            // holding sync.
            if (notifyList != null)
                ProcessEvents(notifyList);
        }

        /// <summary>
        /// Runs on a thread-pool thread, and it drains and delivers the queue before it touches the
        /// timer field.
        /// </summary>
        private void OnTimer(object none)
        {
            IEnumerable<NotifyObject> notifyObjects = GetPendingNotifications();
            ProcessEvents(notifyObjects);

            // The timer is cleared only after delivery, so events arriving meanwhile stay queued
            // and a new timer is set up to deliver them.
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                // Events queued during delivery arm a fresh timer, so they wait a full delay
                // instead of being flushed at once.
                if (_notifications.Count > 0)
                    timer = new Timer(OnTimer, null, timeout, noRepeat);
            }
        }

        private void ProcessEvents(IEnumerable<NotifyObject> notifications)
        {
            // Process all the notifications
            foreach (var n in notifications)
            {
                ProcessEventsForTask(n.TaskId, n.EventType, n.Status, n.Task);
            }
        }

        private void ProcessEventsForTask(TaskId taskId, ETaskEventType type, TaskStatus lastStatus, Task task)
        {
            try
            {
                // An exception from one task's subscribers is traced and swallowed, so the
                // remaining tasks in the batch are still delivered.
                base.NotifySubscribers(taskId, type, lastStatus, task);
            }
            catch (Exception e)
            {
                m_tracer.Error("Unhandled exception while processing delayed task events", e);
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so taking sync again when called from Notify does not
        /// block.
        /// </summary>
        private NotifyObject AddNotification(TaskId taskId, ETaskEventType type, TaskStatus lastStatus, Task task)
        {
            lock (sync)
            {
                NotifyObject n;
                if (!_notifications.TryGetValue(taskId, out n))
                {
                    n = new NotifyObject();
                    _notifications.Add(taskId, n);
                }
                n.TaskId = taskId;
                // Event bits accumulate with OR, while status and task are overwritten. A batch
                // therefore carries every event type seen but only the latest status; e.g. 0b0001
                // followed by 0b0100 delivers 0b0101.
                n.EventType |= type;
                n.Status = lastStatus;
                n.Task = task;
                return n;
            }
        }

        private IEnumerable<NotifyObject> GetPendingNotifications()
        {
            IEnumerable<NotifyObject> results;
            lock (sync)
            {
                // Records the flush time and swaps the map for a snapshot list in one locked step,
                // so each queued event is handed out once.
                lastNotifyTime = DateTime.Now;
                results = _notifications.Values.ToList();
                _notifications.Clear();
            }
            return results;
        }
    }
}
