using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.TaskProcessor;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Server.Core {
    // This thread does the tasks that the old MaintenanceThread in GroupsManager/GroupManagerImpl used to do,
    // but without a dependency on GroupsManager
    internal class MaintenanceThread {
        /// <summary>
        /// This cast throws if the host's processor is not a TaskProcessorBase.
        /// </summary>
        private TaskProcessorBase TaskProcessor { get { return (Obvilix.Server.TaskProcessor.TaskProcessorBase)Host.TaskProcessor; } }

        #region Variables...
        private CoreServiceHost Host { get; set; }
        private Tracing m_tracer;

        // infinite value for the "period" parameter of the timer means timer will only be executed once
        private TimeSpan noRepeat;

        private object m_maintThreadSendCmdSynchObject = new object();
        private bool m_bMaintenanceThreadAborted;

        private System.Threading.Thread m_maintenanceThread;

        // used to notify Start() that the thread has started
        private System.Threading.AutoResetEvent threadStartedEvent;
        // used to notify MaintenanceThreadProc() that a command should be executed
        private System.Threading.AutoResetEvent newCmdEvent;
        // used to notify SendCommand() that command starting processing has been started
        private System.Threading.AutoResetEvent cmdAcceptedEvent;

        // these are periodic events for the maintenance thread
        // wait handle for the periodic restart of logCleanupTimer timer
        private System.Threading.AutoResetEvent logCleanupEvent;
        // wait handle for the periodic restart of tasksCleanupTimer timer
        private System.Threading.AutoResetEvent tasksCleanupEvent;
        private System.Threading.AutoResetEvent winSchedulerResyncEvent;

        // timers for the maintenance thread
        // timer for the periodic restart of logCleanupEvent event
        private System.Threading.Timer logCleanupTimer;
        // timer for the periodic restart of tasksCleanupEvent event
        private System.Threading.Timer tasksCleanupTimer;
        // timer for the periodic restart of winSchedulerResyncEvent event
        private System.Threading.Timer winScheduleResyncTimer;

        // used to communicate the command
        private enum EThreadCommand {
            Invalid = 0,
            Start = 1,
            Stop = 2
        }
        // used by SendCommand() to specify the command
        private EThreadCommand maintThreadCmd;
        #endregion

        public EThreadState State { get; private set; }

        #region Constructor and Start

        public MaintenanceThread( Tracing tracer, CoreServiceHost coreHost) {
            m_tracer = tracer;
            Host = coreHost;
            threadStartedEvent = new System.Threading.AutoResetEvent( false );
            newCmdEvent = new System.Threading.AutoResetEvent( false );
            cmdAcceptedEvent = new System.Threading.AutoResetEvent( false );

            logCleanupEvent = new System.Threading.AutoResetEvent( false );
            tasksCleanupEvent = new System.Threading.AutoResetEvent( false );
            winSchedulerResyncEvent = new System.Threading.AutoResetEvent(false);
            clearWorkstationTableEvent = new System.Threading.AutoResetEvent(false);

            // A period of -1 ms disables repeating, so each one-shot timer must be re-armed with
            // Change after its job.
            noRepeat = new TimeSpan( 0, 0, 0, 0, -1 );
            maintThreadCmd = EThreadCommand.Invalid;

            State = EThreadState.Stopped;
        }

        /// <summary>
        /// Start blocks until the thread handles a Start command. The command is signaled twice; a
        /// Start arriving while already Started is skipped by the State check in the loop.
        /// </summary>
        public void Start() {
            m_tracer.Assert( State != EThreadState.Started, "Thread is not started" );

            m_maintenanceThread = new System.Threading.Thread( this.MaintenanceThreadProc );
            m_maintenanceThread.Name = "Maintenance";
            // As a background thread it does not keep the process alive.
            m_maintenanceThread.IsBackground = true;

            // just in case
            m_bMaintenanceThreadAborted = false;

            m_maintenanceThread.Start();
            m_tracer.Trace( "Starting maintenance thread" );

            SendCommand( EThreadCommand.Start );
            maintThreadCmd = EThreadCommand.Start;
            newCmdEvent.Set();
            threadStartedEvent.WaitOne();
        }

        public void Stop() {
            SendCommand( EThreadCommand.Stop );
        }
        #endregion

        #region Maintenance Tasks

        /// <summary>
        /// Because the finish date is compared with &lt;=, a task finished on the cutoff day itself
        /// is deleted too. With a 30-day expiry, anything finished 30 or more days before today
        /// goes.
        /// </summary>
        private void CleanupTaskLog() {
            // Re-armed first, so a deletion below that throws does not stop the next day's run.
            var nextCleanupTime = DateTime.Now.Date.AddDays(1).Add(Obvilix.Console.Common.ConsoleConstants.TasksCleanupTimeOfDay);
            tasksCleanupTimer.Change(nextCleanupTime.Subtract(DateTime.Now), noRepeat);

            var keepDays = ServerConfig.Instance.TaskProcessor.TaskHistoryExpiry;
            var oldestAllowedTaskTime = DateTime.Today - keepDays;

            // Get all task ids, where, after the task has been finished,
            // the end time is before the oldestAllowedTaskTime
            var ids = from status in Host.TaskProcessor.GetTaskStatus()
                      where
                          (status.Tense == Obvilix.Console.SDK.ETaskTense.PastConclusive) &&
                          (status.ProcessFinishTime.Date <= oldestAllowedTaskTime)
                      select status.Id;

            // ids is a deferred query: Count() and ToList() each call GetTaskStatus, so the logged
            // count can differ from what is deleted.
            m_tracer.Trace( string.Format( "Deleting {0} tasks because they are older than {1}", ids.Count(), oldestAllowedTaskTime ) );

            DeleteTasks( ids.ToList() );

            // Finished load-in tasks expire 24 hours after they finished, independent of
            // TaskHistoryExpiry. They are read again after the first deletions.
            var oldestAllowedLoadinTaskTime = DateTime.Now.AddDays(-1);

            var loadinTaskids = new List<TaskId>();
            foreach (var status in Host.TaskProcessor.GetTaskStatus())
            {
                if (status.Tense == Obvilix.Console.SDK.ETaskTense.PastConclusive)
                {
                    if ((status.DisplayOptions & Obvilix.Console.SDK.EDisplayOptions.Loadin) != 0 || status.Owner as Obvilix.Console.SDK.LoadinUser != null) 
                    {
                        if (status.ProcessFinishTime < oldestAllowedLoadinTaskTime)
                            loadinTaskids.Add(status.Id);
                    }
                }
            }
            
            DeleteTasks(loadinTaskids);
        }

      

        private void CleanupFutureTasks() {
            //delete any tasks about which confusion exists due to 60-day events not having been recycled
            //for example a single task scheduled to run at 4pm on 25-12-2018 would be recreated if the console was running on the 23-12-2018
            //we give tasks 60 days to execute, after that, we delete them ourselves.
            var ids = from status in Host.TaskProcessor.GetTaskStatus()
                      where (status.Tense == Obvilix.Console.SDK.ETaskTense.Future)
                      select status.Id;

            // Every Future task is passed on; CanDeleteThisTask decides which ones actually go.
            if ( ids.Any() ) {
                DeleteFutureTasks( ids );
            }
        }
        #endregion

        #region Helper Routines

        /// <summary>
        /// Reuses the given helper when it is non-null. If creation throws DataStoreException, this
        /// returns null and the next call tries again.
        /// </summary>
        private Obvilix.Console.SDK.Datastore.DataStoreAccessHelper GetCDSA(Obvilix.Console.SDK.Datastore.DataStoreAccessHelper cdsa) {
            var conDataStoreAccess = cdsa;

            if (conDataStoreAccess == null) {
                try {
                    m_tracer.Trace("about to create ConsoleDataStoreAccess()");
                    conDataStoreAccess = Host.CreateDataStoreAccessHelper(false);
                    m_tracer.Trace("done creating ConsoleDataStoreAccess()");
                } catch (DataStoreException ex) {
                    // not nice but won't happen anyway
                    conDataStoreAccess = null;
                    m_tracer.Error("error in MaintenanceThreadProc(), creating new " +
                        "ConsoleDataStoreAccess threw exception", ex);
                }
            }

            return conDataStoreAccess;
        }

        private void DeleteFutureTasks(IEnumerable<TaskId> lstTasks) {
            // Deletion is possible only through TaskProcessorBase; with any other processor type
            // nothing is deleted.
            if ( Host.TaskProcessor is Obvilix.Server.TaskProcessor.TaskProcessorBase ) {
                var taskprocessor = Host.TaskProcessor as Obvilix.Server.TaskProcessor.TaskProcessorBase;
                foreach ( var id in lstTasks ) {
                    if ( taskprocessor.CanDeleteThisTask( id ) )
                        taskprocessor.DeleteTask( id );
                }
            }
        }

        private void DeleteTasks( IEnumerable<TaskId> taskIds ) {
            foreach ( var id in taskIds ) {
                Host.TaskProcessor.DeleteTask( id );
            }
        }
        #endregion


        // sends a command to the maintenance thread and waits for the maintenance thread to notify
        // that it has accepted the command
        // SYNCHRONIZED
        private void SendCommand(EThreadCommand command) {
            // Signals only while the thread has not been aborted; otherwise
            // this returns without effect. The lock keeps concurrent callers from overwriting
            // maintThreadCmd, and the wait is capped at 1 second, so the caller cannot block
            // forever.
            if (!m_bMaintenanceThreadAborted) {
                lock (m_maintThreadSendCmdSynchObject) {
                    this.maintThreadCmd = command;

                    // notify the thread
                    newCmdEvent.Set();

                    // wait until the thread notifies us that is has started executing this command
                    cmdAcceptedEvent.WaitOne( 1000, false );
                }
            }
        }

       

        private AutoResetEvent clearWorkstationTableEvent;
        private Timer clearWorkstationTableTimer;

        /// <summary>
        /// Deletes transitions older than the start of yesterday, so yesterday's and today's
        /// remain. Only DataStoreException is caught here.
        /// </summary>
        private void OnTransitionTableExpired() {
            try {
                using (var conDataStoreAccess = ConsoleDataStoreAccess.CreateSpecialDataStore() as ConsoleDataStoreAccess) {
                    var yesterday = DateTime.Now.Date.AddDays(-1);
                    this.m_tracer.Trace("Clearing workstation transitions older than " + yesterday);
                    conDataStoreAccess.DeleteOldWorkstationTransitions(yesterday);
                }
            } catch (Obvilix.Console.Common.DataStoreException ex) {
                this.m_tracer.Warning("Database error while trying to clear workstation transitions table: " + ex.ORIGINALDESCRIPTION);
            }
        }

        /// <summary>Main thread procedure is called when the maintenance thread is just starting and runs until the thread command is Stop</summary>
        private void MaintenanceThreadProc() {
            // All jobs run on this one thread, so they never overlap.
            bool bThreadRunLoop = true;
            EThreadCommand cmd = EThreadCommand.Invalid;
            Obvilix.Console.SDK.Datastore.DataStoreAccessHelper consoleDataStoreAccess = null;
            m_tracer.Trace("MaintenanceThreadProc() started");
            try {
                try {
                    TimeSpan dueTime;
                    TimeSpan clearWorkstationTransitionsDueTime = TimeSpan.Zero;
                    // With a zero due time, transitions are cleared as soon as the thread runs,
                    // before any Start command; case 4 has no State check.
                    clearWorkstationTableTimer = new Timer((evt) => ((AutoResetEvent)evt).Set(), this.clearWorkstationTableEvent, clearWorkstationTransitionsDueTime, noRepeat);



                    while ( bThreadRunLoop ) {
                        m_tracer.Trace( "in MaintenanceThreadProc(), about to wait for an event" );
                        // wait for new event
                        int eventCode = System.Threading.WaitHandle.WaitAny( new System.Threading.WaitHandle[] {
                        this.newCmdEvent,
                        this.logCleanupEvent,
                        this.tasksCleanupEvent,
                        this.winSchedulerResyncEvent,
                        this.clearWorkstationTableEvent
                    } );
                        try {
                        switch ( eventCode ) {
                            // got command to execute
                            case 0:
                                // read command
                                m_tracer.Trace( "Got newCmdEvent in MaintenanceThreadProc()" );

                                // cmd is read before acceptance is signaled, so SendCommand can
                                // reuse maintThreadCmd afterwards.
                                cmd = maintThreadCmd;
                                // notify SendCommand() that that command should be executed soon
                                cmdAcceptedEvent.Set();

                                switch ( cmd ) {
                                    // maintenance thread starts executing for the first time
                                    case EThreadCommand.Start:
                                        m_tracer.Assert( State != EThreadState.Started, "!bThreadStarted" );
                                        if ( State != EThreadState.Started ) {
                                            consoleDataStoreAccess = GetCDSA( consoleDataStoreAccess );

                                            // Aligns the first run to the next whole minute. At 45
                                            // seconds past, the timers fire in 15 seconds; at 0
                                            // seconds past, in 60.
                                            dueTime = new TimeSpan( 0, 0, 60 - DateTime.Now.Second );
                                            m_tracer.Trace( "about to create timers()" );
                                            var curTime = DateTime.Now;

                                            // create CleanupLog timer
                                            logCleanupTimer = new System.Threading.Timer( ( evt ) => ( ( AutoResetEvent )evt ).Set(), logCleanupEvent, dueTime, noRepeat );
                                            tasksCleanupTimer = new Timer( ( evt ) => ( ( AutoResetEvent )evt ).Set(), this.tasksCleanupEvent, dueTime, noRepeat );

                                           
                                            // create CleanupWinScheduler timer - used to resync windows scheduler and tasks in Waiting status
                                            winScheduleResyncTimer = new System.Threading.Timer(
                                                ( evt ) => ( ( AutoResetEvent )evt ).Set(),
                                                this.winSchedulerResyncEvent,
                                                dueTime,
                                                Obvilix.Console.Common.ConsoleConstants.ResyncWinSchedulerPeriod
                                            );

                                            // notify waiting thread about thread start
                                            threadStartedEvent.Set();
                                            // threadStartedEvent is set first, so Start() can
                                            // return just before State becomes Started.
                                            m_bMaintenanceThreadAborted = false;
                                            this.State = EThreadState.Started;

                                        }
                                        break;
                                    // maintenance thread stops executing
                                    case EThreadCommand.Stop:
                                        m_tracer.Trace( "Got shutdown cmd in MaintenanceThreadProc(), stopping" );
                                        m_tracer.Assert( State == EThreadState.Started, "bThreadStarted" );
                                        bThreadRunLoop = false;
                                        this.State = EThreadState.Stopped;
                                        break;
                                    // completely synchronized with SendCommand so this should not happen
                                    default:
                                        m_tracer.Error( "got invalid cmd in MaintenanceThreadProc(), aborting" );
                                        bThreadRunLoop = false;
                                        break;
                                }
                                break;

                            // time to log drop
                            case 1:
                                consoleDataStoreAccess = GetCDSA( consoleDataStoreAccess );
                                m_tracer.Trace( "Got logCleanupEvent in MaintenanceThreadProc()" );
                                m_tracer.Assert( State == EThreadState.Started, "bThreadStarted" );
                                m_tracer.Assert( null != consoleDataStoreAccess, "null != consoleDataStoreAccess [1]" );
                                if ( State == EThreadState.Started ) {
                                    // Re-armed only while Started, for tomorrow at
                                    // LogCleanupTimeOfDay, before the deletion, which may throw.
                                    var nextCleanupTime = DateTime.Now.Date.AddDays(1).Add(Obvilix.Console.Common.ConsoleConstants.LogCleanupTimeOfDay);
                                    // restart timer
                                    logCleanupTimer.Change(nextCleanupTime.Subtract(DateTime.Now), noRepeat);

                                    // use relevant period
                                    var deleteDate = DateTime.Now.Date - Obvilix.Server.Common.ServerConfig.Instance.LogEventsExpiry;
                                    // With an expiry of 7 days, entries before midnight 7 days ago
                                    // are deleted.
                                    if ( consoleDataStoreAccess != null ) {
                                        var numDeleted = consoleDataStoreAccess.DeleteOldHistory(deleteDate);
                                        m_tracer.Trace(string.Format("Deleted {0} entries older than: {1}", numDeleted, deleteDate.ToString()));
                                    }
                                }
                                break;

                            // time to check on tasks
                            case 2:
                                m_tracer.Trace( "Got tasksCleanupEvent in MaintenanceThreadProc()" );
                                m_tracer.Assert( State == EThreadState.Started, "bThreadStarted" );
                                if ( State == EThreadState.Started ) {
                                    CleanupTaskLog();
                                }
                                break;

                            case 3:
                                m_tracer.Trace("Got winSchedulerResyncEvent in MaintenanceThreadProc()");
                                m_tracer.Assert(State == EThreadState.Started, "bThreadStarted");
                                if (State == EThreadState.Started) {
                                    CleanupFutureTasks();
                                }
                                break;

                            case 4:
                                // Re-arms for the next midnight, before the job, which may throw.
                                // At 23:00 the next run is one hour away.
                                var deltaTime = DateTime.Now.Date.AddDays(1).Subtract(DateTime.Now);
                                this.clearWorkstationTableTimer.Change(deltaTime, noRepeat);
                                this.OnTransitionTableExpired();
                                break;

                            // "should never happen", but just in case
                            case System.Threading.WaitHandle.WaitTimeout:
                                m_tracer.Trace( "Got WaitHandle.WaitTimeout in MaintenanceThreadProc()" );
                                m_tracer.Error( "in MaintenanceThreadProc: timer died" );
                                break;

                            default:
                                m_tracer.Trace( "Got unexpected event in MaintenanceThreadProc(). Event code: " + eventCode );
                                break;
                        }
                        } catch ( System.Threading.ThreadAbortException ) {
                            throw;
                        } catch ( Exception e ) {
                            m_tracer.Error( "got exception in MaintenanceThreadProc(), continuing", e );
                        }
                        // while ( bThreadRunLoop )
                    }
                } catch ( System.Threading.ThreadAbortException ) {
                    //we don't need to generate an event because this is done by a user action explicit and voluntary
                    m_bMaintenanceThreadAborted = true;
                } catch ( Exception e ) {
                    m_tracer.Error( "got exception in MaintenanceThreadProc(), aborting", e );
                }
            } finally {
                // The helper lives for the whole thread and is disposed here, even after an abort.
                if (consoleDataStoreAccess != null)
                    consoleDataStoreAccess.Dispose();
            }
        }
        // end of MaintenanceThreadProc()
    }

}
