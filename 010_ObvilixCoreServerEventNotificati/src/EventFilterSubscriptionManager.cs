using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;
using Obvilix.Console.Common;

namespace Obvilix.Core.Server.EventNotification
{
    /// <summary>
    /// Each property of this struct is set only by a caller outside this class.
    /// </summary>
    public struct NotificationParam
    {
        public EventFilter Filter { get; set; }
        public List<EventFilterMatchHandler> Handler { get; set; }
        public List<WorkstationProductEvent> Events { get; set; }
        public Object Sender { get; set; }
    }

    /// <summary>
    /// Manages batched notifications using the deamon thread
    /// </summary>
    public class EventFilterSubscriptionManager : Disposable, IEventFilterSubscriptionManager
    {
        /// <summary>
        /// Logging facility
        /// </summary>
        protected static Tracing m_tracer = new Tracing("CoreServer", "EventFilterNotificationManager");

        // default polling interval for the event_match queue
        private const int DEFAULT_QUEUE_POLL_INTERVAL_SECONDS = 120;
        // sleep interval while waiting for the polling thread to stop
        private const int DATA_SEND_QUEUE_SLEEP_TIMER = 500;
     
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="conn"></param>
        public EventFilterSubscriptionManager(SqlConnection conn)
        {
            m_connection = conn;
            // Both helpers share this one connection, and the filter manager is disposed with this
            // object, while the queue and the connection are not.
            m_notificationQueue = new EventFilterNotificationQueue(m_connection);
            m_filterManager = new EventFilterManager(m_connection);
            m_notificationDictionary = new Dictionary<FilterInfo, List<EventFilterMatchHandler>>();
            // Until a subscription asks for less, the queue is polled every 120 seconds.
            m_notificationQueuePollInterval = new TimeSpan(0, 0, DEFAULT_QUEUE_POLL_INTERVAL_SECONDS);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connString"></param>
        public EventFilterSubscriptionManager(string connString)
            : this(new SqlConnection(connString))
        {
            // Only this constructor clears stale matches and filters at construction; Start clears
            // them again whatever constructor was used.
            m_notificationQueue.ClearAllMatches();
            m_filterManager.ClearAllFilters();
        }

        /// <summary>
        /// Implement disposal
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            m_filterManager.Dispose();
            if (m_shutdownEvent != null)
            {
                m_shutdownEvent.Dispose();
            }
            if (m_timerEvent != null)
            {
                m_timerEvent.Dispose();
            }
            if (m_pollingPeriodChangeEvent != null)
            {
                m_pollingPeriodChangeEvent.Dispose();
            }
        }

        /// <summary>
        /// Implement disposal
        /// </summary>
        protected override void ReleaseUnmanagedResources()
        {
        }

        #region IEventFilterMatchNotificationManager implementation

        /// <summary>
        /// Subscribe to a filter
        /// </summary>
        /// <param name="eventFilter"></param>
        /// <param name="handler"></param>
        public void Subscribe(EventFilter eventFilter, EventFilterMatchHandler handler, TimeSpan withinInterval)
        {
            // Intervals under one second are rejected, so the poll interval never drops below one
            // second.
            if (withinInterval.TotalSeconds < 1)
            {
                throw new ArgumentException("withinInterval should be no less than " + 1 + " seconds.", "withinInterval");
            }

            if (handler == null)
            {
                throw new ArgumentException("Caller must supply valid delegate.", "handler");
            }

            // A filter already subscribed gets the extra handler; its stored interval stays as
            // first registered, though the poll interval below can still shrink.
            lock (m_dictionaryLock)
            {
                // check to see if the filter already exists in the dictionary and update if it does
                bool filterFound = false;
                if (m_notificationDictionary.Count > 0)
                {
                    foreach (FilterInfo filterInfo in m_notificationDictionary.Keys)
                    {
                        // Lookup is a linear scan with EventFilter.Equals, since FilterInfo keys
                        // compare by reference and cannot be used for a direct lookup.
                        if (filterInfo.EventFilter.Equals(eventFilter))
                        {
                            List<EventFilterMatchHandler> handlers = m_notificationDictionary[filterInfo];
                            handlers.Add(handler);
                            filterFound = true;
                            break;
                        }
                    }
                }

                if (!filterFound)
                {
                    // create a new filter
                    int iFilterId = m_filterManager.CreateFilterInDB(eventFilter);
                    // A filter id of 0 means the database insert failed; nothing is added to the
                    // dictionary in that case.
                    if (iFilterId == 0)
                    {
                        Tracing tracer = new Tracing("CoreServer", "EventFilterSubscriptionManager");
                        string msg = "Failed to create filter in EventFilterSubscriptionManager.Subscribe().";
                        tracer.Error(msg);
                        throw new DataStoreException(msg);
                    }

                    // insert in mem dictionary
                    var filterInfo = new FilterInfo(iFilterId, eventFilter, withinInterval);
                    var handlers = new List<EventFilterMatchHandler>
                    {
                        handler
                    };
                    m_notificationDictionary.Add(filterInfo, handlers);                   
                }

               
                // The poll interval only shrinks here. For example, subscriptions of 120 s and
                // then 30 s give 30 s, and a later 60 s subscription leaves it at 30 s.
                if (m_notificationQueuePollInterval > withinInterval)
                {
                    m_notificationQueuePollInterval = withinInterval;
                    // The change event is created in Start; before Start the new interval is
                    // simply picked up when the polling thread begins.
                    if (m_pollingPeriodChangeEvent != null)
                    {
                        m_pollingPeriodChangeEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribe a filter
        /// </summary>
        /// <param name="eventFilter"></param>
        /// <param name="handler"></param>
        public void Unsubscribe(EventFilter eventFilter, EventFilterMatchHandler handler)
        {
            lock (m_dictionaryLock)
            {
                // check to see if the filter already exists in the dictionary and update delegate
                FilterInfo filterToDelete = null;
                // A handler that is not registered for the filter leaves everything unchanged.
                foreach (FilterInfo filterInfo in m_notificationDictionary.Keys)
                {
                    if (filterInfo.EventFilter.Equals(eventFilter))
                    {
                        var handlers = m_notificationDictionary[filterInfo];
                        if (!handlers.Remove(handler))
                        {
                            break;
                        }
                        if (handlers.Count == 0)
                        {
                            filterToDelete = filterInfo;
                        }
                        break;
                    }
                }

                // delete filter from DB and dictionary
                if (filterToDelete != null )
                {
                    // The dictionary entry goes away only after the database row is removed, so a
                    // failed removal keeps the filter both in memory and in the database.
                    if (m_filterManager.RemoveFilter(filterToDelete.FilterId))
                    {
                        if (m_notificationDictionary.Remove(filterToDelete))
                        {
                            // Removing the last subscription with the shortest interval lets the
                            // poll interval grow again to the smallest remaining one, or back to
                            // 120 s when none remain.
                            TimeSpan prefPollInterval = GetMinimumPollingInterval();
                            if (prefPollInterval != TimeSpan.MaxValue)
                            {
                                // Rebuilding from whole seconds rounds any fractional interval to
                                // the nearest second.
                                m_notificationQueuePollInterval = new TimeSpan(0, 0, Convert.ToInt32(prefPollInterval.TotalSeconds));
                                m_pollingPeriodChangeEvent.Set();
                            }
                            else
                            {
                                // there are no filters. set the minimum polling interval to a large value
                                m_notificationQueuePollInterval = new TimeSpan(0, 0, DEFAULT_QUEUE_POLL_INTERVAL_SECONDS);
                                m_pollingPeriodChangeEvent.Set();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start the thread
        /// </summary>
        public void Start()
        {
            // The running flag is read and written without a lock, so concurrent Start calls are
            // not guarded against each other.
            if (running)
            {
                return;
            }

            // clear any rows that may be inserted while server was down etc.
            lock (m_queueLock)
            {
                // Clearing matches and filters here drops rows left from a previous run, whose ids
                // no longer match any in-memory subscription.
                m_notificationQueue.ClearAllMatches();
            }
            lock (m_dictionaryLock)
            {
                m_filterManager.ClearAllFilters();
                // re-create the filters of existing subscriptions so they keep matching
                foreach (FilterInfo filterInfo in m_notificationDictionary.Keys)
                {
                    filterInfo.FilterId = m_filterManager.CreateFilterInDB(filterInfo.EventFilter);
                }
            }

            m_shutdownEvent = new AutoResetEvent(false);
            m_timerEvent = new AutoResetEvent(false);
            // Fresh events on every Start replace the old ones without disposing them.
            m_pollingPeriodChangeEvent = new AutoResetEvent(false);
            notificationQueuePollThread = new Thread(new ThreadStart(NotificationQueuePollingThreadFunc));

            running = true;
            stopped = false;
            notificationQueuePollThread.Start();
        }

        /// <summary>
        /// Stop the thread
        /// </summary>
        public void Stop()
        {            
            if (!running)
            {
                return;
            }

            running = false;
            m_shutdownEvent.Set();
            // Stop blocks until the polling thread reports it has exited, checking every 500 ms; a
            // handler running on the pool is not waited for.
            while (!stopped)
            {
                Thread.Sleep(DATA_SEND_QUEUE_SLEEP_TIMER);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Get minimum polling interval among all the filters.
        /// </summary>
        /// <returns></returns>
        private TimeSpan GetMinimumPollingInterval()
        {
            TimeSpan minInterval = TimeSpan.MaxValue;
            lock (m_dictionaryLock)
            {
                foreach (FilterInfo filterInfo in m_notificationDictionary.Keys)
                {
                    if (filterInfo.PreferredPollingInterval < minInterval)
                    {
                        minInterval = filterInfo.PreferredPollingInterval;
                    }
                }
            }
            return minInterval;
        }

        /// <summary>
        /// Call the callback
        /// </summary>
        /// <param name="o"></param>
        private void CallbackThreadFunction(object o)
        {
            try
            {
                CallbackThreadParams callbackThreadParam = o as CallbackThreadParams;
                // Handlers always receive null as the sender. An exception from a handler is
                // logged here so it cannot end the pool thread.
                callbackThreadParam.Callback(null, callbackThreadParam.Filter, callbackThreadParam.Events);
            }
            catch (Exception ex)
            {
                m_tracer.Error("Unhandled exception in event filter notification manager", ex);
            }
        }

        /// <summary>
        /// Queue polling thread for event filter matches
        /// </summary>
        private void NotificationQueuePollingThreadFunc()
        {
            bool exit = false;
            // WaitAny reports the lowest signalled index, so the timer event takes precedence over
            // shutdown and period change when several are set at once.
            WaitHandle[] waitHandles = new WaitHandle[] { m_timerEvent, m_shutdownEvent, m_pollingPeriodChangeEvent };
            // The timer is one-shot (period -1) and is re-armed after every wake-up, so polls
            // never overlap.
            int prefPollInterval = Convert.ToInt32(m_notificationQueuePollInterval.TotalMilliseconds);
            Timer pollIntervalTimer = new Timer((evt) =>
                {
                    ((AutoResetEvent)evt).Set();
                }, m_timerEvent, prefPollInterval, -1);

            DateTime prevIterationStartTime = DateTime.Now;

            while (!exit)
            {
                int eventIndex = WaitHandle.WaitAny(waitHandles);
                TimeSpan timeSpent = DateTime.Now - prevIterationStartTime;
                if (1 == eventIndex)    // if m_shutdownEvent is signalled
                {
                    exit = true;
                    pollIntervalTimer.Dispose();
                    pollIntervalTimer = null;
                }
                else if (2 == eventIndex && timeSpent < m_notificationQueuePollInterval) // if pollingPeriodChangeEvent is set reset the timer
                {
                    // The remaining wait is the new interval minus the time already waited. For
                    // example, shrinking to 30 s after 10 s of a 120 s wait re-arms the timer for
                    // 20 s.
                    prefPollInterval = Convert.ToInt32(m_notificationQueuePollInterval.TotalMilliseconds) - Convert.ToInt32(timeSpent.TotalMilliseconds);
                    pollIntervalTimer.Change(prefPollInterval, -1);
                    // The baseline is reset, so a further change is measured from here rather than
                    // from the last poll.
                    prevIterationStartTime = DateTime.Now;
                }
                else // if Timer event is signalled
                {
                    // Locks are always taken dictionary first, then queue; Start takes the queue
                    // lock and the dictionary lock one after the other, so no lock-order cycle
                    // arises.
                    lock (m_dictionaryLock)
                    {
                        lock (m_queueLock)
                        {
                            // Pop All Matches from DB Queue
                            Dictionary<int, List<WorkstationProductEvent>> filterIdToMatchedEventMap = null;
                            // Popping removes the matches from the database queue, so a match for
                            // a filter id not in the dictionary is dropped without delivery.
                            filterIdToMatchedEventMap = m_notificationQueue.PopRecentEventFilterMatches();
                            if (filterIdToMatchedEventMap != null && filterIdToMatchedEventMap.Count > 0)
                            {
                                // Get Handlers for all matched filters and invoke them on thread pool threads
                                foreach (int filterId in filterIdToMatchedEventMap.Keys)
                                {
                                    List<WorkstationProductEvent> matchedEventList = filterIdToMatchedEventMap[filterId];
                                    EventFilter eventFilter = null;
                                    List<EventFilterMatchHandler> callbacks = null;
                                    GetFilterCallbackValuesOfFilter(filterId, out eventFilter, out callbacks);
                                    if (eventFilter != null && callbacks != null && callbacks.Count > 0)
                                    {
                                        foreach (EventFilterMatchHandler handler in callbacks)
                                        {
                                            CallbackThreadParams callbackThreadParam = new CallbackThreadParams(handler, matchedEventList, eventFilter);
                                            // Each handler runs on its own pool thread and gets
                                            // the same event list instance, so handlers must not
                                            // modify it.
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(CallbackThreadFunction), callbackThreadParam);
                                        }
                                    }
                                }
                            }
                        }
                        // reset for next timer invocation
                        prefPollInterval = Convert.ToInt32(m_notificationQueuePollInterval.TotalMilliseconds);
                        // The next poll uses the interval current at this moment, which picks up
                        // any change made while polling.
                        pollIntervalTimer.Change(prefPollInterval, -1);
                        prevIterationStartTime = DateTime.Now;
                    }
                }
            }
            // The stopped flag is set only after the loop exits on shutdown, which is what Stop
            // waits for.
            stopped = true;
        }

        /// <summary>
        /// Get Filter and associated callback methods from dictionary
        /// </summary>
        /// <param name="filterId"></param>
        /// <param name="eventFilter"></param>
        /// <param name="callbacks"></param>
        private void GetFilterCallbackValuesOfFilter(int filterId, out EventFilter eventFilter, out List<EventFilterMatchHandler> callbacks)
        {
            eventFilter = null; callbacks = null;
            lock (m_dictionaryLock)
            {
                //Get EventFilter from Key
                var filterInfoDictionary = m_notificationDictionary.Where(d => d.Key.FilterId == filterId).ToDictionary(s => s.Key, s => s.Value);

                if (filterInfoDictionary != null && filterInfoDictionary.Count == 1)
                {
                    foreach (FilterInfo filterInfo in filterInfoDictionary.Keys)
                    {
                        eventFilter = filterInfo.EventFilter;
                        callbacks = filterInfoDictionary[filterInfo];
                    }
                }


            }
        }
        #endregion

        /// <summary>
        /// Abstracts useful values about a filter
        /// </summary>
        private class FilterInfo
        {
            public int FilterId { get; set; }
            public EventFilter EventFilter { get; set; }
            public TimeSpan PreferredPollingInterval { get; set; }

            public FilterInfo(int filterId, EventFilter eventFilter, TimeSpan pollingInterval)
            {
                FilterId = filterId;
                EventFilter = eventFilter;
                PreferredPollingInterval = pollingInterval;
            }
        }

        /// <summary>
        /// Thread callback params holder
        /// </summary>
        private class CallbackThreadParams
        {
            public CallbackThreadParams(EventFilterMatchHandler callback, List<WorkstationProductEvent> events, EventFilter filter)
            {
                Callback = callback;
                Events = events;
                Filter = filter;
            }

            public EventFilterMatchHandler Callback { get; set; }
            public List<WorkstationProductEvent> Events { get; set; }
            public EventFilter Filter { get; set; }
        }

        private object m_dictionaryLock = new object();
        private object m_queueLock = new object();

        // polling thread is running
        private bool running;
        // polling thread has exited
        private bool stopped;
        // polling interval for popping rows from event_match queue 
        private TimeSpan m_notificationQueuePollInterval;
        // consumer class of event_match queue 
        private EventFilterNotificationQueue m_notificationQueue;
        // class for creating and removing filters from db and maintaining the event_filter table
        private EventFilterManager m_filterManager;
        // polling thread
        private Thread notificationQueuePollThread;
        // event for signaling shutdown to polling thread
        private AutoResetEvent m_shutdownEvent;
        // event signalled by the polling timer
        private AutoResetEvent m_timerEvent;
        // event for signaling polling period change to daemon thread
        private AutoResetEvent m_pollingPeriodChangeEvent;
        // db connection
        private SqlConnection m_connection;
        // dictionary. key = FilterInfo; value = EventCallbackDelegate
        private Dictionary<FilterInfo, List<EventFilterMatchHandler>> m_notificationDictionary;
    }
}
