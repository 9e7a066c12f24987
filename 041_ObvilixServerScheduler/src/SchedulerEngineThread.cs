#region Reference

using System;
using System.Collections;
using System.Collections.Generic;
using Obvilix.Console.Common;
using System.Threading;

#endregion

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Scheduler's main work thread. Handles events triggering and action firing
    /// The actual logic that falls on the separate thread 
    /// </summary>
    internal class SchedulerEngineThread : SchedulerThread
    {
        #region enum_consts

        /// <summary>
        /// The default idle wait time of the engine loop
        /// </summary>
        static readonly TimeSpan DefaultIdleWaitTime = TimeSpan.FromSeconds(30);
        
        #endregion

        #region members

        /// <summary>
        /// Wake-up condition
        /// </summary>
        private readonly Object signalLock = new Object();
        /// <summary>
        /// Raised when the engine state is toggled; the worker waits on it before it starts processing
        /// </summary>
        private AutoResetEvent m_signalSuccess = new AutoResetEvent(false);
        /// <summary>
        /// Random generator used to vary the idle wait time
        /// </summary>
        private readonly Random random = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// The idle wait time of the engine loop
        /// </summary>
        private TimeSpan idleWaitTime = DefaultIdleWaitTime;

        /// <summary>
        /// Upper bound (in milliseconds) of the random value added to the idle wait time
        /// </summary>
        private int idleWaitVariablness = 7000;

        /// <summary>
        /// Tracer used for logging
        /// </summary>
        private Obvilix.Console.Common.Tracing m_Tracer;

        /// <summary>
        /// The owning scheduler
        /// </summary>
        private Scheduler m_Scheduler;
        
        /// <summary>
        /// This member holds all of the scheduled actions list (unprocessed, ordered by expected fire time) 
        /// </summary>
        private TreeSet ActionInstances = new TreeSet(new ActionInstanceComparator());
        /// <summary>
        /// Flag to indicate if the scheduler is running or not (scheduling moratorium) or in shutdown mode 
        /// </summary>
        private bool ShuttingDown { get; set; }

        /// <summary>
        /// Flag to indicate if the shceduler should be waken up immediately
        /// </summary>
        private bool Signaled { get; set; }

        /// <summary>
        /// This member holds the information about an action that will handled the soonest
        /// </summary>
        private DateTime? SignaledNextFireTime { get; set; }

        /// <summary>
        /// Returns delegate OnFireEvent to subscribe to
        /// </summary>
        public event DelegateFireEvent OnFireEvent;

        /// <summary>
        /// This member holds the action instance currently being waited on or fired
        /// </summary>
        private ActionInstance m_CurrentActionInstance { get; set; }

        /// <summary>
        /// This member specifies thec current state (running or stopped)
        /// </summary>
        private bool Paused { get; set; }
        private object m_SyncObject = new object();

        /// <summary>
        /// This member holds the "grace" time to give misfired events a chance run before
        /// they are considered misfired.
        /// </summary>
        TimeSpan MisfireThreshold = new TimeSpan(0,0,0,0,500);
        
        #endregion

        #region public_methods

        /// <summary>
        /// Set the idle wait time; the random variation is set to 20% of it
        /// </summary>
        internal virtual TimeSpan IdleWaitTime
        {
            set
            {
                idleWaitTime = value;
                // Setting the wait also resets its spread to 20%. For example, 30 s gives a spread
                // of 6000 ms, so each idle wait falls between 30.000 and 35.999 s.
                idleWaitVariablness = (int)(value.TotalMilliseconds * .2);
            }
        }

        /// <summary>
        /// Return all of the misfired actions 
        /// </summary>
        public TreeSet MisfiredActions { get; private set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="scheduler"></param>
        /// <param name="persistentSchedulerInfo"></param>
        /// <param name="tracer"></param>
        internal SchedulerEngineThread(Scheduler scheduler, PersistentSchedulerInfo persistentSchedulerInfo, 
            Obvilix.Console.Common.Tracing tracer )
        {

            // The constructor starts the worker at once, but Run blocks on m_signalSuccess, so
            // nothing fires until ToggleScheduleEngineState is first called.
            ShuttingDown = false;
            Signaled = false;
            SignaledNextFireTime = null;
            m_Scheduler = scheduler;
            m_Tracer = tracer;
            if (persistentSchedulerInfo != null)
            {
                // Misfires recorded before the last shutdown are carried over, so they are retried
                // on startup.
                MisfiredActions = persistentSchedulerInfo.MisfiredActions;
            }

            // This covers both a missing persisted state and a persisted state with no misfire
            // set, so MisfiredActions is never null afterwards.
            if (MisfiredActions == null)
            {
                MisfiredActions = new TreeSet( new ActionInstanceComparator());
            }

            Start();
        }
        #endregion

        #region private_protected_methods

        /// <summary>
        /// Marks the action instance as misfired and adds it to the misfired actions list
        /// </summary>
        private void OnFireEventFailure(ActionInstance actionInstance)
        {
            m_Tracer.Trace("OnFireEventFailre: " + actionInstance.ActionDefinition.TaskId);

            lock (MisfiredActions)
            {
                // An instance that is already recorded is not added again, so repeated failures of
                // the same action leave a single entry.
                if (!MisfiredActions.Contains(actionInstance))
                {
                    // The instance is flagged before it is stored, so a later retry fires it as a
                    // misfire.
                    actionInstance.IsMisfiredEvent = true;
                    MisfiredActions.Add(actionInstance);
                }
            }
             
        }

        /// <summary>
        /// This function reloads the ActionInstances list based on the current information
        /// </summary>
        private void ReloadActionInstanceList()
        {
            m_Tracer.Trace("ReloadActionInstanceList");
            List<EventInstance> eventInstances;
            List<ActionInstance> actionInstances;
            lock (ActionInstances.SyncRoot)
            {
                // The list is rebuilt from scratch on every reload. Any action that was only in
                // the old list, and not produced again by its event, is dropped.
                ActionInstances.Clear();

                lock (((ICollection)m_Scheduler.Calendars).SyncRoot)
                {
                    foreach (Calendar cal in m_Scheduler.Calendars)
                    {
                        lock (((ICollection)cal.Events).SyncRoot)
                        {

                            foreach (EventDefinition eventDefinition in cal.Events)
                            {
                                // Only a default count of upcoming instances per event is built.
                                // Further instances come from later reloads.
                                eventInstances = eventDefinition.CreateDeafultNumberOfInstances();
                                if (eventInstances != null && eventInstances.Count > 0)
                                {
                                    foreach (EventInstance eventInstance in eventInstances)
                                    {
                                        actionInstances = eventInstance.ActionInstances;
                                        m_Tracer.Trace("ReloadActionInstanceList: adding action instances " + actionInstances.Count + " for event " + eventDefinition.TaskId);
                                        ActionInstances.AddAll(actionInstances);
                                    }
                                }
                            }
                        }
                    }
                }

                // The head instance may be the one the worker is already waiting on or firing. It
                // is removed here so the same action is not acquired a second time.
                if (ActionInstances.Count > 0)
                {
                    lock (ActionInstances.SyncRoot)
                    {
                        ActionInstance actionInstance = (ActionInstance)ActionInstances.First();
                        if (m_CurrentActionInstance != null && actionInstance != null &&
                            m_CurrentActionInstance.Equals(actionInstance))
                        {
                            m_Tracer.Trace("ReloadActionInstanceList: removing action instance " + actionInstance.ActionDefinition.TaskId + " because it is the same as current");
                            ActionInstances.Remove(actionInstance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On startup, get all of the misfired actions and notify of a misfire event.
        /// </summary>
        private void NotifyMisfiredEvents()
        {
            m_Tracer.Trace("NotifyMisfiredEvents");
            TreeSet missedEvents = new TreeSet( new ActionInstanceComparator());

            List<EventInstance> eventInstances;
            List<ActionInstance> actionInstances;

            lock (((ICollection)m_Scheduler.Calendars).SyncRoot)
            {
                foreach (Calendar cal in m_Scheduler.Calendars)
                {
                    lock (((ICollection)cal.Events).SyncRoot)
                    {
                        foreach (EventDefinition eventDefinition in cal.Events)
                        {
                            // These are the instances that fell between the last shutdown and now,
                            // which means they were missed while the scheduler was down.
                            eventInstances = eventDefinition.CreateInstances(m_Scheduler.SchedulerShutdownTime, DateTime.Now);
                            // A null result marks an invalid event. It is skipped rather than
                            // treated as having no missed instances.
                            if (eventInstances == null)
                            {
                                m_Tracer.Trace("NotifyMisfiredEvents: event not valid, should be removed");
                                continue;
                            }
                            if (eventInstances.Count > 0)
                            {
                                foreach (EventInstance eventInstance in eventInstances)
                                {
                                    actionInstances = eventInstance.ActionInstances;
                                    m_Tracer.Trace("NotifyMisfiredEvents: found " + actionInstances.Count + " missed actions");
                                    missedEvents.AddAll(actionInstances);
                                }
                            }

                        }
                    }
                }
            }
            // Misfires from earlier failures are merged in, so downtime misses and old failures
            // are retried in one ordered pass.
            missedEvents.AddAll( MisfiredActions );
            foreach (ActionInstance actionInstance in missedEvents)
            {
                actionInstance.IsMisfiredEvent = true;

                // A failed fire is recorded in MisfiredActions, so HandleMisfiredEvents can retry
                // it straight after this.
                if (!FireTrigger(actionInstance))
                {
                    m_Tracer.Trace("NotifyMisfiredEvents: firing missed action " + actionInstance.ActionDefinition.ActionName + ": " + actionInstance.ActionDefinition.TaskId);
                    OnFireEventFailure(actionInstance);
                }
                else
                {
                    lock (MisfiredActions.SyncRoot)
                    {
                        MisfiredActions.Remove(actionInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Generate random value from "wait time" + 20% (idleWaitVariablness) 
        /// </summary>
        /// <returns>TimeSpan with value: (wait time + random value) in milliseconds since it's very fast</returns>
        private TimeSpan GetRandomizedIdleWaitTime()
        {
            // Random.Next(n) returns a value from 0 to n-1. If the spread is 0, nothing is added.
            var result = idleWaitTime.Add( TimeSpan.FromMilliseconds(random.Next(idleWaitVariablness) ));
            m_Tracer.Trace("GetRandomizedIdleWaitTime: result " + result);
            return result;
        }

        /// <summary>
        /// Returns whether the signaled flag is set or not
        /// </summary>
        /// <returns>true if yes, false if not</returns>
        private bool IsScheduleChanged()
        {
            bool result;

            lock (signalLock)
            {
                m_Tracer.Trace("IsScheduleChanged: " + Signaled);
                result = Signaled;
            }

            return result;
        }

        /// <summary>
        /// Gets the next fire time 
        /// </summary>
        /// <returns>Nullable datetime</returns>
        private DateTime? GetSignaledNextFireTime()
        {
            DateTime? result;
            lock (signalLock)
            {
                result = SignaledNextFireTime;
            }
            return result;
        }

        /// <summary>
        /// Go over all of the ActionInstances in the scheduler, find one that is closest to current time,
        /// and acquire it 
        /// </summary>
        /// <returns>ActionInstance object that was acquired, or null if none found</returns>
        private ActionInstance AcquireNextActionToFire()
        {
            m_Tracer.Trace("AcquireNextActionToFire");

            // we should maintain the Action instances list in  chronological way 
            ActionInstance result = null;

            // The whole acquire runs under the list lock, so removing the head and checking it
            // form one step.
            lock (ActionInstances.SyncRoot)
            {
                while (result == null) // if not, we are in loop to try to get the next one that will be fired 
                {
                    if (ActionInstances.Count > 0)
                    {
                        result = ActionInstances.First() as ActionInstance;
                    }

                    if (result == null)
                    {
                        m_Tracer.Trace("AcquireNextActionToFire: action instance is null");
                        return null;
                    }

                    // If the head is the current action, it is discarded and the next one is
                    // looked at.
                    if (m_CurrentActionInstance != null && m_CurrentActionInstance.Equals(result))
                    {
                        m_Tracer.Trace("AcquireNextActionToFire: currnt action instace is this");

                        ActionInstances.Remove(result);
                        result = null;
                        continue;
                    }

                    // The head is removed before the misfire check. A late action is then used up
                    // by firing it as a misfire, instead of being returned again on the next pass.
                    ActionInstances.Remove(result);
                    if (CheckAndNotifyMisfireIfRequired(result))
                    {
                        m_Tracer.Trace("AcquireNextActionToFire: CheckAndNotifyMisfireIfRequired is false");
                        result = null;
                        continue;
                    }
                    else
                    {
                        // The acquired action becomes current. Reloads and wait computations skip
                        // it while the worker waits for its time.
                        result.CurrentState = InternalTriggerState.Acquired;
                        m_CurrentActionInstance = result;
                        m_Tracer.Trace("AcquireNextActionToFire: found action instance: " + result.ExpectedFireTime);
                        
                        return result;
                    }
                }
            }
  
            m_Tracer.Trace("AcquireNextActionToFire: should not get here eh?");
            return null;
        }

        /// <summary>
        /// Determine if an action is misfired.
        /// </summary>
        /// <remarks>
        /// Assumes Now is greater or equal than the expected fire time:
        /// i.e it has a non-negative combined wait time
        /// </remarks>
        /// <param name="actionInstance"></param>
        /// <returns>true if the ActionInstance is misfired by the MisfireTreshold</returns>
        private bool IsMisfiredAction(ActionInstance actionInstance)
        {
            // With the 500 ms threshold, an action due at 12:00:00.000 counts as misfired only
            // once the clock reaches 12:00:00.500. Before that it is still fired normally.
            DateTime now = DateTime.Now;
            // Give it a grace factor by _subtracting_ the MisfireThreshold from the Now.
            if (MisfireThreshold > TimeSpan.Zero)
                now = now.AddMilliseconds(-1 * MisfireThreshold.TotalMilliseconds);

            // An action due exactly at the shifted time counts as misfired.
            if (actionInstance.ExpectedFireTime > now)
            {
                m_Tracer.Trace("IsMisfiredAction( " + actionInstance.ActionDefinition.TaskId + " ) is false");
                return false;
            }

            m_Tracer.Trace("IsMisfiredAction( " + actionInstance.ActionDefinition.TaskId + " ) is true");
            return true;
        }

        /// <summary>
        /// Check if misfired and notify instance of it if such is the case.
        /// </summary>
        /// <param name="actionInstance"></param>
        /// <returns>true if the action was misfired</returns>
        private bool CheckAndNotifyMisfireIfRequired(ActionInstance actionInstance)
        {
            // A late action is fired here with the misfire flag set. It is reported as handled
            // whether or not the fire succeeded, because a failure is queued for retry.
            if (!IsMisfiredAction(actionInstance))
                return false;
            
            // notify scheduler
            actionInstance.IsMisfiredEvent = true;
            if (!FireTrigger(actionInstance))
            {
                OnFireEventFailure(actionInstance);
                
            }
            return true;
        }

        /// <summary>
        /// Get the time until the next scheduled event 
        /// </summary>
        /// <returns>TimeSpan object</returns>
        /// <remarks>
        /// Calculate as "closest action's fire time", minus "now". If it's more than wait time, return wait time 
        /// Also removing from the list the top action instance, since it's the current one that we're waiting on (if it is)
        /// </remarks>
        private TimeSpan GetTimeUntilToContinue()
        {
            m_Tracer.Trace("GetTimeUntilToContinue");

            // The randomized idle deadline sets an upper limit on how long the worker sleeps when
            // nothing is due sooner.
            DateTime waitTime = DateTime.Now.Add( GetRandomizedIdleWaitTime() );
            ActionInstance actionInstance = null;
            lock (ActionInstances.SyncRoot)
            {
                // Entries equal to the current action are removed from the head, so the wait is
                // based on the next different action.
                while (ActionInstances.Count > 0)
                {
                    actionInstance = ActionInstances.First() as ActionInstance;
                    if (!actionInstance.Equals(m_CurrentActionInstance))
                    {
                        break;
                    }
                    ActionInstances.Remove(actionInstance);
                }
            }

            TimeSpan result = new TimeSpan(0,0,0);
            if (actionInstance != null)
            {
                // Adding and then subtracting now leaves the action's ActualFireTime. The result
                // is the time until the earlier of that and the idle deadline, and it can be
                // negative. The caller waits only when it is at least 1 ms.
                var actionFireTime = DateTime.Now.Add(actionInstance.ActualFireTime - DateTime.Now);
                result = waitTime > actionFireTime ? actionFireTime - DateTime.Now : waitTime - DateTime.Now;
            }
            else
            {
                result = waitTime - DateTime.Now;
            }
            m_Tracer.Trace("GetTimeUntilToContinue: " + result);
            return result;
        }

        /// <summary>
        /// Function to actually fire the trigger
        /// </summary>
        /// <param name="actionInstance">ActionInstance object to get fired</param>
        /// <returns>true if succeeded, false if not</returns>
        private bool FireTrigger(ActionInstance actionInstance)
        {
            m_Tracer.Trace("FireTrigger( " + actionInstance.ActionDefinition.TaskId +  " )");

            SchedulerEventArgs schedulerEventArgs;
            bool result;
            // Firing is serialized, so the main loop and the misfire retries never run the
            // callback at the same time.
            lock (m_SyncObject)
            {
                if (OnFireEvent != null)
                {
                    // The actual fire time is stamped first. The misfire check below still
                    // compares against ExpectedFireTime.
                    actionInstance.ActualFireTime = DateTime.Now;
                    if (!actionInstance.IsMisfiredEvent)
                    {
                        actionInstance.IsMisfiredEvent = IsMisfiredAction(actionInstance);
                    }
                    schedulerEventArgs = new SchedulerEventArgs(actionInstance.ActionDefinition, 
                        actionInstance );
                    
                    // The event's next run time is advanced before the callback runs, so
                    // IsActionInstanceAlreadyFired sees the updated value.
                    SetNextFireTime(actionInstance.ActionDefinition.OwnerEvent);

                    result = OnFireEvent(actionInstance.ActionDefinition.ProductId, schedulerEventArgs);
                    
                    return result;
                }
            }
            // With no subscriber the fire counts as failed, and callers record the action as
            // misfired.
            return false;
        }

        /// <summary>
        /// Check the event definition that spawned the action: if its next run time is already set to a point
        /// in the future, the action is considered already fired.
        /// </summary>
        /// <param name="actionInstance"></param>
        /// <returns></returns>
        private bool IsActionInstanceAlreadyFired(ActionInstance actionInstance)
        {
            m_Tracer.Trace( "IsActionInstanceAlreadyFired: " + actionInstance.ActionDefinition.TaskId );
            EventDefinition eventDefinition = m_Scheduler.GetEventDefinition(actionInstance.ActionDefinition.OwnerEvent);

            bool alreadyFired = false;

            if (eventDefinition != null && eventDefinition.TriggerInfo != null)
            {
                // MinValue means no next run is known. Only a next run set in the future marks the
                // action as already fired.
                if ((eventDefinition.TriggerInfo.NextRunTime != DateTime.MinValue) &&
                   (eventDefinition.TriggerInfo.NextRunTime > DateTime.Now))
                    alreadyFired = true;
            }

            if (alreadyFired)
            {
                string strMessage = string.Format("(IsActionInstanceAlreadyFired == True):: EventName: {0}, ActionName: {1}, IsMisfiredEvent: {2}, ActualFireTime: {3}, ExpectedFireTime: {4}",
                    eventDefinition.EventName, actionInstance.ActionDefinition.ActionName, actionInstance.IsMisfiredEvent, actionInstance.ActualFireTime, actionInstance.ExpectedFireTime);

                m_Tracer.Trace(strMessage);
            }

            return alreadyFired;
        }

        /// <summary>
        /// Get the next action that has the closest expected fire time starting from now
        /// </summary>
        /// <param name="eventId">EventID object to locate</param>
        private void SetNextFireTime(EventID eventId)
        {
            m_Tracer.Trace("SetNextFireTime: " + eventId );
            ActionInstance result = null;
            lock (ActionInstances.SyncRoot)
            {
                foreach (ActionInstance action in ActionInstances)
                {
                    // This takes the first pending instance of the same event, in fire-time order,
                    // that is not the current action. Nothing matches while no action is current.
                    if (action.ActionDefinition.OwnerEvent.Equals(eventId) &&
                        m_CurrentActionInstance != null &&
                        !m_CurrentActionInstance.Equals(action))
                    {
                        result = action;
                        break;
                    }
                }
            }
            {
                EventDefinition eventDef = m_Scheduler.GetEventDefinition(eventId);
  
                if (eventDef != null)
                {
                    m_Tracer.Trace("SetNextFireTime: got event def: " + eventDef.TaskId);
                    if (result == null)
                    {
                        // If no pending instance is found, the event definition supplies its first
                        // action to execute.
                        result = eventDef.GetFirstActionToExecute();
                    }
                    // If the event has no further action, NextRunTime is reset to MinValue, which
                    // IsActionInstanceAlreadyFired treats as never fired.
                    eventDef.TriggerInfo.NextRunTime = result != null ? result.ExpectedFireTime : DateTime.MinValue;
                    m_Tracer.Trace("SetNextFireTime: next fire time is: " + eventDef.TriggerInfo.NextRunTime);
                    
                }
            }
        }

        /// <summary>
        /// Check whether the signaled new fire time is earlier than the given time, and clear the signal
        /// </summary>
        /// <param name="oldTime">DateTime object to evaluate if a new time is earlier then this</param>
        /// <returns>true if earlier or unknown, false otherwise</returns>
        private bool IsCandidateNewTimeEarlierWithinReason(DateTime oldTime)
        {
            // We must go the trouble of seeing if the next trigger that we are waitting for is early 
            // than oldTime (i.e. choose the lesser of since, otherwise, we won't see the new schedule change
            // and never get a chance to look for the soonet next trigger again). 

            m_Tracer.Trace("IsCandidateNewTimeEarlierWithinReason( " + oldTime + " ) and " +  GetSignaledNextFireTime());
      
            // Monitor locks are re-entrant, so the nested calls that take signalLock again do not
            // block here.
            lock (signalLock)
            {

                bool result = false;
                DateTime? candidateNewTime = GetSignaledNextFireTime();
                // When no candidate time is given, the change is treated as earlier, so the worker
                // always reloads.
                if (candidateNewTime == null)
                {
                    //we did our best and try to prevent it
                    result = true;
                }
                else
                {
                    if (GetSignaledNextFireTime().Value < oldTime)
                    {
                        result = true;
                    }
                }

                // The signal is cleared whether or not the new time is earlier, so the same signal
                // never triggers a second reload.
                ClearSignaledSchedulingChange();

                m_Tracer.Trace("IsCandidateNewTimeEarlierWithinReason is " + result);

                return result;
            }
        }
        #endregion

        #region public_virtual_methods
        /// <summary>
        /// This reports whether the list still holds another pending instance of the event, apart
        /// from the given one.
        /// </summary>
        internal bool HasActionInstancesToFire(EventID eventId, ActionInstance actionInstance)
        {
            bool result = false;
            lock (ActionInstances.SyncRoot)
            {
                foreach (ActionInstance action in ActionInstances)
                {
                    if (action.ActionDefinition.OwnerEvent.Equals(eventId) && 
                            !action.Equals(actionInstance))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Toggle the execution state of the scheduler (start/stop built-in thread) 
        /// </summary>
        /// <param name="pause">true to pause the engine, false to resume it</param>
        internal virtual void ToggleScheduleEngineState(bool pause)
        {
            lock (signalLock)
            {
                Paused = pause;
                if (!ShuttingDown)
                {
                    // The list is not rebuilt during shutdown. The worker is still woken below.
                    ReloadActionInstanceList();
                }
                // Notify there's been a change our list of enabled events for the background 
                // thread to reload the timer engine with the latest.
                m_signalSuccess.Set();

                if (!Paused)
                {
                    // Pulsing wakes a worker that is waiting for a fire time or idling. While
                    // paused, the worker keeps polling every second.
                    Monitor.PulseAll(signalLock);
                }
            }
        }

        /// <summary>
        /// Shut scheduler engine down and cleanup
        /// </summary>
        internal virtual void Shutdown()
        {
            lock (signalLock)
            {
                ShuttingDown = true;
                // A paused worker only needs a pulse to leave its pause loop. Otherwise the
                // schedule-change signal wakes it, and because that also unpauses the engine, the
                // loop can then see ShuttingDown.
                if (Paused)
                {
                    // IF there are waittications for the next fire time to come, quit them
                    Monitor.PulseAll(signalLock);
                } else
                {
                    SignalSchedulingChange(null);
                }
            }
        }

        /// <summary>
        /// Remove all of the actions that have the same OwnerEvent as specified in the param
        /// </summary>
        /// <param name="removedEvent"></param>
        /// <returns>SchedulerErrorCodes.Succeeded</returns>
        internal SchedulerErrorCodes RemoveActionInstances(EventDefinition removedEvent)
        {
            SchedulerErrorCodes result = SchedulerErrorCodes.Succeeded;

            if (removedEvent != null)
            {
                lock (ActionInstances.SyncRoot)
                {
                    for (int i = 0; i < ActionInstances.Count; i++)
                    {
                        ActionInstance actionInstance = ActionInstances[i] as ActionInstance;
                        if (actionInstance.ActionDefinition.OwnerEvent.Equals(removedEvent.EventId))
                        {
                            // Stepping i back makes up for the shift left after RemoveAt, so the
                            // element that moves into slot i is still checked.
                            ActionInstances.RemoveAt(i--);

                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// When a change to scheduling is made, call this to register it that the
        /// signaled change flag is set (SchedulerEngineThread.Signaled)
        /// </summary>
        /// <param name="candidateNewNextFireTime">Used to determine the lower value</param>
        internal void SignalSchedulingChange(DateTime? candidateNewNextFireTime = null)
        {
            m_Tracer.Trace("SignalSchedulingChange( " + candidateNewNextFireTime + " )");
            lock (signalLock)
            {
                Signaled = true;
                // A later signal overwrites any earlier candidate time that has not yet been
                // consumed.
                SignaledNextFireTime = candidateNewNextFireTime;
                // Toggling to the running state also rebuilds the list and wakes the worker.
                ToggleScheduleEngineState(false);
            }
        }

        /// <summary>
        /// This sets the SinalChange to false in a thread safe way 
        /// </summary>
        internal void ClearSignaledSchedulingChange()
        {
            m_Tracer.Trace("ClearSignaledSchedulingChange");
            lock (signalLock)
            {
                Signaled = false;
                SignaledNextFireTime = null;
            }
        }

        /// <summary>
        /// Process all misfired actions by notify scheduler of their misfiring 
        /// </summary>
        internal bool HandleMisfiredEvents()
        {
            m_Tracer.Trace("HandleMisfiredEvents");
            ArrayList misfiredActions = null;
            lock (MisfiredActions.SyncRoot)
            {
                // Firing works on a snapshot taken under the lock, so the callback runs without
                // holding the set, and successful entries can be removed as it goes.
                misfiredActions = MisfiredActions.Clone() as ArrayList;
            }
            if (misfiredActions == null || misfiredActions.Count == 0)
            {
                m_Tracer.Trace("HandleMisfiredEvents: misfiredActions is 0 or null");
                return true;
            }

            foreach (ActionInstance misfiredAction in misfiredActions)
            {
                // Only successful fires are removed. Failed ones stay for the next retry.
                if (FireTrigger(misfiredAction))
                {
                    lock (MisfiredActions.SyncRoot)
                    {
                        m_Tracer.Trace("HandleMisfiredEvents: removing misfired action: " + misfiredAction.ActionDefinition.TaskId);
                        MisfiredActions.Remove(misfiredAction);
                    }
                }
            }

            // The return value is true only when every recorded misfire has been fired.
            return MisfiredActions.Count == 0;

        }

        #endregion

        #region realized_functions
        /// <summary>
        /// The main thread loop
        /// </summary>
        public override void Run()
        {
            m_Tracer.Trace( "Main thread");

            // Idle till scheduler wakes up. This is neccessry to prevent the new schedule engine to run perfectly at the scheduled time at boot time 
            // before the rest of the components come online (e.g. server comes online too late, thus misfires mose likely)
            m_signalSuccess.WaitOne();
            
            // Startup order: the missed instances are collected and fired first, then any failures
            // are retried, and only then is the state saved. This keeps retried misfires from
            // being persisted again.
            NotifyMisfiredEvents();
            HandleMisfiredEvents();
            m_Scheduler.SaveSchdulerInfoInPersistentStore();

            bool errorMessageLogged = false;
            while (!ShuttingDown)
            {
                try
                {
                    m_Tracer.Trace("Loop 1");
                    lock (signalLock)
                    {
                        // Idle till scheduler wakes up (until paused or shut down)                    
                        while (Paused && !ShuttingDown)
                        {
                            try
                            {
                                Monitor.Wait(signalLock, 1000);
                            }
                            catch (ThreadInterruptedException exc)
                            {
                                // most likely that the scheduler notified us of a change in scheduling
                                m_Tracer.Error("In SchedulerEngineThread.cs ",exc);
                            }
                        }

                        if (ShuttingDown)
                        { 
                            break;
                        }
                    }



                    m_Tracer.Trace("Loop 2");

                    // Initial check to see if there are notifications of scheduling changes that could have happened in the past (i.e. due to possible race condition).
                    ActionInstance actionInstance = null;
                    DateTime now = DateTime.Now;
                    // A signal raised before this point is discarded, because the acquire below
                    // already reads the current list.
                    ClearSignaledSchedulingChange();


                    try
                    {
                        // find first action instance due to fire time 
                        actionInstance = AcquireNextActionToFire();
                        // After a success the flag is reset, so the next failure is logged once
                        // more. Repeated failures are logged only once.
                        errorMessageLogged = false;
                    }
                    catch (Exception exception)
                    {
                        // Possbiel assertion happened to be noted earlier
                        if (!errorMessageLogged)
                        {
                            m_Tracer.Error("In SchedulerEngineThread.cs ",exception);
                        }
                        errorMessageLogged = true;
                    }

                    m_Tracer.Trace("Loop 3");

                    // Wait (if necessary, which is assumed that it is [possibly then get interrupt by other threads to quit or raise race  condition flag))
                    bool signaled = false;
                    if (actionInstance != null)
                    {
                        m_Tracer.Trace("Got ActionInstance: " + actionInstance.ActionDefinition.TaskId + " expected to be fired at " + actionInstance.ExpectedFireTime);

                        now = DateTime.Now;
                        DateTime fireTime = actionInstance.ExpectedFireTime;
                        TimeSpan timeToFire = fireTime - now;
                        // The worker sleeps in pieces until the fire time, waking early on a pulse
                        // to check for schedule changes.
                        while (timeToFire > TimeSpan.Zero)
                        {
                            m_Tracer.Trace("loop 3.a");

                            lock (signalLock)
                            {
                                try
                                {

                                    now = DateTime.Now;
                                    timeToFire = fireTime - now;

                                    if (timeToFire.TotalMilliseconds >= 1)
                                    {               
                                        // The wait is capped at int.MaxValue ms (about 24.8 days)
                                        // because Monitor.Wait takes an int timeout. Longer waits
                                        // loop again.
                                        var ti = timeToFire.TotalMilliseconds > int.MaxValue ? int.MaxValue : (int)timeToFire.TotalMilliseconds;
                                        Monitor.Wait(signalLock, ti);
                                    }
                                }
                                catch (ThreadInterruptedException exc)
                                {
                                    // most likely that the scheduler notified us of a change in scheduling
                                    m_Tracer.Error("In SchedulerEngineThread.cs ",exc);
                                }
                            }

                            m_Tracer.Trace("loop 3.b");
                            signaled = IsScheduleChanged();
                            // Check to see if scheduler notified that there has been a change "and" if the change is "earlier" than we think
                            // (or recompute the time we slept).

                            // Tests showed that it was possible to get changes notification (e.g. when scheduler started), 
                            // so we must test whether the scheduled change is for an earlier firing time than what we are waiting for 
                            if (signaled && IsCandidateNewTimeEarlierWithinReason(fireTime))
                            {
                                try
                                {
                                    // The current action is cleared before the reload, so the
                                    // reload keeps the abandoned action in the list to be acquired
                                    // again.
                                    m_CurrentActionInstance = null;
                                    ReloadActionInstanceList();
                                }
                                catch (Exception exception)
                                {
                                    m_Tracer.Error("In SchedulerEngineThread.cs ",exception);
                                }
                                actionInstance = null;
                                break; // leave this loop "wait till fire time comes" and let it re-examine

                            }
                            now = DateTime.Now;
                            timeToFire = fireTime - now;
                        }

                        if (actionInstance == null)
                        {
                            m_Tracer.Trace("after loop 3, actionInstace is null?");
                            continue;
                        }

                        bool stillRunning = true; 
                        bool triggerDone = false;
                        // A shutdown that arrives while waiting stops the fire, even after the
                        // fire time has been reached.
                        lock (signalLock)
                        {
                            stillRunning = !ShuttingDown;
                        }
                        if (stillRunning)
                        {
                            try
                            {
                                // An action whose event already has a future next run time is
                                // skipped, so it is not fired twice.
                                bool alreadyFired = IsActionInstanceAlreadyFired(actionInstance);
                                if (alreadyFired == false)
                                {
                                    m_Tracer.Trace("after loop 3, action is not already fired, we should fire it");
                                    triggerDone = FireTrigger(actionInstance);
                                    if (!triggerDone)
                                    {
                                        OnFireEventFailure(actionInstance);
                                    }

                                    // State is saved after every fire attempt, so recorded
                                    // misfires survive a restart.
                                    m_Scheduler.SaveSchdulerInfoInPersistentStore();
                                }

                            }
                            catch (Exception exception)
                            {
                                m_Tracer.Error("In SchedulerEngineThread.cs ",exception);
                            }

                        }
                        // When nothing was fired, the idle wait is skipped and the loop acquires
                        // again at once.
                        if (!triggerDone)
                        {
                            continue;
                        }
                    }           

                    m_Tracer.Trace("Loop 3");

                    if (signaled)
                    {
                        // A pending signal rebuilds the list before the next wait is computed.
                        ReloadActionInstanceList();
                    }


                    var TimeUntilToContinue = GetTimeUntilToContinue();
                    lock (signalLock)
                    {
                        try
                        {
                            if( TimeUntilToContinue.TotalMilliseconds >= 1 )
                            {
                                // The wait ends at the next action's time or at the randomized
                                // idle deadline, or earlier on a pulse.
                                Monitor.Wait(signalLock, TimeUntilToContinue);
                            }
                        }
                        catch (ThreadInterruptedException exc)
                        {
                            // Most likely that the scheduler notified us of a change in scheduling
                            m_Tracer.Error("In SchedulerEngineThread.cs ",exc);
                        }
                    }
                    m_Tracer.Trace("Loop 4");

                }
                catch( Exception ex )
                {
                    m_Tracer.Error("In SchedulerEngineThread.cs ",ex);
                }
            }
        }
        #endregion
    }
}
