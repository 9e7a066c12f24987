using System;
using System.Threading;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// What WcfClientAsync.RemoteBegin returns: the channel's own async result, with the state
    /// that holds that call's channel open.
    /// </summary>
    public class ClientAsyncResult<I> : IAsyncResult {
        public ClientAsyncResult( IAsyncResult inner, LongLastingState<I> state ) {
            Inner = inner;
            State = state;
        }

        public IAsyncResult Inner { get; private set; }
        public LongLastingState<I> State { get; private set; }

        public object AsyncState { get { return Inner.AsyncState; } }
        public WaitHandle AsyncWaitHandle { get { return Inner.AsyncWaitHandle; } }
        public bool CompletedSynchronously { get { return Inner.CompletedSynchronously; } }
        public bool IsCompleted { get { return Inner.IsCompleted; } }
    }
}
