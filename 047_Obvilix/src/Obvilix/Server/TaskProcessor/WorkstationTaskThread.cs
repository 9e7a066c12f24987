/*
 * Runs one task's action against one workstation on a dedicated background thread, or records an
 * already known result without starting any thread. The thread-starting constructor registers the
 * instance with the task processor's thread manager, arms a timer and starts RunActionProcessor
 * with the shared ActionThreadProcInfo. That method reads the workstation's status, tries a
 * wake-on-LAN action when the workstation is offline, builds connection info and channels, then
 * hands the info to the action's processor. Each failure path reports through ThreadProcInfo.Done,
 * and Finished is true once ThreadProcResult is non-null. If the timer fires before that, it
 * stores a timeout result and disposes the instance, which aborts the thread and unregisters it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Extensions;
using Obvilix.Console.Common.Overlay;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Loadins;
using Obvilix.Core;
using Obvilix.Server.Common;
using Obvilix.Server.TaskProcessor;

namespace Obvilix.Server.TaskProcessor
{
    internal class WorkstationTaskThread : IDisposable
    {
        /// <summary>
        /// RunActionProcessor uses this result when an exception reaches its final catch-all
        /// clause; it always fails, reports result code 0 and the tag_tar_invalid message, and
        /// since it holds no state Clone just returns a new instance.
        /// </summary>
        [ProductAttribute("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")]
        [Serializable]
        internal class ExceptionResult : TaskActionResult
        {
            public override int ResultCode
            {
                get
                {
                    return 0;
                }
            }

            public override string FailureMessage
            {
                get
                {
                    return ConsoleResourceMgr.GetString("tag_tar_invalid");
                }
            }

            public override bool Succeeded
            {
                get
                {
                    return false;
                }
            }

            public ExceptionResult()
            {
            }

            public override Obvilix.Console.SDK.TaskActionResult Clone()
            {
                return new ExceptionResult();
            }
        }

        /// <summary>
        /// Taken from the task's ActionTimeoutTime when positive, otherwise from the server's
        /// DefaultThreadTimeout; used as both due time and period of m_Timeout.
        /// </summary>
        private TimeSpan m_ThreadTimeoutTime;

        /// <summary>
        /// Set to null by Dispose, so a later Dispose skips it.
        /// </summary>
        private Timer m_Timeout;

        private Obvilix.Console.SDK.Task m_Task;

        /// <summary>
        /// Shared between this object and the action thread; its ThreadProcResult decides Finished
        /// and the timeout check.
        /// </summary>
        internal ActionThreadProcInfo ThreadProcInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by TimeoutCallback, when the timer fires before any result has been stored.
        /// </summary>
        internal bool ThreadExpiredError
        {
            get;
            private set;
        }

        private Thread ActionThread
        {
            get;
            set;
        }

        private TaskProcessorBase TaskProcessor
        {
            get;
            set;
        }

        /// <summary>
        /// Created only by the thread-starting constructor, so it stays null for the result-only
        /// constructor and Dispose checks it.
        /// </summary>
        private DataStoreAccessHelper DataStore
        {
            get;
            set;
        }

        public WorkstationId Workstation
        {
            get
            {
                return this.ThreadProcInfo.WorkstationId;
            }
        }

        public Obvilix.Console.SDK.TaskId TaskId
        {
            get
            {
                return this.m_Task.Id;
            }
        }

        public bool Finished
        {
            get
            {
                return this.ThreadProcInfo.ThreadProcResult != null;
            }
        }

        public TimeSpan TaskExpiryTime
        {
            get
            {
                return this.m_ThreadTimeoutTime;
            }
        }

        /// <summary>
        /// Used by both public constructors; m_Task and TaskProcessor must be set before
        /// RegisterThread and TaskId are used.
        /// </summary>
        private WorkstationTaskThread(TaskProcessorBase tp, Obvilix.Console.SDK.Task task)
        {
            this.m_Task = task;
            this.TaskProcessor = tp;
        }

        /// <summary>
        /// Records a known result without a thread, timer or data store; Done receives
        /// actionResult.Clone() and runs before RegisterThread, so the manager gets an instance
        /// whose result is already recorded.
        /// </summary>
        public WorkstationTaskThread(AutoResetEvent signal, TaskProcessorBase tp, Obvilix.Console.SDK.Task task, WorkstationId workstation, TaskActionResult actionResult)
            : this(tp, task)
        {
            this.ThreadProcInfo = new ActionThreadState(workstation, task.Configuration, null, signal);
            this.ThreadProcInfo.Done(actionResult.Clone());
            this.TaskProcessor.ThreadManager.RegisterThread(this);
        }

        public WorkstationTaskThread(AutoResetEvent signal, TaskProcessorBase tp, Obvilix.Console.SDK.Task task, WorkstationId workstation)
            : this(tp, task)
        {
            // Created first because the ActionThreadState below takes it.
            this.DataStore = this.TaskProcessor.CreateDataStoreAccessHelper(true);
            this.ThreadProcInfo = new ActionThreadState(workstation, task.Configuration, this.DataStore, signal);
            // Registration happens before the thread and timer start, so the manager knows the
            // instance before any result or timeout can occur.
            this.TaskProcessor.ThreadManager.RegisterThread(this);
            this.ActionThread = new Thread(this.RunActionProcessor);
            // A background thread does not keep the process alive; BelowNormal priority yields to
            // other server work.
            this.ActionThread.IsBackground = true;
            this.ActionThread.Priority = ThreadPriority.BelowNormal;
            // A zero or negative timeout falls back to the configured default; for example a
            // 90-second ActionTimeoutTime is used as is, while TimeSpan.Zero takes
            // DefaultThreadTimeout.
            if (task.Behaviour.ActionTimeoutTime.TotalMilliseconds > 0.0)
            {
                this.m_ThreadTimeoutTime = task.Behaviour.ActionTimeoutTime;
            }
            else
            {
                this.m_ThreadTimeoutTime = ServerConfig.Instance.TaskProcessor.DefaultThreadTimeout;
            }
            // Due time and period are both the timeout, so the callback repeats at that interval;
            // TimeoutCallback returns at once when a result already exists.
            this.m_Timeout = new Timer(this.TimeoutCallback, null, this.m_ThreadTimeoutTime, this.m_ThreadTimeoutTime);
            // Started last, once the timer and registration are in place; the thread receives
            // ThreadProcInfo as its parameter.
            this.ActionThread.Start(this.ThreadProcInfo);
        }

        /// <summary>
        /// Stops the timer first so it is not scheduled again, releases the data store, aborts the
        /// thread, then unregisters; it may run on the timer's thread through TimeoutCallback.
        /// </summary>
        public void Dispose()
        {
            if (this.m_Timeout != null)
            {
                this.m_Timeout.Dispose();
                this.m_Timeout = null;
            }
            if (this.DataStore != null)
            {
                this.DataStore.Dispose();
                this.DataStore = null;
            }
            this.AbortActionThread();
            this.TaskProcessor.ThreadManager.UnregisterThread(this);
        }

        /// <summary>
        /// Only sets abortFlag on the shared info; it does not touch the thread or timer, so any
        /// effect depends on code that reads the flag.
        /// </summary>
        public void Cancel()
        {
            this.ThreadProcInfo.abortFlag = true;
        }

        /// <summary>
        /// Thread.Abort raises ThreadAbortException inside RunActionProcessor, whose handler
        /// records a timeout result; clearing the reference makes a second call do nothing.
        /// </summary>
        private void AbortActionThread()
        {
            if (this.ActionThread != null)
            {
                if (this.ActionThread.IsAlive)
                {
                    this.ActionThread.Abort();
                }
                this.ActionThread = null;
            }
        }

        /// <summary>
        /// Fills connection info and creates both channels from a workstation status; used for the
        /// main action and for the wake-up action alike.
        /// </summary>
        private void InitializeThreadInfo(WorkstationStatus status, ActionThreadProcInfo info)
        {
            info.ConnectionInfo = new ConnectionInfo(ConnectionType.corePublic);
            object obj = null;
            bool bIsDiscovered = false;
            VersionNumber agentVersion = status.GetAgentVersion();
            // An agent version equal to the default placeholder leaves CoreAgentVersion null
            // instead of storing its text.
            info.ConnectionInfo.CoreAgentVersion = ((agentVersion == WorkstationStatusExtensions.DefaultVersionNumber) ? null : agentVersion.ToString());
            try
            {
                obj = status[StatusItemIdConstants.IsDiscovered].Value;
                // A null value means not discovered; if the cast throws, the catch logs it and
                // bIsDiscovered stays false while obj keeps the non-null value.
                bIsDiscovered = ((obj != null) ? ((bool)obj) : false);
            }
            catch (Exception ex)
            {
                this.TaskProcessor.Tracer.Error("Failed to get bIsDiscovered status, assuming value of 'false'", ex);
            }
            // Workstations that are not discovered count as managed unless their last agent event
            // is EwiEvent_Uninstall. A missing last-event value is treated as 0.
            if (!bIsDiscovered || obj == null)
            {
                ECoreAgentEvent lastAgentEvent = (ECoreAgentEvent)(status[StatusItemIdConstants.WksAgentLastEvent].Value ?? 0);
                if (lastAgentEvent != ECoreAgentEvent.EwiEvent_Uninstall)
                {
                    // IsManagedWks is only ever set to true here, never cleared.
                    info.IsManagedWks = true;
                }
            }
            obj = status[StatusItemIdConstants.Name].Value;
            this.TaskProcessor.Tracer.Assert(null != obj, "null != obj (Name)");
            // The assert only traces; a missing name, or a value that is not a string, still gives
            // an empty or null name rather than an exception.
            info.ConnectionInfo.WorkstationName = ((obj != null) ? (obj as string) : "");
            obj = status[StatusItemIdConstants.WksPortNo].Value;
            this.TaskProcessor.Tracer.Assert(bIsDiscovered || null != obj, "bIsDiscovered || (null != WksPortNo)");
            // A missing port becomes 0; the assert accepts a missing port only for discovered
            // workstations.
            info.ConnectionInfo.WksPortNo = ((obj != null) ? ((int)obj) : 0);
            obj = status[StatusItemIdConstants.IpAdapters].Value;
            this.TaskProcessor.Tracer.Assert(bIsDiscovered || null != obj, "bIsDiscovered || (null != IpAdapters)");
            // Adapters are only set when the status has them, leaving the connection info's own
            // default otherwise.
            if (obj != null)
            {
                info.ConnectionInfo.SetAllIpAdaptersFromString(obj as string);
            }
            // Channels are created last so they see the fully populated connection info.
            info.SecureChannel = this.TaskProcessor.CommunicationProvider.CreateChannel(status.WorkstationId, info.ConnectionInfo);
            info.UnsecureChannel = this.TaskProcessor.CommunicationProvider.CreateUnsecureChannel(status.WorkstationId, info.ConnectionInfo);
        }

        /// <summary>
        /// Runs on a timer thread; it sets ThreadProcResult directly instead of calling Done, and
        /// the Dispose that follows aborts the action thread, whose abort handler then calls Done
        /// with another timeout result.
        /// </summary>
        private void TimeoutCallback(object input)
        {
            if (this.Finished)
            {
                return;
            }
            this.ThreadProcInfo.ThreadProcResult = new TaskManagerActionResult(ETaskManagerActionFailureCode.timeout);
            this.ThreadExpiredError = true;
            this.Dispose();
        }

        private TaskActionParams CreateWakeupParams()
        {
            // The config value is in seconds, so for example 120 gives a two-minute wait;
            // waitForPing is always true here.
            TimeSpan timeSpan = TimeSpan.FromSeconds(ServerConfig.Instance.TaskProcessor.MaxWaitTimeForWorkstationWakeupS);
            bool waitForPing = true;
            return WakeupActionProcessor.GetActionParams(timeSpan, waitForPing);
        }

        /// <summary>
        /// Only acts when the task enables automatic wake-on-LAN; it runs the wake-up processor on
        /// the calling thread with its own data store and event, and WaitOne has no timeout so it
        /// blocks until that event is set.
        /// </summary>
        private void TryAutoWakeOnLan(Tracing tracer, WorkstationStatus status, TaskActionParams parameters)
        {
            if (this.m_Task.Behaviour.EnableAutomaticWOL)
            {
                ActionProcessor actionProcessor = this.TaskProcessor.GetActionProcessor(CoreLoadinConstants.wakeupActionId);
                using (DataStoreAccessHelper dataStoreAccessHelper = this.TaskProcessor.CreateDataStoreAccessHelper(true))
                {
                    using (AutoResetEvent autoResetEvent = new AutoResetEvent(false))
                    {
                        ActionThreadState wakeupThreadInfo = new ActionThreadState(this.Workstation, parameters, dataStoreAccessHelper, autoResetEvent);
                        this.InitializeThreadInfo(status, wakeupThreadInfo);
                        tracer.Trace(this.m_Task.Id + ": Sending AutomaticWOL to " + status.WorkstationId);
                        actionProcessor.ProcessActionThreadProc(wakeupThreadInfo);
                        autoResetEvent.WaitOne();
                        // A missing result counts as success; a failed one throws
                        // EndpointNotFoundException, which RunActionProcessor turns into
                        // endpointNotFound.
                        if (wakeupThreadInfo.ThreadProcResult != null && wakeupThreadInfo.ThreadProcResult.Failed)
                        {
                            throw new EndpointNotFoundException("Wakeup failed to wake up workstation");
                        }
                    }
                }
            }
        }

        private void RunActionProcessor(object threadInfo)
        {
            Tracing tracing = new Tracing("CoreServer", "WksActionThread");
            ActionThreadProcInfo actionThreadProcInfo = threadInfo as ActionThreadProcInfo;
            try
            {
                Dictionary<WorkstationId, WorkstationStatus> status = (this.TaskProcessor.StatusProvider as IWorkstationStatusProvider).GetStatus(ObvilixCoreConstants.CoreLoadinProductId, new List<WorkstationId>
                {
                    this.Workstation
                });
                // A null or empty status dictionary skips the action entirely and records
                // workstationActionMailFailedToGetStatus.
                if (status == null || !status.Any<KeyValuePair<WorkstationId, WorkstationStatus>>())
                {
                    tracing.Trace(string.Format("{0}: In RunActionProcessor() Action thread failed to get status for workstation {1}. Skipping execution.", this.m_Task.Id, this.Workstation));
                    actionThreadProcInfo.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.workstationActionMailFailedToGetStatus));
                }
                else
                {
                    // The Dictionary indexer throws KeyNotFoundException if a non-empty result
                    // lacks this workstation; the catch-all clause turns that into
                    // ExceptionResult.
                    WorkstationStatus workstationStatus = status[this.Workstation];
                    // A missing online/offline value defaults to Unknown, so only an explicit
                    // Offline triggers the wake-up attempt.
                    if (workstationStatus.SafeGetValue(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusColumnValues.Unknown) == StatusColumnValues.Offline)
                    {
                        TaskActionParams parameters = this.CreateWakeupParams();
                        this.TryAutoWakeOnLan(tracing, workstationStatus, parameters);
                    }
                    ActionProcessor actionProcessor = this.TaskProcessor.GetActionProcessor(this.m_Task.Configuration.ActionId);
                    // The main info is initialised after any wake-up attempt, from the status read
                    // before it.
                    this.InitializeThreadInfo(workstationStatus, actionThreadProcInfo);
                    actionProcessor.ProcessActionThreadProc(actionThreadProcInfo);
                    tracing.Trace(string.Format("{0}: Action thread finished for workstation {1}", this.m_Task.Id, this.Workstation));
                }
            }
            catch (ThreadAbortException)
            {
                // Reached when Dispose aborts the thread; the runtime rethrows
                // ThreadAbortException when this clause ends, after the timeout result is
                // recorded.
                tracing.Trace(string.Format("{0}: ABORT Action thread for workstation {1}", this.m_Task.Id, this.Workstation));
                actionThreadProcInfo.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.timeout));
            }
            catch (EndpointNotFoundException ex)
            {
                // EndpointNotFoundException derives from CommunicationException, so this clause
                // must stay before the CommunicationException one to keep the endpointNotFound
                // code.
                tracing.Trace(string.Format("{0}: Exception handled workstation {1}", this.m_Task.Id, this.Workstation), ex);
                actionThreadProcInfo.Done(new TaskProcessorActionResult(ETaskProcessorActionFailureCode.endpointNotFound));
            }
            catch (TimeoutException ex2)
            {
                tracing.Trace(string.Format("{0}: Exception handled workstation {1}", this.m_Task.Id, this.Workstation), ex2);
                actionThreadProcInfo.Done(new TaskProcessorActionResult(ETaskProcessorActionFailureCode.communicationTimeout));
            }
            catch (CommunicationException ex3)
            {
                tracing.Trace(string.Format("{0}: Exception handled workstation {1}", this.m_Task.Id, this.Workstation), ex3);
                actionThreadProcInfo.Done(new TaskProcessorActionResult(ETaskProcessorActionFailureCode.communicationError));
            }
            catch (System.Security.Cryptography.CryptographicException ex4)
            {
                tracing.Trace(string.Format("{0}: Exception handled workstation {1}", this.m_Task.Id, this.Workstation), ex4);
                // Cryptographic failures while communicating are reported as session negotiation
                // errors.
                actionThreadProcInfo.Done(new TaskProcessorActionResult(ETaskProcessorActionFailureCode.sessionNegotiationError));
            }
            catch (AgentCommunicationException ex5)
            {
                tracing.Trace(string.Format("{0}: Exception handled for workstation {1}", this.m_Task.Id, this.Workstation), ex5);
                // This exception carries its own result, which is passed to Done unchanged.
                actionThreadProcInfo.Done(ex5.Reason);
            }
            catch (ConsoleCommunicationException ex6)
            {
                TaskActionResult taskActionResult;
                // The three listed code groups give results that name the action's product, code
                // 20 maps to communicationError, and any other code logs the message and records
                // taskFailedUnknownReason.
                switch (ex6.FailureCode)
                {
                case -2147217406:
                    tracing.Trace(string.Format("{0} received WMI NotFound for workstation {1}", this.m_Task.Id, this.Workstation));
                    taskActionResult = this.MakeParameterizedResult(ETaskManagerActionFailureCode.wmiObjectNotFound);
                    actionThreadProcInfo.Done(taskActionResult);
                    break;
                case -2147217392:
                    tracing.Trace(string.Format("{0} received WMI InvalidClass for workstation {1}", this.m_Task.Id, this.Workstation));
                    taskActionResult = this.MakeParameterizedResult(ETaskManagerActionFailureCode.wmiInvalidClass);
                    actionThreadProcInfo.Done(taskActionResult);
                    break;
                case -2147217391:
                case -2147217389:
                case -2147217270:
                    tracing.Trace(string.Format("{0} received WMI wksServiceNotRegistered for workstation {1}", this.m_Task.Id, this.Workstation));
                    taskActionResult = this.MakeParameterizedResult(ETaskManagerActionFailureCode.wmiWksServiceNotRegistered);
                    actionThreadProcInfo.Done(taskActionResult);
                    break;
                case 20:
                    tracing.Trace(string.Format("{0} received WMI wksAddressUnavailable for workstation {1}", this.m_Task.Id, this.Workstation));
                    actionThreadProcInfo.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.communicationError));
                    break;
                default:
                    tracing.Trace(string.Format("{0} Received ConsoleCommunicationResult with an unkown failure code {1} for workstation {2} - message was \"{3}\"", new object[]
                    {
                        this.m_Task.Id,
                        ex6.FailureCode,
                        this.Workstation,
                        ex6.Message
                    }));
                    actionThreadProcInfo.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.taskFailedUnknownReason));
                    break;
                }
            }
            catch (Exception ex7)
            {
                // Any other exception, including one raised by the Dictionary indexer or a failed
                // cast, is logged as an error and recorded as ExceptionResult.
                tracing.Error(string.Format("{0}: In RunActionProcessor() for workstation {1}", this.m_Task.Id, this.Workstation), ex7);
                actionThreadProcInfo.Done(new WorkstationTaskThread.ExceptionResult());
            }
        }

        /// <summary>
        /// Looks up the loadin for the action's product, so the failure text can name it; when no
        /// loadin matches, the placeholder "&lt;UnkownProduct&gt;" is used instead.
        /// </summary>
        private TaskActionResult MakeParameterizedResult(ETaskManagerActionFailureCode error)
        {
            ProductId productId = this.ThreadProcInfo.TaskActionParams.ActionInfo.ProductId;
            Loadin loadin = this.TaskProcessor.LoadinManager.FindLoadin(productId);
            string productName = ((loadin == null) ? "<UnkownProduct>" : loadin.ProductInfo.DisplayName);
            return new ParameterizedTaskManagerActionResult(error, new string[]
            {
                productName
            });
        }
    }
}
