using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// Gives every endpoint of a WcfServiceHost an instance provider: the host's singleton, or a
    /// new instance from WcfServiceHost.MakeInstance. A service that publishes events
    /// (IEventPublisher) is connected to the factory's HandleServiceEvent while it lives.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InstanceProviderBehaviorAttribute : Attribute, IServiceBehavior {
        private readonly WcfObjectFactory m_Factory;

        public InstanceProviderBehaviorAttribute( WcfObjectFactory factory ) {
            m_Factory = factory;
        }

        public void AddBindingParameters( ServiceDescription description, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters ) {
        }

        public void ApplyDispatchBehavior( ServiceDescription description, ServiceHostBase serviceHostBase ) {
            var host = serviceHostBase as WcfServiceHost;
            if (host == null)
                return;
            var provider = new InstanceProvider(host, m_Factory);
            // The singleton is used by the host directly, so it is connected here, and
            // disconnected when this host closes: the next start's host connects it again.
            if (host.Singleton != null) {
                provider.Connect(host.Singleton);
                host.Closed += (sender, args) => provider.Disconnect(host.Singleton);
            }
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers) {
                var channelDispatcher = channelDispatcherBase as ChannelDispatcher;
                if (channelDispatcher == null)
                    continue;
                foreach (EndpointDispatcher endpoint in channelDispatcher.Endpoints) {
                    endpoint.DispatchRuntime.InstanceProvider = provider;
                }
            }
        }

        public void Validate( ServiceDescription description, ServiceHostBase serviceHostBase ) {
        }

        private class InstanceProvider : IInstanceProvider {
            private readonly WcfServiceHost m_Host;
            private readonly WcfObjectFactory m_Factory;

            public InstanceProvider( WcfServiceHost host, WcfObjectFactory factory ) {
                m_Host = host;
                m_Factory = factory;
            }

            public object GetInstance( InstanceContext instanceContext ) {
                return GetInstance(instanceContext, null);
            }

            public object GetInstance( InstanceContext instanceContext, Message message ) {
                if (m_Host.Singleton != null)
                    return m_Host.Singleton;
                object instance = m_Host.MakeInstance();
                Connect(instance);
                return instance;
            }

            public void ReleaseInstance( InstanceContext instanceContext, object instance ) {
                if (instance == m_Host.Singleton)
                    return;
                Disconnect(instance);
                var disposable = instance as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }

            public void Disconnect( object instance ) {
                var publisher = instance as IEventPublisher;
                if (publisher != null)
                    publisher.OnEvent -= m_Factory.HandleServiceEvent;
            }

            public void Connect( object instance ) {
                var publisher = instance as IEventPublisher;
                if (publisher != null)
                    publisher.OnEvent += m_Factory.HandleServiceEvent;
            }
        }
    }
}
