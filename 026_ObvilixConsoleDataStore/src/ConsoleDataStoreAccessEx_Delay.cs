/*
 * Throttles database change notifications. For StatusInsertUpdate and for LogEventsInsert, outside
 * subscribers are gathered in private chains. The first subscriber causes a NotificationDelayer to
 * be created and a local handler to be attached to the base event. Each base raise only calls
 * Notify, which starts a one-shot timer if none is pending. When the timer fires, the current
 * chain is invoked once, so a burst of raises inside the window becomes a single call. The last
 * unsubscribe detaches the handler and disposes the delayer. Subscription changes hold
 * g_eventsLock, and each delayer guards its timer and callback with its own lock.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Implements the IDataStoreAccess interface
    /// </summary>
    public class ConsoleDataStoreAccessEx_Delay : ConsoleDataStoreAccess_Transactions
    {
        private DataStoreAccessHelper.DBChanged m_StatusInsertUpdateSubscribers;
        private DataStoreAccessHelper.DBChanged m_LocalStatusInsertUpdateHandler;
        /// <summary>
        /// Exists only while the status chain has subscribers; it is created on the first add and
        /// disposed and set to null on the last remove.
        /// </summary>
        private NotificationDelayer m_StatusInsertUpdateNotificationDelayer;

        private DataStoreAccessHelper.DBChanged m_LogEventsInsertSubscribers;
        private DataStoreAccessHelper.DBChanged m_LocalLogEventsInsertHandler;
        private NotificationDelayer m_LogEventsInsertNotificationDelayer;

        /// <summary>
        /// Delay in milliseconds handed to each new delayer. Delayers that already exist keep the
        /// timeout they were built with.
        /// </summary>
        private int m_Delay;

        /// <summary>
        /// Class C'tor
        /// </summary>
        protected internal ConsoleDataStoreAccessEx_Delay(bool bNotify) : base(bNotify)
        {
            // Both initializations run before the configuration value is read below. Each is
            // skipped when the singleton reports it is already done.
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", Assembly.GetExecutingAssembly());
            }
            if (!ConsoleConfig.InitializeDone)
            {
                ConsoleConfig.Initialize();
            }

            // The sender and args from the base event are discarded, and the delayer later calls
            // subscribers with its own fixed args. The null check covers a raise that arrives
            // after the last remove has cleared the delayer.
            m_LocalStatusInsertUpdateHandler    = ((object sender, ChangeEventArgs arg) =>
                                                        {
                                                            if (m_StatusInsertUpdateNotificationDelayer != null)
                                                            {
                                                                m_StatusInsertUpdateNotificationDelayer.Notify();
                                                            }
                                                        }
                                                  );
            m_LocalLogEventsInsertHandler       = ((object sender, ChangeEventArgs arg) =>
                                                        {
                                                            if (m_LogEventsInsertNotificationDelayer != null)
                                                            {
                                                                m_LogEventsInsertNotificationDelayer.Notify();
                                                            }
                                                        }
                                                  );

            m_StatusInsertUpdateNotificationDelayer = null;
            // Default window between notifications, taken from configuration;
            // SubscribeToLksNotifications can replace it.
            m_Delay = ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS;
        }

        public override event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add
            {
                lock (g_eventsLock)
                {
                    m_StatusInsertUpdateSubscribers += value;
                    if (m_StatusInsertUpdateSubscribers.GetInvocationList().Length == 1)
                    {
                        // The delayer captures m_Delay at this point, so a later change of m_Delay
                        // does not affect it.
                        m_StatusInsertUpdateNotificationDelayer = new NotificationDelayer(this, m_Delay, m_StatusInsertUpdateSubscribers, EnterpiseNotification.StatusInsertUpdate);
                        base.StatusInsertUpdate += m_LocalStatusInsertUpdateHandler;
                    }
                    // Delegates are immutable, so += produces a new chain object. Pushing the
                    // chain on every add keeps the delayer calling every current subscriber, not
                    // the chain it was built with.
                    m_StatusInsertUpdateNotificationDelayer.UpdateCallback(m_StatusInsertUpdateSubscribers);
                }
            }
            remove
            {
                lock (g_eventsLock)
                {
                    m_StatusInsertUpdateSubscribers -= value;
                    // Chain now empty: the delayer is detached and disposed before the field is
                    // cleared, so no pending timer can still fire into it.
                    if (m_StatusInsertUpdateSubscribers == null)
                    {
                        base.StatusInsertUpdate -= m_LocalStatusInsertUpdateHandler;
                        if (m_StatusInsertUpdateNotificationDelayer != null)
                        {
                            m_StatusInsertUpdateNotificationDelayer.Dispose();
                        }
                        m_StatusInsertUpdateNotificationDelayer = null;
                    }
                    // Some subscribers remain, so the delayer gets the reduced chain.
                    if (m_StatusInsertUpdateNotificationDelayer != null)
                    {
                        m_StatusInsertUpdateNotificationDelayer.UpdateCallback(m_StatusInsertUpdateSubscribers);
                    }
                }
            }
        }

        public override event DataStoreAccessHelper.DBChanged LogEventsInsert
        {
            add
            {
                lock (g_eventsLock)
                {
                    m_LogEventsInsertSubscribers += value;
                    // Same first-subscriber rule as StatusInsertUpdate, applied to the log-events
                    // chain and its own delayer.
                    if (m_LogEventsInsertSubscribers.GetInvocationList().Length == 1)
                    {
                        m_LogEventsInsertNotificationDelayer = new NotificationDelayer(this, m_Delay, m_LogEventsInsertSubscribers, EnterpiseNotification.StatusInsertUpdate);
                        base.LogEventsInsert += m_LocalLogEventsInsertHandler;
                    }
                    m_LogEventsInsertNotificationDelayer.UpdateCallback(m_LogEventsInsertSubscribers);
                }
            }
            remove
            {
                lock (g_eventsLock)
                {
                    m_LogEventsInsertSubscribers -= value;
                    // Last log-events subscriber gone: detach, dispose the delayer and clear it,
                    // as for status updates.
                    if (m_LogEventsInsertSubscribers == null)
                    {
                        base.LogEventsInsert -= m_LocalLogEventsInsertHandler;
                        if (m_LogEventsInsertNotificationDelayer != null)
                        {
                            m_LogEventsInsertNotificationDelayer.Dispose();
                        }
                        m_LogEventsInsertNotificationDelayer = null;
                    }
                    if (m_LogEventsInsertNotificationDelayer != null)
                    {
                        m_LogEventsInsertNotificationDelayer.UpdateCallback(m_LogEventsInsertSubscribers);
                    }
                }
            }
        }
        
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateLKSChanged, EnterpiseNotification notifType, int notifyDelayMs)
        {
            // Stores the delay for delayers created afterwards, then calls the base overload,
            // which takes no delay.
            m_Delay = notifyDelayMs;

            base.SubscribeToLksNotifications(delegateLKSChanged, notifType);
        }

        /// <summary>
        /// This class enables merging notifications sent from DB and giving them in a single callback at a minimum rate per entry
        /// </summary>
        internal class NotificationDelayer : IDisposable
        {
            /// <summary>
            /// Do nothing timeout.
            /// </summary>
            private static readonly TimeSpan noRepeat = new TimeSpan(0, 0, 0, 0, -1);

            /// <summary>
            /// The data store that created this instance
            /// </summary>
            private ConsoleDataStoreAccessEx_Delay DataStore { get; set; }
            
            /// <summary>
            /// Object to protect accesses.
            /// </summary>
            private object sync;

            /// <summary>
            /// Timespan whithin which notifications are overlooked.
            /// </summary>
            private TimeSpan timeout;

            /// <summary>
            /// The last time a notification was sent.
            /// </summary>
            private DateTime lastNotifyTime;

            /// <summary>
            /// The function to call when a notification arrives.
            /// </summary>
            private DataStoreAccessHelper.DBChanged _callback;
            
            /// <summary>
            /// Timed function to process notifications.
            /// </summary>
            private Timer timer;
            
            /// <summary>
            /// The notification type passed as arg when calling the callback.
            /// </summary>
            private ChangeEventArgs notifyType;


            
            /// <summary>
            /// Create a NotificationDelayer instance.
            /// </summary>
            public NotificationDelayer(ConsoleDataStoreAccessEx_Delay dataStore, int delay, DataStoreAccessHelper.DBChanged onEvent, EnterpiseNotification type)
            {
                // Private lock that serializes Notify, UpdateCallback and the timer reset without
                // touching g_eventsLock.
                sync = new object();
                DataStore = dataStore;
                
                // Nothing shown reads lastNotifyTime.
                lastNotifyTime = DateTime.MinValue;
                _callback = onEvent;
                notifyType = new ChangeEventArgs(type);
                // The delay is in milliseconds; for example, 500 gives a half-second window.
                timeout = new TimeSpan(0, 0, 0, 0, delay);
            }


            /// <summary>
            /// Cancel notification suport and dispose resources.
            /// </summary>
            public void Dispose()
            {
                // Disposing stops any pending timer, so no callback fires after the owner has
                // unsubscribed.
                GC.SuppressFinalize(this);
                if (timer != null)
                {
                    timer.Dispose();
                }
            }


            /// <summary>
            /// Receive a notification, make sure a timed processing is setup.
            /// </summary>
            public void Notify()
            {
                lock (sync)
                {
                    // While a timer is pending, further notifications are absorbed. For example,
                    // with a 500 ms window, raises at 0, 100 and 300 ms lead to one callback at
                    // about 500 ms.
                    if (timer == null)
                    {
                        // A period of -1 ms means no repeat, so the timer fires once after the
                        // timeout.
                        timer = new Timer(OnTimer, null, timeout, noRepeat);
                    }
                }
            }

            /// <summary>
            /// Change the notification callback
            /// </summary>
            internal void UpdateCallback(DataStoreAccessHelper.DBChanged onEvent)
            {
                // Swapping the callback under the lock keeps it from interleaving with a timer
                // reset.
                lock (sync)
                {
                    _callback = onEvent;
                }
            }


            /// <summary>
            /// Timer call back, process notification and remove timer.
            /// </summary>
            private void OnTimer(object none)
            {
                // The timer is cleared before the callback runs, so a notification that arrives
                // during the callback starts a new timer and is delivered after it.
                lock (sync)
                {
                    if (timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }
                // Runs outside the lock, so subscriber code never holds sync and cannot block
                // Notify on other threads.
                ProcessNotify();
            }

            /// <summary>
            /// Process pending notification.
            /// </summary>
            private void ProcessNotify()
            {
                try
                {
                    lock (sync)
                    {
                        lastNotifyTime = DateTime.Now;
                    }

                    // Copies the callback into a local so the null check and the invocation see
                    // the same chain, even if UpdateCallback swaps it meanwhile.
                    DataStoreAccessHelper.DBChanged cb = _callback;
                    if (cb != null)
                    {
                        // Subscribers get a null sender and the same ChangeEventArgs instance on
                        // every call.
                        cb(null, notifyType);
                    }
                }
                catch(Exception e)
                {
                    // An exception from any subscriber is traced and stops here, so it never
                    // escapes onto the timer thread.
                    Tracing closingTrace = new Tracing("CoreConsole", "DataStoreAccess");
                    closingTrace.Trace("Got unexpected exception in ConsoleDataStoreAccessEx_Delay::OnTimer(), removing subscription", e);
                    // Passes the whole current chain, not just the delegate that threw.
                    DataStore.UnsubscribeFromNotifications(_callback);
                }
            }
        }
    }
}
