/*
 * Polls a workstation's async service on a thread-pool thread until the operation named by a token
 * reports completion, then fetches its result and exposes it through IAsyncResult. The constructor
 * records the start time and queues the work at once. The worker waits through WatchParameters
 * between polls and fails with a TimeoutException once that time has expired. The worker stores
 * either the result or the exception, marks completion, sets the wait event if one exists and then
 * invokes the callback. GetResult blocks on the event and rethrows any stored exception on the
 * caller's thread.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.SDK;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreServer.Communication
{
    internal class WorkstationInvokeAsyncResult : IAsyncResult
    {
        /// <summary>
        /// Volatile, so the worker's write is seen by IsCompleted and GetResult on other threads
        /// without taking the lock.
        /// </summary>
        private volatile bool m_IsCompleted;
        /// <summary>
        /// Created lazily, and only when AsyncWaitHandle is first read; it stays null until then.
        /// </summary>
        private ManualResetEvent m_ResetEvent;
        private readonly object m_SyncObject = new object();
        private readonly AsyncCallback m_CallbackMethod;
        private readonly object m_State;
        private readonly WatchParameters m_Parameters;
        private int m_ConsecutiveCommunicationErrors;
        private readonly DateTime m_StartTime;
        protected OperationData m_Result;
        protected Exception m_Exception;

        public WorkstationInvokeAsyncResult(IWorkstationChannel channel, AsyncToken id, WatchParameters parameters,
            AsyncCallback callback, object state)
        {
            m_CallbackMethod = callback;
            m_State = state;
            m_Parameters = parameters;
            m_ConsecutiveCommunicationErrors = 0;
            m_StartTime = DateTime.Now;

            // Queued after every field is set, because the pool thread reads m_Parameters and
            // m_StartTime as soon as it runs.
            QueueWorkOnThreadPool(channel, id);
        }

        public OperationData GetResult()
        {
            // When the operation is already complete, the wait is skipped; otherwise this blocks
            // until UpdateStatusToComplete sets the event.
            if (!m_IsCompleted)
            {
                AsyncWaitHandle.WaitOne();
                AsyncWaitHandle.Close();
            }

            if (m_Exception != null)
            {
                // Rethrows whatever the worker captured, including the expiry TimeoutException, so
                // a failure surfaces only when the result is requested.
                throw m_Exception;
            }

            return m_Result;
        }

        #region IAsyncResult Members

        public object AsyncState
        {
            get { return m_State; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return GetEventHandle(); }
        }

        public bool CompletedSynchronously
        {
            // Always false, because the work runs on a pool thread even when the operation has
            // already finished.
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return m_IsCompleted; }
        }

        private void QueueWorkOnThreadPool(IWorkstationChannel channel, AsyncToken id)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    try
                    {
                        while (!IsOperationComplete(channel, id))
                        {
                            // The delay between polls is owned by WatchParameters, and expiry is
                            // checked after each wait against the start time taken in the
                            // constructor.
                            m_Parameters.Wait();

                            if (m_Parameters.IsExpired(m_StartTime))
                            {
                                m_Exception = new TimeoutException("Async object expired before call result could be returned");
                                // Returning here still runs the outer finally, so completion is
                                // signalled and the callback sees the timeout.
                                return;
                            }
                        }

                        // Reached only after IsCompleted has reported true for the token.
                        channel.Using<IAsyncService>(async => { m_Result = async.GetOperationResult(id); });
                    }
                    catch (Exception exception)
                    {
                        m_Exception = exception;
                    }
                }
                finally
                {
                    // Completion is marked before the callback runs, so a callback that calls
                    // GetResult finds the flag set and does not block.
                    UpdateStatusToComplete();
                    NotifyCallbackWhenAvailable();
                }
            });
        }

        private void NotifyCallbackWhenAvailable()
        {
            if (m_CallbackMethod != null)
            {
                m_CallbackMethod.Invoke(this);
            }
        }

        private ManualResetEvent GetEventHandle()
        {
            lock (m_SyncObject)
            {
                // Shares a lock with UpdateStatusToComplete. If the event is created after
                // completion, the flag check below sets it; if it was created before,
                // UpdateStatusToComplete sets it.
                if (m_ResetEvent == null)
                {
                    m_ResetEvent = new ManualResetEvent(false);
                }

                if (m_IsCompleted)
                {
                    m_ResetEvent.Set();
                }
            }

            return m_ResetEvent;
        }

        private void UpdateStatusToComplete()
        {
            // The flag is written before the lock is taken, so a GetEventHandle call that runs
            // afterwards sees true and sets a newly created event.
            m_IsCompleted = true;
            lock (m_SyncObject)
            {
                if (m_ResetEvent != null)
                {
                    m_ResetEvent.Set();
                }
            }
        }

        private bool IsOperationComplete(IWorkstationChannel channel, AsyncToken id)
        {
            bool result = false;

            try
            {
                // Communication and timeout errors go to HandleError and yield false, so the
                // polling loop continues; any other exception reaches the worker's catch and ends
                // the operation.
                channel.Using<IAsyncService>(async => { result = async.IsCompleted(id); });
            }
            catch (CommunicationException e)
            {
                m_Parameters.HandleError(e);
            }
            catch (TimeoutException e)
            {
                m_Parameters.HandleError(e);
            }

            return result;
        }

        #endregion
    }
}
