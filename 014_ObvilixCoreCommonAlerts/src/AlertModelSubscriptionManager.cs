/*
 * Keeps a lock-guarded list of subscriptions, each pairing an alert model id, a flag set of model
 * event types and a caller-supplied callback of type T. Subscribe and Unsubscribe add or clear
 * event-type bits under a write lock. They merge into an existing entry for the same id and an
 * equal callback, so each such pair has at most one entry. GetSubscribers, IsSubscribed and
 * GetAllSubscribed read under a read lock and return new lists, so callers can act on the results
 * without holding the lock. A null id in an entry acts as a wildcard when events are matched.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using System.Threading;
using SDK = Obvilix.Console.SDK;

namespace Obvilix.Core.Common.Alerts
{
    public class AlertModelSubscriptionManager<T>
    {
        private static Tracing g_tracer = new Tracing ("CoreCommon", "AlertsManager");

        /// <summary>
        /// Plain mutable holder for two values, which GetAllSubscribed uses to report an id and its
        /// event types together.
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
        /// One subscription entry, whose EventType is a flag set that Subscribe widens and
        /// Unsubscribe narrows in place.
        /// </summary>
        protected class SubscriptionInfo
        {
            public SDK.AlertModelId Id { get; set; }

            public SDK.AlertModelEvent.EAlertModelEventType EventType { get; set; }

            public T Callback { get; set; }

            public SubscriptionInfo(SDK.AlertModelId id, SDK.AlertModelEvent.EAlertModelEventType t, T c)
            {
                Id = id;
                EventType = t;
                Callback = c;
            }
        }

        private ReaderWriterLockSlim m_rwLock;
        private List<SubscriptionInfo> m_subscriptions;

        public AlertModelSubscriptionManager()
        {
            // Recursion is allowed, so a thread already holding the lock may enter it again.
            m_rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            m_subscriptions = new List<SubscriptionInfo>();
        }

        public void SubscribeToEvents(
            SDK.AlertModelId id,
            SDK.AlertModelEvent.EAlertModelEventType eventType,
            T callback)
        {
            // Null callbacks are never stored, so the Equals calls in the loops below never run on
            // a null stored callback.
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
                    if (info.Id == id)
                    {
                        if (info.Callback.Equals(callback))
                        {
                            g_tracer.Trace("Adding new event types for existing alert subscription.");
                            // Merges rather than duplicates: an entry for types A that is
                            // subscribed again with B now holds A|B.
                            info.EventType = info.EventType | eventType;
                            bExists = true;
                            break;
                        }
                    }
                }

                if (false == bExists)
                {
                    g_tracer.Trace("Adding new alert subscription.");
                    SubscriptionInfo si = new SubscriptionInfo(id, eventType, callback);
                    m_subscriptions.Add(si);
                }
            }
            finally
            {
                m_rwLock.ExitWriteLock();
            }
        }

        public void UnsubscribeFromEvents(
            SDK.AlertModelId id,
            SDK.AlertModelEvent.EAlertModelEventType eventType,
            T callback)
        {
            m_rwLock.EnterWriteLock();

            try
            {
                SubscriptionInfo removeInfo = null;

                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    if (info.Id == id)
                    {
                        if (info.Callback.Equals(callback))
                        {
                            // If clearing the given bits leaves nothing, the whole entry goes. For
                            // example, an entry for A|B unsubscribed from B keeps A, while
                            // unsubscribing A|B removes it, and bits the entry does not hold are
                            // ignored.
                            if ((info.EventType & ~eventType) == SDK.AlertModelEvent.EAlertModelEventType.None)
                            {
                                removeInfo = info;
                                break;
                            }
                            else
                            {
                                g_tracer.Trace("Removing event types for existing alert subscription.");
                                info.EventType = info.EventType & ~eventType;
                                break;
                            }
                        }
                    }
                }

                // removeInfo stays null when no entry matched, so unsubscribing an unknown id or
                // callback changes nothing.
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

        public List<T> GetSubscribers(SDK.AlertModelEvent eventArgs)
        {
            // A new list is filled and returned so the callbacks can be invoked after the read
            // lock is released.
            List<T> callbacks = new List<T>();

            m_rwLock.EnterReadLock();

            try
            {
                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    // An entry with a null id receives matching events for every alert model.
                    if (info.Id == null || info.Id == eventArgs.AlertModelId)
                    {
                        if (SDK.AlertModelEvent.IncludesEventType(info.EventType, eventArgs.EventType))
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
            SDK.AlertModelId id,
            SDK.AlertModelEvent.EAlertModelEventType eventType)
        {
            bool subscribed = false;

            m_rwLock.EnterReadLock();

            try
            {
                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    // Only exact id matches count here, so a wildcard entry with a null id does
                    // not make a specific id subscribed unless id itself is null.
                    if (info.Id == id)
                    {
                        bool typeIsSubscribed = SDK.AlertModelEvent.IncludesEventType(info.EventType, eventType);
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

        public List<Pair<SDK.AlertModelId, SDK.AlertModelEvent.EAlertModelEventType>> GetAllSubscribed()
        {
            // Snapshot built under the read lock; later subscription changes do not alter the
            // returned list.
            List<Pair<SDK.AlertModelId, SDK.AlertModelEvent.EAlertModelEventType>> subscribed = new List<Pair<SDK.AlertModelId, SDK.AlertModelEvent.EAlertModelEventType>>();

            m_rwLock.EnterReadLock();

            try
            {
                foreach (SubscriptionInfo info in m_subscriptions)
                {
                    subscribed.Add(new Pair<SDK.AlertModelId, SDK.AlertModelEvent.EAlertModelEventType>(info.Id, info.EventType));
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
