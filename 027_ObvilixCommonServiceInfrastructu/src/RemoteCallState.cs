using System;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// The channel source of a WcfClient: one channel factory for the service, made from the
    /// WcfObjectFactory on first use (so it takes the credentials set by then) and made again once
    /// it has faulted; each call gets its own channel, closed after the call.
    /// </summary>
    public class RemoteCallState<I> : IRemoteCallState<I>, IDisposable {
        private readonly object m_Sync = new object();
        private ChannelFactory<I> m_ChannelFactory;

        public RemoteCallState( WcfObjectFactory serviceFactory, string serviceName ) {
            ServiceFactory = serviceFactory;
            ServiceName = serviceName;
            Tracer = new Tracing("ServiceInfrastructure", "WcfClient." + serviceName);
        }

        public string ServiceName { get; private set; }
        public WcfObjectFactory ServiceFactory { get; private set; }
        public Tracing Tracer { get; private set; }

        public I GetChannel() {
            lock (m_Sync) {
                if (m_ChannelFactory == null || m_ChannelFactory.State == CommunicationState.Faulted
                    || m_ChannelFactory.State == CommunicationState.Closed) {
                    CloseFactory();
                    m_ChannelFactory = CreateChannelFactory();
                }
                return m_ChannelFactory.CreateChannel();
            }
        }

        /// <summary>
        /// Closes the channel, or aborts it where it has faulted or cannot close.
        /// </summary>
        public void CloseChannel( ICommunicationObject co ) {
            if (co == null)
                return;
            try {
                if (co.State == CommunicationState.Faulted)
                    co.Abort();
                else if (co.State != CommunicationState.Closed)
                    co.Close();
            } catch (CommunicationException) {
                co.Abort();
            } catch (TimeoutException) {
                co.Abort();
            }
        }

        /// <summary>
        /// The secured factory of the service.
        /// </summary>
        protected virtual ChannelFactory<I> CreateChannelFactory() {
            return ServiceFactory.GetOneWayClientFactory<I>(ServiceName);
        }

        public void Dispose() {
            lock (m_Sync) {
                CloseFactory();
            }
        }

        private void CloseFactory() {
            if (m_ChannelFactory != null) {
                CloseChannel(m_ChannelFactory);
                m_ChannelFactory = null;
            }
        }
    }
}
