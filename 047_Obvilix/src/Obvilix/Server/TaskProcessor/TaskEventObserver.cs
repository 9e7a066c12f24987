/*
 * Keeps a list of subscriptions and calls the matching subscribers when task events are raised.
 * Each subscription pairs a subscriber with an optional task id and an event mask. Adding skips
 * exact duplicates, and removing drops every entry for a subscriber, or only those for one task.
 * Notifying copies the list under a lock, then calls each subscriber outside the lock with only
 * the event bits it asked for. A subscription with a null task id receives events for every task.
 */
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    class TaskEventObserver
    {
        /// <summary>
        /// The owner supplies this tracer, and subclasses use it to log their own errors.
        /// </summary>
        protected Tracing m_tracer;

        protected class SubscriberInfo
        {
            public ITaskEventSubscriber subscriber;
            public TaskId taskId;
            public ETaskEventType eventMask;
            public SubscriberInfo(ITaskEventSubscriber s, TaskId t, ETaskEventType e)
            {
                subscriber = s;
                taskId = t;
                eventMask = e;
            }
        }

        private List<SubscriberInfo> m_subscriptions = new List<SubscriberInfo>();

        private object m_listSyncObj = new object();

        public TaskEventObserver(Tracing ownersTracer)
        {
            m_tracer = ownersTracer;
        }

		/// <summary>
		/// Read without taking m_listSyncObj.
		/// </summary>
		public int CurrentSubscriptionCount
		{
			get
			{
				return m_subscriptions.Count;
			}
		}

        /// <summary>
        /// The duplicate check and the add share one locked block, so two threads adding the same
        /// subscription create a single entry. The same subscriber with a different mask becomes a
        /// separate entry.
        /// </summary>
        public virtual void AddSubscription(TaskId tid, ETaskEventType eventMask, ITaskEventSubscriber subscriber)
        {
            m_tracer.Trace(string.Format("In AddSubscription() >>> Module:{0}, subscriber:{1} subscribed to taskId:{2} with mask: {3}",
                    m_tracer.ModuleTag, subscriber.GetHashCode(),
                    tid != null ? tid.ToString() : "<null>", eventMask.ToString()));

            lock (m_listSyncObj)
            {
                if (!IsAlreadySubscribed(subscriber, tid, eventMask))
                {
                    m_subscriptions.Add(new SubscriberInfo(subscriber, tid, eventMask));
                }
            }
        }

        /// <summary>
        /// A null tid removes every subscription of this subscriber; otherwise only its entries for
        /// that task id are removed.
        /// </summary>
        public virtual void RemoveSubscription(TaskId tid, ITaskEventSubscriber subscriber)
        {
            m_tracer.Trace(string.Format("In RemoveSubscription() >>> Module:{0}, subscriber:{1} subscribed to taskId:{2}",
                m_tracer.ModuleTag, subscriber.GetHashCode(), tid != null ? tid.ToString() : "<null>"));

            // Matching indexes are pushed in ascending order, so popping returns them in
            // descending order; e.g. matches at 1 and 3 remove index 3 first, and index 1 still
            // points at the right entry.
            Stack<int> removeItemsIndex = new Stack<int>();
            int i, index;
            lock (m_listSyncObj)
            {
                for (i = 0; i < m_subscriptions.Count; i++)
                {
                    if (subscriber.Equals(m_subscriptions[i].subscriber))
                    {
                        if (tid == null || tid == m_subscriptions[i].taskId)
                        {
                            removeItemsIndex.Push(i);
                        }
                    }
                }

                // Remove this in reverse order so as to not invalidate the indexes
                // required to remove these items
                while (removeItemsIndex.Count > 0)
                {
                    index = removeItemsIndex.Pop();
                    m_subscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Delivers the event without a status or task; a subclass that overrides the four-argument
        /// form receives this call through its override.
        /// </summary>
        public virtual void NotifySubscribers(TaskId tid, ETaskEventType eventFlags)
        {
            NotifySubscribers(tid, eventFlags, null, null);
        }

        public virtual void NotifySubscribers(TaskId tid, ETaskEventType eventFlags, 
            TaskStatus includedTaskStatus, Task task)
        {
            ETaskEventType mask;
            SubscriberInfo[] subs;
            // Only copy subscriber list within the lock
            lock (m_listSyncObj)
            {
                subs = m_subscriptions.ToArray();
            }
            // computes the intersection between the new event 
            // bits and the existing event bits
            foreach (var subscriberInfo in subs)
            {
                mask = subscriberInfo.eventMask & eventFlags;
                if (mask != ETaskEventType.NONE)
                {
                    // Only matching event bits are passed on, e.g. mask 0b0110 and flags 0b0011
                    // deliver 0b0010. A null tid matches only subscriptions without a task
                    // id.
                    if (subscriberInfo.taskId == null || (tid != null && tid.Equals(subscriberInfo.taskId)))
                    {
                        m_tracer.Trace(string.Format("In NotifySubscribers(ITaskEventSubscriber) >>> Module:{0}, " +
                            "subscriber:{1} subscribed to taskId:{2} with event: {3}",
                            m_tracer.ModuleTag, subscriberInfo.subscriber.GetHashCode(),
                            tid != null ? tid.ToString() : "<null>", mask.ToString()));

                        // The subscriber receives only the masked bits and the task object.
                        subscriberInfo.subscriber.OnTaskEvent(tid, task, mask);
                    }
                }
            }
        }

        /// <summary>
        /// Only AddSubscription calls this, and it holds m_listSyncObj, so the list cannot change
        /// during the scan. A match needs the same subscriber, exactly the same mask and an equal
        /// task id, where null matches only null; e.g. mask 0b0011 does not match an existing
        /// 0b0001 entry, so both are kept.
        /// </summary>
        private bool IsAlreadySubscribed(ITaskEventSubscriber subscriber, TaskId tid, ETaskEventType eventMask)
        {
            bool isAlreadySubscribed = false;
            m_tracer.Assert(null != subscriber, "subscriber is null");
			m_tracer.Assert(ETaskEventType.NONE != eventMask, "event mask is invalid");
            bool foundMatchingTid;
            foreach (SubscriberInfo subscriberInfo in m_subscriptions)
            {
                foundMatchingTid = false;
                if (null == subscriberInfo.taskId)
                {
                    foundMatchingTid = (null == tid);
                }
                else if(null != tid)
                {
                    foundMatchingTid = subscriberInfo.taskId.Equals(tid);
                }

                if (foundMatchingTid &&
                    subscriberInfo.subscriber.Equals(subscriber) &&
                    subscriberInfo.eventMask.Equals(eventMask))
                {
                    isAlreadySubscribed = true;
                    break;
                }
            }

            return isAlreadySubscribed;
        }
    }
}
