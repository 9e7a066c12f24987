/*
 * Holds the state for one workstation that a task action thread works on, and lets that thread
 * report when it has finished. The constructor fixes the workstation id, the data store helper and
 * the done event. The other properties are plain slots that the caller or the action code fills
 * in. A worker calls Done with its result, which stores the result and then signals the event, so
 * a waiting thread can read ThreadProcResult.
 */
using System;
using System.Threading;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    public class ActionThreadState : ActionThreadProcInfo
    {
        private WorkstationId m_Id;
        private AutoResetEvent m_threadDoneEvent;
        private DataStoreAccessHelper m_dataStoreAccess;

        #region ActionThreadProcInfo
        /// <summary>
        /// The setter exists only to satisfy the override, and any assignment throws
        /// InvalidOperationException.
        /// </summary>
        public override WorkstationId WorkstationId
	    {
		    get { return m_Id; }
            // The only way you can set it is via the constructor.
            set { throw new InvalidOperationException(); }
	    }

        public override TaskActionParams TaskActionParams
        {
            get;
            set;
        }


        public override TaskActionResult ThreadProcResult
        {
            get;
            set;
        }

        public override ConnectionInfo ConnectionInfo
        {
            get;
            set;
        }

        public override IWorkstationChannel SecureChannel
        {
            get;
            set;
        }

        public override IWorkstationChannel UnsecureChannel
        {
            get;
            set;
        }

        public override bool abortFlag
        {
            get;
            set;
        }

        public override AutoResetEvent ThreadDoneEvent
        {
            get { return m_threadDoneEvent; }
        }

        public override DataStoreAccessHelper DataStoreAccessHelper
        {
            get { return m_dataStoreAccess; }
        }

        
        public override bool IsManagedWks
        {
            get;
            set;
        }
        #endregion ActionThreadProcInfo


        /// <summary>
        /// The caller supplies the event and shares it with whoever waits on it; this class never
        /// creates or disposes it.
        /// </summary>
        public ActionThreadState(WorkstationId wksId, TaskActionParams taskActionParams,
            DataStoreAccessHelper dataStoreAccess, AutoResetEvent are)
        {
            m_Id = wksId;
            TaskActionParams = taskActionParams;
            m_dataStoreAccess = dataStoreAccess;
            m_threadDoneEvent = are;

            // The result starts null and both flags start false, and they stay that way until Done
            // or the action code changes them.
            ConnectionInfo = null;
            ThreadProcResult = null;
            abortFlag = false;
            IsManagedWks = false;
        }

        #region ActionThreadProcInfo Methods
        /// <summary>
        /// This is for reporting process, and asynchronous execution. If the task is processed synchronously 
        /// (i.e. by TaskProcessor/ActionProcessor without individiual threads), then this API can be ignored; 
        /// the method does nothing.
        /// </summary>
        public override void ReportProgress(TaskActionLogEntry entry)
        {
        }

        public override void Done(TaskActionResult result)
        {
            // The result is stored before the signal, so a thread woken by the event already sees
            // it.
            this.ThreadProcResult = result;
            try
            {
                // If the waiter has already disposed the event, the signal is silently dropped,
                // but the stored result remains.
                m_threadDoneEvent.Set();
            }
			catch (ObjectDisposedException)
			{
			}
        }
        #endregion
    }
}
