using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// The state of one asynchronous call: the channel opened for its Begin stays open through the
    /// call (closing after the Begin is skipped) until RemoteEnd closes it, or ForceClose aborts
    /// it.
    /// </summary>
    public class LongLastingState<I> : IRemoteCallState<I> {
        private readonly object m_Sync = new object();
        private readonly RemoteCallState<I> m_Parent;
        private I m_Channel;
        private bool m_HasChannel;

        public LongLastingState( RemoteCallState<I> parent ) {
            m_Parent = parent;
        }

        public string ServiceName { get { return m_Parent.ServiceName; } }
        public WcfObjectFactory ServiceFactory { get { return m_Parent.ServiceFactory; } }
        public Tracing Tracer { get { return m_Parent.Tracer; } }

        public I GetChannel() {
            lock (m_Sync) {
                if (!m_HasChannel) {
                    m_Channel = m_Parent.GetChannel();
                    m_HasChannel = true;
                }
                return m_Channel;
            }
        }

        public void CloseChannel( ICommunicationObject co ) {
        }

        public void CloseChannel() {
            lock (m_Sync) {
                if (m_HasChannel)
                    m_Parent.CloseChannel(m_Channel as ICommunicationObject);
            }
        }

        public void ForceClose() {
            lock (m_Sync) {
                var co = m_Channel as ICommunicationObject;
                if (m_HasChannel && co != null)
                    co.Abort();
            }
        }
    }
}
