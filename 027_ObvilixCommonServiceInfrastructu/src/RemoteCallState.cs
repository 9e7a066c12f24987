using System;
using System.IO;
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

        /// <summary>
        /// A new channel, opened within the binding's OpenTimeout. Mono's net.tcp listener drops a
        /// connection that it accepts while it closes the one before (this client's last call):
        /// it never answers it, and Mono's client waits for that answer with no time limit, or
        /// the connection is reset once the dropped socket is collected. A channel not open in
        /// time, or reset, is aborted and another opened, three times at the most.
        /// </summary>
        public I GetChannel() {
            for (int attempt = 1; ; attempt++) {
                ChannelFactory<I> factory;
                I channel;
                lock (m_Sync) {
                    if (m_ChannelFactory == null || m_ChannelFactory.State == CommunicationState.Faulted
                        || m_ChannelFactory.State == CommunicationState.Closed) {
                        CloseFactory();
                        m_ChannelFactory = CreateChannelFactory();
                    }
                    factory = m_ChannelFactory;
                    channel = factory.CreateChannel();
                }
                var co = (ICommunicationObject)channel;
                TimeSpan timeout = factory.Endpoint.Binding.OpenTimeout;
                Exception failure;
                try {
                    IAsyncResult opening = co.BeginOpen(null, null);
                    if (opening.AsyncWaitHandle.WaitOne(timeout)) {
                        co.EndOpen(opening);
                        return channel;
                    }
                    failure = new TimeoutException("No answer within " + timeout);
                } catch (IOException ex) {
                    failure = ex;
                } catch {
                    co.Abort();
                    throw;
                }
                // Mono's abort of a channel still opening disposes its factory's channel factory
                // too, so the next channel comes from a new factory.
                co.Abort();
                factory.Abort();
                Tracer.Warning("The channel to " + ServiceName + " did not open: " + failure.Message);
                if (attempt == 3)
                    throw failure;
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
