/*
 * Runs a once-a-day check of a set of alert models at a configured time of day. The constructor
 * stores the model dictionary and the check time, then starts a separate thread that runs a
 * Windows Forms message loop around a hidden form bound to this manager. SubscribeForAlerts
 * creates a fresh event and background worker. The worker arms a one-shot timer for the next
 * occurrence of the check time, waits for the event, calls CheckAndAddAlertIfRequired on each
 * enabled model, then re-arms the timer for 24 hours later. UnsubscribeToAlerts clears the
 * continue flag, signals the event and disposes the timer so the worker leaves its loop, and
 * ResubscribeToAlerts runs the two in that order.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using System.Windows.Forms;
using System.Threading;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class AlertModelManager
    {      
        #region private member
        private Tracing                        _Tracer = new Tracing("AntiExecutable Loadin", "AlertModelManager");
        /// <summary>
        /// Acts as a generation token: a worker stops as soon as its own thread no longer equals
        /// this field, so a worker left over from an earlier subscribe exits instead of running a
        /// second schedule.
        /// </summary>
        private System.Threading.Thread        _AlertModelDetectionThread;
        /// <summary>
        /// Set both by the timer callback at check time and by UnsubscribeToAlerts to wake the
        /// worker; a new instance is created on every subscribe.
        /// </summary>
        private AutoResetEvent                 _AlertModelAutoResetEvent = null;
        /// <summary>
        /// Held only so UnsubscribeToAlerts can dispose the worker's timer; the worker publishes it
        /// here under the lock once it knows it is still current.
        /// </summary>
        private System.Threading.Timer         _AlertModelTimer = null;
        private bool                           _ContinueAlertModelDetectionThread;
        /// <summary>
        /// Only the Hours and Minutes parts are used; seconds and any day component are ignored
        /// when the target time is built.
        /// </summary>
        private TimeSpan                       _AlertModelCheckTime;
        private Dictionary<AlertModelId, AlertModelBase> _DeepFreezeAlertModels;
        #endregion
        #region constructor
        public AlertModelManager(Dictionary<AlertModelId, AlertModelBase> deepFreezeAlertModels, TimeSpan checkTime)
        {
            this._DeepFreezeAlertModels = deepFreezeAlertModels;
            this._AlertModelCheckTime = checkTime;

            // The message loop needs a thread of its own because Application.Run blocks until the
            // form's loop ends.
            Thread thread = new Thread(RunMessagePump);;
            thread.Start();
        }
        #endregion

        #region SubscribeForAlerts

        /// <summary>
        /// Run the Message pump to get the ActivityAlert notification.. 
        /// </summary>
        private void RunMessagePump()
        {
            Application.Run(new HiddenForm(this));
        }

        /// <summary>
        /// Start the alert detection thread.
        /// </summary>
        public void SubscribeForAlerts()
        {
            try
            {
                // The event, flag and thread field are replaced together under the same lock the
                // worker takes, so a starting worker never sees a mix of old and new values.
                lock (this)
                {
                    _AlertModelAutoResetEvent = new AutoResetEvent(false);
                    _ContinueAlertModelDetectionThread = true;
                    _AlertModelDetectionThread = new Thread(new ThreadStart(CheckIfAlertNeedsToBeAddedThread));
                }
                // A background thread does not keep the process running once all foreground
                // threads have ended.
                _AlertModelDetectionThread.IsBackground = true;
                _AlertModelDetectionThread.Start();
            }
            catch (Exception ex)
            {
                _Tracer.Error("Got exception in SubscribeForAlert()", ex);
            }
        }

        /// <summary>
        /// At the configured time each day, check the enabled alert models and add alerts if required.
        /// </summary>
        private void CheckIfAlertNeedsToBeAddedThread()
        {
            Thread ownThread = Thread.CurrentThread;
            AutoResetEvent alertEvent;
            lock (this)
            {
                // A worker that was superseded by a newer subscribe before it got here returns
                // without creating a timer.
                if (ownThread != _AlertModelDetectionThread)
                    return;
                // The event is copied to a local so that a later subscribe replacing the field
                // cannot change the handle this worker waits on.
                alertEvent = _AlertModelAutoResetEvent;
            }
            // A period of -1 milliseconds is the infinite period, so the timer fires once and must
            // be re-armed with Change.
            TimeSpan infinitePeriod = new TimeSpan(0, 0, 0, 0, -1);
            DateTime dtSystemTime = DateTime.Now;
            DateTime dtTargetTime = new DateTime(dtSystemTime.Year, dtSystemTime.Month, dtSystemTime.Day, _AlertModelCheckTime.Hours, _AlertModelCheckTime.Minutes, 0);
            // Example with a check time of 02:30: at 14:10 the hour is past, so the target becomes
            // tomorrow 02:30 and the wait is about 12h20m. At 02:30:45 the same minute counts as
            // passed, so the target also moves to tomorrow. At 01:50 the target stays today, 40
            // minutes away.
            if ((dtSystemTime.Hour > _AlertModelCheckTime.Hours) || ((dtSystemTime.Hour == _AlertModelCheckTime.Hours) && (dtSystemTime.Minute >= _AlertModelCheckTime.Minutes)))
            {
                //Setting for next day
                dtTargetTime = dtTargetTime.AddDays(1);
            }
            TimeSpan dueTime = dtTargetTime - dtSystemTime;
            System.Threading.Timer alertTimer = new System.Threading.Timer((evt) =>
                                          {
                                             ((AutoResetEvent)evt).Set();
                                          },
                                          alertEvent,
                                          dueTime,
                                          infinitePeriod);
            // Checked again because an unsubscribe may have run while the timer was being created;
            // that unsubscribe could not see this local timer, so it is disposed here.
            lock (this)
            {
                if (ownThread != _AlertModelDetectionThread)
                {
                    alertTimer.Dispose();
                    return;
                }
                _AlertModelTimer = alertTimer;
            }

            try
            {
                do
                {
                    // WaitAll on a single handle blocks until it is set, and the AutoResetEvent
                    // resets itself on release, so each signal wakes the loop once.
                    bool success = WaitHandle.WaitAll(new WaitHandle[] { alertEvent });
                    // A wake caused by UnsubscribeToAlerts fails the flag or thread test, so no
                    // models are checked on the way out.
                    if (success && _ContinueAlertModelDetectionThread && ownThread == _AlertModelDetectionThread)
                    {
                        foreach (AlertModelBase deepFreezeAlertModel in _DeepFreezeAlertModels.Values)
                        {
                            if(deepFreezeAlertModel.IsEnabled)
                            {
                                deepFreezeAlertModel.CheckAndAddAlertIfRequired();
                            }
                        }
                        //Changing for 24 hours or 1 day.
                        dueTime = new TimeSpan(24, 0, 0);
                        // The 24 hours are counted from when the checks finish, not from the
                        // original target time.
                        alertTimer.Change(dueTime, infinitePeriod);
                    }
                } while (_ContinueAlertModelDetectionThread == true && ownThread == _AlertModelDetectionThread);
            }
            catch (Exception ex)
            {
                _Tracer.Error("Got exception in CheckIfAlertNeedsToBeAddedThread().", ex);
            }
        }

        /// <summary>
        /// Configure the DeepFreezeAlertModels based on the console settings..
        /// </summary>
        /// <param name="alertModelId"></param>
        /// <param name="bEnableAlert"></param>
        public void ConfigureAlertDetection(AlertModelId alertModelId, bool bEnableAlert)
        {
            // Ids that are not in the dictionary are ignored.
            if(_DeepFreezeAlertModels.ContainsKey(alertModelId))
            {
                // The worker reads IsEnabled only when the timer fires, so a change applies from
                // the next daily check.
                _DeepFreezeAlertModels[alertModelId].IsEnabled = bEnableAlert;
            }
        }
        #endregion
        #region UnSubscribeForAlerts

        /// <summary>
        /// Stop the alert detection thread.
        /// </summary>
        public void UnsubscribeToAlerts()
        {

            // Does nothing when no worker has been started or it has already been stopped.
            if (_AlertModelDetectionThread != null)
            {
                try
                {
                    _ContinueAlertModelDetectionThread = false;
                    // Signaling wakes a worker blocked in WaitAll so it can see the cleared flag
                    // and leave its loop.
                    if (_AlertModelAutoResetEvent != null)
                        _AlertModelAutoResetEvent.Set();
                }
                catch (Exception ex)
                {
                    _Tracer.Error("Got exception in UnSubscribeToAlert() while aborting thread.", ex);
                }
                if (_AlertModelTimer != null)
                {
                    _AlertModelTimer.Dispose();
                    _AlertModelTimer = null;
                }
                // Clearing the field makes the running worker's ownThread comparison fail, even if
                // a later subscribe sets the flag back to true.
                _AlertModelDetectionThread = null;
            }
        }
        public void ResubscribeToAlerts()
        {
            // Unsubscribing first invalidates the old worker before the new thread field is set;
            // the new worker then computes its first due time from the current clock.
            this.UnsubscribeToAlerts();
            this.SubscribeForAlerts();
        }
        #endregion
    }
}
