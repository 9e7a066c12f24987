/*
 * Keeps published events in memory and gives each a sequential id, so clients can fetch ids from a
 * given start or look up one event by id. A timer drops events older than one cleanup period.
 * LongPollEventServer serves this as an asynchronous WCF long poll. A request whose start equals
 * the current tip waits until the next publish or cleanup tick, and any other request completes at
 * once. In both cases the ids are read in EndGetRecentEvents. The event list and counter are
 * guarded by _sync, and the pending requests by a lock on their own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;

namespace Obvilix.Server.Core {
    public class EventServer: IDisposable {
        private Tracing Tracer { get; set; }
        private List<ServerEventInfo> Events { get; set; }
        private TimeSpan CleanupFrequency { get; set; }
        private Timer CleanupThread { get; set; }
        private object _sync;
        /// <summary>
        /// Next id to assign, which is the count of events ever published rather than the current
        /// list size, since cleanup never lowers it.
        /// </summary>
        private int _Count;
        public EventServer( TimeSpan cleanupFrequency ) {
            Tracer = new Tracing( "CoreServer", "EventServer" );
            _sync = new object();
            _Count = 0;
            Events = new List<ServerEventInfo>();
            CleanupFrequency = cleanupFrequency;

            // Fires first after one period, then every period.
            CleanupThread = new Timer( CleanupEventHandler, null, CleanupFrequency, CleanupFrequency );
        }

        ~EventServer() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The finalizer path does nothing; only an explicit Dispose stops the timer and empties
        /// the list.
        /// </summary>
        protected virtual void Dispose(bool isDisposing) {
            if ( !isDisposing )
                return;

            if ( CleanupThread != null ) {
                CleanupThread.Dispose();
                CleanupThread = null;
            }
            Events.Clear();
        }

        public int GetTip() {
            return _Count;
        }

        /// <summary>
        /// Events are appended in id order, so this returns the oldest ids at or above start. With
        /// ids 5..9 held, start 7 and max 2 give [7, 8]. A start below the oldest kept id begins at
        /// the oldest kept one.
        /// </summary>
        public List<int> GetRecentEvents(int start, int max) {
            List<int> result;
            lock ( _sync ) {
                var ret = from e in Events
                          where e.Id >= start
                          select e.Id;

                result = ret.Take( max ).ToList();
            }

            return result;
        }

        /// <summary>
        /// Gives FirstOrDefault's default when the id was never published or has been cleaned up.
        /// </summary>
        public ServerEventInfo Get( int id ) {
            ServerEventInfo result;
            lock ( _sync ) {
                var ret = from e in Events
                          where e.Id == id
                          select e;

                result = ret.FirstOrDefault();
            }

            return result;
        }

        public virtual void Publish( string name, ServerEventInfo ev ) {
            lock ( _sync ) {
                // The caller's own object also receives the id and the "__name__" entry before the
                // stored instance is built from it.
                ev.Id = _Count;

                ev["__name__"] = name;
                var e = new ServerEventInfo(ev);
                Events.Add( e );

                _Count++;
            }
        }

        protected virtual void CleanupState() {
            // With a five-minute frequency, a tick at 12:10 removes events stamped before 12:05.
            DateTime cutoff = DateTime.Now - CleanupFrequency;
            lock ( _sync ) {
                Events.RemoveAll( e => e.Time < cutoff );
            }
        }

        /// <summary>
        /// Runs on a timer thread, so an exception is logged here instead of escaping.
        /// </summary>
        void CleanupEventHandler(object state) {
            try {
                CleanupState();
            } catch ( Exception e ) {
                Tracer.Error( "Error while cleaning up events", e );
            }
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple,
                     UseSynchronizationContext = false)]
    public class LongPollEventServer: EventServer, IEventService {
        /// <summary>
        /// All requests share this one handle.
        /// </summary>
        private AutoResetEvent WaitHandle { get; set; }
        private List<AsyncResult> PendingRequests { get; set; }

        public LongPollEventServer( TimeSpan cleanupFrequency )
            : base( cleanupFrequency ) {
            WaitHandle = new AutoResetEvent(false);
            PendingRequests = new List<AsyncResult>();
        }

        private class AsyncResult: IAsyncResult {
            private AsyncCallback Callback { get; set; }
            private AutoResetEvent Handle { get; set; }
            public int Start { get; private set; }
            public int Max { get; private set; }

            public AsyncResult( AsyncCallback callback, object state, AutoResetEvent handle, int start, int max ) {
                Callback = callback;
                AsyncState = state;
                Handle = handle;
                Start = start;
                Max = max;
            }

            public object AsyncState { get; private set; }

            public System.Threading.WaitHandle AsyncWaitHandle {
                get {
                    return Handle;
                }
            }

            public bool CompletedSynchronously {
                get;
                set;
            }

            public bool IsCompleted {
                get;
                private set;
            }

            public void Complete() {
                IsCompleted = true;
                Handle.Set();
                if ( Callback != null )
                    Callback( this );
            }
        }

        #region IEventService Members

        /// <summary>
        /// Start equal to the tip means the caller has seen every event, so the request is parked.
        /// With tip 10, start 10 waits, while start 7 completes at once and its callback runs
        /// before this returns.
        /// </summary>
        public IAsyncResult BeginGetRecentEvents(int start, int max, AsyncCallback callback, object state) {
            AsyncResult async = new AsyncResult(callback, state, WaitHandle, start, max);

            // We can still see data between getting to WaitRecentEvents and checking these conditions, but that is acceptable since we'll immediately get back the results as new data
            if ( start == GetTip() ) {
                lock ( PendingRequests ) {
                    PendingRequests.Add( async );
                }
            } else {
                async.CompletedSynchronously = true;
                async.Complete();
            }

            return async;
        }

        public List<int> EndGetRecentEvents(IAsyncResult ar) {
            var async = ar as AsyncResult;
            if ( async == null )
                return new List<int>();

            // Reads at end time, so events published after Begin are included.
            var ret = GetRecentEvents(async.Start, async.Max);
            return ret;
        }

        public override void Publish(string name, ServerEventInfo ev) {
            base.Publish( name, ev );
            NotifyListeners();
        }

        /// <summary>
        /// Notifying first releases parked requests on every tick, so a poll waits about one period
        /// at most and then gets an empty list if nothing was published.
        /// </summary>
        protected override void CleanupState() {
            NotifyListeners();
            base.CleanupState();
        }

        /// <summary>
        /// The list is copied and cleared under the lock, and the requests are completed outside
        /// it. Callbacks therefore run without the lock, and a request made from a callback lands
        /// in the fresh list.
        /// </summary>
        private void NotifyListeners() {
            IEnumerable<AsyncResult> toNotify;
            lock ( PendingRequests ) {
                toNotify = PendingRequests.ToList();
                PendingRequests.Clear();
            }

            foreach ( var async in toNotify )
                async.Complete();
        }

        #endregion
    }

}
