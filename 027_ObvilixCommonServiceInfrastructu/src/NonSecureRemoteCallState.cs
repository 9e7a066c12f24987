using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// The channel source of a client of a service hosted without security (the core status
    /// service): its channels come from the factory's non-secure binding.
    /// </summary>
    public class NonSecureRemoteCallState<I> : RemoteCallState<I> {
        public NonSecureRemoteCallState( WcfObjectFactory serviceFactory, string serviceName )
            : base(serviceFactory, serviceName) {
        }

        protected override ChannelFactory<I> CreateChannelFactory() {
            return ServiceFactory.GetOneWayNonSecureClientFactory<I>(ServiceName);
        }
    }
}
