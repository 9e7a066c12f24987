/*
 * Tracks which callbacks of type T want which alert event types for which alert, guarded by a
 * reader-writer lock that allows recursion. Subscribing ORs new event-type bits into an existing
 * entry for the same alert id and an equal callback, or adds a fresh entry if there is none.
 * Unsubscribing clears bits and drops the entry once none remain. Dispatch goes through
 * GetSubscribers, which matches an event against every entry whose id is null or appears in the
 * event's list of alert ids, and returns the callbacks as a new list after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using System.Threading;
using SDK = Obvilix.Console.SDK;

namespace Obvilix.Core.Common.Alerts
{
    public class AlertSubscriptionManager<T>
    {
        private static Tracing g_tracer = new Tracing ("CoreCommon", "AlertsManager");

        /// <summary>
        /// Simple two-value holder used by GetAllSubscribed to pair each alert id with its
        /// event-type flags.
        /// </summary>
        public class Pair<T1, T2>
        {
            public T1 Value1 { get; set; }
            public T2 Value2 { get; set; }
            public Pair(T1 v1, T2 v2)
            {
                Value1 = v1;
                Value2 = v2;
            }
        }

        /// <summary>
        /// A single subscription, where a null AlertId stands for all alerts when events are
        /// matched.
        /// </summary>
        protected class SubscriptionInfo
        {
            public SDK.AlertId AlertId { get; set; }

            public SDK.AlertEvent.EAlertEventType EventType { get; set; }

            public T Callback { get; set; }

            public SubscriptionInfo(SDK.AlertId s, SDK.AlertEvent.EAlertEventType t, T c)
            {
                AlertId = s;
                EventType = t;
                Callback = c;
            }
        }

        private ReaderWriterLockSlim m_rwLock;
        private List<SubscriptionInfo> m_subscriptions;

        public AlertSubscriptionManager()
        {
            m_rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            m_subscriptions = new List<SubscriptionInfo>();
        }

        public void SubscribeToAlertEvents(
            SDK.AlertId alertId,
            SDK.AlertEvent.EAlertEventType eventType,
            T callback)
        {
            // Returning before the lock is taken keeps null out of the list, so the
            // Callback.Equals calls in the loops never run on null.
            if (callback == null)
            {
                g_tracer.Trace("Subscribed to alert events with null callback.  Ignoring.");
                return;
            }

            m_rwLock.EnterWriteLock();

            try
            {
                bool bExists = false;

                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    // An entry is reused only when both the alert id and the callback match, so
                    // the same callback on another alert gets its own entry.
                    if (info.AlertId == alertId)
                    {
                        if (info.Callback.Equals(callback))
                        {
                            g_tracer.Trace("Adding new event types for existing alert subscription.");
                            // For example, an entry holding A that is subscribed again with A|B
                            // becomes A|B, while re-subscribing types it already holds changes
                            // nothing.
                            info.EventType = info.EventType | eventType;
                            bExists = true;
                            break;
                        }
                    }
                }

                if (false == bExists)
                {
                    g_tracer.Trace("Adding new alert subscription.");
                    SubscriptionInfo si = new SubscriptionInfo(alertId, eventType, callback);
                    m_subscriptions.Add(si);
                }
            }
            finally
            {
                m_rwLock.ExitWriteLock();
            }
        }

        public void UnsubscribeFromAlertEvents(
            SDK.AlertId alertId,
            SDK.AlertEvent.EAlertEventType eventType,
            T callback)
        {
            m_rwLock.EnterWriteLock();

            try
            {
                SubscriptionInfo removeInfo = null;

                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    if (info.AlertId == alertId)
                    {
                        if (info.Callback.Equals(callback))
                        {
                            // Tests whether any bits would remain after removing the given ones.
                            // A|B minus A leaves B and the entry stays, while A minus A|B leaves
                            // None and the entry is removed.
                            if ((info.EventType & ~eventType) == SDK.AlertEvent.EAlertEventType.None)
                            {
                                removeInfo = info;
                                break;
                            }
                            else
                            {
                                g_tracer.Trace("Removing event types for existing alert subscription.");
                                info.EventType = info.EventType & ~eventType;
                                // Only the first matching entry is changed, which is enough
                                // because Subscribe never creates two entries for the same id and
                                // callback.
                                break;
                            }
                        }
                    }
                }

                // Because a match always breaks out of the loop, at most one entry is removed per
                // call.
                if (null != removeInfo)
                {
                    g_tracer.Trace("Removing an existing alert subscription.");
                    m_subscriptions.Remove(removeInfo);
                }
            }
            finally
            {
                m_rwLock.ExitWriteLock();
            }
        }

        public List<T> GetSubscribers(SDK.AlertEvent eventArgs)
        {
            List<T> callbacks = new List<T>();

            m_rwLock.EnterReadLock();

            try
            {
                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    // An event can name several alerts, so an entry matches when its id is among
                    // the event's AlertIds or is null, and each entry adds its callback at most
                    // once.
                    if (info.AlertId == null || eventArgs.AlertIds.Contains(info.AlertId))
                    {
                        if (SDK.AlertEvent.IncludesEventType(info.EventType, eventArgs.EventType))
                        {
                            callbacks.Add(info.Callback);
                        }
                    }
                }
            }
            finally
            {
                m_rwLock.ExitReadLock();
            }

            return callbacks;
        }

        public bool IsSubscribed(
            SDK.AlertId alertId,
            SDK.AlertEvent.EAlertEventType eventType)
        {
            bool subscribed = false;

            m_rwLock.EnterReadLock();

            try
            {
                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    // Matches the id exactly, so wildcard entries with a null id count only when
                    // alertId is null too.
                    if (info.AlertId == alertId)
                    {
                        bool typeIsSubscribed = SDK.AlertEvent.IncludesEventType(info.EventType, eventType);
                        if (typeIsSubscribed)
                        {
                            subscribed = true;
                            break;
                        }
                    }
                }
            }
            finally
            {
                m_rwLock.ExitReadLock();
            }

            return subscribed;
        }

        public List<Pair<SDK.AlertId, SDK.AlertEvent.EAlertEventType>> GetAllSubscribed()
        {
            // Copies every entry's id and flags into a new list, including wildcard entries with a
            // null id.
            List<Pair<SDK.AlertId, SDK.AlertEvent.EAlertEventType>> subscribed = new List<Pair<SDK.AlertId, SDK.AlertEvent.EAlertEventType>>();

            m_rwLock.EnterReadLock();

            try
            {
                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    subscribed.Add(new Pair<SDK.AlertId, SDK.AlertEvent.EAlertEventType>(info.AlertId, info.EventType));
                }
            }
            finally
            {
                m_rwLock.ExitReadLock();
            }

            return subscribed;
        }
    }
}
