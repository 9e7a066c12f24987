/*
 * Keeps a chain of asynchronous requests open to the event service and passes each event it
 * fetches to the subscribers whose name matches. Initialize reads the starting position into
 * LastEvent and sends the first request. When a request completes, the client reads the returned
 * ids and moves LastEvent past them. It then fetches each event by id with a blocking call,
 * notifies a snapshot of the subscribers and sends the next request unless the client is disposed.
 * The subscriber list is shared between callers and the completion path, so _Sync guards it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC {

	public class EventServiceClient : WcfClientAsync<IEventService> , IEventClient {

		public EventServiceClient (CoreServiceClient coreClient): base (coreClient, "EventService.svc") {
			Core = coreClient;
			LastEvent = 0;
			BufferSize = 50;
			Subscribers = new List<Subscriber> ();
			_Sync = new object ();
		} 

		public void Initialize () {
			
			// Each request asks for events from LastEvent onward, so the starting position has to
			// be read before the first request is sent.
			LastEvent = RemoteCall (service => service.GetTip ()).Execute ();
			InitiateRequest ();
		}

		protected override void Disposing () {
			
			// The flag is set first so that a completion still pending stops the chain in
			// HandleRecentEvents instead of sending a new request.
			Disposed = true;
			Subscribers.Clear ();
			base.Disposing ();
		}

		public void Subscribe (string name, Action<object, PublishedEventArgs> callback) {
			
			Subscriber subscriber;

			lock (_Sync) {
				subscriber = new Subscriber {
					Selector = input => input.Get<string> ("__name__") == name,
					Callback = callback
				};
				Subscribers.Add (subscriber);
			}
		}

		public void Unsubscribe (Action<object, PublishedEventArgs> callback) {
			
			lock (_Sync) {					
				// Removes every entry that holds this callback, whatever name it was subscribed
				// for.
				Subscribers.RemoveAll (e => e.Callback == callback);
			}

		}

		private void Notify (IEnumerable<Subscriber> subscribers, ServerEventInfo info) {
			
			try {
				
				var notification = new PublishedEventArgs (info.Get<string> ("__name__"), info);
				
				Tracer.Trace (string.Format ("Notifying event {0}", notification.Name));
				
				// The query is lazy and runs inside the foreach; if one callback throws, the rest
				// are skipped for this event, but the catch below lets later events still be
				// delivered.
				var notificationHandlers = from e in subscribers where e.Selector (info) select e.Callback;

				foreach (var notificationHandler in notificationHandlers) {
					notificationHandler (this, notification);
				}

			} catch (System.Threading.ThreadAbortException) {
				Tracer.Trace ("Handled thread abort exception during event notification: process is probably shutting down");
			} catch (Exception exception) {
				Tracer.Error ("Unhandled exception during event notification", exception);
			}
		}

		private void InitiateRequest () {
			
			var data = new AsyncRequestData<int> (HandleRecentEvents, null);
			// The lock on data is held until AsyncResult is stored, which makes a completion
			// arriving on another thread wait for it.
			lock (data) {
				data.AsyncResult = RemoteBegin (
		            service => service.BeginGetRecentEvents (LastEvent, BufferSize, RecentEventsCompleted, data)
		        ).Execute();
			}
			if (data.AsyncResult != null && data.AsyncResult.CompletedSynchronously)
				RecentEventsCompleted (((ClientAsyncResult<IEventService>)data.AsyncResult).Inner);
		}

		/// <summary>
		/// This is a lazy iterator, so each Get is a blocking remote call made as the caller's loop
		/// advances; ids that return no event are skipped.
		/// </summary>
		private IEnumerable<ServerEventInfo> GetRecentEvents (IEnumerable<int> ids) {
			
			foreach (var id in ids) {
				var info =
					RemoteCall (
						service => service.Get (id)
					).Execute ();

				if (info != null) {
					yield return info;
				}
			}
		}

		private void RecentEventsCompleted (IAsyncResult asyncResult) {
			
			var state = (AsyncRequestData<int>)asyncResult.AsyncState;
			// A completion waits until InitiateRequest has stored the Begin result; one that came
			// synchronously, inside the Begin, is handed on by InitiateRequest afterwards.
			lock (state) {
				if (state.AsyncResult == null)
					return;
			}
			if (state.Callback != null) {
				var session = new AsyncRequestResult<int> (asyncResult, state);
				state.Callback (session);
			}
		}

		private void HandleRecentEvents (IAsyncResult ar) {
			
			IEnumerable<Subscriber> subscribers;
			lock (_Sync) {
				// A copied array lets callbacks subscribe or unsubscribe while events are
				// delivered without changing the collection being enumerated.
				subscribers = Subscribers.ToArray ();
			}
			var subscriber = (AsyncRequestResult<int>)ar;
			// On error the result is an empty list, so LastEvent stays the same and the chain
			// still sends its next request.
			var recentEvents = RemoteEnd (subscriber.Data.AsyncResult, service => service.EndGetRecentEvents (subscriber.AsyncResult)).OnError (() => new List<int> ()).Catch((TimeoutException ex) => {
				Tracer.Trace("Ignoring timeout exception during handle recent events");
				return;
			}).Execute();
			// Returned ids 10, 11, 12 move LastEvent to 13; an empty result leaves it unchanged.
			LastEvent = recentEvents.Any () ? recentEvents.Last () + 1 : LastEvent;
			var notifications = GetRecentEvents (recentEvents);

			foreach (var notification in notifications) {
				Notify (subscribers, notification);
			}
			if (!Disposed) {
				InitiateRequest ();
			}
		}

		private int LastEvent { get; set; }

		private int BufferSize { get; set; }

		private CoreServiceClient Core { get; set; }

		private bool Disposed { get; set; }

		private List<Subscriber> Subscribers { get; set; }

		private object _Sync;

		public class Subscriber {
			/// <summary>
			/// Gets or sets the selector.
			/// </summary>
			/// <value>The selector.</value>
			public Func<ServerEventInfo, bool> Selector;
			/// <summary>
			/// Gets or sets the callback.
			/// </summary>
			/// <value>The callback.</value>
			public Action<object, PublishedEventArgs> Callback;
		}

	}
}
