/*
 * Lets callers register for workstation group events under a bit mask and dispatches each event to
 * the handlers whose mask overlaps it. SubscribeToEvents and UnsubscribeFromEvents keep a
 * per-handler mask table under HandlerLock, and Subscription holds the OR of every mask in that
 * table. PerformNotification copies the matching handlers while holding the lock. It then passes
 * that list to the Notify delegate outside the lock, so the delegate chooses how each handler is
 * called. The Notify delegate is changed without any lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using Obvilix.Common.SharedEnvironment;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Marshalling class for all group manager subscriptions
    /// Handles some of the internal mechanics of the Marshalling subscriptions to allow diposability of SDK clients
    /// </summary>
    public class GroupEventManager<T, H> where T : GroupEventArgsBase
    {
        /// <summary>
        /// Receives the handlers that matched one event, along with the event itself.
        /// </summary>
        public delegate void OnNotify(IEnumerable<H> handlers, T eventArgs);

        /// <summary>
        /// Holds the combined delegate chain behind Notify, or null when nothing is attached. The
        /// add and remove accessors only replace it with a compare-and-swap.
        /// </summary>
        private OnNotify m_OnNotify;
        public event OnNotify Notify
        {
            // Uses a lock-free retry loop. It reads the current chain, builds a combined chain,
            // and stores it only if no other thread has replaced the field in the meantime.
            // Otherwise it reads again and retries.
            add
            {
                OnNotify originalValue;
                OnNotify newValue;
                do
                {
                    newValue = m_OnNotify;
                    originalValue = newValue;
                    OnNotify updatedValue = (OnNotify)Delegate.Combine(newValue, value);
                    // CompareExchange returns what the field held before the call. If that differs
                    // from what was read, another thread has changed the chain and the loop runs
                    // again.
                    newValue = Interlocked.CompareExchange(ref m_OnNotify, updatedValue, originalValue);
                } while (newValue != originalValue) ;
            }
            // Follows the same compare-and-swap loop as add. Delegate.Remove yields null once the
            // last delegate is gone, which leaves m_OnNotify null.
            remove
            {
                OnNotify originalValue;
                OnNotify newValue;
                do
                {
                    newValue = m_OnNotify;
                    originalValue = newValue;
                    OnNotify updatedValue = (OnNotify)Delegate.Remove(newValue, value);
                    newValue = Interlocked.CompareExchange(ref m_OnNotify, updatedValue, originalValue);
                } while (newValue != originalValue);
            }
        }

        /// <summary>
        /// Is true once at least one handler has subscribed with a non-empty mask.
        /// </summary>
        public bool ShouldSubscribe
        {
            get
            {
                return Subscription != EWorkstationGroupsEvents.None;
            }
        }

        public EWorkstationGroupsEvents Subscription { get; set; }

        /// <summary>
        /// Maps each handler to the OR of every mask it has subscribed with. It is read and written
        /// only under HandlerLock.
        /// </summary>
        protected Dictionary<H, EWorkstationGroupsEvents> Handlers { get; set; }

        protected Object HandlerLock;

        public GroupEventManager()
        {
            Subscription = EWorkstationGroupsEvents.None;
            this.HandlerLock = new Object();
            Handlers = new Dictionary<H, EWorkstationGroupsEvents>();
        }

        /// <summary>
        /// Builds the list of notified handlers under the lock, so it is a snapshot and later
        /// subscribe or unsubscribe calls do not change it. The delegate is still called when the
        /// list is empty.
        /// </summary>
        public void PerformNotification(T eventArgs)
        {
            List<H> notifiedHandlers = new List<H>();
            lock (HandlerLock)
            {
                foreach (var kvp in Handlers)
                {
                    // A handler is picked when any bit of its mask matches the event's mask, not
                    // only when all of them match.
                    if ((kvp.Value & eventArgs.EventMask) != EWorkstationGroupsEvents.None)
                    {
                        notifiedHandlers.Add(kvp.Key);
                    }
                }
            }
            
            // Copies the field into a local first, so a concurrent remove cannot set it to null
            // between the check and the call.
            OnNotify onNotify = m_OnNotify;
            if (onNotify != null)
            {
                onNotify(notifiedHandlers, eventArgs);
            }
        }

        /// <summary>
        /// Returns whether any subscription exists after the call. A None mask adds no handler and
        /// only reports the current state.
        /// </summary>
        public bool SubscribeToEvents(EWorkstationGroupsEvents eventMask, H handler)
        {
            lock (HandlerLock)
            {
                if (eventMask != EWorkstationGroupsEvents.None)
                {
                    if (Handlers.ContainsKey(handler))
                    {
                        // Masks build up across calls. A handler that subscribed with mask X and
                        // then with Y is stored with X|Y.
                        Handlers[handler] = Handlers[handler] | eventMask;
                    }
                    else
                    {
                        Handlers.Add(handler, eventMask);
                    }
                }
                // Subscription only grows here. It goes back down only when UnsubscribeFromEvents
                // rebuilds it.
                Subscription = Subscription | eventMask;
                return Subscription != EWorkstationGroupsEvents.None;
            }
        }

        /// <summary>
        /// Removes the handler with all of its masks, then rebuilds Subscription from the handlers
        /// that remain. For example, if A holds X and B holds Y, removing A leaves Subscription
        /// equal to Y. Returns false once nothing is subscribed.
        /// </summary>
        public bool UnsubscribeFromEvents(H handler)
        {
            lock (HandlerLock)
            {
                Handlers.Remove(handler);
                Subscription = EWorkstationGroupsEvents.None;
                foreach (EWorkstationGroupsEvents notifyMask in Handlers.Values)
                {
                    Subscription = Subscription | notifyMask;
                }
                
                if (Subscription == EWorkstationGroupsEvents.None)
                {
                    Handlers.Clear();
                    return false;
                }
                return true;
            }
        }
    }
}
