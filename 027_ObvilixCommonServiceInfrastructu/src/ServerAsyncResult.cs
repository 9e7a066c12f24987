using System;
using System.Threading;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// The async result a service's Begin method returns for work run on the thread pool: Execute
    /// starts the work, completion signals the wait handle and calls the callback, and the End
    /// method takes the value with GetResult, which waits for it. An exception of the work goes to
    /// the OnError handler, whose value becomes the result; without a handler, or where the
    /// handler throws, GetResult throws that exception.
    /// </summary>
    public class ServerAsyncResult<T> : IAsyncResult {
        private readonly object m_Sync = new object();
        private readonly AsyncCallback m_Callback;
        private readonly ManualResetEvent m_Done = new ManualResetEvent(false);
        private Func<T> m_Work;
        private Func<Exception, T> m_OnError;
        private T m_Result;
        private Exception m_Exception;

        public ServerAsyncResult( Func<T> work, AsyncCallback callback, object state ) {
            m_Work = work;
            m_Callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return m_Done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Replaces the work given to the constructor.
        /// </summary>
        public void OnExecute( Func<T> work ) {
            m_Work = work;
        }

        public void OnError( Func<Exception, T> handler ) {
            m_OnError = handler;
        }

        public void Execute() {
            ThreadPool.QueueUserWorkItem(state => Run());
        }

        public T GetResult() {
            m_Done.WaitOne();
            if (m_Exception != null)
                throw m_Exception;
            return m_Result;
        }

        private void Run() {
            try {
                m_Result = m_Work();
            } catch (Exception ex) {
                if (m_OnError == null) {
                    m_Exception = ex;
                } else {
                    try {
                        m_Result = m_OnError(ex);
                    } catch (Exception handlerException) {
                        m_Exception = handlerException;
                    }
                }
            }
            lock (m_Sync) {
                IsCompleted = true;
                m_Done.Set();
            }
            if (m_Callback != null)
                m_Callback(this);
        }
    }
}
